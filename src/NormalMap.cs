#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Draws BaseModels lit by a NormalMapEffectParam (Utils.eDrawMethod.NormalMap). The original
    /// normal-map shader can't be compiled here, so MonoGame's BasicEffect does the lighting per
    /// pixel: one light from the parameter's light position, its ambient colour, a highlight from
    /// its shininess and specular power, and its outAlpha as the opacity.
    /// </summary>
    public static class NormalMap
    {
        /// <summary>
        /// Draws every visible mesh of a visible model with opacity param.outAlpha.
        /// </summary>
        /// <param name="world">The model's world matrix (scale, rotation, position).</param>
        public static void Draw(BaseModel model, NormalMapEffectParam param, out Matrix world,
                                GraphicsDevice graphics_device, BoundingSphereRenderer bsr)
        {
            world = model.GetWorld();

            if (model.GetModel() != null && model.Visible)
            {
                for (int i = 0; i < model.Meshes.Length; i++)
                {
                    if (model.Meshes[i].Visible)
                        model.DrawMeshLit(i, model.GetMeshWorld(i, world), param);
                }
            }

            DrawBounding(model, param, bsr);
        }

        /// <summary>
        /// Draws one mesh, if it and its model are visible, with opacity param.outAlpha.
        /// </summary>
        /// <param name="world">The mesh's world matrix (its bone, the model's world matrix, its
        /// offset).</param>
        public static void DrawMesh(BaseModel model, int mesh_index, NormalMapEffectParam param, out Matrix world,
                                    BoundingSphereRenderer bsr)
        {
            world = model.GetMeshWorld(mesh_index, model.GetWorld());

            if (model.Visible && model.Meshes[mesh_index].Visible)
                model.DrawMeshLit(mesh_index, world, param);

            if (model.DrawBounding && bsr != null)
                bsr.Draw(model.GetBoundingSphere(mesh_index), param.view, param.projection);
        }

        static void DrawBounding(BaseModel model, NormalMapEffectParam param, BoundingSphereRenderer bsr)
        {
            if (model.DrawBounding && bsr != null)
                bsr.Draw(model.GetBoundingSphere(), param.view, param.projection);
        }
    }
}
