/*
 * Field attribute that stores one float upper bound, set in the constructor. It is not inherited
 * and is allowed once per field.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class MaxAttribute : Attribute
    {
        public float Max { get; }

        public MaxAttribute(float max)
        {
            Max = max;
        }
    }
}
