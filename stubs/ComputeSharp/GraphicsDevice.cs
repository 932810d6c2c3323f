// Stand-in for ComputeSharp and its GPU device: a plain CPU dispatcher. It makes resources from
// arrays and runs a shader's Execute once for every thread id of an exact width x height grid.
namespace ComputeSharp;

public sealed class GraphicsDevice
{
    private static readonly GraphicsDevice Default = new();

    private GraphicsDevice() { }

    public static GraphicsDevice GetDefault() => Default;

    /// <summary>A texture over a copy of <paramref name="data"/>, stored row by row.</summary>
    public ReadWriteTexture2D<T> AllocateReadWriteTexture2D<T>(T[] data, int width, int height) where T : unmanaged
        => new((T[])data.Clone(), width, height);

    public ReadOnlyBuffer<T> AllocateReadOnlyBuffer<T>(T[] data) where T : unmanaged => new((T[])data.Clone());

    public ReadWriteBuffer<T> AllocateReadWriteBuffer<T>(T[] data) where T : unmanaged => new((T[])data.Clone());

    /// <summary>Runs the shader for each thread id, row by row, on the calling thread.</summary>
    public void For<T>(int width, int height, in T shader) where T : struct, IComputeShader
    {
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                ThreadIds.XY = new Int2(x, y);
                shader.Execute();
            }
        }
    }
}
