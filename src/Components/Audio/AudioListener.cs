namespace DivisionEngine.Components.Audio
{
    using DivisionEngine.Components.FieldAttributes;

    /// <summary>
    /// Marks the entity whose transform acts as the listener for spatial audio.
    /// </summary>
    public class AudioListener : IComponent
    {
        [Range(0f, 1f)]
        [Tooltip("Master volume for this listener")]
        public float volume = 1f;

        /// <summary>
        /// Clone copies volume, the only field, into an independent listener component.
        /// </summary>
        public IComponent Clone()
        {
            return new AudioListener { volume = volume };
        }
    }
}
