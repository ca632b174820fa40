/*
 * Runs the crossover screen: it feeds live spectrum results into the diagram, keeps the high-pass
 * and low-pass slope lists in step with each filter type, and loads, edits and saves FIR
 * coefficients. A new data context and a new current output both lead to Register. Register points
 * the diagram at the output's crossover model and hooks the filter-type listeners again. Those
 * listeners rebuild the slope choices in static DataProvider collections, which the markup also
 * binds to, so every instance of this view shares them. Importing a file fills the FIR model and
 * then opens the same editor dialog as the Edit button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace SpeakerManager.Views;

public partial class XOverView : UserControl
{
    public XOverView()
    {
        InitializeComponent();
        this.DataContextChanged += View_DataContextChanged;

        // The audio service is a singleton, so this handler receives spectrum results for every
        // channel, not only the one shown here.
        AttachedToVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated += Instance_OnFFTCalculated;
        DetachedFromVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated -= Instance_OnFFTCalculated;
    }

    private void Instance_OnFFTCalculated(object? sender, FFTEventArgs e)
    {
        // Results can arrive off the UI thread. Invoke runs the block on the UI thread and waits
        // for it to finish before returning.
        Dispatcher.UIThread.Invoke(() =>
        {
            if (DataContext is DeviceViewModel viewModel)
            {
                if (viewModel.CurrentOutputViewModel == null)
                    return;

                var xOverViewModel = viewModel.CurrentOutputViewModel.XOverViewModel;
                var channelIndex = xOverViewModel.ChannelViewModel.ChannelIndex;
                // The event's index is taken relative to this channel. The spectrum is shown only
                // when the offset is exactly 576 on an output channel. For example, with channel
                // index 3 only an event index of 579 fills the diagram, and any other index clears
                // it.
                var AlgorithmTypeIndex = e.AlgorithmTypeIndex - channelIndex;
                if (xOverViewModel.ChannelViewModel.ChannelViewModelType == ChannelViewModelType.Output)
                {
                    if (AlgorithmTypeIndex == 576)
                        xOverDiagram.SpectrumParams = e.Results;
                    else
                        xOverDiagram.ResetSpectrumParams();
                }
                else
                    xOverDiagram.ResetSpectrumParams();
            }
        });
    }

    /// <summary>
    /// Clears any stale spectrum and listens for a later change of current output, then registers
    /// at once in case an output is already selected.
    /// </summary>
    private void View_DataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is DeviceViewModel viewModel)
        {
            xOverDiagram.ResetSpectrumParams();

            if (viewModel.CurrentOutputViewModel == null)
            {
                viewModel.PropertyChanged += DeviceViewModel_PropertyChanged;
                return;
            }
            viewModel.PropertyChanged += DeviceViewModel_PropertyChanged;
        }

        Register();
    }

    /// <summary>
    /// Connects the view to the current output's crossover model. It returns early while no output
    /// is selected.
    /// </summary>
    public void Register()
    {
        if (DataContext is DeviceViewModel viewModel)
        {
            if (viewModel.CurrentOutputViewModel == null)
                return;

            var xOverViewModel = viewModel.CurrentOutputViewModel.XOverViewModel;
            xOverDiagram.XOverModel.HighPass.PropertyChanged -= FilterType_PropertyChanged;
            xOverDiagram.XOverModel.LowPass.PropertyChanged -= LowFilterType_PropertyChanged;
            xOverDiagram.XOverModel = xOverViewModel;

            // Removing the handlers before adding them means repeated calls leave exactly one
            // subscription on each filter.
            xOverViewModel.HighPass.PropertyChanged -= FilterType_PropertyChanged;
            xOverViewModel.LowPass.PropertyChanged -= LowFilterType_PropertyChanged;

            xOverViewModel.HighPass.PropertyChanged += FilterType_PropertyChanged;
            xOverViewModel.LowPass.PropertyChanged += LowFilterType_PropertyChanged;


            // Builds both slope lists for the filter types the model already holds, before any
            // change event has fired.
            UpdateSlopSource(xOverViewModel.HighPass.FilterType);
            UpdateLowSlopSource(xOverViewModel.LowPass.FilterType);
        }
    }

    private void DeviceViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DeviceViewModel.CurrentOutputViewModel))
        {
            Register();
        }
    }

    /// <summary>
    /// Rebuilds the high-pass slope choices for filter type ft and then restores the selected
    /// level.
    /// </summary>
    private void UpdateSlopSource(int ft)
    {
        if (DataContext is DeviceViewModel viewModel)
        {
            var xOverViewModel = viewModel.CurrentOutputViewModel!.XOverViewModel;
            DataProvider.XOverHighSlopeCollection.Clear();

            // Filter type 2 offers only even slopes: keys 2, 4, 6 and 8. Any other type offers
            // keys 1 through 8.
            var increment = ft == 2 ? 2 : 1;
            var minValue = ft == 2 ? 2 : 1;
            for (int i = minValue; i <= 8; i += increment)
            {
                // Key i reads XOverSlopStrings[i - 1], so keys 1 to 8 use entries 0 to 7.
                DataProvider.XOverHighSlopeCollection.Add(new IntMapString() { KeyValue = i, StringValue = DataProvider.XOverSlopStrings[i - 1] });
            }

            highSlopeComboBox.ItemsSource = DataProvider.XOverHighSlopeCollection;
            highSlopeComboBox.SelectedValueBinding = new Avalonia.Data.Binding { Path = "KeyValue" };
            highSlopeComboBox.DisplayMemberBinding = new Avalonia.Data.Binding { Path = "StringValue" };
            // Binds the selection again after the item list was replaced, so the combo box follows
            // HighPass.Level.
            highSlopeComboBox.Bind(SelectingItemsControl.SelectedValueProperty, new Avalonia.Data.Binding { Path = "HighPass.Level", Source = xOverViewModel });
            var level = xOverViewModel.HighPass.Level;
            // Setting -1 first makes the following assignment a real change, even when the level
            // is unchanged, so the rebuilt list shows the selection again.
            xOverViewModel.HighPass.Level = -1;
            // An odd level under type 2 has no matching item and is raised by one. For example,
            // level 3 becomes 4.
            if (ft == 2 && level % 2 == 1)
                xOverViewModel.HighPass.Level = level + 1;
            else
                xOverViewModel.HighPass.Level = level;
        }
    }

    /// <summary>
    /// Mirrors the high-pass version for the low-pass filter. Here the level is saved and parked at
    /// -1 before the list is filled.
    /// </summary>
    private void UpdateLowSlopSource(int ft)
    {
        DataProvider.XOverLowSlopeCollection.Clear();

        var increment = ft == 2 ? 2 : 1;
        var minValue = ft == 2 ? 2 : 1;
        if (DataContext is DeviceViewModel viewModel)
        {
            var xOverViewModel = viewModel.CurrentOutputViewModel!.XOverViewModel;
            var level = xOverViewModel.LowPass.Level;
            xOverViewModel.LowPass.Level = -1;
            for (int i = minValue; i <= 8; i += increment)
            {
                DataProvider.XOverLowSlopeCollection.Add(new IntMapString() { KeyValue = i, StringValue = DataProvider.XOverSlopStrings[i - 1] });
            }

            lowSlopeComboBox.ItemsSource = DataProvider.XOverLowSlopeCollection;
            lowSlopeComboBox.SelectedValueBinding = new Avalonia.Data.Binding { Path = "KeyValue" };
            lowSlopeComboBox.DisplayMemberBinding = new Avalonia.Data.Binding { Path = "StringValue" };
            lowSlopeComboBox.Bind(SelectingItemsControl.SelectedValueProperty, new Avalonia.Data.Binding { Path = "LowPass.Level", Source = xOverViewModel });
            if (ft == 2 && level % 2 == 1)
                xOverViewModel.LowPass.Level = level + 1;
            else
                xOverViewModel.LowPass.Level = level;
        }
    }

    private void FilterType_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(XOverModel.FilterType))
        {
            // The sender is the HighPass model that raised the change.
            var sdr = sender as XOverModel;
            UpdateSlopSource(sdr!.FilterType);
        }
    }

    private void LowFilterType_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(XOverModel.FilterType))
        {
            var sdr = sender as XOverModel;
            UpdateLowSlopSource(sdr!.FilterType);
        }
    }

    /// <summary>
    /// Shows the FIR editor in a themed ContentDialog and waits until the dialog closes.
    /// </summary>
    private async void EditButton_Click(object? sender, RoutedEventArgs e)
    {
        FAContentDialog dlg = new FAContentDialog();
        dlg.Theme = (ControlTheme)Application.Current!.FindResource("ContentDialogTheme")!;
        FAContentDialog dialog = dlg;

        if (DataContext is DeviceViewModel viewModel)
        {
            var viewModel1 = viewModel.CurrentOutputViewModel!.XOverViewModel;
            // The editor receives the dialog that hosts it. Its data context is the crossover
            // model, and its Tag is the whole device view model.
            var firView = new FIRView(dialog)
            {
                Width = 1200,
                Height = 550,
                DataContext = viewModel1,
                Tag = viewModel,
            };

            dialog.Content = firView;
            dialog.Background = firView.Background;
            dialog.BorderThickness = new Thickness(2);

            // The box takes the editor's width (the theme's ContentDialogMaxWidth caps it at 548).
            dialog.Resources["ContentDialogMaxWidth"] = double.PositiveInfinity;
            // With no dialog button to take the focus, the dialog takes it itself, so Escape reaches it.
            dialog.Focusable = true;
            dialog.Opened += (_, _) => dialog.Focus();

            // awaiting the ShowAsync method will return us the result after the dialog closes
            await dialog.ShowAsync();
        }
    }


    /// <summary>
    /// Lets the user pick one plain-text file and reads one coefficient per line. A valid file is
    /// stored on the FIR model and then opened in the editor.
    /// </summary>
    private async void ImportFileButton_Click(object? sender, RoutedEventArgs e)
    {
        var storageProvider = TopLevel.GetTopLevel(this)!.StorageProvider;
        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [FilePickerFileTypes.TextPlain]
        });

        if (files.Count >= 1)
        {
            // Open reading stream from the first file.
            await using var stream = await files[0].OpenReadAsync();
            using var streamReader = new StreamReader(stream);
            var lists = new List<double>();
            try
            {
                var s = string.Empty;
                while (s != null)
                {
                    s = streamReader.ReadLine();
                    if (s == null)
                        break;
                    var d = Convert.ToDouble(s);
                    lists.Add(d);
                }
            }
            catch 
            {
                await MessageContentDialog.ShowMessage(Assets.Resources.GetString("FIRFileError")!);
                return;
            }

            // Accepts from 2 to 896 coefficients inclusive. Both bounds give the same error
            // message.
            if (lists.Count < 2 || lists.Count > 896)
            {
                await MessageContentDialog.ShowMessage(Assets.Resources.GetString("FIRFileError")!);
                return;
            }

            if (DataContext is DeviceViewModel viewModel)
            {
                var xOverViewModel = viewModel.CurrentOutputViewModel!.XOverViewModel;

                // A name with non-ASCII characters is stored as "FIR".
                if (Misc.StringHelper.IsAllAscii(files[0].Name))
                    xOverViewModel.FirViewModel.FilePath = files[0].Name;
                else
                    xOverViewModel.FirViewModel.FilePath = "FIR";

                xOverViewModel.FirViewModel.Data = lists;
                // Tags holds the coefficient count.
                xOverViewModel.FirViewModel.Tags = lists.Count;

                // Opens the editor directly. The null arguments are fine because the handler never
                // reads its parameters.
                EditButton_Click(null, null!);
            }
        }
    }

    /// <summary>
    /// Writes the current FIR coefficients to a chosen file, one fixed-point value with 22 decimals
    /// per line, which is the same one-number-per-line layout the import reads. Cancelling the
    /// picker writes nothing.
    /// </summary>
    private async void Button_Click_2(object? sender, RoutedEventArgs e)
    {
        var file = await TopLevel.GetTopLevel(this)!.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions() { DefaultExtension = ".txt" });
        if (file != null)
        {
            await using var stream = await file.OpenWriteAsync();
            using var streamWriter = new StreamWriter(stream);
            {
                if (DataContext is DeviceViewModel viewModel)
                {
                    var xOverViewModel = viewModel.CurrentOutputViewModel!.XOverViewModel;
                    foreach (var item in xOverViewModel.FirViewModel.Data)
                    {
                        streamWriter.WriteLine(item.ToString("F22"));
                    }
                }
            }
        }
    }


}
