/*
 * Field attribute that stores one header string, set in the constructor and read-only afterwards.
 */
using System;

namespace DivisionEngine.Components.FieldAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class HeaderAttribute : Attribute
    {
        public string Header { get; }

        public HeaderAttribute(string header)
        {
            Header = header;
        }
    }
}
