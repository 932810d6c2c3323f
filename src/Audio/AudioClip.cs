namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// A decoded, interleaved audio clip held as 32-bit float samples in the
    /// range <c>[-1, 1]</c>. The same sample array is uploaded once to the active
    /// backend and shared by any number of playing voices.
    /// </summary>
    public sealed class AudioClip
    {
        /// <summary>Source file the clip was decoded from, or a synthesised name.</summary>
        public string Name { get; }

        /// <summary>Sample rate in Hz, eg 44100 or 48000.</summary>
        public int SampleRate { get; }

        /// <summary>Interleaved channel count, 1 for mono, 2 for stereo.</summary>
        public int Channels { get; }

        /// <summary>Raw interleaved samples, length is <c>FrameCount * Channels</c>.</summary>
        public float[] Samples { get; }

        /// <summary>Number of multi-channel frames in the clip.</summary>
        public int FrameCount => Channels <= 0 ? 0 : Samples.Length / Channels;

        /// <summary>Total clip length in seconds.</summary>
        public double Duration => SampleRate <= 0 ? 0d : (double)FrameCount / SampleRate;

        /// <summary>Frame index the clip loops back to when looping is enabled.</summary>
        public int LoopStartFrame { get; set; }

        /// <summary>Frame index exclusive that marks the end of the loop region.</summary>
        public int LoopEndFrame { get; set; }

        public AudioClip(string name, int sampleRate, int channels, float[] samples)
        {
            if (sampleRate <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sampleRate));
            }

            if (channels <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channels));
            }

            // Partial frames are rejected, so Samples.Length always equals FrameCount * Channels.
            if (samples.Length % channels != 0)
            {
                throw new ArgumentException("Sample count must be a multiple of the channel count.", nameof(samples));
            }

            Name = name;
            SampleRate = sampleRate;
            Channels = channels;
            // The array is stored, not copied. Later writes by the caller change what every voice
            // plays.
            Samples = samples;
            LoopStartFrame = 0;
            // The loop region defaults to the whole clip. ClipProvider clamps both ends when
            // reading.
            LoopEndFrame = samples.Length / channels;
        }

        /// <summary>Creates a clip of pure silence, useful for tests and placeholders.</summary>
        public static AudioClip Silence(string name, int sampleRate, int channels, double seconds)
        {
            // At least one frame, so a zero or negative duration still yields a valid clip: 0 s
            // gives 1 frame.
            int frames = Math.Max(1, (int)(sampleRate * seconds));
            return new AudioClip(name, sampleRate, channels, new float[frames * channels]);
        }

        /// <summary>Creates a mono sine wave tone at a given frequency.</summary>
        public static AudioClip Sine(string name, int sampleRate, double frequency, double seconds, float amplitude = 0.5f)
        {
            int frames = Math.Max(1, (int)(sampleRate * seconds));
            float[] data = new float[frames];
            // Phase step per frame: 440 Hz at 48000 Hz is about 0.0576 radians.
            double step = 2 * Math.PI * frequency / sampleRate;
            for (int i = 0; i < frames; i++)
            {
                // Phase is computed from i on every frame, so no rounding error builds up over
                // long tones.
                data[i] = (float)(Math.Sin(i * step) * amplitude);
            }

            return new AudioClip(name, sampleRate, 1, data);
        }

        /// <summary>Peak absolute sample value across all channels.</summary>
        public float Peak()
        {
            float peak = 0f;
            foreach (float sample in Samples)
            {
                peak = Math.Max(peak, Math.Abs(sample));
            }

            return peak;
        }
    }
}
