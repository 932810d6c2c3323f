namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// A snapshot of the magnitude spectrum of an audio signal, derived from a
    /// windowed FFT. Lets consumers react to audio without caring whether the
    /// samples came from a recorded clip or from a live device ouput.
    /// </summary>
    public sealed class AudioSpectrum
    {
        /// <summary>
        /// Number of normalized frequency bands exposed by <see cref="Bands"/>.
        /// </summary>
        public int BandCount => Bands.Length;

        /// <summary>
        /// Normalized band values, log-spaced across the audible range and each
        /// in [0, 1]. The displayed quantities are normalized band levels.
        /// </summary>
        public float[] Bands { get; }

        /// <summary>
        /// Raw linear magnitudes of the positive FFT bins, <see cref="FftSize"/> / 2
        /// entries long, evenly spaced from DC to Nyquist.
        /// </summary>
        public float[] Magnitudes { get; }

        /// <summary>FFT size the spectrum was computed with.</summary>
        public int FftSize { get; }

        /// <summary>Sample rate of the analysed signal.</summary>
        public int SampleRate { get; }

        /// <summary>Loudness, a.k.a. the RMS amplitude of broadband signal.</summary>
        public float Rms { get; }

        /// <summary>Peak sample amplitude across the analysed window.</summary>
        public float Peak { get; }

        /// <summary>Broadband level in dB relative to full scale (0 dB).</summary>
        public float LoudnessDb { get; }

        /// <summary>Frequency, in Hz, of the loudest FFT bin.</summary>
        public float DominantFrequency { get; }

        /// <summary>
        /// Arrays are kept as passed. Analyze creates fresh ones on each call, so snapshots do not
        /// share storage.
        /// </summary>
        internal AudioSpectrum(float[] bands, float[] magnitudes, int fftSize, int sampleRate,
                               float rms, float peak, float loudnessDb, float dominantFrequency)
        {
            Bands = bands;
            Magnitudes = magnitudes;
            FftSize = fftSize;
            SampleRate = sampleRate;
            Rms = rms;
            Peak = peak;
            LoudnessDb = loudnessDb;
            DominantFrequency = dominantFrequency;
        }

        /// <summary>Normalized value of a single band.</summary>
        public float this[int band] => Bands[band];

        /// <summary>
        /// Peak normalized value across a fractional range of the band layout.
        /// <paramref name="startFraction"/> and <paramref name="endFraction"/> are
        /// in [0, 1] and the result is the strongest band inside that span.
        /// </summary>
        public float GetRange(float startFraction, float endFraction)
        {
            // Fractions map to band indices by truncation. With 32 bands, Bass reads bands 0 to 7,
            // Mid 8 to 19 and Treble 20 to 31.
            int lo = Math.Clamp((int)(startFraction * Bands.Length), 0, Bands.Length - 1);
            // hi is at least lo + 1, so even an empty or reversed span reads one band.
            int hi = Math.Clamp((int)(endFraction * Bands.Length), lo + 1, Bands.Length);
            float peak = 0f;
            for (int i = lo; i < hi; i++)
            {
                peak = MathF.Max(peak, Bands[i]);
            }

            return peak;
        }

        /// <summary>Normalized low-frequency energy, bass band of the spectrum.</summary>
        public float Bass => GetRange(0f, 0.25f);

        /// <summary>Normalized mid-frequency energy, the middle of the spectrum.</summary>
        public float Mid => GetRange(0.25f, 0.65f);

        /// <summary>Normalized high-frequency energy, treble band of the spectrum.</summary>
        public float Treble => GetRange(0.65f, 1f);
    }
}
