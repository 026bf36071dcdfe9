namespace BloomPostprocess
{
    /// <summary>
    /// Parameters of the bloom post-process, and a table of presets.
    /// </summary>
    public class BloomSettings
    {
        #region Fields
        public readonly string Name;
        /// <summary>Brightness (0 to 1) above which a pixel blooms.</summary>
        public readonly float BloomThreshold;
        /// <summary>Width of the bloom blur.</summary>
        public readonly float BlurAmount;
        /// <summary>Strength of the bloom added on top of the scene.</summary>
        public readonly float BloomIntensity;
        /// <summary>Strength of the scene under the bloom.</summary>
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;
        #endregion

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// The presets: index 6 is the game's own (GameplayScreen.bloomSettingsIndex).
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Name           Thresh  Blur  Bloom  Base  BloomSat BaseSat
            new BloomSettings("Default",     0.25f,  4,    1.25f, 1,    1,       1),
            new BloomSettings("Soft",        0,      3,    1,     1,    1,       1),
            new BloomSettings("Desaturated", 0.5f,   8,    2,     1,    0,       1),
            new BloomSettings("Saturated",   0.25f,  4,    2,     1,    2,       0),
            new BloomSettings("Blurry",      0,      2,    1,     0.1f, 1,       1),
            new BloomSettings("Subtle",      0.5f,   2,    1,     1,    1,       1),
            new BloomSettings("Orbitroid",   0.3f,   3,    1.1f,  1,    1.2f,    1),
        };
    }
}
