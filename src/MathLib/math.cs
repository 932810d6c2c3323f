using System;

namespace DivisionEngine.MathLib
{
    /// <summary>
    /// Shader-style scalar helpers, named in lower case as in HLSL.
    /// </summary>
    public static class math
    {
        /// <summary>Limits value to [min, max].</summary>
        public static float clamp(float value, float min, float max)
        {
            return MathF.Min(MathF.Max(value, min), max);
        }
    }
}
