using Microsoft.Xna.Framework;

namespace AvatarOrbitroid
{
    /// <summary>
    /// The lighting of one NormalMap draw. Callers fill every field of a local before the draw,
    /// so the struct holds exactly these fields.
    /// </summary>
    public struct NormalMapEffectParam
    {
        public Matrix view;
        public Matrix projection;
        /// <summary>World position of the point light; the light shines from it toward the model.</summary>
        public Vector3 lightPosition;
        /// <summary>Colour of the light (xyz; w unused).</summary>
        public Vector4 lightColor;
        /// <summary>Colour of the ambient light (xyz; w unused).</summary>
        public Vector4 ambientLightColor;
        /// <summary>Strength of the highlight: 4 or more gives a full-strength highlight.</summary>
        public float shininess;
        /// <summary>Sharpness of the highlight (the specular exponent).</summary>
        public float specularPower;
        /// <summary>Opacity of the drawn model or mesh, 0 to 1.</summary>
        public float outAlpha;
    }
}
