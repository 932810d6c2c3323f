/*
 * Field attribute with one flag, Degrees. It is true by default and only the bool constructor can
 * set it to false.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class RotationAttribute : Attribute
    {
        public bool Degrees { get; set; } = true;

        public RotationAttribute()
        {
        }

        public RotationAttribute(bool degrees)
        {
            Degrees = degrees;
        }
    }
}
