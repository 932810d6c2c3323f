/*
 * Blurs an image on the GPU with a one-dimensional Gaussian kernel, one thread per pixel, reading
 * inputTexture and writing outputTexture. A pass of 0 samples along the row and any other value
 * along the column, so a full blur takes two dispatches, the second reading the first's output.
 * Taps outside the image are skipped.
 */
using System;
using ComputeSharp;

namespace DivisionEngine.Rendering.Effects;

/// <summary>
/// Two-pass separable Gaussian blur shader
/// Applies horizontal blurring in first pass (pass=0), vertical blurring in second pass (pass=1)
/// </summary>
[GeneratedComputeShaderDescriptor]
[ThreadGroupSize(DefaultThreadGroupSizes.XY)]
public readonly partial struct TwoPassBlurShader : IComputeShader
{
    private readonly float width, height, blurRadius;
    private readonly int pass;
    private readonly ReadWriteTexture2D<Float4> inputTexture;
    private readonly ReadWriteTexture2D<Float4> outputTexture;

    public TwoPassBlurShader(float width, float height, float blurRadius, int pass, 
                             ReadWriteTexture2D<Float4> inputTexture, ReadWriteTexture2D<Float4> outputTexture)
    {
        this.width = width;
        this.height = height;
        this.blurRadius = blurRadius;
        this.pass = pass;
        this.inputTexture = inputTexture;
        this.outputTexture = outputTexture;
    }

    private static float GaussianWeight(float x, float sigma)
    {
        var sigma2 = sigma * sigma;
        // The normalizing constant cancels when Execute divides by totalWeight, so only the
        // relative exp falloff matters.
        return 1.0f / Hlsl.Sqrt(2.0f * MathF.PI * sigma2) * Hlsl.Exp(-(x * x) / (2.0f * sigma2));
    }

    public void Execute()
    {
        var pixel = ThreadIds.XY;
        
        if (pixel.X >= width || pixel.Y >= height)
            return;

        // Sigma is half the radius with a floor of 0.5; for blurRadius 4, sigma is 2 and
        // kernelSize is ceil(6)=6, giving 13 taps from -6 to 6.
        var sigma = Hlsl.Max(blurRadius * 0.5f, 0.5f);
        var kernelSize = (int)Hlsl.Ceil(sigma * 3.0f);
        kernelSize = Hlsl.Max(kernelSize, 1); // Ensure at least 1

        var result = Float4.Zero;
        var totalWeight = 0.0f;

        for (int i = -kernelSize; i <= kernelSize; i++)
        {
            Int2 samplePos = pass == 0 
                ? pixel + new Int2(i, 0)  // Horizontal pass
                : pixel + new Int2(0, i); // Vertical pass

            // Boundary check - skip if out of bounds
            if (samplePos.X < 0 || samplePos.X >= (int)width || samplePos.Y < 0 || samplePos.Y >= (int)height)
                continue;

            var weight = GaussianWeight(i, sigma);
            result += inputTexture[samplePos] * weight;
            totalWeight += weight;
        }

        // Dividing by totalWeight renormalizes after skipped edge taps, so borders keep their
        // brightness; with no in-bounds taps the input pixel is copied unchanged.
        outputTexture[pixel] = totalWeight > 0.0f ? result / totalWeight : inputTexture[pixel];
    }
}
