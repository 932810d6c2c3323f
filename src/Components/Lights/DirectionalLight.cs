/*
 * Component with a light color and an intensity. The color defaults to white, and its Color(false)
 * attribute sets ShowAlpha to false. Clone copies both fields.
 */
namespace DivisionEngine.Components.Lights
{
    using ComputeSharp;
    using DivisionEngine.Components.FieldAttributes;
    using DivisionEngine.MathUtilities;
    public class DirectionalLight : IComponent
    {
        [Color(false)]
        public Float4 color = ColorPalette.White;
        public float intensity = 1;
        public IComponent Clone()
        {
            return new DirectionalLight() { color = color, intensity = intensity };
        }
    }
}
