using ComputeSharp;

namespace DivisionEngine.Rendering.ShaderUtilities
{
    /// <summary>
    /// Small colour helpers callable from shaders.
    /// </summary>
    public static class ShaderMath
    {
        /// <summary>Rec. 709 relative luminance of a linear RGB colour.</summary>
        public static float Luminance(Float3 color)
        {
            return Hlsl.Dot(color, new Float3(0.2126f, 0.7152f, 0.0722f));
        }
    }
}
