/*
 * Records a component as plain data: its type's full name, its assembly's name and the string map
 * Serialize.Component builds from it. System.Text.Json uses the empty constructor when reading it
 * back.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DivisionEngine.Serialization;

public class ComponentData
{
    public string TypeName { get; set; }
    public string AssemblyName { get; set; }
    public Dictionary<string, string> Properties { get; set; }

    [JsonConstructor]
    public ComponentData()
    {
        TypeName = string.Empty;
        AssemblyName = string.Empty;
        Properties = new Dictionary<string, string>();
    }

    public ComponentData(IComponent component)
    {
        var type = component.GetType();
        // Falls back to the short name when FullName is null.
        TypeName = type.FullName ?? type.Name;
        AssemblyName = type.Assembly.GetName().Name ?? type.Assembly.FullName;
        Properties = Serialize.Component(component);
    }
}
