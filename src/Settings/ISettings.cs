/*
 * Contract for settings objects: an ID, a map of named values, and OnLoad and OnSave hooks that do
 * nothing by default.
 */
using System.Collections.Generic;

namespace DivisionEngine.Settings;

public interface ISettings
{
    public string ID { get; }
    public Dictionary<string, object> Settings { get; }

    public void OnLoad() {}
    public void OnSave() {}
}
