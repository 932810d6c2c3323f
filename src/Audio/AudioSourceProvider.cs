namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// Produces float PCM frames for a voice. Implementations cover decoded
    /// clips and procedural synthesis.
    /// </summary>
    public abstract class AudioSourceProvider : IDisposable
    {
        /// <summary>Sample rate of the produced audio in Hz.</summary>
        public abstract int SampleRate { get; }

        /// <summary>Interleaved channel count of the produced audio.</summary>
        public abstract int Channels { get; }

        /// <summary>Total length in frames, or -1 when unknown or unbounded.</summary>
        public virtual long FrameCount => -1;

        /// <summary>Current read position in frames.</summary>
        public abstract long Position { get; set; }

        /// <summary>Loops back to the start instead of ending at end of data.</summary>
        public virtual bool Loop { get; set; }

        /// <summary>
        /// Fills up to <paramref name="frameCount"/> frames of interleaved audio
        /// into <paramref name="destination"/> and returns how many frames were
        /// actually produced. A return value smaller than requested signals end
        /// of stream with no looping configured.
        /// </summary>
        public abstract int Read(Span<float> destination, int frameCount);

        /// <summary>Rewinds to the first frame.</summary>
        public virtual void Reset()
        {
            // Goes through the Position setter, so each subclass's clamping applies.
            Position = 0;
        }

        public virtual void Dispose() { }
    }

    /// <summary>
    /// Reads interleaved frames from a decoded <see cref="AudioClip"/> held in
    /// memory. Supports looping back to the start of the clip's loop region.
    /// </summary>
    public sealed class ClipProvider : AudioSourceProvider
    {
        private readonly AudioClip clip;

        private long position;

        public ClipProvider(AudioClip clip)
        {
            this.clip = clip ?? throw new ArgumentNullException(nameof(clip));
        }

        public override int SampleRate => clip.SampleRate;

        public override int Channels => clip.Channels;

        public override long FrameCount => clip.FrameCount;

        public override long Position
        {
            get => position;
            // Clamped to [0, FrameCount]. At FrameCount nothing is left to read unless Loop is on.
            set => position = Math.Clamp(value, 0, clip.FrameCount);
        }

        public override int Read(Span<float> destination, int frameCount)
        {
            // Clamped on every read because LoopStartFrame and LoopEndFrame can be changed on the
            // clip at any time.
            long loopStart = Math.Clamp(clip.LoopStartFrame, 0, clip.FrameCount);
            long loopEnd = Math.Clamp(clip.LoopEndFrame, loopStart, clip.FrameCount);
            // An empty region, such as start 100 and end 100, falls back to playing to the clip
            // end.
            if (loopEnd <= loopStart)
            {
                loopEnd = clip.FrameCount;
            }

            int channels = clip.Channels;
            int produced = 0;

            while (produced < frameCount)
            {
                // Without Loop the read runs to the clip's end. With Loop, a position past loopEnd
                // makes remaining negative, and the read wraps to loopStart.
                long remaining = (Loop ? loopEnd : clip.FrameCount) - position;
                if (remaining <= 0)
                {
                    if (!Loop)
                    {
                        break;
                    }

                    position = loopStart;
                    remaining = loopEnd - loopStart;
                    // Guards an empty region, such as loopStart equal to FrameCount, which would
                    // otherwise loop forever.
                    if (remaining <= 0)
                    {
                        break;
                    }
                }

                // With Loop, never reads past loopEnd. One call may wrap several times when the
                // region is shorter than frameCount.
                int take = (int)Math.Min(frameCount - produced, remaining);
                Span<float> slice = clip.Samples.AsSpan((int)position * channels, take * channels);
                slice.CopyTo(destination.Slice(produced * channels));

                position += take;
                produced += take;
            }

            return produced;
        }
    }

    /// <summary>
    /// Pulls frames from a procedural <see cref="IAudioGenerator"/> and reports
    /// an unbounded length. Used for synthesised sounds with no source file.
    /// </summary>
    public sealed class GeneratorProvider : AudioSourceProvider
    {
        private readonly IAudioGenerator generator;

        private long position;

        public GeneratorProvider(IAudioGenerator generator)
        {
            this.generator = generator ?? throw new ArgumentNullException(nameof(generator));
        }

        public override int SampleRate => generator.SampleRate;

        public override int Channels => generator.Channels;

        /// <summary>
        /// Loop always reads false and writes are dropped, because generators have no end to loop
        /// from.
        /// </summary>
        public override bool Loop { get => false; set { } }

        public override long Position
        {
            get => position;
            set => position = Math.Max(0, value);
        }

        public override int Read(Span<float> destination, int frameCount)
        {
            // destination must hold frameCount * Channels floats. The full count is always
            // returned, so a generator voice never signals end of stream.
            generator.Generate(destination.Slice(0, frameCount * generator.Channels), frameCount);
            position += frameCount;
            return frameCount;
        }
    }
}
