/*
 * Edits the membership and name of the main view model's current group through per-channel
 * IsGroupSelected flags that the dialog's checkboxes bind to. When the control loads, each listed
 * channel's flag is set from whether the group already holds that device and channel pair. Later,
 * ModifyGroup reads the same flags back: it removes unchecked members, appends newly checked
 * channels and applies the typed name. The Loaded seeding must run before ModifyGroup, or the
 * flags hold stale values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using SpeakerManager.Converters;
using SpeakerManager.Misc;
using SpeakerManager.ViewModels;
using System.Collections.Generic;

namespace SpeakerManager;

public partial class SettingGroupDialog : UserControl
{
    public SettingGroupDialog()
    {
        InitializeComponent();
        // Seeding waits for Loaded and needs DataContext to be a MainViewModel; with any other
        // DataContext nothing is seeded.
        Loaded += SettingGroupDialog_Loaded;
    }

    private void SettingGroupDialog_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel mainViewModel)
        {
            // The group's own channel model decides whether input or output channels are listed,
            // so a group whose members were all removed still opens.
            ChannelViewModelType type = mainViewModel.CurrentGroupViewModel.ChannelViewModel.ChannelViewModelType;
            groupNameTextBox.Text = mainViewModel.CurrentGroupViewModel.GroupName;
            foreach (DeviceViewModel deviceViewModel in mainViewModel.DeviceViewModelCollection)
            {
                var channelVMCollection = (type == ChannelViewModelType.INPUT) ? (IEnumerable<ChannelViewModel>)deviceViewModel.InputViewModelCollection : deviceViewModel.OutputViewModelCollection;
                foreach (ChannelViewModel channelViewModel in channelVMCollection)
                {
                    bool isSelected = false;
                    foreach (GroupChannelViewModel groupChannelViewModel in mainViewModel.CurrentGroupViewModel.ControlChannels)
                    {
                        // Membership needs both the device and the channel object to match one
                        // group entry, compared by reference.
                        if (groupChannelViewModel.DeviceViewModel == deviceViewModel
                            && groupChannelViewModel.ChannelViewModel == channelViewModel)
                        {
                            channelViewModel.IsGroupSelected = true;
                            isSelected = true;
                            break;
                        }
                    }
                    // Unmatched flags are cleared explicitly, overwriting any earlier value, so
                    // each checkbox reflects only the current group.
                    if (!isSelected) channelViewModel.IsGroupSelected = false;
                }
            }
        }
    }

    public void SetGroup()
    {
    }

    /// <summary>
    /// Applies the checkbox state back to the current group in three passes: drop unchecked
    /// members, append checked channels not yet present, then rename.
    /// </summary>
    public void ModifyGroup()
    {
        if (DataContext is MainViewModel mainViewModel)
        {
            GroupViewModel groupViewModel = mainViewModel.CurrentGroupViewModel;
            ChannelViewModelType type = mainViewModel.CurrentGroupViewModel.ChannelViewModel.ChannelViewModelType;

            // One list is reused, first for members to remove and after Clear for members to add;
            // collecting first avoids changing ControlChannels while it is enumerated.
            List<GroupChannelViewModel> willRemoveChannelViewModelList = [];
            foreach (GroupChannelViewModel groupChannelViewModel in mainViewModel.CurrentGroupViewModel.ControlChannels)
            {
                if (!groupChannelViewModel.ChannelViewModel.IsGroupSelected)
                {
                    willRemoveChannelViewModelList.Add(groupChannelViewModel);
                    groupChannelViewModel.ChannelViewModel.IsCanAddGroup = true; // 使得MainWindow中能添加到Group中
                }
                else
                {
                    // Members that stay in the group are marked as not addable, the opposite of
                    // removed ones.
                    groupChannelViewModel.ChannelViewModel.IsCanAddGroup = false;
                }
            }
            foreach (var gcvm in willRemoveChannelViewModelList)
                groupViewModel.ControlChannels.Remove(gcvm);
            willRemoveChannelViewModelList.Clear();
            foreach (DeviceViewModel deviceViewModel in mainViewModel.DeviceViewModelCollection)
            {
                var channelVMCollection = (type == ChannelViewModelType.INPUT) ? (IEnumerable<ChannelViewModel>)deviceViewModel.InputViewModelCollection : deviceViewModel.OutputViewModelCollection;
                foreach (ChannelViewModel channelViewModel in channelVMCollection)
                {
                    if (!channelViewModel.IsGroupSelected) continue;
                    bool isExisting = false;
                    // Each checked channel gets a linear scan of the members; with 3 devices of 8
                    // channels and 4 members that is up to 24 × 4 comparisons.
                    foreach (GroupChannelViewModel groupChannelViewModel in mainViewModel.CurrentGroupViewModel.ControlChannels)
                    {
                        // GroupChannelViewModel是对ChannelViewModel的包装（上一层调用）对于DeviceViewModel来说是在DeviceViewModelCollection中是唯一的，因此通过这两个参数就能锁定唯一的GroupChannelViewModel
                        if (groupChannelViewModel.DeviceViewModel == deviceViewModel
                            && groupChannelViewModel.ChannelViewModel == channelViewModel)
                        {
                            isExisting = true;
                            break;
                        }
                    }
                    if (!isExisting)
                    {
                        // New entries take the device's NameAndIpAddress as their name and land
                        // after all existing members.
                        GroupChannelViewModel gcvm = new (deviceViewModel) {GroupChannelName = deviceViewModel.NameAndIpAddress, ChannelViewModel = channelViewModel};
                        channelViewModel.IsCanAddGroup = false;
                        willRemoveChannelViewModelList.Add(gcvm);
                    }
                }
            }
            foreach (var gcvm in willRemoveChannelViewModelList)
                groupViewModel.ControlChannels.Add(gcvm);
            willRemoveChannelViewModelList.Clear();

            // An invalid name leaves the old one in place while the membership changes above still
            // apply.
            if (VerificationHelper.IsValidName(groupNameTextBox.Text!))
                groupViewModel.GroupName = groupNameTextBox.Text!;
        }
    }
}
