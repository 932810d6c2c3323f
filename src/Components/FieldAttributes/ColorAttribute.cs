/*
 * Field attribute with one flag, ShowAlpha. It is true unless the bool constructor passes false,
 * as the light components do.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class ColorAttribute : Attribute
    {
        public bool ShowAlpha { get; set; } = true;

        public ColorAttribute()
        {

        }

        public ColorAttribute(bool showAlpha)
        {
            ShowAlpha = showAlpha;
        }
    }

}
