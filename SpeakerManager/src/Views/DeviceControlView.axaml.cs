/*
 * Drives the device control screen: when the view loads, gets a new data context or sees a feature
 * update, it reloads the flow canvas and refits the channel tab widths from the visible channel
 * counts. The fitted widths are stored as application-wide resources instead of being set on each
 * control. A right-click on a control opens a command bar flyout and puts that control in the Tag
 * of the copy and paste buttons. The data-context handler is attached only in Loaded, so later
 * data-context swaps refresh the view only after Loaded has run with a DeviceViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using SpeakerManager.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    public int MixerIndex { get; }
    public int PresetIndex { get; }
    public int LockIndex { get; }
    public int SettingIndex { get; }

    private FlowCanvas flowCanvas;
    private DeviceViewModel? subscribedViewModel;
    private System.Collections.Generic.List<int> OtherIndexList;
    private System.Collections.Generic.List<Button> signalButtons;
    private void PresetComboBox_Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    { }
    private void DeviceControlView_PointerPressed(object sender, PointerPressedEventArgs e)
    { }

    private const string CommandBarFlyoutKey = "CommandBarFlyout1";
    /// <summary>
    /// Only right-button presses react; the pressed control goes into both buttons' Tag so the
    /// flyout's actions know their target.
    /// </summary>
    private void View_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var p = e.GetCurrentPoint(this);
        if (p.Properties.IsRightButtonPressed)
        {
            if (sender is Control control)
            {
                ShowMenu(false, control);
                CopyButton.Tag = control;
                PasteButton.Tag = control;
            }
        }
    }

    /// <summary>
    /// The flyout comes from this view's resources; isTransient picks Auto show mode and otherwise
    /// Standard, and the right-click path always passes false.
    /// </summary>
    private void ShowMenu(bool isTransient, Control control)
    {
        var myCommandBarFlyout =
            Resources[CommandBarFlyoutKey] as FACommandBarFlyout;

        myCommandBarFlyout!.ShowMode = isTransient
            ? FlyoutShowMode.Transient
            : FlyoutShowMode.Standard;

        myCommandBarFlyout!.ShowAt(control);
    }

    /// <summary>
    /// The data-context handler is attached only when the view loads with a DeviceViewModel already
    /// set.
    /// </summary>
    private void DeviceControlView_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is DeviceViewModel viewModel)
        {
            RefreshView(viewModel);
            viewModel.DeviceTypeViewModel.FeatureUpdated -= DeviceTypeViewModel_FeatureUpdated;
            viewModel.DeviceTypeViewModel.FeatureUpdated += DeviceTypeViewModel_FeatureUpdated;
            subscribedViewModel = viewModel;
            DataContextChanged -= DeviceControlView_DataContextChanged;
            DataContextChanged += DeviceControlView_DataContextChanged;
        }
    }

    private void TabItemAutoLayout()
    {
        if (DataContext is DeviceViewModel viewModel)
        {
            var inputThemeXaml = (ControlTheme)Application.Current.FindResource("InputBorderTheme");


            Setter mySetter = new Setter();
            mySetter.Property = WidthProperty;
            double availableWidth = 1230;
            // A fixed span is split over the visible inputs minus four, so 10 visible inputs give
            // 1230 / 6 = 205; the result is stored under InputBorderThemeDynamicWidth, so every
            // element reading that key gets the same width.
            double itemWidth = availableWidth / (viewModel.DeviceTypeViewModel.GetInputVisibleNumber() - 4);
            foreach (var setterBase in inputThemeXaml.Setters)
            {
                if (setterBase is Setter setter && setter.Property == WidthProperty)
                {
                    break;
                }
            }
            (Application.Current.Resources)["InputBorderThemeDynamicWidth"] = itemWidth;


            var outputThemeXaml = (ControlTheme)Application.Current.FindResource("BorderTheme");
            Setter mySetter_1 = new Setter();
            mySetter_1.Property = WidthProperty;
            double availableWidth_1 = 1248;
            // Outputs use the same scheme with 1248 and five fewer, so 17 visible outputs give
            // 1248 / 12 = 104, stored under OutputBorderThemeDynamicWidth.
            double itemWidth_1 = availableWidth_1 / (viewModel.DeviceTypeViewModel.GetOutputVisibleNumber() - 5);
            foreach (var setterBase in outputThemeXaml.Setters)
            {
                if (setterBase is Setter setter && setter.Property == WidthProperty)
                {
                    break;
                }
            }
            (Application.Current.Resources)["OutputBorderThemeDynamicWidth"] = itemWidth_1;

        }

    }

    /// <summary>
    /// Each new DeviceViewModel gets the refresh handler added to its FeatureUpdated event.
    /// </summary>
    private void DeviceControlView_DataContextChanged(object? sender, EventArgs e)
    {
        if (subscribedViewModel != null)
            subscribedViewModel.DeviceTypeViewModel.FeatureUpdated -= DeviceTypeViewModel_FeatureUpdated;
        subscribedViewModel = null;
        if (DataContext is DeviceViewModel viewModel)
        {
            RefreshView(viewModel);
            viewModel.DeviceTypeViewModel.FeatureUpdated += DeviceTypeViewModel_FeatureUpdated;
            subscribedViewModel = viewModel;
        }
    }

    /// <summary>
    /// After a feature change the view is rebuilt first and then sent home via GotoHome(true).
    /// </summary>
    private void DeviceTypeViewModel_FeatureUpdated(object? sender, EventArgs e)
    {
        if (DataContext is DeviceViewModel viewModel)
        {
            RefreshView(viewModel);
            GotoHome(true);
        }
    }

    /// <summary>
    /// The canvas is reloaded before the tab widths are refitted; both steps read the same view
    /// model.
    /// </summary>
    private void RefreshView(DeviceViewModel device)
    {
        LoadCanvas(device);
        TabItemAutoLayout();
    }
}
