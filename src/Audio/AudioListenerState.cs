namespace DivisionEngine.Audio
{
    using ComputeSharp;

    /// <summary>
    /// Pose and velocity of the listener handed to the active backend.
    /// </summary>
    public struct AudioListenerState
    {
        /// <summary>
        /// Plain mutable struct. A default value has zero Forward and Up, so start from Default for
        /// a usable pose.
        /// </summary>
        public Float3 Position;
        public Float3 Forward;
        public Float3 Up;
        public Float3 Velocity;

        /// <summary>Listener at the origin looking down -Z with +Y up, at rest.</summary>
        public static AudioListenerState Default => new AudioListenerState
        {
            Position = new Float3(0f, 0f, 0f),
            Forward = new Float3(0f, 0f, -1f),
            Up = new Float3(0f, 1f, 0f),
            Velocity = Float3.Zero
        };
    }
}
