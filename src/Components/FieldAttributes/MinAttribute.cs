/*
 * Field attribute that stores one float lower bound, set in the constructor. AudioSource uses it
 * with 0.01 on both distances.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class MinAttribute : Attribute
    {
        public float Min { get; }

        public MinAttribute(float min)
        {
            Min = min;
        }
    }

}
