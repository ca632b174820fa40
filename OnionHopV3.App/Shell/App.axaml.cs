using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using OnionHopV3.App.ViewModels;
using OnionHopV3.Core.Services;

namespace OnionHopV3.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel(EngineClient.FromEnvironment()) };
        base.OnFrameworkInitializationCompleted();
    }
}
