/*
 * Component that stores the settings for playing one clip from an entity: which clip, volume,
 * pitch, looping, mute, and the distance settings used when spatial is on. Its fields only hold
 * values, and the field attributes give their ranges, headers and tooltips. Clone copies each
 * field into a new instance.
 */
namespace DivisionEngine.Components.Audio
{
    using DivisionEngine.Audio;
    using DivisionEngine.Components.FieldAttributes;
    using DivisionEngine.Projects.Assets;

    /// <summary>
    /// Plays an audio clip from the entity's transform. When <see cref="spatial"/>
    /// is set the source is attenuated and panned by its distance and direction
    /// from the active <see cref="AudioListener"/>.
    /// </summary>
    public class AudioSource : IComponent
    {
        [Header("Clip")]
        [Tooltip("Audio clip to play (WAV or OGG)")]
        public AssetRef<AudioAsset> clip;

        [Header("Playback")]
        [Tooltip("Play automatically when the world starts")]
        public bool playOnAwake = true;

        [Range(0f, 1f)]
        [Tooltip("Volume of this source")]
        public float volume = 1f;

        [Range(0.1f, 3f)]
        [Tooltip("Playback speed, also shifts pitch")]
        public float pitch = 1f;

        [Tooltip("Loop the clip when it reaches the end")]
        public bool loop = false;

        [Tooltip("Silence this source without stopping it")]
        public bool mute = false;

        [Header("3D")]
        [Tooltip("Attenuate with distance and pan in world space")]
        public bool spatial = true;

        /// <summary>
        /// The 1 default matches AudioVoice.MinDistance and the PlayAt default, and Min keeps it at
        /// 0.01 or above.
        /// </summary>
        [Min(0.01f)]
        [Tooltip("Distance at which the source is at full volume")]
        public float minDistance = 1f;

        /// <summary>
        /// The 50 default matches AudioVoice.MaxDistance and the PlayAt default.
        /// </summary>
        [Min(0.01f)]
        [Tooltip("Distance at which attenuation stops")]
        public float maxDistance = 50f;

        /// <summary>
        /// Inverse is also the default rolloff of AudioVoice and AudioEngine.PlayAt.
        /// </summary>
        [Tooltip("Distance attenuation curve")]
        public AudioRolloff rolloff = AudioRolloff.Inverse;

        public IComponent Clone()
        {
            // Copies all ten fields one by one. A field added to this class must also be added
            // here, or clones get its default value.
            return new AudioSource
            {
                clip = clip,
                playOnAwake = playOnAwake,
                volume = volume,
                pitch = pitch,
                loop = loop,
                mute = mute,
                spatial = spatial,
                minDistance = minDistance,
                maxDistance = maxDistance,
                rolloff = rolloff
            };
        }
    }
}
