using System;
using System.IO;
using System.Text.Json;

namespace DivisionEngine.Settings;

/// <summary>
/// Loads and saves settings as &lt;ID&gt;.json in a Settings folder beside the program.
/// </summary>
public static class SettingsManager
{
    public static string SettingsFolder => Path.Combine(AppContext.BaseDirectory, "Settings");

    /// <summary>
    /// Reads the stored settings, or makes new ones with their defaults when no file exists, then
    /// calls OnLoad.
    /// </summary>
    public static T GetSettings<T>() where T : BaseSettings, new()
    {
        T settings = new T();
        string path = PathOf(settings);
        if (File.Exists(path))
            settings = JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? settings;

        settings.OnLoad();
        return settings;
    }

    /// <summary>Calls OnSave, then writes the settings to their file.</summary>
    public static void SaveSettings(ISettings settings)
    {
        settings.OnSave();
        Directory.CreateDirectory(SettingsFolder);
        File.WriteAllText(PathOf(settings), JsonSerializer.Serialize(settings, settings.GetType()));
    }

    private static string PathOf(ISettings settings) => Path.Combine(SettingsFolder, settings.ID + ".json");
}
