namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// Procedural sound source handed to AudioEngine.PlayGenerator. It never ends.
    /// </summary>
    public interface IAudioGenerator
    {
        int SampleRate { get; }

        int Channels { get; }

        /// <summary>Writes <paramref name="frameCount"/> interleaved frames into <paramref name="destination"/>.</summary>
        void Generate(Span<float> destination, int frameCount);
    }
}
