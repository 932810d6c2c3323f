// Stand-in for ComputeSharp and its GPU device: the HLSL vector types as plain CPU structs,
// with the members and operators that this project's shaders and components use. Float4 prints
// its components in invariant culture, as component snapshots store them.
using System.Globalization;

namespace ComputeSharp;

public struct Float2
{
    public float X, Y;

    public Float2(float x, float y) { X = x; Y = y; }

    public static Float2 operator -(Float2 a, Float2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Float2 operator /(Float2 a, Float2 b) => new(a.X / b.X, a.Y / b.Y);
    public static Float2 operator +(Float2 a, float s) => new(a.X + s, a.Y + s);
    public static Float2 operator -(Float2 a, float s) => new(a.X - s, a.Y - s);
    public static Float2 operator *(Float2 a, float s) => new(a.X * s, a.Y * s);

    public static explicit operator Float2(Int2 v) => new(v.X, v.Y);
}

public struct Float3
{
    public float X, Y, Z;

    public Float3(float x, float y, float z) { X = x; Y = y; Z = z; }

    public static Float3 Zero => default;
    public static Float3 One => new(1f, 1f, 1f);

    public static Float3 operator +(Float3 a, Float3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Float3 operator -(Float3 a, Float3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Float3 operator *(Float3 a, Float3 b) => new(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
    public static Float3 operator *(Float3 a, float s) => new(a.X * s, a.Y * s, a.Z * s);
    public static Float3 operator *(float s, Float3 a) => a * s;
    public static Float3 operator /(Float3 a, float s) => new(a.X / s, a.Y / s, a.Z / s);
    public static Float3 operator -(Float3 a) => new(-a.X, -a.Y, -a.Z);
}

public struct Float4
{
    public float X, Y, Z, W;

    public Float4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

    public Float4(Float3 xyz, float w) : this(xyz.X, xyz.Y, xyz.Z, w) { }

    public static Float4 Zero => default;

    public readonly Float3 XYZ => new(X, Y, Z);
    public readonly Float3 YZW => new(Y, Z, W);
    public readonly Float3 RGB => XYZ;
    public readonly float R => X;
    public readonly float G => Y;
    public readonly float B => Z;

    public static Float4 operator +(Float4 a, Float4 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
    public static Float4 operator *(Float4 a, float s) => new(a.X * s, a.Y * s, a.Z * s, a.W * s);
    public static Float4 operator /(Float4 a, float s) => new(a.X / s, a.Y / s, a.Z / s, a.W / s);

    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"<{X}, {Y}, {Z}, {W}>");
}

public struct Int2
{
    public int X, Y;

    public Int2(int x, int y) { X = x; Y = y; }

    public static Int2 operator +(Int2 a, Int2 b) => new(a.X + b.X, a.Y + b.Y);
}

public struct UInt2
{
    public uint X, Y;

    public UInt2(uint x, uint y) { X = x; Y = y; }
}
