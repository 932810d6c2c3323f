namespace DivisionEngine
{
    /// <summary>
    /// Data attached to an entity. Clone returns an independent copy with the same field values.
    /// </summary>
    public interface IComponent
    {
        IComponent Clone();
    }
}
