/*
 * Field attribute that stores one float, Space. It is 10 with the parameterless constructor and
 * the given value otherwise.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class SpaceAttribute : Attribute
    {
        public float Space { get; } = 10f;

        public SpaceAttribute()
        {

        }

        public SpaceAttribute(float space)
        {
            Space = space;
        }
    }
}
