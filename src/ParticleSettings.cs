#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The look of a ParticleSystem, read with XmlSerializer from
    /// Content/ParticleEffects/&lt;name&gt;.xml (a plain file copied beside the game). Distances
    /// are world units, times seconds, colours 0 to 1 (x, y, z, w = r, g, b, a).
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>Particles alive at once; further AddParticle calls are dropped.</summary>
        public int MaxParticles = 100;
        /// <summary>Life of a particle in seconds.</summary>
        public float Duration = 1f;
        /// <summary>Each particle lives up to this fraction of Duration less, at random.</summary>
        public float DurationRandomness;
        /// <summary>Share of the velocity given to AddParticle that the particle keeps.</summary>
        public float EmitterVelocitySensitivity = 1f;
        /// <summary>Random speed in the emitter's XZ plane, in a random direction.</summary>
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        /// <summary>Random speed along the emitter's Y axis.</summary>
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        /// <summary>World acceleration (units per second squared).</summary>
        public Vector3 Gravity;
        /// <summary>Speed at the end of the life as a multiple of the start speed.</summary>
        public float EndVelocity = 1f;
        /// <summary>Each particle's colour is a random mix of these two.</summary>
        public Vector4 MinColor = Vector4.One;
        public Vector4 MaxColor = Vector4.One;
        /// <summary>Spin in radians per second.</summary>
        public float MinRotateSpeed;
        public float MaxRotateSpeed;
        /// <summary>Width of the quad at birth and at death.</summary>
        public float MinStartSize = 10f;
        public float MaxStartSize = 10f;
        public float MinEndSize = 10f;
        public float MaxEndSize = 10f;
        /// <summary>Blending as in XNA: SourceAlpha/One adds light, SourceAlpha/InverseSourceAlpha covers.</summary>
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.One;
    }
}
