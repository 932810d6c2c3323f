namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// Analyses an interleaved buffer of audio and produces an
    /// <see cref="AudioSpectrum"/>. The same analyser works on recorded clips and
    /// on live device ouput, the caller is responsible for picking which buffer
    /// represents the sound it wants to visualise.
    /// </summary>
    public static class AudioAnalyzer
    {
        /// <summary>FFT size that yields roughly 46 ms of context at 44.1 kHz.</summary>
        public const int DefaultFftSize = 2048;

        /// <summary>Number of log-spaced bands produced for visualisation.</summary>
        public const int DefaultBandCount = 32;

        /// <summary>Lowest frequency considered when laying out bands.</summary>
        public const float MinFrequency = 20f;

        /// <summary>Magnitude, in dB, that maps to a band value of zero.</summary>
        public const float MagnitudeFloorDb = -80f;

        /// <summary>
        /// Builds a spectrum from up to <paramref name="fftSize"/> frames at the
        /// start of an interleaved buffer. The buffer need not be longer than the FFT,
        /// shorter input is zero-padded at the start so the analysis window still
        /// fits.
        /// </summary>
        /// <param name="interleaved">Interleaved samples, one frame per channel.</param>
        /// <param name="channels">Number of interleaved channels in <paramref name="interleaved"/>.</param>
        /// <param name="sampleRate">Sample rate of the buffer in Hz.</param>
        /// <param name="fftSize">Power of two FFT size, falls back to <see cref="DefaultFftSize"/>.</param>
        /// <param name="bandCount">Number of analysis bands, falls back to <see cref="DefaultBandCount"/>.</param>
        /// <param name="window">Window function applied before the transform.</param>
        public static AudioSpectrum Analyze(ReadOnlySpan<float> interleaved, int channels, int sampleRate, int fftSize = DefaultFftSize, int bandCount = DefaultBandCount, FftWindow window = FftWindow.Hann)
        {
            // Channels divides the sample count in Downmix, so zero or negative is rejected rather
            // than defaulted.
            if (channels <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channels));
            }

            // A size that is not a power of two falls back to 2048 instead of throwing.
            if (!Fft.IsPowerOfTwo(fftSize))
            {
                fftSize = DefaultFftSize;
            }

            if (bandCount <= 0)
            {
                bandCount = DefaultBandCount;
            }

            float[] mono = Downmix(interleaved, channels, fftSize);
            // Only the positive half of the spectrum is kept: 2048 samples give 1024 bins.
            float[] magnitudes = new float[fftSize / 2];
            Fft.Magnitudes(mono, magnitudes, window);

            // Broadband level is measured from the mono mix, the same signal
            // handed to the FFT, so RMS and peak stay consistent with bands.
            float energy = 0f;
            float peak = 0f;
            for (int i = 0; i < mono.Length; i++)
            {
                energy += mono[i] * mono[i];
                peak = MathF.Max(peak, MathF.Abs(mono[i]));
            }

            // mono.Length is always fftSize, so zero padding lowers RMS. With 1024 frames in a
            // 2048 buffer, RMS drops by about 3 dB.
            float rms = MathF.Sqrt(energy / mono.Length);
            // The 1e-6 floor keeps silence finite: all-zero input reads -120 dB, not negative
            // infinity.
            float loudnessDb = 20f * MathF.Log10(MathF.Max(rms, 1.0e-6f));

            // Ties keep the lower bin, so a flat spectrum reports bin 0, which is 0 Hz.
            int dominantBin = 0;
            for (int i = 1; i < magnitudes.Length; i++)
            {
                if (magnitudes[i] > magnitudes[dominantBin])
                {
                    dominantBin = i;
                }
            }

            // Bin width is sampleRate / fftSize: bin 10 at 44100 Hz and 2048 gives about 215 Hz.
            float dominantFrequency = dominantBin * sampleRate / (float)fftSize;
            float[] bands = ComputeBands(magnitudes, sampleRate, fftSize, bandCount);
            return new AudioSpectrum(bands, magnitudes, fftSize, sampleRate, rms, peak, loudnessDb, dominantFrequency);
        }

        /// <summary>
        /// Convenience overload that analyses the FFT window ending at
        /// <paramref name="timeSeconds"/> of a clip, used for play-head driven
        /// visualisation.
        /// </summary>
        public static AudioSpectrum AnalyzeClip(AudioClip clip, double timeSeconds, int fftSize = DefaultFftSize, int bandCount = DefaultBandCount)
        {
            int channels = clip.Channels;
            // Clips shorter than the FFT are analysed whole and zero-padded by Analyze.
            int window = Math.Min(fftSize, clip.FrameCount);
            int end = (int)(timeSeconds * clip.SampleRate);
            // The window ends at the play head but is clamped inside the clip. Early times read
            // the first window, times past the end read the last.
            int start = Math.Clamp(end - window, 0, Math.Max(0, clip.FrameCount - window));
            return Analyze(clip.Samples.AsSpan(start * channels, window * channels), channels, clip.SampleRate, fftSize, bandCount);
        }

        /// <summary>
        /// Averages every channel into one mono signal and right-aligns it into a
        /// buffer of exactly <paramref name="fftSize"/> samples, zero-padding on the
        /// left when the input is shorter than the FFT.
        /// </summary>
        private static float[] Downmix(ReadOnlySpan<float> interleaved, int channels, int fftSize)
        {
            float[] mono = new float[fftSize];
            // Trailing partial frames are ignored. Longer input uses only its first fftSize
            // frames.
            int frames = Math.Min(interleaved.Length / channels, fftSize);
            int offset = fftSize - frames;
            for (int i = 0; i < frames; i++)
            {
                float sum = 0f;
                for (int c = 0; c < channels; c++)
                {
                    sum += interleaved[i * channels + c];
                }

                mono[offset + i] = sum / channels;
            }

            return mono;
        }

        /// <summary>
        /// Folds FFT bins into <paramref name="bandCount"/> logarithmic bands spanning
        /// <see cref="MinFrequency"/> up to 20 kHz or Nyquist, whichever is lower. Each band takes the
        /// peak magnitude of its bins so narrow resonances survive the fold.
        /// </summary>
        private static float[] ComputeBands(float[] magnitudes, int sampleRate, int fftSize, int bandCount)
        {
            float[] bands = new float[bandCount];
            float nyquist = sampleRate * 0.5f;
            float maxFrequency = MathF.Min(nyquist, 20000f);
            if (maxFrequency <= MinFrequency)
            {
                maxFrequency = nyquist;
            }

            float ratio = maxFrequency / MinFrequency;
            float binHz = sampleRate / (float)fftSize;

            for (int band = 0; band < bandCount; band++)
            {
                // Edges are geometric. With 32 bands from 20 Hz to 20 kHz, each band spans a
                // factor of about 1.24.
                float lowFrequency = MinFrequency * MathF.Pow(ratio, band / (float)bandCount);
                float highFrequency = MinFrequency * MathF.Pow(ratio, (band + 1) / (float)bandCount);
                int lowBin = Math.Clamp((int)(lowFrequency / binHz), 0, magnitudes.Length - 1);
                // highBin is forced above lowBin so every band reads at least one bin. Low bands
                // narrower than a bin repeat a neighbour's value.
                int highBin = Math.Clamp((int)(highFrequency / binHz), lowBin + 1, magnitudes.Length);

                float peak = 0f;
                for (int bin = lowBin; bin < highBin; bin++)
                {
                    peak = MathF.Max(peak, magnitudes[bin]);
                }

                float db = 20f * MathF.Log10(MathF.Max(peak, 1.0e-6f));
                // Maps -80 dB to 0 and 0 dB to 1 linearly. -40 dB gives 0.5, and louder levels
                // clamp to 1.
                bands[band] = Math.Clamp((db - MagnitudeFloorDb) / -MagnitudeFloorDb, 0f, 1f);
            }

            return bands;
        }
    }
}
