/*
 * Component that stores volumetric fog settings: density, a color with alpha, absorption,
 * scattering and anisotropy. Only anisotropy has a range attribute, which limits it to 0 to 1.
 * Clone copies all five fields into a new instance.
 */
using ComputeSharp;
using DivisionEngine.Components.FieldAttributes;

namespace DivisionEngine.Components.SDFs.Effects
{
    public class VolumetricFog : IComponent
    {
        public float density = 0.05f;
        public Float4 color = new Float4(.5f, .6f, .7f, 1);
        public float absorption = 0.1f;
        public float scattering = 0.5f;
        [Range(0f, 1f)]
        public float anisotropy = 0.6f;

        public IComponent Clone()
        {
            return new VolumetricFog() { density = density, color = color, absorption = absorption, scattering = scattering, anisotropy = anisotropy };
        }
    }
}
