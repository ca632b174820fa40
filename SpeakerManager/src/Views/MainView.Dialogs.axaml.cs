/*
 * Code-behind for the main screen that turns clicks and selections into changes on the
 * MainViewModel held in DataContext. Each button handler follows one path: it builds a
 * FluentAvalonia ContentDialog with localized OK and Cancel buttons, puts a fixed-size dialog view
 * inside it bound to a view model, awaits ShowAsync, and applies the dialog's values only when the
 * result is Primary. The selection and pointer handlers keep the view model's current-group
 * properties and the visibility of the input, output and device panels in step with what the user
 * picked. The button and selection handlers do nothing when DataContext is not a MainViewModel.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;
using System;

namespace SpeakerManager.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Shows AddGroupDialog over the shared MainViewModel. On OK it appends the group that GetGroup
    /// builds. A null result, or Cancel, leaves the collection unchanged.
    /// </summary>
    private async void AddGroupMenuItem_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel mainViewModel)
        {
            FAContentDialog contentDialog = new()
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new(2),
            };

            var addGroupDialog = new AddGroupDialog();
            addGroupDialog.Width = 760;
            addGroupDialog.Height = 300;
            addGroupDialog.DataContext = mainViewModel;
            contentDialog.Content = addGroupDialog;

            // Implicit Styleの適用されたダイアログなのでスタイルを上書き
            contentDialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"));

            var result = await contentDialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                var groupViewModel = addGroupDialog.GetGroup();
                if (groupViewModel != null) 
                {
                    mainViewModel.GroupViewModelCollection.Add(groupViewModel);
                }
            }
        }
    }
    /// <summary>
    /// Mirrors the list selection into the view model. The base current group is always updated,
    /// and the typed current property is updated only for its own kind. For example, selecting an
    /// output group after an input group leaves CurrentInputGroupViewModel pointing at the earlier
    /// input group.
    /// </summary>
    private void ListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var viewModel = DataContext as MainViewModel;
        if (viewModel != null)
        {
            if (groupListBox.SelectedItem is GroupViewModel groupVewModel)
            {
                viewModel.CurrentGroupViewModel = groupVewModel;

                if (groupVewModel is InputGroupViewModel inputGroupViewModel)
                {
                    // 入力グループ表示用VMをカレントとする
                    viewModel.CurrentInputGroupViewModel = inputGroupViewModel;
                }
                else if (groupVewModel is OutputGroupViewModel outputGroupViewModel)
                {
                    // 出力グループ表示用VMをカレントとする
                    viewModel.CurrentOutputGroupViewModel = outputGroupViewModel;
                }
            }
            else
            {
                // A cleared selection, or an item that is not a GroupViewModel, nulls only the
                // base current group; the typed input and output properties keep their last
                // values.
                viewModel.CurrentGroupViewModel = null;
            }
        }
    }

    /// <summary>
    /// Clicking a group card hides the device panel and shows exactly one group panel. The choice
    /// is made from the channel type rather than from the view model's class, and any type other
    /// than Input shows the output view.
    /// </summary>
    private void Border_PointerPressed_1(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border border 
            && border.DataContext is GroupViewModel groupViewModel)
        {
            deviceControlView.IsVisible = false;
            if (groupViewModel.ChannelViewModel.ChannelViewModelType == ChannelViewModelType.Input)
            {
                outputGroupView.IsVisible = false;
                inputGroupView.IsVisible = true;
            }
            else
            {
                outputGroupView.IsVisible = true;
                inputGroupView.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// The interface list is refreshed before the dialog is built, so the dialog binds to the
    /// interfaces present now.
    /// </summary>
    private async void SelectNetButton_Click(object? sender, RoutedEventArgs e)
    {
        var mainViewModel = DataContext as MainViewModel;
        if (mainViewModel != null)
        {
            // 通信設定 ダイアログ
            mainViewModel.RefreshNetworkInterface();
            FAContentDialog contentDialog = new()
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new(2),
            };

            var selectNetDialog = new InterfaceSelectDialog();
            selectNetDialog.Width = 280;
            selectNetDialog.Height = 140;
            selectNetDialog.DataContext = mainViewModel;
            contentDialog.Content = selectNetDialog;

            // Implicit Styleの適用されたダイアログなのでスタイルを上書き
            contentDialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"));

            // OKボタンで設定値を反映
            var result = await contentDialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                // The selection is checked only after OK. If it is invalid, the current interface
                // stays unchanged and the user gets the localized error message instead.
                if (selectNetDialog.IsValidSelection())
                {
                    // 選択ネットワークインタフェースを設定
                    selectNetDialog.SetCurrentNetworkInterface();
                }
                else
                {
                    // エラーメッセージ表示
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("NetworkInterfaceDown"));
                }
            }
        }
    }

    /// <summary>
    /// グループ編集設定
    /// </summary>
    private async void GroupSettingButton_Click(object? sender, RoutedEventArgs e)
    {
        var mainViewModel = DataContext as MainViewModel;
        if (mainViewModel != null)
        {
            FAContentDialog contentDialog = new()
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new(2),
            };

            var settingGroupDialog = new SettingGroupDialog();
            settingGroupDialog.Width = 660;
            settingGroupDialog.Height = 300;
            settingGroupDialog.DataContext = mainViewModel;
            contentDialog.Content = settingGroupDialog;

            // Implicit Styleの適用されたダイアログなのでスタイルを上書き
            contentDialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"));

            // OKボタンでグループ設定を更新
            var result = await contentDialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                // Group edits made in the dialog reach the view model only through ModifyGroup,
                // which runs only on OK; Cancel discards them.
                settingGroupDialog.ModifyGroup();
            }
        }
    }

    /// <summary>
    /// Unlike the other dialogs, this one is bound to the currently selected device view model, not
    /// to MainViewModel.
    /// </summary>
    public async void FeatureSettingsButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel mainViewModel)
        {
            FAContentDialog contentDialog = new()
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new(2),
            };

            var dialogContent = new FeatureSettingDialog();
            dialogContent.Width = 360;
            dialogContent.Height = 180;
            contentDialog.Content = dialogContent;
            // The data context is set on the ContentDialog, and its content inherits it. Init runs
            // only after both the content and the data context are in place.
            contentDialog.DataContext = mainViewModel.CurrentDeviceViewModel;
            dialogContent.Init();

            // Implicit Styleの適用されたダイアログなのでスタイルを上書き
            contentDialog.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF1C262F"));

            // OKボタンで機能設定を更新
            var result = await contentDialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                // The current device is read again after the dialog closes, and its
                // DeviceTypeViewModel receives the values entered.
                dialogContent.SetValues(mainViewModel.CurrentDeviceViewModel.DeviceTypeViewModel);
            }
        }
    }
}
