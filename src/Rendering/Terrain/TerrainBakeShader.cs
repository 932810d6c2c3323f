/*
 * Bakes a heightfield into a flat float buffer: each thread handles one pixel of the resolution
 * grid. It maps that pixel to world XZ and samples fractal simplex noise there. It stores the
 * centred, scaled height in row-major order.
 */
using ComputeSharp;
using DivisionEngine.Rendering.ShaderUtilities;

namespace DivisionEngine.Rendering.Terrain
{
    [GeneratedComputeShaderDescriptor]
    [ThreadGroupSize(DefaultThreadGroupSizes.XY)]
    public readonly partial struct TerrainBakeShader : IComputeShader
    {
        private readonly Int2 resolution;
        private readonly float size;
        private readonly float heightScale;
        private readonly float frequency;
        private readonly int octaves;
        private readonly float lacunarity;
        private readonly float persistence;
        private readonly ReadWriteBuffer<float> output;

        public TerrainBakeShader(
            Int2 resolution,
            float size,
            float heightScale,
            float frequency,
            int octaves,
            float lacunarity,
            float persistence,
            float ridgeBlend,
            float ridgeWeight,
            ReadWriteBuffer<float> output)
        {
            this.resolution = resolution;
            this.size = size;
            this.heightScale = heightScale;
            this.frequency = frequency;
            this.octaves = octaves;
            this.lacunarity = lacunarity;
            this.persistence = persistence;
            this.output = output;
        }

        public void Execute()
        {
            var pixel = ThreadIds.XY;

            // Threads beyond the grid are dropped, since the dispatch may be rounded up to whole
            // thread groups.
            if (pixel.X >= resolution.X || pixel.Y >= resolution.Y)
                return;

            // Maps pixel edges to exactly −1 and 1: with resolution 257, pixel 128 gives 128/256·2
            // − 1 = 0.
            Float2 uv = (Float2)pixel / new Float2(resolution.X - 1, resolution.Y - 1) * 2.0f - 1.0f;

            Float2 worldXZ = uv * size;

            float noiseValue = SimplexNoise.FBM2D(worldXZ * frequency, octaves, persistence, lacunarity);

            // Subtracting 0.5 centres the noise on zero before scaling by heightScale.
            float height = (noiseValue - 0.5f) * heightScale;

            // Row-major: one row of resolution.X values per Y.
            int index = pixel.Y * resolution.X + pixel.X;
            output[index] = height;
        }
    }
}
