using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace DivisionEngine.Serialization;

public static class Serialize
{
    /// <summary>
    /// One entry per public instance field, keyed by its name. Values are invariant-culture strings,
    /// and null is stored as an empty string.
    /// </summary>
    public static Dictionary<string, string> Component(IComponent component)
    {
        var properties = new Dictionary<string, string>();
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            properties[field.Name] = Convert.ToString(field.GetValue(component), CultureInfo.InvariantCulture) ?? string.Empty;
        }

        return properties;
    }
}
