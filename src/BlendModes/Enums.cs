/*
 * Holds only enumerations: 25 blend modes, how a mask behaves and whether and how it applies, two
 * render modes, and four shader property kinds; nothing here acts on them.
 */
namespace BlendModes
{
    /// <summary>
    /// Values are explicit and run 0 to 24 with no gaps, so changing a number changes what any
    /// stored integer decodes to.
    /// </summary>
    public enum BlendMode
    {
        Darken = 0,
        Multiply = 1,
        ColorBurn = 2,
        LinearBurn = 3,
        DarkerColor = 4,
        Lighten = 5,
        Screen = 6,
        ColorDodge = 7,
        LinearDodge = 8,
        LighterColor = 9,
        Overlay = 10,
        SoftLight = 11,
        HardLight = 12,
        VividLight = 13,
        LinearLight = 14,
        PinLight = 15,
        HardMix = 16,
        Difference = 17,
        Exclusion = 18,
        Subtract = 19,
        Divide = 20,
        Hue = 21,
        Saturation = 22,
        Color = 23,
        Luminosity = 24,
    }

    public enum MaskBehaviour
    {
        Cutout = 0,
        Normal = 1,
    }

    public enum MaskMode
    {
        Disabled = 0,
        NothingButMask = 1,
        EverythingButMask = 2,
    }

    public enum RenderMode
    {
        SelfWithScreen = 0,
        TextureWithSelf = 1,
    }

    public enum ShaderPropertyType
    {
        Color = 0,
        Vector = 1,
        Float = 2,
        Texture = 3,
    }
}
