/*
 * Blurs inputTexture with a Gaussian kernel, one thread per pixel. Execute derives sigma from
 * blurRadius; on the last pass, BlurVertical weights the BlurHorizontal result of each row in a
 * vertical window, so every output pixel gets a full two-dimensional blur. GaussianWeight supplies
 * the tap weights for both directions.
 */
using ComputeSharp;
using static ComputeSharp.Hlsl;

namespace DivisionEngine.Rendering.Effects;

/// <summary>
/// Gaussian blur compute shader.
/// </summary>
[GeneratedComputeShaderDescriptor]
[ThreadGroupSize(DefaultThreadGroupSizes.XY)]
public readonly partial struct BlurShader(
    float width,
    float height,
    float blurRadius,
    int blurPasses,
    ReadWriteTexture2D<Float4> inputTexture,
    ReadWriteTexture2D<Float4> outputTexture,
    ReadWriteTexture2D<Float4> tempTexture) : IComputeShader
{
    private readonly float width = width;
    private readonly float height = height;
    private readonly float blurRadius = blurRadius;
    private readonly int blurPasses = blurPasses;
    private readonly ReadWriteTexture2D<Float4> inputTexture = inputTexture;
    private readonly ReadWriteTexture2D<Float4> outputTexture = outputTexture;
    private readonly ReadWriteTexture2D<Float4> tempTexture = tempTexture;

    public void Execute()
    {
        Int2 pixel = ThreadIds.XY;
        // Threads whose id lies outside the image exit before touching any texture.
        if (pixel.X >= width || pixel.Y >= height)
            return;

        // Sigma for the Gaussian blur, derived from the blur radius
        float sigma = Max(blurRadius * 0.5f, 0.5f);

        // If blurPasses is zero or negative, the loop never runs and this unblurred texel is
        // written to outputTexture.
        Float4 finalColor = inputTexture[pixel];

        for (int pass = 0; pass < blurPasses; pass++)
        {
            // Only the last pass sets finalColor, so with blurPasses of 1 that single pass is the
            // whole blur.
            if (pass == blurPasses - 1)
            {
                // Last pass performs vertical blur
                finalColor = BlurVertical(pixel, sigma);
            }
            else
            {
                tempTexture[pixel] = BlurHorizontal(pixel, sigma);
            }
        }

        outputTexture[pixel] = finalColor;
    }

    private static float GaussianWeight(float x, float sigma)
    {
        float sigma2 = sigma * sigma;
        // The normal density's constant factor cancels when the blur divides by totalWeight, so
        // only the curve's shape matters.
        return (1.0f / Sqrt(2.0f * System.MathF.PI * sigma2)) * Exp(-(x * x) / (2.0f * sigma2));
    }

    private Float4 BlurHorizontal(Int2 pixel, float sigma)
    {
        // The window reaches three sigma each side. For example, blurRadius 4 gives sigma 2,
        // kernelSize 6 and 13 taps, while blurRadius 0 gives sigma 0.5, kernelSize 2 and 5 taps.
        int kernelSize = (int)Ceil(sigma * 3.0f);
        kernelSize = Max(kernelSize, 1);
        
        Float4 result = Float4.Zero;
        float totalWeight = 0.0f;
        
        for (int x = -kernelSize; x <= kernelSize; x++)
        {
            Int2 samplePos = pixel + new Int2(x, 0);
            // Taps off the image are skipped rather than clamped, and the later division by
            // totalWeight rescales the remaining weights to sum to one.
            if (samplePos.X < 0 || samplePos.X >= (int)width || samplePos.Y < 0 || samplePos.Y >= (int)height)
                continue;
                
            float weight = GaussianWeight(x, sigma);
            result += inputTexture[samplePos] * weight;
            totalWeight += weight;
        }
        
        return totalWeight > 0 ? result / totalWeight : inputTexture[pixel];
    }
    
    private Float4 BlurVertical(Int2 pixel, float sigma)
    {
        int kernelSize = (int)Ceil(sigma * 3.0f);
        kernelSize = Max(kernelSize, 1);
        
        Float4 result = Float4.Zero;
        float totalWeight = 0.0f;
        
        for (int y = -kernelSize; y <= kernelSize; y++)
        {
            Int2 samplePos = pixel + new Int2(0, y);
            if (samplePos.X < 0 || samplePos.X >= (int)width || samplePos.Y < 0 || samplePos.Y >= (int)height)
                continue;
                
            // Each tap is the horizontal blur of its row, computed here, since the texels of other
            // threads in this dispatch cannot be read back in sync.
            float weight = GaussianWeight(y, sigma);
            // Each output pixel therefore reads (2·kernelSize+1)² texels, which is 169 for
            // kernelSize 6.
            result += BlurHorizontal(samplePos, sigma) * weight;
            totalWeight += weight;
        }
        
        return totalWeight > 0 ? result / totalWeight : inputTexture[pixel];
    }
}
