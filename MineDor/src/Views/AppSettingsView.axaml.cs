using System;
using Avalonia.Interactivity;
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using MineDor.Services;
using MineDor.ViewModels;
using Microsoft.Win32;

namespace MineDor.Views;

public partial class AppSettingsView : UserControl
{
    public AppSettingsView(MainWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>Parameterless constructor for the XAML loader; DataContext comes from the parent.</summary>
    public AppSettingsView()
    {
        InitializeComponent();
    }

    private void StartWithWindows_CheckedChanged(object? sender, RoutedEventArgs e)
    {
        // A three-state ToggleSwitch can report null; it is treated as no choice and leaves the
        // Run entry untouched.
        if (!StartWindowsSwitch.IsChecked.HasValue) return;

        bool shouldStart = StartWindowsSwitch.IsChecked.Value;
        // The preference is what the app syncs the Run entry with at its next start.
        App.UserPreferences.StartWithWindows = shouldStart;
        SettingsManager.Save(App.UserPreferences);
        if (!OperatingSystem.IsWindows()) // the Run key's stand-in (stubs/MineDorDesktop)
        {
            if (shouldStart) MineDor.Desktop.RunKey.SetValue("MineDor", $"\"{Environment.ProcessPath}\"");
            else MineDor.Desktop.RunKey.DeleteValue("MineDor");
            return;
        }

        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

        if (shouldStart)
        {
            string? exePath = Environment.ProcessPath;
            
            if (!string.IsNullOrEmpty(exePath))
            {
                // The Run value under the current user holds the executable path, so the app
                // launches at sign-in for this user only.
                key?.SetValue("MineDor", exePath);
            }
        }
        else
        {
            // Deleting with throwOnMissingValue false makes switching off safe to repeat when no
            // entry exists.
            key?.DeleteValue("MineDor", throwOnMissingValue: false);
        }
        
    }

    private async void CloseTraySwitch_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        // CheckChanged also fires when including the initial load after having
        // the control visible, so return when this is triggered
        if (!CloseTraySwitch.IsLoaded) return;
        // IsChecked is assumed non-null here because this switch is two-state and bound to a bool
        // preference.
        bool enable = CloseTraySwitch.IsChecked!.Value;

        // "Turning it off" must be explicitly confirmed. Turning it back on
        // (the default state) doesn't need a prompt.
        if (!enable)
        {
            var dialog = new FAContentDialog
            {
                Title = "Disable Close to Tray?",
                Content = "Turning this off will fully exit the app when the " +
                          "window is closed. ScreenSync lighting requires the " +
                          "app to keep running in the background.",
                PrimaryButtonText = "Yes, disable it",
                CloseButtonText = "Cancel",
                IsPrimaryButtonEnabled = true,
                IsSecondaryButtonEnabled = false,
                DefaultButton = FAContentDialogButton.Primary,
                FullSizeDesired = false,
            };
            
            if (await dialog.ShowAsync() == FAContentDialogResult.None)
            {
                // User canceled/closed the dialog without confirming ->
                // keep the switch on and make no change.
                CloseTraySwitch.IsCheckedChanged -= CloseTraySwitch_OnIsCheckedChanged;
                CloseTraySwitch.IsChecked = true;
                // Handler is detached around the reset so restoring the switch does not re-enter
                // this method and prompt again.
                CloseTraySwitch.IsCheckedChanged += CloseTraySwitch_OnIsCheckedChanged;
                return;
            }
            
            
        }
        
        // Reached only when turning on, or when turning off was confirmed; the preference is set
        // and then saved to disk right away.
        App.UserPreferences.CloseToTray = enable;
        SettingsManager.Save(App.UserPreferences);

    }

    
}
