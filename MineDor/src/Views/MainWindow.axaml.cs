/*
 * Event handlers for the main window turn user actions on its controls into calls on the
 * MainWindowViewModel held in DataContext. The actions include combo box picks, toggle switches,
 * sliders, taps, color pickers and file pickers. Most handlers first return early unless the
 * control is loaded and the DataContext is that view model, then start a view-model command,
 * usually without awaiting it. Some toggles also require the pointer to be over the control, so
 * that changes the view model makes to them are not sent back as commands. Two fields, a click
 * count and a last-click time, are shared between logo presses to open a password dialog that
 * turns on developer mode and saves preferences.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using FluentAvalonia.UI.Controls;
using MineDor.Controls;
using MineDor.Services;
using MineDor.ViewModels;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Windowing;
using MineDor.Models;

namespace MineDor.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Sends the Key of the chosen KeyValuePair&lt;string, int&gt; item to the sound-mode command.
    /// If the item is not that type, the nullable cast gives null and the command receives a null
    /// key.
    /// </summary>
    private void SoundMode_Selected(object? sender, SelectionChangedEventArgs e)
    {
        // Selection events from a combo box that is not yet loaded stop here, so only selections
        // made once it is in the visual tree reach the command.
        if (sender is not ComboBox comboBox || !comboBox.IsLoaded)
        {
            return;
        }

        // Ensure the DataContext is available
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // Check if there are selected items
        if (e.AddedItems.Count <= 0)
            return;

        // Extract the selected item from the event args
        var selectedItem = e.AddedItems[0] as KeyValuePair<string, int>?;

        // Call the command and pass the Key as the parameter
        viewModel.SetSoundModeCommand.ExecuteAsync(selectedItem?.Key);
    }

    /// <summary>
    /// Reacts to a new EQ preset pick by starting SetEQPresetCommand with a null parameter. The
    /// added item is not passed on to the command.
    /// </summary>
    private void EqPreset_Selected(object? sender, SelectionChangedEventArgs e)
    {
        if (!(sender as FAComboBox)!.IsLoaded)
        {
            return;
        }

        // Ensure the DataContext is available
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // Check if there are selected items
        if (e.AddedItems.Count <= 0)
            return;

        var selectedItem = e.AddedItems[0]; // Object
        viewModel.SetEQPresetCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Runs when a drag ends, not on every value change, so one band adjustment produces one preset
    /// update. It maps the slider name to a zero-based band: for example "Band4Slider" gives 3, and
    /// any other name or a non-SolraliaSlider sender leaves -1. The band is recorded, a preset
    /// match is tried, custom PEQ values are saved and the preset command is awaited, all while the
    /// updating flag is set.
    /// </summary>
    private async void EqSlider_DragCompleted(object? sender, UserDragCompletedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // Determine which slider was dragged
        // Set the last changed band based on the slider name (Band1Slider = 0, Band2Slider = 1, etc.)
        int bandIndex = -1;
        if (sender is SolraliaSlider slider && slider.Name != null)
        {
            var name = slider.Name;
            if (name.Equals("Band1Slider")) bandIndex = 0;
            else if (name.Equals("Band2Slider")) bandIndex = 1;
            else if (name.Equals("Band3Slider")) bandIndex = 2;
            else if (name.Equals("Band4Slider")) bandIndex = 3;
            else if (name.Equals("Band5Slider")) bandIndex = 4;
            else if (name.Equals("Band6Slider")) bandIndex = 5;
        }

        // The band index is recorded before matching so that TryMatchPreset and
        // SaveCustomPeqValues can see which band moved; -1 is passed through unchanged.
        viewModel.SetLastChangedBand(bandIndex);

        // Set the updating flag to prevent command from triggering during matching
        viewModel.SetUpdatingFromSliderAdjustment(true);
        // The finally block clears the updating flag even if matching, saving or the command
        // throws, so the flag cannot stay set for later selection events.
        try
        {
            // Instead of just setting preset to "Custom", try to match a preset
            viewModel.TryMatchPreset();

            // Save the new custom PEQ values immediately after any slider adjustment
            viewModel.SaveCustomPeqValues();

            // The command is awaited, unlike in most other handlers here, so the flag is cleared
            // only after it has finished.
            await viewModel.SetEQPresetCommand.ExecuteAsync(null);
        }
        finally
        {
            viewModel.SetUpdatingFromSliderAdjustment(false);
        }
    }

    /// <summary>
    /// Shows a fixed help dialog about equalizer presets when the help icon is tapped.
    /// </summary>
    private async void Equalizer_Help_Tapped(object? sender, TappedEventArgs e)
    {
        await MineDor.Services.DialogService.ShowOkBox("Equalizer",
            "Choose from professionally tuned EQ presets to enhance your experience in any game or media. For a neutral sound profile, select the Flat setting. Your selection will be remembered automatically.");
    }

    private void LightsOff_Changed(object? sender, RoutedEventArgs e)
    {
        var toggleSwitch = sender as ToggleSwitch;
        // An indeterminate (null) toggle state is ignored, because only true or false can be
        // passed on as the lights-off value.
        if (toggleSwitch == null || toggleSwitch.IsChecked == null)
        {
            return;
        }

        // Prevent this from firing on page load when programmatic changes update the ToggleSwitch
        if (!toggleSwitch.IsPointerOver)
        {
            return;
        }

        bool isChecked = toggleSwitch.IsChecked!.Value;

        var viewModel = DataContext as MainWindowViewModel;
        // The command is started but not awaited, so the handler returns at once and any exception
        // stays in the returned task.
        viewModel.SetLightsOffCommand.ExecuteAsync(isChecked);
    }

    /// <summary>
    /// Fixed help dialog for sound modes; no view-model state is read or changed.
    /// </summary>
    private async void SoundMode_InfoClicked(object? sender, TappedEventArgs e)
    {
        await MineDor.Services.DialogService.ShowOkBox("Sound Mode",
            "Choose a sound mode that best fits your content. Each mode adjusts the audio curve to enhance your experience. The graph below shows an approximate shape of the audio profile for the selected mode.");
    }

    /// <summary>
    /// Fixed help dialog explaining that Windows controls lighting while Dynamic Lighting is on.
    /// </summary>
    private async void DynamicLighting_InfoClicked(object? sender, TappedEventArgs e)
    {
        await MineDor.Services.DialogService.ShowOkBox("Dynamic Lighting",
            "When Dynamic Lighting is enabled, the lighting is controlled by Windows. To access the other light modes, disable Dynamic Lighting in your Windows Settings.");
    }

    /// <summary>
    /// Fixed help dialog describing the Default, Performance and Quality screen-react performance
    /// modes.
    /// </summary>
    private async void ScreenReactPerf_InfoClicked(object? sender, TappedEventArgs e)
    {
        await MineDor.Services.DialogService.ShowOkBox("Screen React Performance Modes",
            "Default: Good mix of capture quality and system performance. \n\nPerformance: Lighter on system resources with lower quality captures and lower update rate\n\nQuality: Heavier on system resources with high quality captures and high update rate");
    }

    /// <summary>
    /// Gated only on IsLoaded, not on IsPointerOver as in the lights-off handler, so any change
    /// after loading, including one made by code, reaches the night-mode command.
    /// </summary>
    private void NightMode_Changed(object? sender, RoutedEventArgs e)
    {
        var toggleSwitch = sender as ToggleSwitch;
        if (!toggleSwitch.IsLoaded)
        {
            return;
        }

        if (toggleSwitch == null || toggleSwitch.IsChecked == null)
        {
            return;
        }

        bool isChecked = toggleSwitch.IsChecked!.Value;

        var viewModel = DataContext as MainWindowViewModel;
        viewModel.SetNightModeCommand.ExecuteAsync(isChecked);
    }

    private void TabHeader_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
    }

    /// <summary>
    /// Opens the developer dialog after seven quick presses on the logo. A gap of more than 800 ms
    /// resets the count, so presses at 0, 500, 1000, 1500, 2000, 2500 and 3000 ms reach 7 on the
    /// last one. A 900 ms pause after the third press would restart the count at 1.
    /// </summary>
    private async void OnLogoPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Track the timing of clicks
        var now = DateTime.Now;
        // The gap is measured against the previous press before _lastClickTime is overwritten.
        if ((now - _lastClickTime).TotalMilliseconds > 800)
        {
            _clickCount = 0;
        }

        _clickCount++;
        _lastClickTime = now;

        // If 7 clicks have been made within the time frame
        if (_clickCount >= 7)
        {
            // The count is reset before the dialog is awaited, so presses made while it is open
            // start a new sequence.
            _clickCount = 0;

            string? result = await ShowDeveloperDialogAsync();

            // Check if the correct password is entered
            if (result == SecretPassword)
            {
                // A matching password sets DeveloperMode on the shared preferences and saves them
                // before the confirmation dialog is shown, so the setting persists even if that
                // dialog is dismissed.
                App.UserPreferences.DeveloperMode = true;
                SettingsManager.Save(App.UserPreferences);

                var dialogContent = new FAContentDialog
                {
                    Title = "Developer Mode",
                    Content = "Developer mode has been enabled.",
                    PrimaryButtonText = "OK"
                };

                await dialogContent.ShowAsync(this);
            }
            else if (!string.IsNullOrWhiteSpace(result))
            {
                // Display an "Access Denied" message if the password is incorrect
                var dialogContent = new FAContentDialog
                {
                    Title = "Access Denied",
                    Content = "Incorrect password.",
                    PrimaryButtonText = "OK"
                };

                // Reached only for non-blank input that does not match. A cancelled dialog returns
                // null and a blank entry is whitespace, so neither shows this message.
                await dialogContent.ShowAsync(this);
            }
        }
    }

    /// <summary>
    /// Builds a content dialog holding a masked TextBox and shows it over this window. It returns
    /// the typed text only when Unlock (the primary button) closes the dialog; Cancel or any other
    /// result returns null.
    /// </summary>
    private async Task<string?> ShowDeveloperDialogAsync()
    {
        var inputBox = new TextBox
        {
            Watermark = "Enter password",
            PasswordChar = '●'
        };

        var dialogContent = new FAContentDialog
        {
            Title = "Developer Access",
            Content = inputBox,
            PrimaryButtonText = "Unlock",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary
        };

        var result = await dialogContent.ShowAsync(this);

        return result == FAContentDialogResult.Primary ? inputBox.Text : null;
    }

    /// <summary>
    /// Like the night-mode handler, this checks only IsLoaded and a non-null state before passing
    /// the checked value to the auto-standby command.
    /// </summary>
    private void AutoStandbyToggle_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        var toggleSwitch = sender as ToggleSwitch;
        if (!toggleSwitch.IsLoaded)
        {
            return;
        }


        if (toggleSwitch == null || toggleSwitch.IsChecked == null)
        {
            return;
        }

        bool isChecked = toggleSwitch.IsChecked!.Value;

        var viewModel = DataContext as MainWindowViewModel;
        viewModel.SetAutoStandbyModeCommand.ExecuteAsync(isChecked);
    }

    /// <summary>
    /// Passes the int Value of the chosen pair to the standby-timer command, where the sound-mode
    /// handler passes the Key. The direct cast requires the item to be a KeyValuePair&lt;string,
    /// int&gt;.
    /// </summary>
    private void AutoStandbyTime_Selected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox comboBox || !comboBox.IsLoaded)
        {
            return;
        }

        // Ensure the DataContext is available
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // Check if there are selected items
        if (e.AddedItems.Count <= 0)
            return;

        // Extract the selected item from the event args
        var selectedItem = (KeyValuePair<string, int>)e.AddedItems[0]!;

        // Call the command and pass the Value as the parameter
        viewModel.SetAutoStandbyTimerCommand.ExecuteAsync(selectedItem.Value);
    }

    /// <summary>
    /// Fires on every value change, so a drag sends a stream of sub-level commands rather than one
    /// at the end. Each new value is logged with its old value and type, then passed on as a
    /// double.
    /// </summary>
    private async void SubwooferSlider_OnValueChanged(object? sender,
        RangeBaseValueChangedEventArgs e)
    {
        if (!(sender as Slider)!.IsLoaded)
        {
            return;
        }

        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        App.LoggingService.LogInfo(
            $"SubwooferSlider_OnValueChanged: Old value {e.OldValue}, New value {e.NewValue} (type: {e.NewValue.GetType()})");

        // Pass the value directly (no conversion needed)
        viewModel.SetSubLevelCommand.ExecuteAsync(e.NewValue);
    }

    /// <summary>
    /// Writes the slider value straight into the sampler's _smoothingFactor field without a
    /// command. The sampler picks the value up the next time it reads that field.
    /// </summary>
    private async void SmoothnessSlider_OnValueChanged(object? sender,
        RangeBaseValueChangedEventArgs e)
    {
        if (!(sender as Slider)!.IsLoaded)
        {
            return;
        }

        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // Without a ScreenSamplerService there is nothing to update, so the value is dropped.
        if (viewModel.ScreenSamplerService == null)
        {
            return;
        }

        // Convert to double explicitly before passing.
        double newValue = (double)e.NewValue;

        // Update the direct field.
        viewModel.ScreenSamplerService._smoothingFactor = newValue;

        App.LoggingService.LogInfo(
            $"SmoothnessSlider_OnValueChanged: Old value {e.OldValue}, New value {newValue} (type: {newValue.GetType()})");
    }

    /// <summary>
    /// Same pattern as smoothness: the value goes directly into the sampler's _vibrancy field and
    /// is then logged.
    /// </summary>
    private async void VibrancySlider_OnValueChanged(object? sender,
        RangeBaseValueChangedEventArgs e)
    {
        if (!(sender as Slider)!.IsLoaded)
        {
            return;
        }

        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        if (viewModel.ScreenSamplerService == null)
        {
            return;
        }

        // Convert the new value to double.
        double newValue = (double)e.NewValue;

        // Update the direct field.
        viewModel.ScreenSamplerService._vibrancy = newValue;

        App.LoggingService.LogInfo(
            $"VibrancySlider_OnValueChanged: Old value {e.OldValue}, New value {newValue} (type: {newValue.GetType()})");
    }

    /// <summary>
    /// Reads the named AutoUpdateToggle control instead of the sender. The loaded and pointer-over
    /// checks keep changes made by code from toggling automatic updates.
    /// </summary>
    private async void AutoUpdateToggle_Changed(object? sender, RoutedEventArgs e)
    {
        if (!AutoUpdateToggle.IsLoaded)
        {
            return;
        }

        // Prevent this from firing on page load when programmatic changes update the ToggleSwitch
        if (!AutoUpdateToggle.IsPointerOver)
        {
            return;
        }

        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // IsChecked is read with .Value, which requires the switch to have a definite true or
        // false state at this point.
        bool isChecked = AutoUpdateToggle.IsChecked.Value;

        viewModel.ToggleAutoProductUpdateCommand.ExecuteAsync(isChecked);
    }

    /// <summary>
    /// Same gating as the auto-update toggle, for the UI tone setting; the checked state is passed
    /// to UIToneToggleCommand.
    /// </summary>
    private async void UIToneToggle_Changed(object? sender, RoutedEventArgs e)
    {
        if (!UIToneToggle.IsLoaded)
        {
            return;
        }

        // Prevent this from firing on page load when programmatic changes update the ToggleSwitch
        if (!UIToneToggle.IsPointerOver)
        {
            return;
        }

        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        bool isChecked = UIToneToggle.IsChecked.Value;

        viewModel.UIToneToggleCommand.ExecuteAsync(isChecked);
    }

    /// <summary>
    /// Clearing the picker gives a null NewTime, which is ignored. A chosen time is passed through
    /// the synchronous Execute rather than ExecuteAsync.
    /// </summary>
    private void TimePicker_OnSelectedTimeChanged(object? sender,
        TimePickerSelectedValueChangedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        if (e.NewTime.HasValue)
        {
            TimeSpan selectedTime = e.NewTime.Value;

            viewModel.SetAutoProductUpdateTimeCommand.Execute(selectedTime);
        }
    }

    /// <summary>
    /// Lets the user pick a .bin or .mva file and hands its local path to the firmware update
    /// command. A cancelled picker returns an empty list, which shows a prompt and stops.
    /// Exceptions raised by the awaited command are shown in an error dialog instead of escaping
    /// the async void handler.
    /// </summary>
    private async void ManualFirmwareUpdate_Click(object? sender, RoutedEventArgs e)
    {
        // File picker is only for firmware files
        var fileTypes = new[]
        {
            new FilePickerFileType("Firmware Files")
            {
                Patterns = new[] { "*.bin", "*.mva" }
            }
        };

        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select a Firmware file",
            FileTypeFilter = fileTypes
        });

        if (files.Count == 0)
        {
            await App.DialogService.ShowOkBox("No File Selected", "Please select a firmware file to update.");
            return;
        }

        // Access the first selected file
        var selectedFile = files[0];
        if (selectedFile == null)
        {
            await App.DialogService.ShowOkBox("No File Selected", "Please select a firmware file to update.");
            return;
        }

        // Next we need to kick off the firmware update workflow in the viewmodel
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        try
        {
            // The storage item's Path is a Uri; LocalPath turns it into a file-system path string
            // for the command.
            string filePath = selectedFile.Path.LocalPath;

            // Call the update command (which will execute the update logic in the view model)
            await viewModel.ManualFirmwareUpdateCommand.ExecuteAsync(filePath);
        }
        catch (Exception ex)
        {
            await App.DialogService.ShowOkBox("Firmware Update Error",
                $"An error occurred while updating firmware: {ex.Message}");
        }
    }

    /// <summary>
    /// Ignores the colors in the event args and builds a new color from ColorSlider's hue with
    /// alpha, saturation and value all at 1. For example, a hue of 120 gives pure green (0, 255,
    /// 0).
    /// </summary>
    private void PrimaryColor_Changed(object? sender, ColorChangedEventArgs e)
    {
        HsvColor customHsv = new HsvColor(1, ColorSlider.HsvColor.H, 1.0, 1);
        Color newColor = customHsv.ToRgb();

        var viewModel = DataContext as MainWindowViewModel;
        viewModel.SetPrimaryColorCommand.ExecuteAsync(newColor);
    }

    private void SecondaryColor_Changed(object? sender, ColorChangedEventArgs e)
    {
        // Events where the color did not actually change are dropped before the load check, so
        // they do not use up the first-event skip.
        if (e.NewColor == e.OldColor)
        {
            return;
        }

        ColorPicker colorPicker = sender as ColorPicker;

        /* Skip the first event when page loads. Help prevent changes when page
           first loads and user doesn't select a new color or when clicking on a non-custom row color.*/
        if (colorPicker.Tag == "Unloaded")
        {
            // After the Tag flips, later changes on this picker go on to the secondary color
            // command.
            colorPicker.Tag = "Loaded";
            return;
        }

        var viewModel = DataContext as MainWindowViewModel;
        viewModel.SetSecondaryColorCommand.ExecuteAsync(e.NewColor);
    }

    /// <summary>
    /// Maps the tapped border's Name to a preset name, for example "CyanBlueBorder" to "Cyan Blue",
    /// and looks it up in MusicReactColors. An unknown name or a missing preset leaves color null,
    /// and nothing changes.
    /// </summary>
    private void MusicReactColor_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var border = sender as Border;
        var viewModel = DataContext as MainWindowViewModel;

        if (viewModel != null && border != null)
        {
            MusicReactColor? color = null;

            switch (border.Name)
            {
                case "Default":
                    color = viewModel.MusicReactColors.FirstOrDefault(c => c.Name == "Default");
                    break;
                case "BluePurpleBorder":
                    color = viewModel.MusicReactColors.FirstOrDefault(c => c.Name == "Blue Purple");
                    break;
                case "CyanBlueBorder":
                    color = viewModel.MusicReactColors.FirstOrDefault(c => c.Name == "Cyan Blue");
                    break;
                case "RedPinkBorder":
                    color = viewModel.MusicReactColors.FirstOrDefault(c => c.Name == "Red Pink");
                    break;
                case "YellowOrangeBorder":
                    color = viewModel.MusicReactColors.FirstOrDefault(c => c.Name == "Yellow Orange");
                    break;
            }

            if (color != null)
            {
                // The selection property is set before the command starts, so bindings show the
                // new choice without waiting for the command.
                viewModel.SelectedMusicReactColor = color;
                viewModel.SetMusicReactColorCommand.ExecuteAsync(color);

                // update the UI
                if (border.Parent is StackPanel parentPanel)
                {
                    // Clear the border brush for all siblings named ending with "Border"
                    var panelChildren = parentPanel.GetVisualDescendants().OfType<Border>();
                    // Searches all visual descendants of the parent panel, not just direct
                    // children, and clears every border whose name ends in "Border". The tapped
                    // border is then outlined in orange (255, 133, 0).
                    foreach (var child in panelChildren)
                    {
                        if (child.Name?.EndsWith("Border") == true)
                        {
                            child.BorderBrush = Brushes.Transparent;
                        }
                    }

                    // Set the border brush for the selected border
                    border.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 133, 0), 1);
                }
            }
        }
    }

    /// <summary>
    /// Tapping the Aurora tile flips the view model's cool/warm flag. The border cast is used only
    /// as a null check.
    /// </summary>
    private void AuroraMode_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var border = sender as Border;
        var vm = DataContext as MainWindowViewModel;

        if (vm != null && border != null)
        {
            vm.AuroraCoolWarmToggle = !vm.AuroraCoolWarmToggle;
        }
    }

    /// <summary>
    /// Flips the Breathe default/custom flag on each tap.
    /// </summary>
    private void BreatheMode_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var border = sender as Border;
        var vm = DataContext as MainWindowViewModel;

        if (vm != null && border != null)
        {
            vm.BreatheDefaultCustomToggle = !vm.BreatheDefaultCustomToggle;
        }
    }

    /// <summary>
    /// Flips the Static default/custom flag on each tap.
    /// </summary>
    private void StaticMode_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var border = sender as Border;
        var vm = DataContext as MainWindowViewModel;

        if (vm != null && border != null)
        {
            vm.StaticDefaultCustomToggle = !vm.StaticDefaultCustomToggle;
        }
    }

    /// <summary>
    /// Flips the Music React default/custom flag on each tap.
    /// </summary>
    private void MusicReactMode_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var border = sender as Border;
        var vm = DataContext as MainWindowViewModel;

        if (vm != null && border != null)
        {
            vm.MusicReactDefaultCustomToggle = !vm.MusicReactDefaultCustomToggle;
        }
    }

    /// <summary>
    /// Developer action that picks a JSON file and passes its Uri path, not a LocalPath string, to
    /// the manual PEQ command. Cancelling shows a prompt and stops.
    /// </summary>
    private async void ManualPEQ_Clicked(object? sender, RoutedEventArgs e)
    {
        App.LoggingService.LogInfo("DeveloperMode - ManualSetPEQCommand - Clicked");

        // File picker is only for JSON files
        var fileTypes = new[]
        {
            new FilePickerFileType("JSON Files")
            {
                Patterns = new[] { "*.json" }
            }
        };

        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select a PEQ JSON file",
            FileTypeFilter = fileTypes
        });

        if (files.Count == 0)
        {
            await App.DialogService.ShowOkBox("No File Selected", "Please select a JSON file to continue.");
            return;
        }

        // Access the first selected file
        var selectedFile = files[0];
        if (selectedFile == null)
        {
            await App.DialogService.ShowOkBox("No File Selected", "Please select a JSON file to continue.");
            return;
        }

        // Next we need to kick off the implementation in the viewmodel
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        await viewModel.ManualSetPEQCommandCommand.ExecuteAsync(selectedFile.Path);
    }

    /// <summary>
    /// Marks a newly selected MusicReactPresetViewModel as Selected and sends its color to the
    /// music-react command. Items of other types, and events with no added items, are ignored.
    /// </summary>
    private void SelectingItemsControl_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var viewModel = DataContext as MainWindowViewModel;
        if (viewModel == null)
        {
            return;
        }

        if (e.AddedItems.Count > 0)
        {
            if (e.AddedItems[0] is MusicReactPresetViewModel selectedPreset)
            {
                selectedPreset.Selected = true;
                viewModel.SetMusicReactColorCommand.ExecuteAsync(selectedPreset.Color);
            }
        }
    }

    /// <summary>
    /// When the sub-tab changes, the view model refreshes its dropdowns through
    /// ForceDropdownRefresh.
    /// </summary>
    private void TabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // This is the DeviceControl pivot header within MainWindow
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        App.LoggingService.LogInfo("TabControl_SelectionChanged - Sub-tab changed within DeviceControl");
        viewModel.ForceDropdownRefresh();
    }

    /// <summary>
    /// Opens the log viewer as a modal dialog owned by this window. Any failure to create or show
    /// it is logged and reported in an error box.
    /// </summary>
    private async void OpenLogViewer_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            App.LoggingService.LogInfo("DeveloperMode - Opening Log Viewer");
            var logViewer = new LogViewerWindow();
            await logViewer.ShowDialog(this);
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError("Failed to open Log Viewer", ex);
            await App.DialogService.ShowErrorBox("Error", $"Failed to open Log Viewer: {ex.Message}");
        }
    }
}
