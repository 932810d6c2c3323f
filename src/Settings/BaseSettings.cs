using System.Collections.Generic;
using System.Text.Json;

namespace DivisionEngine.Settings;

public abstract class BaseSettings : ISettings
{
    public abstract string ID { get; }

    /// <summary>
    /// Every value lives here, so the dictionary alone is written to JSON. Read back, its values
    /// arrive as JsonElement until Get converts them.
    /// </summary>
    public Dictionary<string, object> Settings { get; set; } = new Dictionary<string, object>();

    protected BaseSettings()
    {
        InitializeDefaults();
    }

    protected abstract void InitializeDefaults();

    /// <summary>Returns the stored value as T, or fallback when the key is absent.</summary>
    public T Get<T>(string key, T fallback)
    {
        if (!Settings.TryGetValue(key, out object? value))
            return fallback;

        return value is JsonElement element ? element.Deserialize<T>()! : (T)value;
    }

    public void Set(string key, object value)
    {
        Settings[key] = value;
    }

    public virtual void OnLoad() {}
    public virtual void OnSave() {}
}
