namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// Radix-2 FFT of real samples, reduced to the magnitudes AudioAnalyzer needs.
    /// </summary>
    public static class Fft
    {
        public static bool IsPowerOfTwo(int n)
        {
            return n > 0 && (n & (n - 1)) == 0;
        }

        /// <summary>
        /// Windows <paramref name="samples"/>, whose length is a power of two, transforms them and
        /// writes the magnitude of each positive bin into <paramref name="magnitudes"/>, which
        /// holds length / 2 entries. Magnitudes are divided by half the window's sum, so a
        /// full-scale sine reads about 1 in its bin.
        /// </summary>
        public static void Magnitudes(float[] samples, float[] magnitudes, FftWindow window)
        {
            int n = samples.Length;
            float[] re = new float[n];
            float[] im = new float[n];
            float windowSum = 0f;
            for (int i = 0; i < n; i++)
            {
                float w = window == FftWindow.Hann ? 0.5f - 0.5f * MathF.Cos(2f * MathF.PI * i / n) : 1f;
                windowSum += w;
                re[i] = samples[i] * w;
            }

            // Bit-reversal permutation, then butterflies of doubling length.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }

                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                }
            }

            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = -2 * Math.PI / length;
                for (int k = 0; k < length / 2; k++)
                {
                    float wr = (float)Math.Cos(angle * k);
                    float wi = (float)Math.Sin(angle * k);
                    for (int start = 0; start < n; start += length)
                    {
                        int a = start + k;
                        int b = a + length / 2;
                        float tr = re[b] * wr - im[b] * wi;
                        float ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }

            float scale = windowSum > 0f ? 2f / windowSum : 0f;
            for (int k = 0; k < magnitudes.Length; k++)
            {
                magnitudes[k] = MathF.Sqrt(re[k] * re[k] + im[k] * im[k]) * scale;
            }
        }
    }
}
