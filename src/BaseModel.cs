#region Using Statements
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// A model of the game world: the Model loaded from "Models/&lt;asset name&gt;", where it is
    /// (Position, RotationMatrix, Scale), how it shows (alpha, Visible, per-mesh alpha and
    /// visibility), the state its owner steps (State, timer, angles, velocities) and its bounding
    /// spheres for the collision tests. Positions are world units; the callers step velocities
    /// themselves, except the mesh velocities set with SetMeshVelocity, which Update adds once
    /// per call.
    /// </summary>
    public class BaseModel : IDisposable
    {
        #region Types
        /// <summary>
        /// State of one mesh of the model, at the mesh's index in GetModel().Meshes.
        /// </summary>
        public struct MeshData
        {
            /// <summary>Name of the mesh in the model file.</summary>
            public string Name;
            /// <summary>Opacity of the mesh, multiplied with the model's alpha by Draw.</summary>
            public float Alpha;
            /// <summary>A hidden mesh is not drawn.</summary>
            public bool Visible;
            /// <summary>An inactive mesh takes no part in the collision tests.</summary>
            public bool Active;
            /// <summary>World-space offset of the mesh from its place in the model (zero at load).</summary>
            public Vector3 Position;
            /// <summary>Added to Position by every Update (world units per call).</summary>
            public Vector3 Velocity;
            /// <summary>The mesh's own bone transform as loaded (relative to the parent bone).</summary>
            public Matrix Transform;
            /// <summary>Angles in radians that the owner turns into the mesh's bone.</summary>
            public Vector3 Rotation;
            /// <summary>Added to Rotation by every Update (radians per call).</summary>
            public Vector3 RotationVelocity;
            /// <summary>Scale that the owner puts into the mesh's bone; 1 at load.</summary>
            public float Scale;
        }

        /// <summary>
        /// The material a BasicEffect had when its model was first loaded; the draws change the
        /// shared effect, so each draw puts back what it needs from here.
        /// </summary>
        sealed class Material
        {
            public readonly Vector3 DiffuseColor;
            public readonly Vector3 EmissiveColor;
            public readonly Vector3 SpecularColor;
            public readonly float SpecularPower;

            public Material(BasicEffect effect)
            {
                DiffuseColor = effect.DiffuseColor;
                EmissiveColor = effect.EmissiveColor;
                SpecularColor = effect.SpecularColor;
                SpecularPower = effect.SpecularPower;
            }
        }
        #endregion

        #region Fields
        public Vector3 Position;
        public Matrix RotationMatrix = Matrix.Identity;
        public float Scale = 1f;
        public float alpha = 1f;
        /// <summary>Same state as Active.</summary>
        public bool active = true;
        /// <summary>Same state as Visible.</summary>
        public bool visible = true;
        /// <summary>Step of the owner's state machine.</summary>
        public int State;
        public TimeSpan timer;
        public Quaternion _quaternion = Quaternion.Identity;
        public float _rotationX;
        public float _rotationY;
        public float _rotationZ;
        public Vector3 _velocity;
        public Vector3 _velocity_rotation;
        /// <summary>Absolute bone transforms, refreshed from the model's bones by Update.</summary>
        public Matrix[] transforms;
        public CollisionType CollisionType = CollisionType.BoundingSphere;
        /// <summary>Result of the last collision test; MeshCollide has one entry per mesh.</summary>
        public CollisionData CollisionData;
        /// <summary>Multiplies the radius of every bounding sphere of the model.</summary>
        public float BoundingSphereRadiusAdjust = 1f;
        /// <summary>When set, Draw also draws the bounding sphere (and box) with the renderers given.</summary>
        public bool DrawBounding;
        public MeshData[] Meshes;

        static readonly ConditionalWeakTable<BasicEffect, Material> materials = new ConditionalWeakTable<BasicEffect, Material>();

        Model model;
        string assetName;
        GraphicsDevice graphicsDevice;
        BoundingSphereRenderer bsr;
        BoundingBoxRenderer bbr;

        /// <summary>Sphere around every mesh, in model space.</summary>
        BoundingSphere modelSphere;
        #endregion

        #region Properties
        /// <summary>Same state as _velocity.</summary>
        public Vector3 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public virtual bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public virtual bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>Scale, then rotation, then translation to Position.</summary>
        Matrix World
        {
            get { return Matrix.CreateScale(Scale) * RotationMatrix * Matrix.CreateTranslation(Position); }
        }
        #endregion

        #region Construction
        /// <summary>
        /// An empty model: no Model and no meshes, only the state set on it.
        /// </summary>
        public BaseModel()
        {
            Meshes = new MeshData[0];
            transforms = new Matrix[0];
            CollisionData.MeshCollide = new bool[0];
            CollisionData.LastobjCollideMeshIndex = new int[0];
        }

        /// <summary>
        /// Loads "Models/" + asset_name through the content manager.
        /// </summary>
        /// <param name="effect">When not null, every mesh part is drawn with this effect instead of
        /// the one the model was built with.</param>
        public BaseModel(Game game, ContentManager content, string asset_name,
                         BoundingSphereRenderer bounding_sphere_renderer,
                         BoundingBoxRenderer bounding_box_renderer,
                         Effect effect)
            : this()
        {
            assetName = asset_name;
            graphicsDevice = game.GraphicsDevice;
            bsr = bounding_sphere_renderer;
            bbr = bounding_box_renderer;

            model = content.Load<Model>("Models/" + asset_name);

            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            int count = model.Meshes.Count;
            Meshes = new MeshData[count];
            CollisionData.MeshCollide = new bool[count];
            CollisionData.LastobjCollideMeshIndex = new int[count];

            bool first = true;
            for (int i = 0; i < count; i++)
            {
                ModelMesh mesh = model.Meshes[i];

                Meshes[i].Name = mesh.Name ?? string.Empty;
                Meshes[i].Alpha = 1f;
                Meshes[i].Visible = true;
                Meshes[i].Active = true;
                Meshes[i].Transform = mesh.ParentBone.Transform;
                Meshes[i].Scale = 1f;
                CollisionData.LastobjCollideMeshIndex[i] = -1;

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (effect != null)
                        part.Effect = effect;
                    BasicEffect basic = part.Effect as BasicEffect;
                    if (basic != null)
                        materials.GetValue(basic, e => new Material(e));
                }

                BoundingSphere sphere = mesh.BoundingSphere.Transform(transforms[mesh.ParentBone.Index]);
                modelSphere = first ? sphere : BoundingSphere.CreateMerged(modelSphere, sphere);
                first = false;
            }
        }
        #endregion

        #region Access
        public Model GetModel()
        {
            return model;
        }

        public string GetAssetName()
        {
            return assetName;
        }

        public string GetMeshName(int mesh_index)
        {
            return Meshes[mesh_index].Name;
        }

        public bool GetMeshActive(int mesh_index)
        {
            return Meshes[mesh_index].Active;
        }

        public bool GetMeshVisible(int mesh_index)
        {
            return Meshes[mesh_index].Visible;
        }

        public void SetMeshActive(int mesh_index, bool value)
        {
            Meshes[mesh_index].Active = value;
        }

        public void SetMeshVisible(int mesh_index, bool value)
        {
            Meshes[mesh_index].Visible = value;
        }

        /// <summary>
        /// Sets the velocity (world units per Update) with which the mesh moves away from its
        /// place in the model.
        /// </summary>
        public void SetMeshVelocity(int mesh_index, Vector3 velocity)
        {
            Meshes[mesh_index].Velocity = velocity;
        }
        #endregion

        #region Bounding spheres
        /// <summary>
        /// The sphere around the whole model in world space, its radius times
        /// BoundingSphereRadiusAdjust. An empty model gives a sphere of radius 0 at Position.
        /// </summary>
        public BoundingSphere GetBoundingSphere()
        {
            if (model == null)
                return new BoundingSphere(Position, 0f);

            BoundingSphere sphere = modelSphere.Transform(World);
            sphere.Radius *= BoundingSphereRadiusAdjust;
            return sphere;
        }

        /// <summary>
        /// The sphere around one mesh in world space: the mesh's bone transform, the model's
        /// world matrix, then the mesh's own offset (MeshData.Position).
        /// </summary>
        public BoundingSphere GetBoundingSphere(int mesh_index)
        {
            ModelMesh mesh = model.Meshes[mesh_index];
            BoundingSphere sphere = mesh.BoundingSphere.Transform(GetMeshWorld(mesh_index, World));
            sphere.Radius *= BoundingSphereRadiusAdjust;
            return sphere;
        }

        /// <summary>World matrix of one mesh, given the model's world matrix.</summary>
        internal Matrix GetMeshWorld(int mesh_index, Matrix world)
        {
            return transforms[model.Meshes[mesh_index].ParentBone.Index] * world *
                   Matrix.CreateTranslation(Meshes[mesh_index].Position);
        }

        internal Matrix GetWorld()
        {
            return World;
        }
        #endregion

        #region Update
        /// <summary>
        /// Refreshes the bone transforms from the model's bones (owners may have written them)
        /// and moves and turns the meshes by their velocities.
        /// </summary>
        public virtual void Update()
        {
            if (model == null)
                return;

            model.CopyAbsoluteBoneTransformsTo(transforms);

            for (int i = 0; i < Meshes.Length; i++)
            {
                Meshes[i].Position += Meshes[i].Velocity;
                Meshes[i].Rotation += Meshes[i].RotationVelocity;
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the visible meshes with their own materials and the default three-light rig,
        /// each with the model's alpha times the mesh's Alpha. Blending comes from the device's
        /// render state (see Utils.ApplyModelStates). The projection already holds the aspect
        /// ratio, which is taken for the callers' sake.
        /// </summary>
        public virtual void Draw(float aspect_ratio, Matrix view, Matrix projection)
        {
            if (model != null && visible && alpha > 0f)
            {
                Matrix world = World;
                for (int i = 0; i < Meshes.Length; i++)
                {
                    float meshAlpha = alpha * Meshes[i].Alpha;
                    if (!Meshes[i].Visible || meshAlpha <= 0f)
                        continue;

                    DrawMeshParts(i, GetMeshWorld(i, world), view, projection, meshAlpha, null);
                }
            }

            DrawBoundingVolumes(view, projection);
        }

        /// <summary>
        /// Draws one mesh, if it and the model are visible, tinted with <paramref name="color"/>
        /// (diffuse, and half of it as glow) at opacity <paramref name="mesh_alpha"/>.
        /// </summary>
        public virtual void DrawMesh(float aspect_ratio, Matrix view, Matrix projection, int mesh_index, Vector3 color, float mesh_alpha)
        {
            if (model == null || !visible || !Meshes[mesh_index].Visible || mesh_alpha <= 0f)
                return;

            DrawMeshParts(mesh_index, GetMeshWorld(mesh_index, World), view, projection, mesh_alpha, color);
        }

        /// <summary>
        /// Draws one mesh lit by a NormalMapEffectParam: one light shining from its position
        /// toward the mesh, the ambient colour, and a highlight whose strength is the shininess
        /// (full from 4 up) and whose sharpness is the specular power. Used by NormalMap.
        /// </summary>
        internal void DrawMeshLit(int mesh_index, Matrix mesh_world, NormalMapEffectParam param)
        {
            if (model == null || param.outAlpha <= 0f)
                return;

            ModelMesh mesh = model.Meshes[mesh_index];
            Vector3 center = mesh.BoundingSphere.Transform(mesh_world).Center;
            Vector3 direction = center - param.lightPosition;
            direction = direction.LengthSquared() > 0f ? Vector3.Normalize(direction) : Vector3.Down;
            Vector3 lightColor = new Vector3(param.lightColor.X, param.lightColor.Y, param.lightColor.Z);
            float highlight = MathHelper.Clamp(param.shininess * 0.25f, 0f, 1f);

            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                SetMatrices(part.Effect, mesh_world, param.view, param.projection);

                BasicEffect effect = part.Effect as BasicEffect;
                if (effect == null)
                    continue;

                Material material = materials.GetValue(effect, e => new Material(e));
                effect.DiffuseColor = material.DiffuseColor;
                effect.EmissiveColor = material.EmissiveColor;
                effect.SpecularColor = Vector3.One;
                effect.SpecularPower = Math.Max(param.specularPower, 1f);
                effect.Alpha = MathHelper.Clamp(param.outAlpha, 0f, 1f);
                effect.LightingEnabled = true;
                effect.PreferPerPixelLighting = true;
                effect.AmbientLightColor = new Vector3(param.ambientLightColor.X, param.ambientLightColor.Y, param.ambientLightColor.Z);
                effect.DirectionalLight0.Enabled = true;
                effect.DirectionalLight0.Direction = direction;
                effect.DirectionalLight0.DiffuseColor = lightColor;
                effect.DirectionalLight0.SpecularColor = lightColor * highlight;
                effect.DirectionalLight1.Enabled = false;
                effect.DirectionalLight2.Enabled = false;
            }

            Utils.ApplyModelStates(graphicsDevice, param.outAlpha);
            mesh.Draw();
        }

        /// <summary>
        /// Draws one mesh with its materials (or the tint), the default lighting and the alpha.
        /// </summary>
        void DrawMeshParts(int mesh_index, Matrix mesh_world, Matrix view, Matrix projection, float mesh_alpha, Vector3? tint)
        {
            ModelMesh mesh = model.Meshes[mesh_index];

            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                SetMatrices(part.Effect, mesh_world, view, projection);

                BasicEffect effect = part.Effect as BasicEffect;
                if (effect == null)
                    continue;

                Material material = materials.GetValue(effect, e => new Material(e));
                effect.DiffuseColor = tint ?? material.DiffuseColor;
                effect.EmissiveColor = tint.HasValue ? tint.Value * 0.5f : material.EmissiveColor;
                effect.SpecularColor = material.SpecularColor;
                effect.SpecularPower = material.SpecularPower;
                effect.Alpha = MathHelper.Clamp(mesh_alpha, 0f, 1f);
                effect.PreferPerPixelLighting = false;
                effect.EnableDefaultLighting();
            }

            Utils.ApplyModelStates(graphicsDevice, mesh_alpha);
            mesh.Draw();
        }

        static void SetMatrices(Effect effect, Matrix world, Matrix view, Matrix projection)
        {
            IEffectMatrices matrices = effect as IEffectMatrices;
            if (matrices != null)
            {
                matrices.World = world;
                matrices.View = view;
                matrices.Projection = projection;
            }
        }

        /// <summary>
        /// With DrawBounding set, draws the bounding sphere and the box around it with the
        /// renderers the model was given (either may be null).
        /// </summary>
        internal void DrawBoundingVolumes(Matrix view, Matrix projection)
        {
            if (!DrawBounding)
                return;

            BoundingSphere sphere = GetBoundingSphere();
            if (bsr != null)
                bsr.Draw(sphere, view, projection);
            if (bbr != null)
                bbr.Draw(BoundingBox.CreateFromSphere(sphere), view, projection);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Lets go of the model (its content manager owns and unloads it) and the renderers.
        /// </summary>
        public virtual void Dispose()
        {
            model = null;
            bsr = null;
            bbr = null;
            graphicsDevice = null;
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
