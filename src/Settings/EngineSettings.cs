/*
 * Holds engine-wide display, input and recompile options behind one shared instance, fetched
 * lazily from SettingsManager. Each property reads and writes a named entry through the base
 * class's Get and Set, passing Get a fallback value, and is marked JsonIgnore so the property
 * itself is not serialized. InitializeDefaults assigns starting values through those same setters,
 * and OnLoad raises a too-small resolution to a minimum.
 */
using System.Text.Json.Serialization;
using DivisionEngine.MathLib;

namespace DivisionEngine.Settings;

public class EngineSettings() : BaseSettings()
{
    private static EngineSettings? instance;

    [JsonIgnore]
    public static EngineSettings Instance 
    { 
        get 
        {
            // The first access asks SettingsManager for the settings and caches the result, so
            // later accesses return that same object.
            if (instance == null)
                instance = SettingsManager.GetSettings<EngineSettings>();

            return instance;
        }
    }
    
    public override string ID => "EngineSettings";

    protected override void InitializeDefaults()
    {
        ResolutionWidth = 1920;
        ResolutionHeight = 1080;
        Fullscreen = false;
        VSync = true;
        MaxFPS = 0;
        MouseSensitivity = 0.5f;
        AutoRecompileOnScriptChange = true;
        ReloadWorldOnRecompile = true;
    }

    [JsonIgnore]
    public int ResolutionWidth
    {
        get => Get<int>("ResolutionWidth", 1920);
        set => Set("ResolutionWidth", value);
    }

    [JsonIgnore]
    public int ResolutionHeight
    {
        get => Get<int>("ResolutionHeight", 1080);
        set => Set("ResolutionHeight", value);
    }

    [JsonIgnore]
    public bool Fullscreen
    {
        get => Get<bool>("Fullscreen", false);
        set => Set("Fullscreen", value);
    }

    [JsonIgnore]
    public bool VSync
    {
        get => Get<bool>("VSync", true);
        set => Set("VSync", value);
    }

    [JsonIgnore]
    public bool CheckerboardRendering
    {
        get => Get<bool>("CheckerboardRendering", true);
        set => Set("CheckerboardRendering", value);
    }

    [JsonIgnore]
    public int MaxFPS
    {
        get => Get<int>("MaxFPS", 0);
        set => Set("MaxFPS", value);
    }

    [JsonIgnore]
    public float MouseSensitivity
    {
        get => Get<float>("MouseSensitivity", 1.0f);
        // The stored value is clamped to 0.01–20, so setting 50 stores 20 and setting 0 stores
        // 0.01.
        set => Set("MouseSensitivity", math.clamp(value, 0.01f, 20f));
    }

    [JsonIgnore]
    public bool AutoRecompileOnScriptChange
    {
        get => Get<bool>("AutoRecompileOnScriptChange", true);
        set => Set("AutoRecompileOnScriptChange", value);
    }

    [JsonIgnore]
    public bool ReloadWorldOnRecompile
    {
        get => Get<bool>("ReloadWorldOnRecompile", true);
        set => Set("ReloadWorldOnRecompile", value);
    }

    public override void OnLoad()
    {
        // Raises a width below 640 to 640 and a height below 480 to 480, so 320x200 becomes
        // 640x480, while larger values are kept.
        if (ResolutionWidth < 640) ResolutionWidth = 640;
        if (ResolutionHeight < 480) ResolutionHeight = 480;
    }
}
