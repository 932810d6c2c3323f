// Stand-in for ComputeSharp and its GPU device: textures and buffers held in CPU arrays. As on a
// GPU, a read outside the resource gives the zero value and a write outside it is dropped.
using System;

namespace ComputeSharp;

public abstract class Resource<T>(T[] data) where T : unmanaged
{
    protected readonly T[] data = data;

    /// <summary>Copies the contents back, row by row for a texture.</summary>
    public T[] ToArray() => (T[])data.Clone();

    protected T Read(int index) => (uint)index < (uint)data.Length ? data[index] : default;

    protected void Write(int index, T value)
    {
        if ((uint)index < (uint)data.Length)
        {
            data[index] = value;
        }
    }
}

public sealed class ReadWriteTexture2D<T> : Resource<T> where T : unmanaged
{
    public int Width { get; }
    public int Height { get; }

    internal ReadWriteTexture2D(T[] data, int width, int height) : base(data)
    {
        if (data.Length != width * height)
        {
            throw new ArgumentException("A texture needs width * height values.", nameof(data));
        }

        Width = width;
        Height = height;
    }

    public T this[Int2 xy]
    {
        get => Inside(xy) ? data[xy.Y * Width + xy.X] : default;
        set
        {
            if (Inside(xy))
            {
                data[xy.Y * Width + xy.X] = value;
            }
        }
    }

    private bool Inside(Int2 xy) => (uint)xy.X < (uint)Width && (uint)xy.Y < (uint)Height;
}

public sealed class ReadOnlyBuffer<T> : Resource<T> where T : unmanaged
{
    internal ReadOnlyBuffer(T[] data) : base(data) { }

    public T this[int index] => Read(index);
}

public sealed class ReadWriteBuffer<T> : Resource<T> where T : unmanaged
{
    internal ReadWriteBuffer(T[] data) : base(data) { }

    public T this[int index]
    {
        get => Read(index);
        set => Write(index, value);
    }
}
