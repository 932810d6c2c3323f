/*
 * Runs one pass of an edge-aware 5x5 filter whose taps lie stepSize pixels apart. It blurs only
 * pixels of reflective objects with roughness of at least 0.05 and copies all other pixels
 * unchanged. Each tap is weighted by a separable kernel, a depth Gaussian and a power of normal
 * similarity, and the weighted average is written with alpha 1.
 */
using ComputeSharp;

namespace DivisionEngine.Rendering.Denoising
{
    [ThreadGroupSize(DefaultThreadGroupSizes.XY)]
    [GeneratedComputeShaderDescriptor]
    public readonly partial struct ATrousDenoiseShader(
        float width,
        float height,
        int stepSize,
        ReadWriteTexture2D<Float4> inputTexture,
        ReadWriteTexture2D<Float4> outputTexture,
        ReadWriteTexture2D<Float4> depthNormals,
        ReadOnlyBuffer<SDFObjectDTO> sdfObjects,
        ReadWriteBuffer<UInt2> objectIdBuffer,
        ReadOnlyBuffer<float> kernelBuffer) : IComputeShader
    {
        private readonly float width = width;
        private readonly float height = height;
        private readonly int stepSize = stepSize;
        private readonly ReadWriteTexture2D<Float4> inputTexture = inputTexture;
        private readonly ReadWriteTexture2D<Float4> outputTexture = outputTexture;
        private readonly ReadWriteTexture2D<Float4> depthNormals = depthNormals;
        private readonly ReadOnlyBuffer<SDFObjectDTO> sdfObjects = sdfObjects;
        private readonly ReadWriteBuffer<UInt2> objectIdBuffer = objectIdBuffer;
        private readonly ReadOnlyBuffer<float> kernelBuffer = kernelBuffer;

        public void Execute()
        {
            Int2 pixel = ThreadIds.XY;
            // The id buffer is row-major with a stride of width; casting the unsigned X to int
            // turns ids above int.MaxValue negative, so they take the pass-through branch.
            int id = (int)objectIdBuffer[pixel.X + pixel.Y * (int)width].X;

            if (id < 0)
            {
                outputTexture[pixel] = inputTexture[pixel];
                return;
            }

            float roughness = sdfObjects[id].roughness;
            // Near-mirror surfaces below roughness 0.05 stay sharp, which also caps the 32 /
            // roughness exponent below at 640.
            if (sdfObjects[id].hasReflection == 0 || roughness < 0.05f)
            {
                outputTexture[pixel] = inputTexture[pixel];
                return;
            }

            Float4 centerColor = inputTexture[pixel];
            Float4 centerDepthNormal = depthNormals[pixel];
            float centerDepth = centerDepthNormal.X;
            Float3 centerNormal = centerDepthNormal.YZW;

            Float3 sumColor = Float3.Zero;
            float sumWeight = 0f;
            const float h = 0.1f;

            // The grid includes the center tap, which is always in bounds.
            for (int yy = -2; yy <= 2; yy++)
            {
                for (int xx = -2; xx <= 2; xx++)
                {
                    Int2 offset = new Int2(xx * stepSize, yy * stepSize);
                    Int2 samplePixel = pixel + offset;

                    if (samplePixel.X >= 0 && samplePixel.X < (int)width && samplePixel.Y >= 0 && samplePixel.Y < (int)height)
                    {
                        Float4 sampleDepthNormal = depthNormals[samplePixel];
                        float depthDiff = Hlsl.Abs(centerDepth - sampleDepthNormal.X);
                        float normalSim = Hlsl.Max(0.0f, Hlsl.Dot(centerNormal, sampleDepthNormal.YZW));

                        // kernelBuffer needs at least five weights, indexed 0..4 by offsets -2..2;
                        // their product makes the kernel separable.
                        float spatialWeight = kernelBuffer[xx + 2] * kernelBuffer[yy + 2];
                        // With h = 0.1 the divisor is 0.02, so a depth difference of 0.1 gives
                        // exp(-0.5), about 0.61.
                        float depthWeight = Hlsl.Exp(-depthDiff * depthDiff / (2.0f * h * h));
                        // Smoother surfaces get a sharper normal falloff: roughness 0.5 gives
                        // exponent 64, roughness 1 gives 32.
                        float normalWeight = Hlsl.Pow(normalSim, 32.0f / roughness);

                        float weight = spatialWeight * depthWeight * normalWeight;

                        sumColor += inputTexture[samplePixel].XYZ * weight;
                        sumWeight += weight;
                    }
                }
            }

            // Falls back to the unfiltered color when every weight is zero, avoiding a divide by
            // zero.
            Float3 finalColor = sumWeight > 0f ? sumColor / sumWeight : centerColor.XYZ;
            outputTexture[pixel] = new Float4(finalColor, 1f);
        }
    }
}
