// Stand-in for ComputeSharp and its GPU device: the HLSL intrinsics this project calls,
// computed on the CPU.
using System;

namespace ComputeSharp;

public static class Hlsl
{
    public static float Abs(float x) => MathF.Abs(x);
    public static Float2 Abs(Float2 v) => new(MathF.Abs(v.X), MathF.Abs(v.Y));
    public static float Ceil(float x) => MathF.Ceiling(x);
    public static float Floor(float x) => MathF.Floor(x);
    /// <summary>
    /// Given NaN, this Clamp and Saturate return NaN, because MathF.Min and Max propagate it;
    /// HLSL's min and max return the other operand, so saturate(NaN) gives 0.
    /// </summary>
    public static float Clamp(float x, float min, float max) => MathF.Min(MathF.Max(x, min), max);
    public static float Saturate(float x) => Clamp(x, 0f, 1f);
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Sqrt(float x) => MathF.Sqrt(x);
    public static float Pow(float x, float y) => MathF.Pow(x, y);
    public static float Exp(float x) => MathF.Exp(x);
    public static Float3 Exp(Float3 v) => new(MathF.Exp(v.X), MathF.Exp(v.Y), MathF.Exp(v.Z));
    public static float Sin(float x) => MathF.Sin(x);
    public static float Cos(float x) => MathF.Cos(x);
    public static float Dot(Float2 a, Float2 b) => a.X * b.X + a.Y * b.Y;
    public static float Dot(Float3 a, Float3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static float Length(Float2 v) => MathF.Sqrt(Dot(v, v));
    public static float Distance(Float2 a, Float2 b) => Length(a - b);
    public static float Lerp(float a, float b, float t) => a + (b - a) * t;
    public static Float3 Lerp(Float3 a, Float3 b, float t) => a + (b - a) * t;

    public static float SmoothStep(float min, float max, float x)
    {
        float t = Saturate((x - min) / (max - min));
        return t * t * (3f - 2f * t);
    }
}
