using ComputeSharp;

namespace DivisionEngine.Rendering.Effects;

[GeneratedComputeShaderDescriptor]
[ThreadGroupSize(DefaultThreadGroupSizes.XY)]
public readonly partial struct VignetteShader(float width, float height, 
                                              float vignetteIntensity, float vignetteSmoothness, 
                                              float vignetteRoundness, float vignetteRadius,
                                              Float3 vignetteColor,
                                              ReadWriteTexture2D<Float4> inputTexture, 
                                              ReadWriteTexture2D<Float4> outputTexture) : IComputeShader
{
    private readonly float width = width, height = height;
    private readonly float vignetteIntensity = vignetteIntensity;
    private readonly float vignetteSmoothness = vignetteSmoothness;
    private readonly float vignetteRoundness = vignetteRoundness;
    private readonly float vignetteRadius = vignetteRadius;
    private readonly Float3 vignetteColor = vignetteColor;
    private readonly ReadWriteTexture2D<Float4> inputTexture = inputTexture;
    private readonly ReadWriteTexture2D<Float4> outputTexture = outputTexture;

    public void Execute()
    {
        var pixel = ThreadIds.XY;
        
        if (pixel.X >= width || pixel.Y >= height)
            return;
        
        // Convert to normalized coordinates (0 to 1)
        var uv = new Float2(pixel.X / width, pixel.Y / height);
        
        // Calculate distance from center (0.5, 0.5)
        var center = new Float2(0.5f, 0.5f);
        var distVec = uv - center;
        float distance;
        
        // Convert roundness (0-1) to power/exponent for distance calculation
        // Roundness 0.0 = square corners (Chebyshev/max distance)
        // Roundness 0.5 = pow 5
        // Roundness 1.0 = circular edges (Euclidean/L2 distance, pow 2)
        
        if (vignetteRoundness >= 0.999f)
        {
            // True circular (Euclidean distance)
            distance = Hlsl.Length(distVec);
        }
        else if (vignetteRoundness <= 0.001f)
        {
            // True square (Chebyshev/max distance)
            distance = Hlsl.Max(Hlsl.Abs(distVec.X), Hlsl.Abs(distVec.Y));
        }
        else
        {
            // Interpolate between square and circular using power function
            var power = Hlsl.Lerp(8.0f, 2.0f, vignetteRoundness);
            var absDist = Hlsl.Abs(distVec);
            // Power runs from 8 near roundness 0 to 2 near roundness 1, so roundness 0.5 gives
            // power 5.
            distance = Hlsl.Pow(Hlsl.Pow(absDist.X, power) + Hlsl.Pow(absDist.Y, power), 1.0f / power);
        }
        
        // Calculate vignette based on distance function (roundness, radius, smoothness)
        // Normalize by the distance from center to corner, so radius 1.0 reaches the corners
        var maxDistance = 0.7071f; // Distance from center to corner (sqrt(0.5^2 + 0.5^2))
        
        // Scale distance by radius: smaller radius reaches full vignette closer to center
        var scaledDistance = distance / (vignetteRadius * maxDistance);
        
        // Apply smoothness: maps 0..1 to a falloff exponent of 1..4
        var smoothness = Hlsl.Lerp(1.0f, 4.0f, vignetteSmoothness);
        
        // Calculate vignette factor (1.0 in center, fades at edges)
        var vignetteFactor = 1.0f - Hlsl.Pow(Hlsl.Saturate(scaledDistance), smoothness);
        
        // Apply intensity: 0.0 = no vignette (factor stays at 1.0), 1.0 = full vignette
        vignetteFactor = Hlsl.Lerp(1.0f, vignetteFactor, vignetteIntensity);
        
        // Clamp to valid range
        vignetteFactor = Hlsl.Clamp(vignetteFactor, 0.0f, 1.0f);
        
        // Read input color (ignore alpha for color mixing)
        var inputColor = inputTexture[pixel];
        var color = inputColor.XYZ;
        
        // Apply standard vignette darkening
        var darkenedColor = color * vignetteFactor;
        
        // Blend the tinted color into the darkened edges
        // This applies the tint to the edges based on how dark they are, with 50% strength
        var finalColor = Hlsl.Lerp(darkenedColor, color * vignetteColor, (1.0f - vignetteFactor) * 0.5f);
        
        // Input alpha is discarded, so the output is always opaque.
        outputTexture[pixel] = new Float4(finalColor, 1.0f);
    }
}
