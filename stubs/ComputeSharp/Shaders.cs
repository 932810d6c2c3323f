// Stand-in for ComputeSharp and its GPU device: the shader interface, its attributes and the
// thread ids that the CPU dispatcher in GraphicsDevice sets for each thread.
using System;

namespace ComputeSharp
{
    public interface IComputeShader
    {
        void Execute();
    }

    public static class ThreadIds
    {
        [ThreadStatic]
        private static Int2 xy;

        /// <summary>The id of the thread running Execute, one per cell of the dispatched grid.</summary>
        public static Int2 XY { get => xy; internal set => xy = value; }
    }

    public enum DefaultThreadGroupSizes
    {
        XY
    }

    /// <summary>On a GPU this sets the thread group's shape; the CPU dispatcher runs one thread at a time.</summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class ThreadGroupSizeAttribute : Attribute
    {
        public ThreadGroupSizeAttribute(DefaultThreadGroupSizes size)
        {
        }
    }

    /// <summary>On a GPU this has a generator write the shader's descriptor; the CPU needs none.</summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class GeneratedComputeShaderDescriptorAttribute : Attribute
    {
    }
}
