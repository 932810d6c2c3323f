namespace DivisionEngine.Audio
{
    using ComputeSharp;
    using Silk.NET.OpenAL;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Output through OpenAL (OpenAL Soft, libopenal.so.1). Voices stream their provider through a
    /// few queued 16-bit buffers.
    /// </summary>
    public sealed unsafe class OpenALBackend : AudioBackend
    {
        private ALContext? alc;
        private AL? al;
        private Device* device;
        private Context* context;

        public override string Name => "OpenAL";

        /// <summary>
        /// Opens the default device and makes a context current on it. Returns false when the
        /// native library is missing or no device opens.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                alc = ALContext.GetApi();
                al = AL.GetApi();
            }
            catch (Exception)
            {
                // The native library is missing.
                return false;
            }

            device = alc.OpenDevice(null);
            if (device == null)
            {
                return false;
            }

            context = alc.CreateContext(device, null);
            if (context == null || !alc.MakeContextCurrent(context))
            {
                Shutdown();
                return false;
            }

            // Inverse rolloff: gain is MinDistance / distance, with distance clamped to [MinDistance, MaxDistance].
            al.DistanceModel(DistanceModel.InverseDistanceClamped);
            IsAvailable = true;
            return true;
        }

        public override void Shutdown()
        {
            if (alc != null && context != null)
            {
                alc.MakeContextCurrent(null);
                alc.DestroyContext(context);
            }

            if (alc != null && device != null)
            {
                alc.CloseDevice(device);
            }

            context = null;
            device = null;
            IsAvailable = false;
        }

        public override void MakeCurrent()
        {
            if (alc != null && context != null)
            {
                alc.MakeContextCurrent(context);
            }
        }

        public override AudioVoice CreateVoice()
        {
            return new OpenALVoice(al!);
        }

        public override void SetMasterGain(float gain)
        {
            al?.SetListenerProperty(ListenerFloat.Gain, gain);
        }

        public override void SetListener(in AudioListenerState state)
        {
            if (al == null)
            {
                return;
            }

            al.SetListenerProperty(ListenerVector3.Position, state.Position.X, state.Position.Y, state.Position.Z);
            al.SetListenerProperty(ListenerVector3.Velocity, state.Velocity.X, state.Velocity.Y, state.Velocity.Z);
            float* orientation = stackalloc float[6]
            {
                state.Forward.X, state.Forward.Y, state.Forward.Z,
                state.Up.X, state.Up.Y, state.Up.Z
            };
            al.SetListenerProperty(ListenerFloatArray.Orientation, orientation);
        }

        private sealed class OpenALVoice : AudioVoice
        {
            /// <summary>
            /// Three buffers of 2048 frames: 6144 queued frames fit the 8192-frame analysis ring,
            /// and last about 0.13 s at 48 kHz between updates.
            /// </summary>
            private const int BufferCount = 3;
            private const int BufferFrames = 2048;

            /// <summary>
            /// AL_SOURCE_SPATIALIZE_SOFT (AL_SOFT_source_spatialize), which Silk.NET does not name.
            /// Without it OpenAL positions and attenuates only mono sources.
            /// </summary>
            private const SourceBoolean SourceSpatialize = (SourceBoolean)0x1214;

            private readonly AL al;
            private readonly Dictionary<uint, int> queuedFrames = new Dictionary<uint, int>();
            private uint source;
            private uint[] buffers = Array.Empty<uint>();
            private bool ended;
            private bool paused;

            public OpenALVoice(AL al)
            {
                this.al = al;
            }

            public override void Update()
            {
                if (source == 0 || paused)
                {
                    return;
                }

                ApplyProperties();

                // Processed buffers have been heard: take them off and refill them with what follows.
                al.GetSourceProperty(source, GetSourceInteger.BuffersProcessed, out int processed);
                for (int i = 0; i < processed; i++)
                {
                    uint buffer = 0;
                    al.SourceUnqueueBuffers(source, 1, &buffer);
                    queuedFrames.Remove(buffer);
                    Queue(buffer);
                }

                if (queuedFrames.Count == 0)
                {
                    StopStreaming();
                    MarkFinished();
                    return;
                }

                al.GetSourceProperty(source, GetSourceInteger.SourceState, out int state);
                // The source stops by itself when it runs out of queued data; this restarts it.
                if (state != (int)SourceState.Playing)
                {
                    al.SourcePlay(source);
                }

                UpdateBufferedFrames();
            }

            public override void Pause()
            {
                if (source != 0)
                {
                    al.SourcePause(source);
                }

                paused = true;
                IsPlaying = false;
            }

            protected override long StartStreaming()
            {
                ended = false;
                paused = false;
                source = al.GenSource();
                buffers = al.GenBuffers(BufferCount);
                long frames = 0;
                foreach (uint buffer in buffers)
                {
                    frames += Queue(buffer);
                }

                if (frames == 0)
                {
                    StopStreaming();
                    return 0;
                }

                ApplyProperties();
                al.SourcePlay(source);
                UpdateBufferedFrames();
                return frames;
            }

            protected override void StopStreaming()
            {
                if (source != 0)
                {
                    al.SourceStop(source);
                    al.DeleteSource(source);
                    al.DeleteBuffers(buffers);
                }

                source = 0;
                buffers = Array.Empty<uint>();
                queuedFrames.Clear();
                BufferedFrames = 0;
            }

            public override void Dispose()
            {
                Stop();
            }

            /// <summary>
            /// Reads the next block from the provider into <paramref name="buffer"/> as 16-bit PCM
            /// and queues it. Returns the frames queued, 0 once the provider has ended.
            /// </summary>
            private int Queue(uint buffer)
            {
                if (ended)
                {
                    return 0;
                }

                int channels = Channels;
                float[] block = new float[BufferFrames * channels];
                int frames = Provider.Read(block, BufferFrames);
                ended = frames < BufferFrames;
                if (frames == 0)
                {
                    return 0;
                }

                TapAnalysis(block.AsSpan(0, frames * channels), frames);
                short[] pcm = new short[frames * channels];
                for (int i = 0; i < pcm.Length; i++)
                {
                    pcm[i] = (short)(Math.Clamp(block[i], -1f, 1f) * short.MaxValue);
                }

                fixed (short* data = pcm)
                {
                    BufferFormat format = channels == 2 ? BufferFormat.Stereo16 : BufferFormat.Mono16;
                    al.BufferData(buffer, format, data, pcm.Length * sizeof(short), SampleRate);
                }

                al.SourceQueueBuffers(source, 1, &buffer);
                queuedFrames[buffer] = frames;
                return frames;
            }

            /// <summary>Frames queued but not yet heard: all queued frames less the play offset.</summary>
            private void UpdateBufferedFrames()
            {
                al.GetSourceProperty(source, GetSourceInteger.SampleOffset, out int offset);
                long queued = 0;
                foreach (int frames in queuedFrames.Values)
                {
                    queued += frames;
                }

                BufferedFrames = Math.Max(0, queued - offset);
            }

            private void ApplyProperties()
            {
                al.SetSourceProperty(source, SourceFloat.Gain, Volume);
                al.SetSourceProperty(source, SourceFloat.Pitch, Pitch);
                // A non-spatial voice sits on the listener: relative to it, at its position.
                al.SetSourceProperty(source, SourceBoolean.SourceRelative, !Spatial);
                al.SetSourceProperty(source, SourceSpatialize, Spatial);
                Float3 position = Spatial ? Position : Float3.Zero;
                al.SetSourceProperty(source, SourceVector3.Position, position.X, position.Y, position.Z);
                al.SetSourceProperty(source, SourceVector3.Velocity, Velocity.X, Velocity.Y, Velocity.Z);
                al.SetSourceProperty(source, SourceFloat.ReferenceDistance, MinDistance);
                al.SetSourceProperty(source, SourceFloat.MaxDistance, MaxDistance);
            }
        }
    }
}
