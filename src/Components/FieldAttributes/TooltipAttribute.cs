/*
 * Field attribute that stores one tooltip string, given in the constructor and read-only
 * afterwards.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class TooltipAttribute : Attribute
    {
        public string Tooltip { get; }

        public TooltipAttribute(string tooltip)
        {
            Tooltip = tooltip;
        }
    }

}
