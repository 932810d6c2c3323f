namespace DivisionEngine.Audio
{
    /// <summary>How a spatial voice's gain falls off with distance from the listener.</summary>
    public enum AudioRolloff
    {
        /// <summary>
        /// Gain is MinDistance / distance, with distance clamped to [MinDistance, MaxDistance].
        /// </summary>
        Inverse
    }
}
