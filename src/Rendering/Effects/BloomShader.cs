/*
 * Computes a bloom effect per pixel on the GPU. Each thread bright-passes its input texel, blurs
 * that bright pass with a Gaussian whose width grows with the pass count, and adds the blur back
 * onto the original color, scaled by intensity. Execute drives the work, and BlurVertical gathers
 * BlurHorizontal results, which in turn bright-pass input texels as they are read. brightTexture
 * and blurTempTexture receive per-pixel intermediates, and outputTexture gets the final color with
 * the input alpha.
 */
using ComputeSharp;
using DivisionEngine.Rendering.ShaderUtilities;

namespace DivisionEngine.Rendering.Effects;

[GeneratedComputeShaderDescriptor]
[ThreadGroupSize(DefaultThreadGroupSizes.XY)]
public readonly partial struct BloomShader : IComputeShader
{
    private readonly float width;
    private readonly float height;
    private readonly float threshold;
    private readonly float knee;
    private readonly float intensity;
    private readonly float blurRadius;
    private readonly int blurPasses;
    private readonly ReadWriteTexture2D<Float4> inputTexture;
    private readonly ReadWriteTexture2D<Float4> outputTexture;
    private readonly ReadWriteTexture2D<Float4> brightTexture;
    private readonly ReadWriteTexture2D<Float4> blurTempTexture;

    public BloomShader(float width, float height, float threshold, float knee, float intensity, float blurRadius, int blurPasses,
        ReadWriteTexture2D<Float4> inputTexture, ReadWriteTexture2D<Float4> outputTexture, ReadWriteTexture2D<Float4> brightTexture, ReadWriteTexture2D<Float4> blurTempTexture)
    {
        this.width = width;
        this.height = height;
        this.threshold = threshold;
        this.knee = knee;
        this.intensity = intensity;
        this.blurRadius = blurRadius;
        this.blurPasses = blurPasses;
        this.inputTexture = inputTexture;
        this.outputTexture = outputTexture;
        this.brightTexture = brightTexture;
        this.blurTempTexture = blurTempTexture;
    }

    private Float4 BrightPass(Float4 color)
    {
        Float3 rgb = color.RGB;
        float luminance = ShaderMath.Luminance(rgb);

        float knee2 = knee * 2.0f;
        float bright = luminance - threshold;
        bright = Hlsl.Max(bright, 0.0f);
        // Soft knee curve b²/(b + 2·knee) eases bloom in above the threshold; with threshold 1,
        // knee 0.5 and luminance 2, b = 1 gives 1/(1 + 1) = 0.5, and the clamp caps the factor at
        // 1.
        bright = (bright * bright) / (bright + knee2);
        bright = Hlsl.Clamp(bright, 0.0f, 1.0f);

        // The color is scaled rather than replaced, so hue is kept and alpha passes through
        // unchanged.
        return new Float4(rgb * bright, color.W);
    }

    private Float4 BlurHorizontal(Int2 pixel, float sigma)
    {
        // A radius of three sigma covers nearly all of the Gaussian; sigma 1.5 gives ceil(4.5) =
        // 5, so 11 taps, and the floor of 1 keeps at least three taps.
        int kernelSize = (int)Hlsl.Ceil(sigma * 3.0f);
        kernelSize = Hlsl.Max(kernelSize, 1);

        Float4 result = Float4.Zero;
        float totalWeight = 0.0f;

        for (int x = -kernelSize; x <= kernelSize; x++)
        {
            Int2 samplePos = pixel + new Int2(x, 0);
            // Taps outside the image are skipped rather than clamped, and dividing by the summed
            // weight of the kept taps stops edge pixels from darkening; it also cancels the
            // Gaussian's normalizing constant.
            if (samplePos.X < 0 || samplePos.X >= (int)width || samplePos.Y < 0 || samplePos.Y >= (int)height) continue;

            float weight = GaussianWeight(x, sigma);
            // Reads the raw input and bright-passes each tap itself instead of reading
            // brightTexture.
            result += BrightPass(inputTexture[samplePos]) * weight;
            totalWeight += weight;
        }

        return totalWeight > 0.0f ? result / totalWeight : brightTexture[pixel];
    }

    private Float4 BlurVertical(Int2 pixel, float sigma)
    {
        int kernelSize = (int)Hlsl.Ceil(sigma * 3.0f);
        kernelSize = Hlsl.Max(kernelSize, 1);

        Float4 result = Float4.Zero;
        float totalWeight = 0.0f;

        for (int y = -kernelSize; y <= kernelSize; y++)
        {
            Int2 samplePos = pixel + new Int2(0, y);
            if (samplePos.X < 0 || samplePos.X >= (int)width || samplePos.Y < 0 || samplePos.Y >= (int)height) continue;

            float weight = GaussianWeight(y, sigma);
            // Each vertical tap runs a full horizontal blur on its row, so one call costs (2r+1)²
            // input reads; at r = 5 that is 121 per pass.
            result += BlurHorizontal(samplePos, sigma) * weight;
            totalWeight += weight;
        }

        return totalWeight > 0.0f ? result / totalWeight : blurTempTexture[pixel];
    }

    private static float GaussianWeight(float x, float sigma)
    {
        float sigma2 = sigma * sigma;
        return (1.0f / Hlsl.Sqrt(2.0f * System.MathF.PI * sigma2)) * Hlsl.Exp(-(x * x) / (2.0f * sigma2));
    }

    public void Execute()
    {
        Int2 pixel = ThreadIds.XY;
        // Dispatches are rounded up to whole thread groups, so threads past the image edge must do
        // nothing.
        if (pixel.X >= width || pixel.Y >= height) return;

        Float4 originalColor = inputTexture[pixel];

        Float4 brightColor = BrightPass(originalColor);
        brightTexture[pixel] = brightColor;

        // Gaussian Blur. Each thread blurs the bright pass of the input itself, so it reads no texel
        // that another thread writes in this dispatch. Chained passes of sigma add up to one of
        // sigma * sqrt(passes).
        float sigma = Hlsl.Max(blurRadius * 0.5f, 0.5f);
        // With blurPasses zero or less the loop never runs and the unblurred bright pass is what
        // gets added.
        Float4 blurred = brightColor;

        for (int pass = 0; pass < blurPasses; pass++)
        {
            // Each pass recomputes the blur from the input, so only the last pass sets blurred;
            // blurRadius 4 with three passes ends at 2·√3 ≈ 3.46, radius ceil(10.39) = 11.
            float passSigma = sigma * Hlsl.Sqrt(pass + 1);
            blurTempTexture[pixel] = BlurHorizontal(pixel, passSigma);

            blurred = BlurVertical(pixel, passSigma);
            brightTexture[pixel] = blurred;
        }

        // Bloom is additive; only RGB is scaled by intensity, so values can exceed 1.
        Float3 combined = originalColor.RGB + (blurred.RGB * intensity);
        outputTexture[pixel] = new Float4(combined, originalColor.W);
    }
}
