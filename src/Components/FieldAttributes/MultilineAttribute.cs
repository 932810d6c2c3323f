/*
 * Marker attribute with no data, allowed once on a field.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class MultilineAttribute : Attribute
    {
    }
}
