namespace DivisionEngine.Audio
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Silent fallback used when no device opens. Its voices consume their source at the
    /// real-time rate, so Time, Loop, Finished and GetSpectrum behave as with a device.
    /// </summary>
    public sealed class NullAudioBackend : AudioBackend
    {
        public override string Name => "Null";

        /// <summary>Nothing opens, so IsAvailable stays false and this returns false.</summary>
        public override bool Initialize()
        {
            return IsAvailable;
        }

        public override void Shutdown() { }

        public override AudioVoice CreateVoice()
        {
            return new NullVoice();
        }

        public override void SetMasterGain(float gain) { }

        public override void SetListener(in AudioListenerState state) { }

        private sealed class NullVoice : AudioVoice
        {
            /// <summary>Frames kept read ahead of the clock, like a device's queued buffers.</summary>
            private const int LeadFrames = 2048;

            private readonly Stopwatch clock = new Stopwatch();
            private double pendingFrames;
            private bool ended;

            public override void Update()
            {
                if (IsFinished || !clock.IsRunning)
                {
                    return;
                }

                // Time elapsed since the last Update, times sample rate and pitch, is what was heard.
                pendingFrames += clock.Elapsed.TotalSeconds * SampleRate * Pitch;
                clock.Restart();
                long heard = Math.Min((long)pendingFrames, BufferedFrames);
                pendingFrames -= (long)pendingFrames;
                BufferedFrames -= heard;

                Fill();
                if (ended && BufferedFrames == 0)
                {
                    MarkFinished();
                }
            }

            public override void Pause()
            {
                clock.Stop();
                IsPlaying = false;
            }

            protected override long StartStreaming()
            {
                ended = false;
                pendingFrames = 0;
                BufferedFrames = 0;
                clock.Restart();
                return Fill();
            }

            protected override void StopStreaming()
            {
                clock.Reset();
                BufferedFrames = 0;
            }

            public override void Dispose()
            {
                Stop();
            }

            /// <summary>Reads from the provider until LeadFrames are buffered or it ends.</summary>
            private long Fill()
            {
                int wanted = LeadFrames - (int)BufferedFrames;
                if (ended || wanted <= 0)
                {
                    return 0;
                }

                float[] block = new float[wanted * Channels];
                int read = Provider.Read(block, wanted);
                ended = read < wanted;
                TapAnalysis(block.AsSpan(0, read * Channels), read);
                BufferedFrames += read;
                return read;
            }
        }
    }
}
