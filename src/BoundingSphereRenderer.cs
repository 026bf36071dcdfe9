#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Debug drawing of a bounding sphere as three circles (one around each axis) of lines.
    /// </summary>
    public class BoundingSphereRenderer
    {
        const int segments = 32;

        GraphicsDevice graphicsDevice;
        BasicEffect effect;
        VertexPositionColor[] vertices;

        public BoundingSphereRenderer(GraphicsDevice graphics_device)
        {
            graphicsDevice = graphics_device;
            effect = new BasicEffect(graphics_device) { VertexColorEnabled = true, LightingEnabled = false };

            // Unit circles in the XY, XZ and YZ planes, as line-list pairs.
            vertices = new VertexPositionColor[segments * 2 * 3];
            int v = 0;
            for (int plane = 0; plane < 3; plane++)
            {
                for (int i = 0; i < segments; i++)
                {
                    for (int end = 0; end < 2; end++)
                    {
                        float angle = MathHelper.TwoPi * (i + end) / segments;
                        float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
                        Vector3 p = plane == 0 ? new Vector3(c, s, 0f) : plane == 1 ? new Vector3(c, 0f, s) : new Vector3(0f, c, s);
                        vertices[v++] = new VertexPositionColor(p, Color.Yellow);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the sphere's three circles in yellow.
        /// </summary>
        public void Draw(BoundingSphere sphere, Matrix view, Matrix projection)
        {
            effect.World = Matrix.CreateScale(sphere.Radius) * Matrix.CreateTranslation(sphere.Center);
            effect.View = view;
            effect.Projection = projection;
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            effect.CurrentTechnique.Passes[0].Apply();
            graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
        }
    }
}
