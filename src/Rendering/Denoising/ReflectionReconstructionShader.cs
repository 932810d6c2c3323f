/*
 * Fills in pixels that recorded fewer bounces than minBounceThreshold by averaging nearby pixels
 * that reached it, weighted by distance, depth similarity and normal similarity. Pixels already at
 * the threshold are copied unchanged. The average is blended with the pixel's own color by a
 * confidence that grows with the count of complete neighbors, so sparse neighborhoods change the
 * pixel less.
 */
using ComputeSharp;

namespace DivisionEngine.Rendering.Denoising
{
    [ThreadGroupSize(DefaultThreadGroupSizes.XY)]
    [GeneratedComputeShaderDescriptor]
    public readonly partial struct ReflectionReconstructionShader(
        float width,
        float height,
        float minBounceThreshold,
        float reconstructionRadius,
        ReadWriteTexture2D<Float4> inputTexture,
        ReadWriteTexture2D<Float4> outputTexture,
        ReadWriteTexture2D<int> bounceCountTexture,
        ReadWriteTexture2D<Float4> depthNormals) : IComputeShader
    {
        private readonly float width = width;
        private readonly float height = height;
        private readonly float minBounceThreshold = minBounceThreshold;
        private readonly float reconstructionRadius = reconstructionRadius;
        private readonly ReadWriteTexture2D<Float4> inputTexture = inputTexture;
        private readonly ReadWriteTexture2D<Float4> outputTexture = outputTexture;
        private readonly ReadWriteTexture2D<int> bounceCountTexture = bounceCountTexture;
        private readonly ReadWriteTexture2D<Float4> depthNormals = depthNormals;

        public void Execute()
        {
            Int2 pixel = ThreadIds.XY;

            int centerBounces = bounceCountTexture[pixel];
            Float4 centerColor = inputTexture[pixel];
            Float4 centerDepthNormal = depthNormals[pixel];
            float centerDepth = centerDepthNormal.X;
            Float3 centerNormal = centerDepthNormal.YZW;

            // The int bounce count is compared with a float threshold, so a threshold of 2.5
            // requires 3 bounces.
            bool isComplete = centerBounces >= minBounceThreshold;
            if (isComplete)
            {
                outputTexture[pixel] = centerColor;
                return;
            }

            Float3 colorSum = Float3.Zero;
            float weightSum = 0f;
            int completeSamplesFound = 0;
            // Truncation sets the square window; a radius below 1 leaves only the center, which is
            // skipped, so the pixel keeps its own color.
            int searchRadius = (int)reconstructionRadius;

            for (int dy = -searchRadius; dy <= searchRadius; dy++)
            {
                for (int dx = -searchRadius; dx <= searchRadius; dx++)
                {
                    Int2 samplePixel = pixel + new Int2(dx, dy);

                    if (samplePixel.X < 0 || samplePixel.X >= (int)width || samplePixel.Y < 0 || samplePixel.Y >= (int)height)
                        continue;

                    // The center is incomplete here, so it is kept out of its own reconstruction.
                    if (dx == 0 && dy == 0) continue;

                    int sampleBounces = bounceCountTexture[samplePixel];
                    if (sampleBounces < minBounceThreshold) continue;

                    completeSamplesFound++;

                    Float4 sampleDepthNormal = depthNormals[samplePixel];
                    float spatialDist = Hlsl.Length(new Float2(dx, dy));
                    // Sigma equals reconstructionRadius, so a neighbor at distance r gets weight
                    // exp(-0.5), about 0.61.
                    float spatialWeight = Hlsl.Exp(-spatialDist * spatialDist / (2.0f * reconstructionRadius * reconstructionRadius));

                    float depthDiff = Hlsl.Abs(centerDepth - sampleDepthNormal.X);
                    // The fixed 0.01 divisor is strict: a depth difference of 0.1 already gives
                    // exp(-1), about 0.37.
                    float depthWeight = Hlsl.Exp(-depthDiff * depthDiff / 0.01f);

                    Float3 sampleNormal = sampleDepthNormal.YZW;
                    float normalSim = Hlsl.Max(0.0f, Hlsl.Dot(centerNormal, sampleNormal));
                    float normalWeight = Hlsl.Pow(normalSim, 8.0f);

                    float weight = spatialWeight * depthWeight * normalWeight;

                    colorSum += inputTexture[samplePixel].XYZ * weight;
                    weightSum += weight;
                }
            }

            if (completeSamplesFound > 0 && weightSum > 0f)
            {
                Float3 reconstructedColor = colorSum / weightSum;
                // Confidence reaches 1 at 2r² complete neighbors; with searchRadius 3 the divisor
                // is 18, so 9 complete neighbors blend halfway even though the window holds 48
                // neighbors.
                float confidence = Hlsl.Clamp(completeSamplesFound / (searchRadius * searchRadius * 2.0f), 0.0f, 1.0f);

                Float3 finalColor = Hlsl.Lerp(centerColor.XYZ, reconstructedColor, confidence);
                outputTexture[pixel] = new Float4(finalColor, 1.0f);
            }
            else
            {
                // With no usable neighbor the pixel keeps its input alpha, whereas the
                // reconstructed branch sets alpha to 1.
                outputTexture[pixel] = centerColor;
            }
        }
    }
}
