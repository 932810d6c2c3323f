namespace DivisionEngine.Projects.Assets
{
    /// <summary>
    /// Reference from a component to a project asset of type <typeparamref name="T"/>.
    /// </summary>
    public class AssetRef<T>
    {
    }
}
