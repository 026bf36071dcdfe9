#region Using Statements
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// A game component that emits, ages and draws one kind of particle. The look comes from a
    /// ParticleSettings file (Content/&lt;settings name&gt;.xml); every particle is a camera-facing
    /// quad of the texture Textures/particle, coloured, sized, spun and faded over its life, drawn
    /// with BasicEffect after the scene, tested against but not writing the depth buffer.
    /// </summary>
    public class ParticleSystem : DrawableGameComponent
    {
        #region Types
        struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Vector4 Color;
            public float StartSize;
            public float EndSize;
            public float RotateSpeed;
            public float Age;
            public float Duration;
        }
        #endregion

        #region Fields
        /// <summary>Upper bound of MaxParticles, so that 16-bit indices reach every vertex.</summary>
        const int particleLimit = 8000;

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(ParticleSettings));

        ParticleSettings settings;
        Texture2D texture;
        BasicEffect effect;
        Random random = new Random();

        Particle[] particles;
        int count;

        VertexPositionColorTexture[] vertices;
        short[] indices;

        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;
        #endregion

        #region Construction
        /// <summary>
        /// Reads the settings Content/<paramref name="settings_name"/>.xml and loads the particle
        /// texture through the content manager.
        /// </summary>
        public ParticleSystem(Game game, ContentManager content, string settings_name)
            : base(game)
        {
            string path = Path.Combine(content.RootDirectory, settings_name + ".xml");
            using (Stream stream = TitleContainer.OpenStream(path))
            {
                settings = (ParticleSettings)serializer.Deserialize(stream);
            }

            texture = content.Load<Texture2D>("Textures/particle");

            int max = Math.Max(1, Math.Min(settings.MaxParticles, particleLimit));
            particles = new Particle[max];
            vertices = new VertexPositionColorTexture[max * 4];
            indices = new short[max * 6];
            for (int i = 0; i < max; i++)
            {
                indices[i * 6 + 0] = (short)(i * 4 + 0);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 0);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
                vertices[i * 4 + 0].TextureCoordinate = new Vector2(0f, 0f);
                vertices[i * 4 + 1].TextureCoordinate = new Vector2(1f, 0f);
                vertices[i * 4 + 2].TextureCoordinate = new Vector2(1f, 1f);
                vertices[i * 4 + 3].TextureCoordinate = new Vector2(0f, 1f);
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// View and projection used by the next Draw.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// Emits one particle at <paramref name="position"/>. Its velocity, in units per second,
        /// is <paramref name="velocity"/> times the settings' emitter sensitivity plus the settings'
        /// random horizontal (XZ) and vertical (Y) speeds, all in the frame of
        /// <paramref name="rotation"/>. Dropped when MaxParticles are alive.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity, Matrix rotation)
        {
            if (count >= particles.Length)
                return;

            float horizontal = Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity);
            double angle = random.NextDouble() * MathHelper.TwoPi;
            Vector3 local = velocity * settings.EmitterVelocitySensitivity;
            local.X += horizontal * (float)Math.Cos(angle);
            local.Z += horizontal * (float)Math.Sin(angle);
            local.Y += Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity);

            Particle particle;
            particle.Position = position;
            particle.Velocity = Vector3.TransformNormal(local, rotation);
            particle.Color = Vector4.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            particle.StartSize = Lerp(settings.MinStartSize, settings.MaxStartSize);
            particle.EndSize = Lerp(settings.MinEndSize, settings.MaxEndSize);
            particle.RotateSpeed = Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed);
            particle.Age = 0f;
            particle.Duration = Math.Max(0.001f, settings.Duration * (1f - settings.DurationRandomness * (float)random.NextDouble()));

            particles[count++] = particle;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Ages the particles and removes those whose life is over.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            int i = 0;
            while (i < count)
            {
                particles[i].Age += seconds;
                if (particles[i].Age >= particles[i].Duration)
                    particles[i] = particles[--count];
                else
                    i++;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the living particles as quads facing the camera set with SetCamera.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (count == 0 || texture == null || texture.IsDisposed)
                return;

            GraphicsDevice device = GraphicsDevice;
            if (effect == null)
            {
                effect = new BasicEffect(device)
                {
                    TextureEnabled = true,
                    VertexColorEnabled = true,
                    LightingEnabled = false,
                };
            }

            Matrix cameraWorld = Matrix.Invert(view);
            Vector3 right = cameraWorld.Right;
            Vector3 up = cameraWorld.Up;

            for (int i = 0; i < count; i++)
            {
                Particle p = particles[i];
                float age = p.Age;
                float life = age / p.Duration;

                // The speed moves linearly from the start speed to EndVelocity times it.
                Vector3 position = p.Position + p.Velocity * age * (1f + (settings.EndVelocity - 1f) * life * 0.5f)
                                   + settings.Gravity * (0.5f * age * age);
                float half = MathHelper.Lerp(p.StartSize, p.EndSize, life) * 0.5f;

                // Quick fade in, slow fade out.
                float fade = MathHelper.Clamp(life * (1f - life) * (1f - life) * 6.7f, 0f, 1f);
                Color color = new Color(p.Color * fade);

                float turn = p.RotateSpeed * age;
                float cos = (float)Math.Cos(turn), sin = (float)Math.Sin(turn);
                Vector3 r = (right * cos + up * sin) * half;
                Vector3 u = (up * cos - right * sin) * half;

                int v = i * 4;
                vertices[v + 0].Position = position - r + u;
                vertices[v + 1].Position = position + r + u;
                vertices[v + 2].Position = position + r - u;
                vertices[v + 3].Position = position - r - u;
                vertices[v + 0].Color = color;
                vertices[v + 1].Color = color;
                vertices[v + 2].Color = color;
                vertices[v + 3].Color = color;
            }

            effect.World = Matrix.Identity;
            effect.View = view;
            effect.Projection = projection;
            effect.Texture = texture;

            // Colours are premultiplied by their fade (see Utils.GetPremultipliedBlend).
            device.BlendState = Utils.GetPremultipliedBlend(device, settings.SourceBlend, settings.DestinationBlend);
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.LinearClamp;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 4, indices, 0, count * 2);
            }

            device.RasterizerState = RasterizerState.CullCounterClockwise;

            base.Draw(gameTime);
        }
        #endregion

        #region Helpers
        float Lerp(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)random.NextDouble());
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases the effect and drops the particles; the texture belongs to the content manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (effect != null)
                {
                    effect.Dispose();
                    effect = null;
                }
                texture = null;
                count = 0;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
