/*
 * Declares an internal class with only an empty constructor, holding no state.
 */
namespace DivisionEngine.Rendering
{
    class LowResShader3D
    {
        public LowResShader3D()
        {

        }
    }
}
