namespace DivisionEngine.Audio
{
    /// <summary>Window function applied to samples before the FFT.</summary>
    public enum FftWindow
    {
        /// <summary>Raised cosine, zero at both ends of the window.</summary>
        Hann
    }
}
