using ComputeSharp;
using static ComputeSharp.Hlsl;

namespace DivisionEngine.Rendering.Effects;

/// <summary>
/// Chromatic aberration effect shader.
/// </summary>
[GeneratedComputeShaderDescriptor]
[ThreadGroupSize(DefaultThreadGroupSizes.XY)]
public readonly partial struct ChromaticAberrationShader(
    float width,
    float height,
    float intensity,
    ReadWriteTexture2D<Float4> inputTexture,
    ReadWriteTexture2D<Float4> outputTexture) : IComputeShader
{
    private readonly float width = width;
    private readonly float height = height;
    private readonly float intensity = intensity;
    private readonly ReadWriteTexture2D<Float4> inputTexture = inputTexture;
    private readonly ReadWriteTexture2D<Float4> outputTexture = outputTexture;

    public void Execute()
    {
        Int2 pixel = ThreadIds.XY;
        Float2 uv = new Float2(pixel.X / width, pixel.Y / height);
        
        // Create aberration offsets
        Float2 center = new Float2(0.5f, 0.5f);
        // Distance is 0 at the centre and about 0.707 at a corner, so the channel shifts grow
        // toward the edges.
        float distance = Hlsl.Distance(center, uv);
        
        // RGB channel offsets based on distance from center
        Float2 rUV = uv - new Float2(-0.5f, 0.5f) * distance * intensity;
        Float2 gUV = uv - new Float2(0.7f, -0.6f) * distance * intensity;
        Float2 bUV = uv - new Float2(-0.3f, 0.4f) * distance * intensity;
        
        // Sample each channel at its offset
        float r = inputTexture[new Int2((int)Clamp(rUV.X * width, 0, width - 1), (int)Clamp(rUV.Y * height, 0, height - 1))].R;
        // The shifted uv becomes a pixel index by truncation, with no filtering between pixels, and
        // is clamped to the image, so a shift past the border repeats the edge pixel.
        float g = inputTexture[new Int2((int)Clamp(gUV.X * width, 0, width - 1), (int)Clamp(gUV.Y * height, 0, height - 1))].G;
        float b = inputTexture[new Int2((int)Clamp(bUV.X * width, 0, width - 1), (int)Clamp(bUV.Y * height, 0, height - 1))].B;
        
        // Alpha is set to 1, so the input alpha is not carried over.
        outputTexture[pixel] = new Float4(r, g, b, 1.0f);
    }
}
