using ComputeSharp;

namespace DivisionEngine.Rendering.ShaderUtilities
{
    /// <summary>
    /// 2D simplex noise written as shader code: Hlsl calls and vector types only, no tables.
    /// </summary>
    public static class SimplexNoise
    {
        // Skew and unskew factors between the square grid and the simplex (triangle) grid.
        private const float F2 = 0.36602540378f;
        private const float G2 = 0.21132486541f;

        /// <summary>
        /// Unit gradient of a grid corner, from an integer hash of its coordinates, so the same
        /// corner always gives the same gradient.
        /// </summary>
        private static Float2 Gradient(int x, int y)
        {
            uint h = (uint)x * 1597334677u ^ (uint)y * 3812015801u;
            h = (h ^ (h >> 16)) * 2246822519u;
            h ^= h >> 13;
            float angle = (h & 0xFFFFu) * (6.28318531f / 65536.0f);
            return new Float2(Hlsl.Cos(angle), Hlsl.Sin(angle));
        }

        private static float Corner(Float2 offset, int x, int y)
        {
            float t = 0.5f - Hlsl.Dot(offset, offset);
            if (t <= 0f)
                return 0f;

            t *= t;
            return t * t * Hlsl.Dot(Gradient(x, y), offset);
        }

        /// <summary>Simplex noise at a point, in about [-1, 1].</summary>
        private static float Noise2D(Float2 position)
        {
            float skew = (position.X + position.Y) * F2;
            int i = (int)Hlsl.Floor(position.X + skew);
            int j = (int)Hlsl.Floor(position.Y + skew);
            float unskew = (i + j) * G2;

            // The point's offsets from the three corners of the triangle it lies in.
            Float2 offset0 = position - new Float2(i - unskew, j - unskew);
            int i1 = offset0.X > offset0.Y ? 1 : 0;
            int j1 = 1 - i1;
            Float2 offset1 = offset0 - new Float2(i1, j1) + G2;
            Float2 offset2 = offset0 - 1.0f + 2.0f * G2;

            float n = Corner(offset0, i, j) + Corner(offset1, i + i1, j + j1) + Corner(offset2, i + 1, j + 1);
            // Unit gradients peak near 0.01, so this scale brings the result to about [-1, 1].
            return 99.2f * n;
        }

        /// <summary>
        /// Fractal sum of simplex noise. Each octave multiplies the amplitude by persistence and the
        /// frequency by lacunarity. The sum is normalised to [0, 1].
        /// </summary>
        public static float FBM2D(Float2 position, int octaves, float persistence, float lacunarity)
        {
            float sum = 0f;
            float amplitude = 1f;
            float totalAmplitude = 0f;
            Float2 p = position;

            for (int octave = 0; octave < octaves; octave++)
            {
                sum += Noise2D(p) * amplitude;
                totalAmplitude += amplitude;
                amplitude *= persistence;
                p = p * lacunarity;
            }

            return Hlsl.Saturate(sum / Hlsl.Max(totalAmplitude, 1e-6f) * 0.5f + 0.5f);
        }
    }
}
