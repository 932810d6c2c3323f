namespace DivisionEngine.Audio
{
    using ComputeSharp;
    using System;

    /// <summary>
    /// A live, independently playable sound. Voices are created and owned by
    /// <see cref="AudioEngine"/> and mapped onto a backend source when they play.
    /// The base class stores all playback state, concrete voices only own the
    /// backend object and stream buffers.
    /// </summary>
    public abstract class AudioVoice : IDisposable
    {
        private AudioSourceProvider provider;
        /// <summary>
        /// Keeps 8192 frames of recent output per voice. GetSpectrum windows never exceed this.
        /// </summary>
        private readonly AnalysisTap analysisTap = new AnalysisTap(8192);

        public event Action<AudioVoice> Finished;

        /// <summary>Audio source feeding this voice, or null before <see cref="Play"/>.</summary>
        public AudioSourceProvider Provider => provider;

        /// <summary>True while the backend considers this voice to be producing audio.</summary>
        public bool IsPlaying { get; protected set; }

        /// <summary>
        /// True once the voice finished without looping and should not be updated.
        /// </summary>
        public bool IsFinished { get; protected set; }

        /// <summary>Voice level in linear gain, multiplied with the engine master volume.</summary>
        public float Volume { get; set; } = 1f;

        /// <summary>Playback pitch multiplier, 1.0 is original speed.</summary>
        public float Pitch { get; set; } = 1f;

        /// <summary>Loop the source when it reaches its end.</summary>
        public bool Loop { get; set; }

        /// <summary>
        /// When true the voice is positioned in world space and attenuated and
        /// panned relative to the listener. When false it plays on top of the
        /// listener (music, menus, UI beeps).
        /// </summary>
        public bool Spatial { get; set; } = true;

        /// <summary>World position of the voice when <see cref="Spatial"/> is true.</summary>
        public Float3 Position { get; set; }

        /// <summary>World velocity used by backends that model doppler.</summary>
        public Float3 Velocity { get; set; }

        /// <summary>Distance inside which the voice plays at full volume.</summary>
        public float MinDistance { get; set; } = 1f;

        /// <summary>Distance beyond which attenuation stops changing.</summary>
        public float MaxDistance { get; set; } = 50f;

        /// <summary>How gain falls off between <see cref="MinDistance"/> and <see cref="MaxDistance"/>.</summary>
        public AudioRolloff Rolloff { get; set; } = AudioRolloff.Inverse;

        /// <summary>Sample rate of the loaded source in Hz, 48000 as fallback before <see cref="Play"/>.</summary>
        public int SampleRate => provider?.SampleRate ?? 48000;

        /// <summary>Channel count of the loaded source, 1 before <see cref="Play"/>.</summary>
        public int Channels => provider?.Channels ?? 1;

        /// <summary>Number of frames currently buffered on the backend side.</summary>
        protected long BufferedFrames { get; set; }

        /// <summary>The playback position in seconds.</summary>
        public double Time
        {
            get
            {
                if (provider == null || provider.SampleRate <= 0)
                {
                    return 0;
                }

                // Frames still queued on the backend have been read but not heard, so they are
                // subtracted. At 48 kHz, 48000 read with 4800 buffered gives 0.9 s.
                long playedFrames = Math.Max(0, provider.Position - BufferedFrames);
                return (double)playedFrames / provider.SampleRate;
            }
        }

        /// <summary>Replaces the running source and begins playback from frame 0.</summary>
        public void Play(AudioSourceProvider source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The voice owns its provider. The old stream is stopped before that provider is
            // disposed, so nothing keeps feeding from it.
            StopStreaming();
            provider?.Dispose();
            provider = source;
            // Loop is copied only here. Changing Loop later does not reach the current provider.
            provider.Loop = Loop;
            // The tap is rebuilt for the new channel count, since Write drops blocks in a
            // different layout.
            analysisTap.Reset(source.SampleRate, source.Channels);
            IsFinished = false;

            long initialFrames = StartStreaming();
            // A source that queues nothing at start is finished at once, without raising Finished.
            IsPlaying = initialFrames > 0;
            if (!IsPlaying)
            {
                IsFinished = true;
            }
        }

        /// <summary>
        /// Sets IsFinished directly, so Finished is not raised and a later MarkFinished does
        /// nothing.
        /// </summary>
        public virtual void Stop()
        {
            StopStreaming();
            provider?.Dispose();
            provider = null;
            IsPlaying = false;
            IsFinished = true;
            analysisTap.Reset(48000, 1);
        }

        /// <summary>Marks the voice finished and raises <see cref="Finished"/> once.</summary>
        protected void MarkFinished()
        {
            // IsFinished gates the event so it fires once per playback. Play clears it again.
            if (IsFinished)
            {
                return;
            }

            IsPlaying = false;
            IsFinished = true;
            Finished?.Invoke(this);
        }

        /// <summary>Advances streaming, backend state and playback status. Call per frame.</summary>
        public abstract void Update();

        /// <summary>Pauses playback without destroying the voice.</summary>
        public abstract void Pause();

        /// <summary>Begins feeding the backend from the current provider and returns the frames queued.</summary>
        protected abstract long StartStreaming();

        /// <summary>Stops feeding the backend and releases queued buffers.</summary>
        protected abstract void StopStreaming();

        public abstract void Dispose();

        /// <summary>
        /// Records the frames mixed toward the device so <see cref="GetSpectrum"/>
        /// reflects what is actually heard. Called from the streaming path that
        /// produces a block of frames.
        /// </summary>
        protected void TapAnalysis(ReadOnlySpan<float> interleaved, int frames)
        {
            // Channels comes from the provider, so blocks must use the provider's channel layout.
            analysisTap.Write(interleaved, frames, Channels);
        }

        /// <summary>
        /// Spectrum of the audio this voice is currently rendering. The loudness,
        /// peak and bands correspond to the audio under the play head, the same
        /// data for a recorded clip and for live device ouput.
        /// </summary>
        /// <param name="fftSize">Analysis window length in frames, power of two.</param>
        /// <param name="bands">Number of normalized frequency bands to expose.</param>
        public AudioSpectrum GetSpectrum(int fftSize = AudioAnalyzer.DefaultFftSize, int bands = AudioAnalyzer.DefaultBandCount)
        {
            // BufferedFrames is passed as the delay, so the window ends at what is audible now
            // rather than at the newest queued frame.
            int channels = Math.Max(1, Channels);
            return analysisTap.Analyze(SampleRate, channels, fftSize, bands, (int)Math.Min(BufferedFrames, int.MaxValue));
        }

        /// <remarks>
        /// Keeps a ring of the most recently mixed output so the spectrum can be
        /// read from what is actually reaching the device rather than from the
        /// source file alone.
        /// </remarks>
        private sealed class AnalysisTap
        {
            private readonly int maxFrames;
            private float[] buffer;
            private int channels;
            private int frames;

            public AnalysisTap(int maxFrames)
            {
                this.maxFrames = maxFrames;
                buffer = Array.Empty<float>();
                channels = 1;
            }

            public void Reset(int sampleRate, int channelCount)
            {
                channels = Math.Max(1, channelCount);
                // Holds maxFrames full frames, so 8192 stereo frames take 16384 floats. Resetting
                // also clears the history to zeros.
                buffer = new float[maxFrames * channels];
                frames = 0;
            }

            public void Write(ReadOnlySpan<float> interleaved, int frameCount, int sourceChannels)
            {
                // Sizes the buffer on first use when no Reset has run yet.
                if (buffer.Length == 0)
                {
                    Reset(48000, sourceChannels);
                }

                // Blocks in another channel layout are dropped rather than mixing layouts in one
                // ring.
                if (sourceChannels != channels || frameCount <= 0)
                {
                    return;
                }

                int total = frameCount * channels;
                // A block at least as large as the ring replaces it entirely with its newest
                // samples.
                if (total >= buffer.Length)
                {
                    interleaved.Slice(total - buffer.Length, buffer.Length).CopyTo(buffer);
                    frames = maxFrames;
                    return;
                }

                // Shifts the history left and appends at the end, so the newest frame is always
                // last. Analyze relies on this order.
                Array.Copy(buffer, total, buffer, 0, buffer.Length - total);
                interleaved.Slice(0, total).CopyTo(buffer.AsSpan(buffer.Length - total));
                frames = Math.Min(maxFrames, frames + frameCount);
            }

            public AudioSpectrum Analyze(int sampleRate, int channelCount, int fftSize, int bandCount, int delayFrames = 0)
            {
                if (buffer.Length == 0)
                {
                    Reset(sampleRate, channelCount);
                }

                if (!Fft.IsPowerOfTwo(fftSize))
                {
                    fftSize = AudioAnalyzer.DefaultFftSize;
                }

                // Windows longer than the ring shrink to 8192 frames, and AudioAnalyzer.Analyze
                // pads them back to fftSize.
                int window = Math.Min(fftSize, maxFrames);
                // The delay is clamped so the window stays inside the ring. With fftSize 2048 it
                // reaches at most 6144 frames back.
                int delay = Math.Clamp(delayFrames, 0, Math.Max(0, maxFrames - window));
                int end = maxFrames - delay;
                // Unwritten ring positions are zeros, so early in playback the window includes
                // silence.
                int start = end - window;

                return AudioAnalyzer.Analyze(buffer.AsSpan(start * channels, window * channels),
                    channels, sampleRate, fftSize, bandCount);
            }
        }
    }
}
