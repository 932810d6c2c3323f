/*
 * Component with a light color, intensity and radius. The color is tagged with ShowAlpha false and
 * the radius defaults to 10. Clone copies all three fields into a new instance.
 */
namespace DivisionEngine.Components.Lights
{
    using ComputeSharp;
    using DivisionEngine.Components.FieldAttributes;
    using DivisionEngine.MathUtilities;
    public class PointLight : IComponent
    {
        [Color(false)]
        public Float4 color = ColorPalette.White;
        public float intensity = 1;
        public float radius = 10f;
        public IComponent Clone()
        {
            return new PointLight() { color = color, intensity = intensity, radius = radius };
        }
    }
}
