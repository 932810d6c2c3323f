/*
 * Tests of component copying and snapshots, and of engine settings persistence. Components with
 * non-default field values are cloned and compared field by field through reflection, and an
 * AudioSource snapshot is round-tripped through System.Text.Json to check how each field is stored
 * as a string. The settings tests go through SettingsManager, which saves EngineSettings to a JSON
 * file in the settings folder. The tests delete that file to start from, or return to, the
 * built-in defaults.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using ComputeSharp;
using DivisionEngine.Audio;
using DivisionEngine.Components.Audio;
using DivisionEngine.Components.Lights;
using DivisionEngine.Components.SDFs.Effects;
using DivisionEngine.Projects.Assets;
using DivisionEngine.Serialization;
using DivisionEngine.Settings;
using Xunit;

namespace DivisionEngine.Tests;

public class ComponentTests
{
    /// <summary>
    /// Each instance sets values that differ from its defaults, so that equal fields after Clone
    /// show the values were copied.
    /// </summary>
    public static TheoryData<IComponent> Components => new TheoryData<IComponent>
    {
        new VolumetricFog { density = 0.2f, color = new Float4(0.1f, 0.2f, 0.3f, 0.4f), absorption = 0.3f, scattering = 0.7f, anisotropy = 0.1f },
        new PointLight { color = new Float4(1f, 0f, 0f, 1f), intensity = 3f, radius = 4f },
        new DirectionalLight { color = new Float4(0f, 1f, 0f, 1f), intensity = 2f },
        new AudioListener { volume = 0.25f },
        new AudioSource { clip = new AssetRef<AudioAsset>(), playOnAwake = false, volume = 0.5f, pitch = 2f, loop = true, mute = true,
                          spatial = false, minDistance = 2f, maxDistance = 9f, rolloff = AudioRolloff.Inverse },
    };

    [Theory]
    [MemberData(nameof(Components))]
    public void CloneIsAnEqualIndependentCopy(IComponent component)
    {
        // Clone must give a new object of the same concrete type.
        IComponent clone = component.Clone();

        Assert.NotSame(component, clone);
        Assert.IsType(component.GetType(), clone);
        // Only public instance fields are compared, with Assert.Equal on each boxed value.
        FieldInfo[] fields = component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        foreach (FieldInfo field in fields)
        {
            Assert.Equal(field.GetValue(component), field.GetValue(clone));
        }

        // Changing the copy leaves the original as it was.
        FieldInfo first = fields[0];
        object? before = first.GetValue(component);
        // Writes 123 into a float field and null into any other. If the clone shared state with
        // the original, the original's value would change.
        first.SetValue(clone, first.FieldType == typeof(float) ? 123f : null);
        Assert.Equal(before, first.GetValue(component));
    }

    [Fact]
    public void SnapshotCarriesEveryFieldThroughJson()
    {
        // The snapshot is serialized and read back, so the asserts check what survives JSON, not
        // just the constructor.
        var source = new AudioSource { volume = 0.25f, loop = true };
        string json = JsonSerializer.Serialize(new ComponentData(source));
        ComponentData data = JsonSerializer.Deserialize<ComponentData>(json)!;

        Assert.Equal(typeof(AudioSource).FullName, data.TypeName);
        Assert.Equal(typeof(AudioSource).Assembly.GetName().Name, data.AssemblyName);
        // AudioSource has ten public fields, and each one gets an entry, including those left at
        // their defaults.
        Assert.Equal(10, data.Properties.Count);
        // Values are stored as text: 0.25 as "0.25", true as "True", the enum by its name, and an
        // empty asset reference as "".
        Assert.Equal("0.25", data.Properties["volume"]);
        Assert.Equal("True", data.Properties["loop"]);
        Assert.Equal("Inverse", data.Properties["rolloff"]);
        Assert.Equal("", data.Properties["clip"]);

        ComponentData fog = new ComponentData(new VolumetricFog());
        // Float4 is printed as <X, Y, Z, W> in invariant culture, so the decimal point does not
        // depend on the machine's locale.
        Assert.Equal("<0.5, 0.6, 0.7, 1>", fog.Properties["color"]);
        Assert.Equal("0.05", fog.Properties["density"]);
    }
}

public class EngineSettingsTests
{
    /// <summary>
    /// The file SettingsManager reads and writes for EngineSettings.
    /// </summary>
    private static readonly string SavedFile = Path.Combine(SettingsManager.SettingsFolder, "EngineSettings.json");

    [Fact]
    public void DefaultsApplyWithoutAFile()
    {
        // File.Delete does nothing when the file is missing, so every run starts from the
        // defaults.
        File.Delete(SavedFile);
        EngineSettings settings = SettingsManager.GetSettings<EngineSettings>();

        Assert.Equal(1920, settings.ResolutionWidth);
        Assert.Equal(1080, settings.ResolutionHeight);
        Assert.False(settings.Fullscreen);
        Assert.True(settings.VSync);
        Assert.Equal(0, settings.MaxFPS);
        Assert.Equal(0.5f, settings.MouseSensitivity);
        Assert.True(settings.AutoRecompileOnScriptChange);
        Assert.True(settings.ReloadWorldOnRecompile);
        // Not among the defaults, so the getter's fallback answers.
        Assert.True(settings.CheckerboardRendering);
        // Instance must return one shared object each time.
        Assert.Same(EngineSettings.Instance, EngineSettings.Instance);
    }

    [Fact]
    public void SavedValuesLoadAgain()
    {
        var settings = new EngineSettings { ResolutionWidth = 1280, Fullscreen = true, MouseSensitivity = 2.5f, CheckerboardRendering = false };
        SettingsManager.SaveSettings(settings);

        EngineSettings loaded = SettingsManager.GetSettings<EngineSettings>();
        Assert.Equal(1280, loaded.ResolutionWidth);
        // The height was not set before saving and still loads as the 1080 default.
        Assert.Equal(1080, loaded.ResolutionHeight);
        Assert.True(loaded.Fullscreen);
        Assert.Equal(2.5f, loaded.MouseSensitivity);
        Assert.False(loaded.CheckerboardRendering);
        File.Delete(SavedFile);
    }

    [Fact]
    public void LoadRaisesATooSmallResolution()
    {
        // 320 by 200 is saved as it is; the raise to 640 by 480 is only checked on load.
        SettingsManager.SaveSettings(new EngineSettings { ResolutionWidth = 320, ResolutionHeight = 200 });

        EngineSettings loaded = SettingsManager.GetSettings<EngineSettings>();
        Assert.Equal(640, loaded.ResolutionWidth);
        Assert.Equal(480, loaded.ResolutionHeight);
        File.Delete(SavedFile);
    }

    [Fact]
    public void MouseSensitivityIsClamped()
    {
        // The setter clamps to [0.01, 20]: 50 becomes 20 and 0 becomes 0.01.
        var settings = new EngineSettings { MouseSensitivity = 50f };
        Assert.Equal(20f, settings.MouseSensitivity);
        settings.MouseSensitivity = 0f;
        Assert.Equal(0.01f, settings.MouseSensitivity);
    }
}
