/*
 * Behaviour tests for the rendering shaders and the atmosphere math. Each shader is built with its
 * arguments and dispatched with Device.For over every pixel of a small image. The result is copied
 * back with ToArray and checked against hand-made inputs: a single bright pixel, flat gray,
 * gradients, and checkerboard noise. The helpers lay textures out row by row, y * width + x, both
 * when building and when reading, and AtmosphereMathTests calls the math helpers directly with no
 * device.
 */
using System;
using ComputeSharp;
using DivisionEngine.Rendering;
using DivisionEngine.Rendering.Denoising;
using DivisionEngine.Rendering.Effects;
using DivisionEngine.Rendering.ShaderUtilities;
using DivisionEngine.Rendering.Terrain;
using Xunit;

namespace DivisionEngine.Tests;

/// <summary>Each shader dispatched on the stand-in CPU device, as a caller runs it.</summary>
public class ShaderTests
{
    /// <summary>
    /// An odd size gives one centre pixel, (4, 4), with four pixels on every side, so symmetry can
    /// be checked in pairs.
    /// </summary>
    private const int Size = 9;
    private static readonly GraphicsDevice Device = GraphicsDevice.GetDefault();

    private static ReadWriteTexture2D<Float4> Texture(Func<int, int, Float4> pixel, int size = Size)
    {
        Float4[] data = new Float4[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Row-major order, the same y * width + x that At reads back with.
                data[y * size + x] = pixel(x, y);
            }
        }

        return Device.AllocateReadWriteTexture2D(data, size, size);
    }

    private static ReadWriteTexture2D<Float4> Blank(int size = Size) => Texture((_, _) => Float4.Zero, size);

    private static Float4 Gray(float v) => new Float4(v, v, v, 1f);

    /// <summary>
    /// Copies the whole texture for each pixel read, which is fine at these sizes.
    /// </summary>
    private static Float4 At(ReadWriteTexture2D<Float4> texture, int x, int y) => texture.ToArray()[y * texture.Width + x];

    /// <summary>
    /// Size / 2 is 4, so only (4, 4) is white and every other pixel is black.
    /// </summary>
    private static Float4 Impulse(int x, int y) => x == Size / 2 && y == Size / 2 ? Gray(1f) : Gray(0f);

    [Fact]
    public void BlurShaderSpreadsAnImpulseEvenlyAndKeepsFlatImagesFlat()
    {
        ReadWriteTexture2D<Float4> output = Blank();
        Device.For(Size, Size, new BlurShader(Size, Size, 2f, 1, Texture(Impulse), output, Blank()));

        Float4 centre = At(output, 4, 4);
        // The centre keeps part of its brightness and gives the rest to its neighbours.
        Assert.InRange(centre.X, 0.1f, 0.9f);
        for (int d = 1; d <= 3; d++)
        {
            Assert.True(At(output, 4, 4 - d).X > 0f);
            // For each distance d from 1 to 3, up and down match, vertical matches horizontal, and
            // brightness falls as d grows.
            Assert.Equal(At(output, 4, 4 - d).X, At(output, 4, 4 + d).X, 5);
            Assert.Equal(At(output, 4, 4 - d).X, At(output, 4 - d, 4).X, 5);
            Assert.True(At(output, 4, 4 - d).X < At(output, 4, 4 - d + 1).X);
        }

        ReadWriteTexture2D<Float4> flat = Blank();
        // A flat image staying at 0.3 everywhere, borders included, shows the blur weights add up
        // to one at every pixel.
        Device.For(Size, Size, new BlurShader(Size, Size, 4f, 2, Texture((_, _) => Gray(0.3f)), flat, Blank()));
        Assert.All(flat.ToArray(), p => Assert.Equal(0.3f, p.X, 5));
    }

    [Fact]
    public void TwoPassBlurSpreadsAnImpulseEvenlyAndKeepsFlatImagesFlat()
    {
        ReadWriteTexture2D<Float4> temp = Blank();
        ReadWriteTexture2D<Float4> output = Blank();
        // The first pass writes temp and the second reads it, so they have to run in this order.
        Device.For(Size, Size, new TwoPassBlurShader(Size, Size, 2f, 0, Texture(Impulse), temp));
        Device.For(Size, Size, new TwoPassBlurShader(Size, Size, 2f, 1, temp, output));

        float total = 0f;
        foreach (Float4 p in output.ToArray())
        {
            total += p.X;
        }

        // The outputs add up to the impulse's energy of 1, so neither pass gains or loses light.
        Assert.Equal(1f, total, 2);
        for (int d = 1; d <= 3; d++)
        {
            float left = At(output, 4 - d, 4).X;
            Assert.True(left > 0f && left < At(output, 4 - d + 1, 4).X);
            Assert.Equal(left, At(output, 4 + d, 4).X, 5);
            Assert.Equal(left, At(output, 4, 4 - d).X, 5);
            Assert.Equal(left, At(output, 4, 4 + d).X, 5);
            // Opposite diagonals match, which follows when both 1D passes use the same symmetric
            // weights.
            Assert.Equal(At(output, 4 - d, 4 - d).X, At(output, 4 + d, 4 + d).X, 5);
        }

        ReadWriteTexture2D<Float4> flat = Blank();
        // Only the first pass is run here, and a flat image still comes out flat.
        Device.For(Size, Size, new TwoPassBlurShader(Size, Size, 4f, 0, Texture((_, _) => Gray(0.6f)), flat));
        Assert.All(flat.ToArray(), p => Assert.Equal(0.6f, p.X, 5));
    }

    [Fact]
    public void BloomAddsLightAroundBrightPixelsOnly()
    {
        ReadWriteTexture2D<Float4> output = Blank();
        // A single pixel at brightness 4, far above the other arguments' levels, so it blooms.
        Device.For(Size, Size, new BloomShader(Size, Size, 1f, 0.5f, 1f, 2f, 1, Texture((x, y) => Impulse(x, y) * 4f), output, Blank(), Blank()));

        // The pixel gains its own glow, and the pixels beside and below it are lit from nothing.
        Assert.True(At(output, 4, 4).X > 4f);
        // Pixels that were black become lit, and the glow is mirror-symmetric around the impulse.
        Assert.True(At(output, 5, 4).X > 0.05f);
        Assert.True(At(output, 4, 5).X > 0.05f);
        Assert.Equal(At(output, 5, 4).X, At(output, 3, 4).X, 5);
        Assert.Equal(At(output, 4, 5).X, At(output, 4, 3).X, 5);
        // The far corner gets no light at all.
        Assert.Equal(0f, At(output, 0, 8).X);

        ReadWriteTexture2D<Float4> dark = Blank();
        // A dim gradient no brighter than 0.1 * 8 / 9 gets no bloom and is copied exactly.
        Device.For(Size, Size, new BloomShader(Size, Size, 1f, 0.5f, 1f, 2f, 1, Texture((x, y) => Gray(0.1f * x / Size)), dark, Blank(), Blank()));
        for (int x = 0; x < Size; x++)
        {
            Assert.Equal(Gray(0.1f * x / Size), At(dark, x, 2));
        }
    }

    [Fact]
    public void VignetteKeepsTheCentreAndDarkensTheCorners()
    {
        ReadWriteTexture2D<Float4> output = Blank(8);
        // An even 8-by-8 image with alpha 0.5; the output is checked at pixel (4, 4).
        Device.For(8, 8, new VignetteShader(8, 8, 1f, 0.5f, 1f, 1f, Float3.Zero, Texture((_, _) => new Float4(0.8f, 0.6f, 0.4f, 0.5f), 8), output));

        // The centre keeps its colour, and alpha is set to 1.
        Assert.Equal(new Float4(0.8f, 0.6f, 0.4f, 1f), At(output, 4, 4));
        Assert.Equal(0f, At(output, 0, 0).X, 3);
        Assert.True(At(output, 7, 7).X < 0.4f);
        // Darkening grows toward the corner: (2, 2) is dimmer than the centre but brighter than
        // (1, 1).
        Assert.True(At(output, 2, 2).X < 0.8f && At(output, 2, 2).X > At(output, 1, 1).X);
    }

    [Fact]
    public void ChromaticAberrationKeepsTheCentreAndSplitsChannelsTowardTheEdges()
    {
        // Each pixel's gray is (y * 8 + x) / 64, so every sample position gives a different value.
        ReadWriteTexture2D<Float4> input = Texture((x, y) => Gray((y * 8 + x) / 64f), 8);
        ReadWriteTexture2D<Float4> output = Blank(8);
        Device.For(8, 8, new ChromaticAberrationShader(8, 8, 1f, input, output));

        // At (4, 4) the value is (4 * 8 + 4) / 64 = 36 / 64, unchanged because there is no channel
        // shift at the centre.
        Assert.Equal(Gray(36 / 64f), At(output, 4, 4));
        Float4 edge = At(output, 6, 2);
        // Off centre the three channels sample different pixels and so all differ.
        Assert.True(edge.R != edge.G && edge.G != edge.B && edge.R != edge.B);
        // Near the edge a channel's shifted sample falls outside the image and repeats the edge pixel.
        Assert.Equal(56 / 64f, At(output, 0, 7).G);
    }

    [Fact]
    public void ATrousSmoothsRoughReflectionsOnly()
    {
        // Left third has no object, middle third an object without reflection, right third a rough mirror.
        Float4 Noise(int x, int y) => Gray((x + y) % 2 == 0 ? 0.2f : 0.8f);
        ReadWriteTexture2D<Float4> input = Texture(Noise);
        ReadWriteTexture2D<Float4> output = Blank();
        // Columns 0 to 2 get uint.MaxValue, no object. Columns 3 to 5 get object 0, which has no
        // reflection, and columns 6 to 8 get object 1, a reflective object with roughness 0.8.
        UInt2[] ids = new UInt2[Size * Size];
        for (int i = 0; i < ids.Length; i++)
        {
            ids[i] = new UInt2((i % Size) < 3 ? uint.MaxValue : (i % Size) < 6 ? 0u : 1u, 0u);
        }

        SDFObjectDTO[] objects = { new SDFObjectDTO { roughness = 0.8f, hasReflection = 0 }, new SDFObjectDTO { roughness = 0.8f, hasReflection = 1 } };
        // The last buffer is a five-tap kernel, 1/16, 1/4, 3/8, 1/4, 1/16, which sums to 1.
        Device.For(Size, Size, new ATrousDenoiseShader(Size, Size, 1, input, output, Texture((_, _) => new Float4(1f, 0f, 0f, 1f)),
            Device.AllocateReadOnlyBuffer(objects), Device.AllocateReadWriteBuffer(ids), Device.AllocateReadOnlyBuffer(new[] { 1f / 16, 1f / 4, 3f / 8, 1f / 4, 1f / 16 })));

        // Only rows 1 to 7 are checked; the border rows are skipped.
        for (int y = 1; y < Size - 1; y++)
        {
            for (int x = 0; x < 6; x++)
            {
                Assert.Equal(Noise(x, y), At(output, x, y));
            }

            // Filtering column 7 pulls the 0.2 / 0.8 checkerboard toward its mean of 0.5.
            Assert.InRange(At(output, 7, y).X, 0.4f, 0.6f);
        }
    }

    [Fact]
    public void ReconstructionFillsIncompletePixelsFromCompleteNeighbours()
    {
        Float4 red = new Float4(1f, 0f, 0f, 1f), blue = new Float4(0f, 0f, 1f, 1f);
        // Red at the centre and in the top-left 2-by-2 block, blue everywhere else.
        ReadWriteTexture2D<Float4> input = Texture((x, y) => (x == 4 && y == 4) || (x < 2 && y < 2) ? red : blue);
        // Zeroed bounce counts; the loop below sets the complete pixels to 2.
        ReadWriteTexture2D<int> bounces = Device.AllocateReadWriteTexture2D(new int[Size * Size], Size, Size);
        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                // The centre and the top-left corner are incomplete; the corner has no complete neighbour within reach.
                bounces[new Int2(x, y)] = (x == 4 && y == 4) || (x < 2 && y < 2) ? 0 : 2;
            }
        }

        ReadWriteTexture2D<Float4> output = Blank();
        Device.For(Size, Size, new ReflectionReconstructionShader(Size, Size, 1f, 1f, input, output, bounces, Texture((_, _) => new Float4(1f, 0f, 1f, 0f))));

        // The incomplete centre takes the colour of its complete blue neighbours, and complete
        // pixels such as (8, 8) stay as they were.
        Assert.Equal(blue, At(output, 4, 4));
        Assert.Equal(blue, At(output, 8, 8));
        // Every neighbour of (0, 0) within one pixel is inside the red block, so it stays red. (1,
        // 1) touches the complete pixel (2, 2) and turns blue.
        Assert.Equal(red, At(output, 0, 0));
        Assert.Equal(blue, At(output, 1, 1));
    }

    private static float[] Bake(float frequency)
    {
        // One height per cell of a 16-by-16 grid.
        ReadWriteBuffer<float> heights = Device.AllocateReadWriteBuffer(new float[16 * 16]);
        Device.For(16, 16, new TerrainBakeShader(new Int2(16, 16), 10f, 2f, frequency, 4, 2f, 0.5f, 0f, 0f, heights));
        return heights.ToArray();
    }

    [Fact]
    public void TerrainBakeWritesAVaryingRepeatableHeightGrid()
    {
        float[] heights = Bake(0.2f);

        // The same arguments give exactly the same grid, and a different frequency changes it.
        Assert.Equal(heights, Bake(0.2f));
        Assert.NotEqual(heights, Bake(0.3f));
        float min = float.MaxValue, max = float.MinValue;
        foreach (float h in heights)
        {
            min = Math.Min(min, h);
            max = Math.Max(max, h);
        }

        // Noise in [0, 1] makes heights in [(0 - 0.5) * 2, (1 - 0.5) * 2] for height scale 2.
        Assert.InRange(min, -1f, 1f);
        Assert.InRange(max, -1f, 1f);
        // A spread of more than 0.5 shows the grid is not flat.
        Assert.True(max - min > 0.5f);
    }
}

public class AtmosphereMathTests
{
    [Fact]
    public void SphereIntersectionGivesNearAndFarHits()
    {
        // A ray from the origin along +Z meets a sphere of radius 2 centred at z = 10 at 10 - 2 =
        // 8 and 10 + 2 = 12.
        Float2 hit = AtmosphereMath.SphereIntersection(Float3.Zero, new Float3(0f, 0f, 1f), new Float3(0f, 0f, 10f), 2f);
        Assert.Equal(8f, hit.X, 4);
        Assert.Equal(12f, hit.Y, 4);

        // From the sphere's centre the near hit lies behind the ray, at -2.
        Float2 inside = AtmosphereMath.SphereIntersection(Float3.Zero, new Float3(0f, 0f, 1f), Float3.Zero, 2f);
        Assert.Equal(-2f, inside.X, 4);
        // A ray that misses returns (-1, -1).
        Float2 miss = AtmosphereMath.SphereIntersection(Float3.Zero, new Float3(1f, 0f, 0f), new Float3(0f, 0f, 10f), 2f);
        Assert.Equal(-1f, miss.X);
        Assert.Equal(-1f, miss.Y);
    }

    [Fact]
    public void SkyOverheadIsBlueWithTheSunUp()
    {
        Float3 up = new Float3(0f, 1f, 0f);
        Float3 sky = AtmosphereMath.GetAtmosphere(new Float3(0f, 2f, 0f), up, 1e9f, up, Float3.One,
            AtmosphereMath.DEFAULT_PLANET_RADIUS, AtmosphereMath.DEFAULT_ATMOSPHERE_HEIGHT, 1f, 0.76f, 1f, out Float4 transmittance);

        // Looking straight up with the sun overhead, blue exceeds red. Transmittance W is 1 when
        // no ground is hit.
        Assert.True(sky.Z > sky.X && sky.X > 0f);
        Assert.Equal(1f, transmittance.W);

        // Looking down at the ground from above the atmosphere, the planet is hit ahead.
        AtmosphereMath.GetAtmosphere(new Float3(0f, 2f, 0f), new Float3(0f, -1f, 0f), 1e9f, up, Float3.One,
            AtmosphereMath.DEFAULT_PLANET_RADIUS, AtmosphereMath.DEFAULT_ATMOSPHERE_HEIGHT, 1f, 0.76f, 1f, out Float4 ground);
        Assert.Equal(0f, ground.W);
    }

    [Fact]
    public void SunDiscIsOneAtTheSunAndZeroAway()
    {
        Float3 sun = new Float3(0f, 1f, 0f);
        Assert.Equal(1f, AtmosphereMath.GetSunDisc(sun, sun, 1f).X, 4);
        // A view direction at a right angle to the sun gives exactly 0.
        Assert.Equal(0f, AtmosphereMath.GetSunDisc(new Float3(1f, 0f, 0f), sun, 1f).X);
    }
}
