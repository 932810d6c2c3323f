namespace DivisionEngine.Projects.Assets
{
    /// <summary>
    /// A sound file in the project, referenced by AudioSource.clip.
    /// </summary>
    public class AudioAsset
    {
    }
}
