/*
 * Turns the preset grid's edits and buttons into confirmed commands for the device. Before a cell
 * edit, PresetDataGrid_BeginningEdit snapshots the row's name and description into
 * EditingPresetModel. The edit-ending and edit-ended handlers compare the row against that
 * snapshot, so an unchanged value sends nothing. Name and description changes, stores and deletes
 * each go through a confirmation dialog. On OK they are packed into a payload whose SceneID is the
 * preset's index and passed to the view model's SendPayLoad. A rejected or declined edit sends a
 * query for PresetSceneFileActiveCmd instead.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using FluentAvalonia.Core;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Media.Animation;
using FluentAvalonia.UI.Media;
using SpeakerManager.Assets;
using SpeakerManager.Misc;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace SpeakerManager.Views;

public partial class PresetView : UserControl
{
    public PresetView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Pre-edit copy of the row being edited, holding its index, name and description. It is null
    /// until the first edit begins and is replaced at each new edit.
    /// </summary>
    PresetModel EditingPresetModel;

    /// <summary>
    /// Checks a preset name while its cell edit is being committed. Cancelled edits and columns
    /// other than name and description are ignored. A name that fails
    /// VerificationHelper.IsValidName cancels the cell edit, queries the device for the active
    /// preset data, and shows an error.
    /// </summary>
    private async void PresetDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction == DataGridEditAction.Cancel)
        {
            return;
        }

        if (e.Row.DataContext is PresetModel presetModel)
        {
            var displayIndex = e.Column.DisplayIndex;

            // DisplayIndex is compared with PresetDataColumns values, so that enum must follow the
            // column order of the grid.
            if (displayIndex != (int)PresetDataColumns.PresetName
                && displayIndex != (int)PresetDataColumns.Description)
            {
                return;
            }

            if(displayIndex == (int)PresetDataColumns.PresetName)
            {
                // Validation runs only once a snapshot exists, that is, after BeginningEdit has
                // run for some row.
                if (EditingPresetModel != null)
                {
                    if (!VerificationHelper.IsValidName(presetModel.Name))
                    {
                        // The edit is cancelled before the awaited message, so the grid leaves
                        // edit mode without committing the rejected name.
                        presetDataGrid.CancelEdit(DataGridEditingUnit.Cell);

                        if (DataContext is PresetViewModel viewModel)
                        {
                            viewModel.DeviceViewModel.DataService.SendQueryCommand(DspControlType.PresetSceneFileActiveCmd);
                        }

                        await MessageContentDialog.ShowMessage(Assets.Resources.GetString("InvalidPresetName"));
                        return;
                    }

                    // An unchanged name stops here; PresetDataGrid_CellEditEnded makes its own
                    // equality check before prompting.
                    if (EditingPresetModel.Name == presetModel.Name)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving the grid cancels any open edit rather than committing it.
    /// </summary>
    private void PresetDataGrid_LostFocus(object sender, RoutedEventArgs e)
    {
        presetDataGrid.CancelEdit();
    }

    private void PresetView_KeyDown(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Copies only index, name and description into a new PresetModel, so later typing into the row
    /// object does not change the snapshot.
    /// </summary>
    private void PresetDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        var presetModel = e.Row.DataContext as PresetModel;
        if (presetModel != null)
        {
            EditingPresetModel = new PresetModel(presetModel.PresetIndex);
            EditingPresetModel.Name = presetModel.Name;
            EditingPresetModel.Description = presetModel.Description;
        }
    }

    /// <summary>
    /// Runs after a name or description cell is committed. If the value differs from the snapshot,
    /// it asks for confirmation. OK sends the new text for that preset; Cancel calls CancelEdit and
    /// re-queries the device.
    /// </summary>
    private async void PresetDataGrid_CellEditEnded(object sender, DataGridCellEditEndedEventArgs e)
    {
        var item = e.Row.DataContext;

        if (item is PresetModel preset)
        {
            var displayIndex = e.Column.DisplayIndex;

            if (displayIndex != (int)PresetDataColumns.PresetName
                && displayIndex != (int)PresetDataColumns.Description)
            {
                return;
            }

            // With no snapshot both comparisons are skipped, and the confirmation dialog is always
            // shown.
            if (displayIndex == (int)PresetDataColumns.PresetName)
            {
                if (EditingPresetModel != null && EditingPresetModel.Name == preset.Name)
                {
                    return;
                }
            }
            else if (displayIndex == (int)PresetDataColumns.Description)
            {
                if (EditingPresetModel != null && EditingPresetModel.Description == preset.Description)
                {
                    return;
                }
            }

            var dialog = new FAContentDialog()
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new Avalonia.Thickness(2),
            };

            var dialogContent = new MessageDialog() { Width = 400, Height = 50 };

            // Name and description edits share one dialog; only the tip text differs.
            var tipMessage = displayIndex == (int)PresetDataColumns.PresetName ? Assets.Resources.GetString("SceneNameTip"): Assets.Resources.GetString("DescriptionTip");

            dialogContent.SetTextMessage(tipMessage);

            dialog.Content = dialogContent;
            dialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"), 1);

            var result = await dialog.ShowAsync();

            if (result == FAContentDialogResult.Primary)
            {
                if (DataContext is PresetViewModel viewModel)
                {
                    if (displayIndex == (int)PresetDataColumns.PresetName)
                    {
                        var recallPayload = new PresetsSceneFilenameParamPayload();
                        // SceneID is a single byte, so the preset index is cast; index 5 is sent
                        // as byte 5.
                        recallPayload.SceneID = (byte)preset.PresetIndex;

                        // Encoding.Default is UTF-8 on .NET 8. The bytes go to the start of the
                        // payload's Filename array and the rest of the array is untouched; for
                        // example, "Hall" fills indices 0 to 3.
                        var bytes = Encoding.Default.GetBytes(preset.Name);
                        Array.Copy(bytes, 0, recallPayload.Filename, 0, Math.Min(bytes.Length, recallPayload.Filename.Length));

                        viewModel.SendPayLoad(DspControlType.PresetSceneFileNameCmd, recallPayload);
                    }
                    else if (displayIndex == (int)PresetDataColumns.Description)
                    {
                        var recallPayload = new PresetsSceneFileDescriptionParamPayload();
                        recallPayload.SceneID = (byte)preset.PresetIndex;

                        // Same scheme as the name: the description's bytes are copied to the start
                        // of FileDescription.
                        var bytes = Encoding.Default.GetBytes(preset.Description);
                        Array.Copy(bytes, 0, recallPayload.FileDescription, 0, Math.Min(bytes.Length, recallPayload.FileDescription.Length));

                        viewModel.SendPayLoad(DspControlType.PresetSceneFileDescriptionCmd, recallPayload);
                    }
                }
            }
            else
            {
                // Declining sends a query for the active preset file data instead of the edited
                // text.
                presetDataGrid.CancelEdit();

                if (DataContext is PresetViewModel viewModel)
                {
                    viewModel.DeviceViewModel.DataService.SendQueryCommand(DspControlType.PresetSceneFileActiveCmd);
                }
            }
        }
    }

    /// <summary>
    /// The header checkbox drives row selection. Checking it selects only presets whose IsSet is
    /// true; unchecking it clears every row, set or not. A null IsChecked counts as unchecked. It
    /// acts only when ItemsSource is an ObservableCollection&lt;PresetModel&gt;.
    /// </summary>
    private void CheckBox_IsCheckedChanged(object sender, RoutedEventArgs e)
    {
        var checkBox = sender as CheckBox;
        if (presetDataGrid.ItemsSource is ObservableCollection<PresetModel> presets)
        {
            foreach (var preset in presets)
            {
                if (checkBox.IsChecked.GetValueOrDefault())
                {
                    if (preset.IsSet)
                    {
                        preset.IsSelected = true;
                    }
                }
                else
                {
                    preset.IsSelected = false;
                }
            }
        }
    }

    /// <summary>
    /// Recalls the selected row through the view model; with no selection nothing happens.
    /// </summary>
    private void RecallButton_Click(object sender, RoutedEventArgs e)
    {
        if (presetDataGrid.SelectedItem is PresetModel presetModel)
        {
            if (DataContext is PresetViewModel viewModel)
            {
                viewModel.LoadPreset(presetModel);
            }
        }
    }

    /// <summary>
    /// Asks for confirmation, then sends PresetSceneFileClearCmd for the selected preset's index.
    /// Cancel or no selection sends nothing.
    /// </summary>
    private async void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        var selectItem = presetDataGrid.SelectedItem;
        if (selectItem is PresetModel presetModel)
        {
            var dialog = new FAContentDialog()
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new Avalonia.Thickness(2)
            };

            var dialogContent = new MessageDialog() { Width = 400, Height = 50 };
            var tipMessage = Assets.Resources.GetString("DeleteTip");

            dialogContent.SetTextMessage(tipMessage);

            dialog.Content = dialogContent;
            dialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"), 1);

            var result = await dialog.ShowAsync();

            if (result == FAContentDialogResult.Primary)
            {
                if (DataContext is PresetViewModel viewModel)
                {
                    var recallPayload = new ClearPresetsSceneParamPayload();
                    recallPayload.Cmd = 0x00;
                    recallPayload.SceneID = (byte)presetModel.PresetIndex;
                    viewModel.SendPayLoad(DspControlType.PresetSceneFileClearCmd, recallPayload);
                }
            }
        }
    }

    /// <summary>
    /// IsExporting is set on the view model before DeviceViewModel.ExportPreset is called, so the
    /// flag is already true when the export starts.
    /// </summary>
    private void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        if (presetDataGrid.SelectedItem is PresetModel presetModel)
        {
            if (DataContext is PresetViewModel viewModel)
            {
                viewModel.IsExporting = true;
                viewModel.DeviceViewModel.ExportPreset(presetModel.PresetIndex);
            }
        }
    }

    /// <summary>
    /// Opens a single-file picker limited to the preset file type and reads the whole file into
    /// memory. DataConverter.ToStruct turns the bytes into a PresetSceneFilePayload, which
    /// DeviceViewModel imports into the selected preset's index. A dismissed picker returns no
    /// files, so nothing is imported. Nothing happens without a selected row.
    /// </summary>
    private async void ImportButton_Click(object sender, RoutedEventArgs e)
    {
        var selectItem = presetDataGrid.SelectedItem;
        if (selectItem is PresetModel presetModel)
        {

            var topLevel = TopLevel.GetTopLevel(this);

            var storageProvider = topLevel.StorageProvider;
            var result = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
            {
                FileTypeFilter = new FilePickerFileType[]
                {
                    AppFilePickerFileTypes.PresetFile
                },
                AllowMultiple = false,
            });

            if (result.Count >= 1)
            {
                // Stream and reader are both disposed at the end of the block; ReadBytes with the
                // stream's length reads the entire file in one call.
                await using var inputStreamRef = await result[0].OpenReadAsync();

                using var reader = new BinaryReader(inputStreamRef);
                PresetSceneFilePayload payload;
                try
                {
                    payload = DataConverter.ToStruct<PresetSceneFilePayload>(reader.ReadBytes((int)inputStreamRef.Length));
                }
                catch (Exception)
                {
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("PresetFileError"));
                    return;
                }

                if (DataContext is PresetViewModel viewModel)
                {
                    viewModel.DeviceViewModel.ImportPreset(presetModel.PresetIndex, payload);
                }
            }
        }
    }

    /// <summary>
    /// Shows StorePresetDialog for the selected row. On OK it takes the name and description from
    /// the dialog's view model, validates the name, and sends PresetSceneSetupCmd with the section
    /// flags.
    /// </summary>
    private async void StoreButton_Click(object sender, RoutedEventArgs e)
    {
        var selectItem = presetDataGrid.SelectedItem;
        if (selectItem is PresetModel presetModel)
        {
            var dialog = new FAContentDialog()
            {
                Title = Assets.Resources.GetString("Store"),
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new Avalonia.Thickness(2)
            };

            var storePresetDialog = new StorePresetDialog() { Width = 300, Height = 146 };

            dialog.Content = storePresetDialog;
            // The dialog gets the row as its DataContext. The name and description sent later come
            // from storePresetDialog.GetViewModel(), not from presetModel.
            dialog.DataContext = presetModel;
            dialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"), 1);

            var result = await dialog.ShowAsync();

            if (result == FAContentDialogResult.Primary)
            {
                if (DataContext is PresetViewModel viewModel)
                {
                    var presetViewModel = storePresetDialog.GetViewModel();

                    // An invalid name shows a message and sends nothing, and the dialog is not
                    // reopened.
                    if (!VerificationHelper.IsValidName(presetViewModel.Name))
                    {
                        await MessageContentDialog.ShowMessage(Assets.Resources.GetString("InvalidPresetName"));
                        return;
                    }

                    // A null description becomes empty, so GetBytes gets a string and returns zero
                    // bytes, and the copy writes nothing.
                    if (presetViewModel.Description == null)
                    {
                        presetViewModel.Description = string.Empty;
                    }

                    var recallPayload = new StorePresetsSceneParamPayload();
                    recallPayload.SceneID = (byte)presetModel.PresetIndex;

                    // The three section flags come from the row's recall checkboxes in the grid,
                    // not from the dialog, and are sent as 1 or 0.
                    recallPayload.IsMixerUse = (byte)(presetModel.IsMixerRecall ? 1 : 0);
                    recallPayload.IsInputUse = (byte)(presetModel.IsInputRecall ? 1 : 0);
                    recallPayload.IsOutputUse = (byte)(presetModel.IsOutputRecall ? 1 : 0);

                    var descriptionBytes = Encoding.Default.GetBytes(presetViewModel.Description);
                    Array.Copy(descriptionBytes, 0, recallPayload.FileDescription, 0, Math.Min(descriptionBytes.Length, recallPayload.FileDescription.Length));

                    // The name is copied to the start of Filename in the same way as the
                    // description above.
                    var filenameBytes = Encoding.Default.GetBytes(presetViewModel.Name);
                    Array.Copy(filenameBytes, 0, recallPayload.Filename, 0, filenameBytes.Length);

                    viewModel.SendPayLoad(DspControlType.PresetSceneSetupCmd, recallPayload);
                }
            }
        }
    }
}
