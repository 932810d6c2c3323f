/*
 * Field attribute that stores a float Min and Max pair. AudioSource uses it as 0 to 1 on volume
 * and 0.1 to 3 on pitch.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class RangeAttribute : Attribute
    {
        public float Min { get; }
        public float Max { get; }

        public RangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }

}
