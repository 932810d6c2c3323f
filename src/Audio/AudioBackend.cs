namespace DivisionEngine.Audio
{
    using System;

    /// <summary>
    /// Abstraction over an audio device, output, listener and voice creation.
    /// </summary>
    public abstract class AudioBackend : IDisposable
    {
        /// <summary>Friendly name of this backend.</summary>
        public abstract string Name { get; }

        /// <summary>False if the backend could not open any device.</summary>
        public bool IsAvailable { get; protected set; }

        /// <summary>
        /// Returns false when no device opened. AudioEngine then swaps in NullAudioBackend and
        /// initializes that instead.
        /// </summary>
        public abstract bool Initialize();

        public abstract void Shutdown();

        /// <summary>Pumps backend state, call once per frame.</summary>
        public virtual void Update() { }

        /// <summary>Ensures this backend's device or context is current on the calling thread.</summary>
        public virtual void MakeCurrent() { }

        public abstract AudioVoice CreateVoice();

        public abstract void SetMasterGain(float gain);

        /// <summary>
        /// AudioEngine calls MakeCurrent before this, while holding its lock.
        /// </summary>
        public abstract void SetListener(in AudioListenerState state);

        /// <summary>
        /// Dispose forwards to Shutdown, so disposing a backend tears it down.
        /// </summary>
        public virtual void Dispose()
        {
            Shutdown();
        }
    }
}
