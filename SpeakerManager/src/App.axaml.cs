/*
 * The application: loads the theme and resources, keeps the shared settings, main view model and
 * main view, unpacks the shipped model list into the cache folder and opens the main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Newtonsoft.Json;
using SpeakerManager.ViewModels;
using SpeakerManager.Views;

namespace SpeakerManager;

/// <summary>Which optional DSP modules a device shows; saved from the feature settings dialog.</summary>
public class ApplicationSettings
{
    public bool IsHaveInputDEQ { get; set; } = true;
    public bool IsHaveInputPEQ { get; set; } = true;
    public bool IsHaveOutputPEQ { get; set; } = true;
    public bool IsHaveInputCompressor { get; set; } = true;
    public bool IsHaveInputExpander { get; set; } = true;
    public bool IsHaveOutputLimiter { get; set; } = true;
}

public partial class App : Application
{
    private const string ModelConfigurationFile = "ModelConfiguration.json";
    private const string ApplicationSettingsFile = "ApplicationSettings.json";

    public static ApplicationSettings ApplicationSettings { get; private set; } = new ApplicationSettings();

    public static bool IsOem { get; set; }

    public static MainView MainView { get; set; }

    public static MainViewModel MainViewModel { get; set; }

    /// <summary>Cache folder; SPEAKERMANAGER_DATA points it elsewhere.</summary>
    public string TempDataFolder { get; } = Environment.GetEnvironmentVariable("SPEAKERMANAGER_DATA")
        ?? Path.Combine(Path.GetTempPath(), "SpeakerManager");

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        CreateCacheFiles();
        ApplicationSettings = ReadApplicationSettings();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            MainViewModel = new MainViewModel();
            desktop.MainWindow = new MainWindow { DataContext = MainViewModel };
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Unpacks the shipped model list into the cache folder unless it is there.</summary>
    public void CreateCacheFiles()
    {
        Directory.CreateDirectory(TempDataFolder);
        var jsonFile = Path.Combine(TempDataFolder, ModelConfigurationFile);
        if (!File.Exists(jsonFile))
        {
            using var source = AssetLoader.Open(new Uri($"avares://SpeakerManager/Assets/{ModelConfigurationFile}"));
            using var target = File.Create(jsonFile);
            source.CopyTo(target);
        }
    }

    public Stream GetModelConfigurationStream() => File.OpenRead(Path.Combine(TempDataFolder, ModelConfigurationFile));

    /// <summary>Saves the module flags of a device type as the defaults of new devices.</summary>
    public void WriteApplicationSettings(DeviceTypeViewModel deviceTypeViewModel)
    {
        ApplicationSettings = new ApplicationSettings
        {
            IsHaveInputDEQ = deviceTypeViewModel.IsHaveInputDEQ,
            IsHaveInputPEQ = deviceTypeViewModel.IsHaveInputPEQ,
            IsHaveOutputPEQ = deviceTypeViewModel.IsHaveOutputPEQ,
            IsHaveInputCompressor = deviceTypeViewModel.IsHaveInputCompressor,
            IsHaveInputExpander = deviceTypeViewModel.IsHaveInputExpander,
            IsHaveOutputLimiter = deviceTypeViewModel.IsHaveOutputLimiter,
        };
        Directory.CreateDirectory(TempDataFolder);
        File.WriteAllText(Path.Combine(TempDataFolder, ApplicationSettingsFile), JsonConvert.SerializeObject(ApplicationSettings, Formatting.Indented));
    }

    public ApplicationSettings ReadApplicationSettings()
    {
        var file = Path.Combine(TempDataFolder, ApplicationSettingsFile);
        return File.Exists(file)
            ? JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(file)) ?? new ApplicationSettings()
            : new ApplicationSettings();
    }
}
