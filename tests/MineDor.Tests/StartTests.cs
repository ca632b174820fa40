/*
 * Headless UI tests that start the app through TestApp and check the first-run path, the home view
 * with no device, how a device state report is parsed and how the light-mode dropdown is selected.
 * The settings file decides whether the first-run dialog or the main window comes up. Deleting it
 * gives the dialog, and saving the loaded settings first makes sure a file exists. xUnit builds a
 * new instance for each test and disposes it, so Dispose stops the app after every test.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MineDor.Enums;
using MineDor.Services;
using MineDor.ViewModels;
using MineDor.Views;

namespace MineDor.Tests;

public sealed class StartTests : IDisposable
{
    public void Dispose() => TestApp.Stop();

    [AvaloniaFact]
    public void FirstStartShowsTheFirstRunDialogAndItsOkOpensTheMainWindow()
    {
        File.Delete(TestApp.SettingsFile);
        var dialog = Assert.IsType<FirstRunDialogView>(TestApp.Start());

        // Takes the first button in the dialog that has a command and runs that command directly.
        // RunJobs then drains the dispatcher, so the settings file and the main window exist
        // before the asserts run.
        TestApp.Find<Button>(dialog, b => b.Command != null).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.True(File.Exists(TestApp.SettingsFile));
        Assert.IsType<MainWindow>(App.GetMainWindow());
    }

    [AvaloniaFact]
    public void WithNoDeviceTheAppStartsToTheHomeViewWaitingForADevice()
    {
        SettingsManager.Save(SettingsManager.Load());
        var window = Assert.IsType<MainWindow>(TestApp.Start());
        var vm = Assert.IsType<MainWindowViewModel>(window.DataContext);

        Assert.Equal("HomeView", vm.ActiveTab);
        Assert.Null(vm.CurrentDevice);
        Assert.True(TestApp.Find<TextBlock>(window, t => t.Text == "Waiting for a device").IsEffectivelyVisible);
        // With no device attached, the tab tagged DeviceControl must stay disabled while the home
        // view shows its waiting text.
        Assert.False(TestApp.Find<TabItem>(window, t => Equals(t.Tag, "DeviceControl")).IsEnabled);

        vm.ActiveTab = "AppSettings";
        Dispatcher.UIThread.RunJobs();
        Assert.True(TestApp.Find<AppSettingsView>(window).IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public void StateReportBytesArriveAsTheEnumsTheViewModelUnboxes()
    {
        var wrapper = new HidDeviceWrapper(new NoHidDevice());
        var changes = new Dictionary<string, object>();
        wrapper.ValueChanged += (_, e) => changes[e.PropertyName] = e.NewValue;
        var report = new byte[257];
        report[0] = 1;
        report[11] = 2;  // sound mode, 1-based
        report[13] = 7;  // light mode
        wrapper.ParseStateBuffer(report);

        // Byte 13 holding 7 comes out as ScreenReact. It shows up both on the property and as the
        // boxed value raised through ValueChanged, which the cast unboxes.
        Assert.Equal(LightMode.ScreenReact, wrapper.LightMode);
        Assert.Equal(LightMode.ScreenReact, (LightMode)changes["LightMode"]);
        Assert.Equal(SoundMode.Music, wrapper.SoundMode);
    }

    static MainWindowViewModel StartedViewModel()
    {
        SettingsManager.Save(SettingsManager.Load());
        return (MainWindowViewModel)TestApp.Start().DataContext!;
    }

    [AvaloniaFact]
    public void SelectingScreenReactSelectsItsDropdownItem()
    {
        var vm = StartedViewModel();
        // The dropdown index is not the enum's byte value: index 5 selects the Screen React item,
        // while the report byte for the same mode is 7.
        vm.SelectedLightModeIndex = 5;
        Assert.Equal("Screen React", vm.SelectedLightModeItem?.Key);
    }
}
