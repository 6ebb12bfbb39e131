namespace MegaRunner
{
    /// <summary>
    /// The values that drive BloomComponent: what counts as bright, how far it spreads and how the
    /// glow and the scene are mixed. PresetSettings holds ready-made combinations.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;

        // Brightness (0..1) a pixel needs before it blooms.
        public readonly float BloomThreshold;

        // Standard deviation of the gaussian blur, in half-resolution texels.
        public readonly float BlurAmount;

        // How strongly the glow and the original scene are added together.
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;

        // Colour saturation of the glow and of the scene (0 = grey, 1 = unchanged).
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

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

        public static BloomSettings[] PresetSettings =
        {
            //                Name           Thresh  Blur  Bloom  Base  BloomSat  BaseSat
            new BloomSettings("Default",     0.25f,  4,    1.25f, 1,    1,        1),
            new BloomSettings("Soft",        0,      3,    1,     1,    1,        1),
            new BloomSettings("Desaturated", 0.5f,   8,    2,     1,    0,        1),
            new BloomSettings("Saturated",   0.25f,  4,    2,     1,    2,        0),
            new BloomSettings("Blurry",      0,      2,    1,     0.1f, 1,        1),
            new BloomSettings("Subtle",      0.5f,   2,    1,     1,    1,        1),
            // The game's own: only the lit blocks, sparks and bright text glow, softly and in
            // their own colour, while dark menus and backgrounds keep their contrast.
            new BloomSettings("MegaRunner",  0.6f,   3,    0.8f,  1,    1.2f,     1),
        };
    }
}
