namespace DivisionEngine.Rendering
{
    /// <summary>
    /// Per-object surface data uploaded to the GPU. ATrousDenoiseShader reads an object's entry by
    /// the id in its object id buffer.
    /// </summary>
    public struct SDFObjectDTO
    {
        public float roughness;
        /// <summary>Non-zero when the surface shows reflections.</summary>
        public int hasReflection;
    }
}
