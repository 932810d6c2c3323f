namespace DivisionEngine.Audio
{
    using ComputeSharp;
    using DivisionEngine;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Process wide audio facade. Owns the active <see cref="AudioBackend"/> and
    /// the set of live voices, drives per-frame updates and exposes all playback
    /// entry points. Call <see cref="Update"/> once per frame.
    /// </summary>
    public static class AudioEngine
    {
        /// <summary>
        /// One lock guards voices, backend, initialized and masterVolume. CreateVoice calls
        /// Initialize while holding it, which relies on Lock letting the same thread enter again.
        /// </summary>
        private static readonly Lock gate = new Lock();
        private static readonly List<AudioVoice> voices = new List<AudioVoice>();

        /// <summary>
        /// Starts as NullAudioBackend so MasterVolume and BackendName work before Initialize.
        /// </summary>
        private static AudioBackend backend = new NullAudioBackend();
        private static bool initialized;
        private static float masterVolume = 1f;

        /// <summary>True after a successful <see cref="Initialize"/> call.</summary>
        public static bool IsInitialized
        {
            get { using (Lock.Scope _ = gate.EnterScope()) { return initialized; } }
        }

        /// <summary>True when the active backend actually opened an output device.</summary>
        public static bool IsAvailable
        {
            get { using (Lock.Scope _ = gate.EnterScope()) { return initialized && backend.IsAvailable; } }
        }

        /// <summary>Friendly name of the active backend.</summary>
        public static string BackendName
        {
            get { using (Lock.Scope _ = gate.EnterScope()) { return backend.Name; } }
        }

        /// <summary>Number of voices currently tracked by the engine.</summary>
        public static int ActiveVoiceCount
        {
            get { using (Lock.Scope _ = gate.EnterScope()) { return voices.Count; } }
        }

        /// <summary>Global output gain applied before the device, clamped to [0, 1].</summary>
        public static float MasterVolume
        {
            get { using (Lock.Scope _ = gate.EnterScope()) { return masterVolume; } }
            set
            {
                using (Lock.Scope _ = gate.EnterScope())
                {
                    masterVolume = Math.Clamp(value, 0f, 1f);
                    // MakeCurrent precedes every backend call so the device context is current on
                    // this thread.
                    backend.MakeCurrent();
                    backend.SetMasterGain(masterVolume);
                }
            }
        }

        /// <summary>
        /// Starts the audio engine. Tries the platform OpenAL backend first and
        /// falls back to a silent backend so the engine still runs in headless or
        /// editor contexts. Safe to call more than once.
        /// </summary>
        public static bool Initialize(bool useNullBackend = false)
        {
            using (Lock.Scope _ = gate.EnterScope())
            {
                // A repeated call keeps the existing backend and only reports its availability.
                if (initialized)
                {
                    return backend.IsAvailable;
                }

                AudioBackend candidate = useNullBackend ? new NullAudioBackend() : new OpenALBackend();
                if (!candidate.Initialize())
                {
                    // Warns only when a real device was requested.
                    if (!useNullBackend)
                    {
                        Debug.Warning("Audio: no device available, falling back to silent backend.");
                    }

                    candidate = new NullAudioBackend();
                    // The result is ignored. The engine always ends up initialized, even when
                    // IsAvailable stays false.
                    candidate.Initialize();
                }

                backend = candidate;
                // Reapplies a volume that was set before Initialize to the new backend.
                backend.SetMasterGain(masterVolume);
                initialized = true;
                Debug.Info("Audio: engine ready using '" + backend.Name + "' backend.");
                return backend.IsAvailable;
            }
        }

        /// <summary>Stops all voices and tears the backend down.</summary>
        public static void Shutdown()
        {
            using (Lock.Scope _ = gate.EnterScope())
            {
                // Voices are disposed before the backend shuts down, so they release their backend
                // objects while it still exists.
                foreach (AudioVoice voice in voices)
                {
                    voice.Dispose();
                }

                voices.Clear();
                backend.Shutdown();
                // Replaced with a silent backend so getters and MasterVolume still work after
                // shutdown.
                backend = new NullAudioBackend();
                initialized = false;
            }
        }

        /// <summary>
        /// Drives streaming voices and finished voice cleanup. Call once per
        /// frame from the main thread.
        /// </summary>
        public static void Update()
        {
            using (Lock.Scope _ = gate.EnterScope())
            {
                if (!initialized)
                {
                    return;
                }

                backend.MakeCurrent();
                // Iterates backwards so RemoveAt does not skip the following voice.
                for (int i = voices.Count - 1; i >= 0; i--)
                {
                    AudioVoice voice = voices[i];
                    try
                    {
                        voice.Update();
                    }
                    catch (Exception ex)
                    {
                        // A throwing voice is stopped, which sets IsFinished. The check below then
                        // removes it in this same pass, and the other voices still update.
                        Debug.Error("Audio: voice update failed, stopping voice.", ex);
                        voice.Stop();
                    }

                    // Once removed, the engine keeps no reference to the voice.
                    if (voice.IsFinished)
                    {
                        voices.RemoveAt(i);
                    }
                }

                backend.Update();
            }
        }

        /// <summary>Pushes listener pose and velocity to the backend.</summary>
        public static void SetListener(in AudioListenerState state)
        {
            using (Lock.Scope _ = gate.EnterScope())
            {
                if (!initialized)
                {
                    return;
                }

                backend.MakeCurrent();
                backend.SetListener(in state);
            }
        }

        /// <summary>Creates a raw, empty voice owned by the engine.</summary>
        public static AudioVoice CreateVoice()
        {
            using (Lock.Scope _ = gate.EnterScope())
            {
                if (!initialized)
                {
                    // Creating a voice initializes the engine on demand, so Play works without an
                    // explicit Initialize.
                    Initialize();
                }

                backend.MakeCurrent();
                AudioVoice voice = backend.CreateVoice();
                // Every voice is tracked until it finishes or StopAll or Shutdown runs.
                voices.Add(voice);
                return voice;
            }
        }

        /// <summary>Plays a loaded clip as a non-spatial, head-owned sound.</summary>
        public static AudioVoice Play(AudioClip clip, float volume = 1f, float pitch = 1f, bool loop = false)
        {
            // Only CreateVoice takes the lock. The settings below and Play run outside it on the
            // returned voice.
            AudioVoice voice = CreateVoice();
            voice.Spatial = false;
            voice.Volume = volume;
            voice.Pitch = pitch;
            voice.Loop = loop;
            // Settings come before Play because Play copies Loop into the provider when it starts.
            voice.Play(new ClipProvider(clip));
            return voice;
        }

        /// <summary>Plays a loaded clip at a world position, attenuated by distance.</summary>
        public static AudioVoice PlayAt(AudioClip clip, Float3 position, float volume = 1f, float pitch = 1f, bool loop = false,
                                        float minDistance = 1f, float maxDistance = 50f, AudioRolloff rolloff = AudioRolloff.Inverse)
        {
            AudioVoice voice = CreateVoice();
            voice.Spatial = true;
            voice.Position = position;
            voice.Volume = volume;
            voice.Pitch = pitch;
            voice.Loop = loop;
            voice.MinDistance = minDistance;
            voice.MaxDistance = maxDistance;
            voice.Rolloff = rolloff;
            voice.Play(new ClipProvider(clip));
            return voice;
        }

        /// <summary>Plays a procedural generator as a non-spatial, head-owned sound.</summary>
        public static AudioVoice PlayGenerator(IAudioGenerator generator, float volume = 1f, float pitch = 1f)
        {
            // Loop is not set here. GeneratorProvider ignores it and never reaches an end.
            AudioVoice voice = CreateVoice();
            voice.Spatial = false;
            voice.Volume = volume;
            voice.Pitch = pitch;
            voice.Play(new GeneratorProvider(generator));
            return voice;
        }

        /// <summary>Plays a procedural generator at a world position, attenuated by distance.</summary>
        public static AudioVoice PlayGeneratorAt(IAudioGenerator generator, Float3 position, float volume = 1f, float pitch = 1f,
                                                 float minDistance = 1f, float maxDistance = 50f)
        {
            // Rolloff stays at the voice default, Inverse.
            AudioVoice voice = CreateVoice();
            voice.Spatial = true;
            voice.Position = position;
            voice.Volume = volume;
            voice.Pitch = pitch;
            voice.MinDistance = minDistance;
            voice.MaxDistance = maxDistance;
            voice.Play(new GeneratorProvider(generator));
            return voice;
        }

        /// <summary>Stops every voice without shutting the backend down.</summary>
        public static void StopAll()
        {
            using (Lock.Scope _ = gate.EnterScope())
            {
                // Voices are disposed and dropped as in Shutdown, but the backend stays up.
                foreach (AudioVoice voice in voices)
                {
                    voice.Dispose();
                }

                voices.Clear();
            }
        }
    }
}
