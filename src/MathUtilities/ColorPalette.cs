using ComputeSharp;

namespace DivisionEngine.MathUtilities
{
    /// <summary>
    /// Named colours as RGBA in [0, 1].
    /// </summary>
    public static class ColorPalette
    {
        /// <summary>Opaque white, the default colour of lights.</summary>
        public static Float4 White => new Float4(1f, 1f, 1f, 1f);
    }
}
