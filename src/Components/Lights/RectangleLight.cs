/*
 * Internal class with no members, base class or IComponent interface.
 */
namespace DivisionEngine.Components.Lights
{
    internal class RectangleLight
    {
    }
}
