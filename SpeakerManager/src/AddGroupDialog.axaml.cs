/*
 * Builds a new input or output group from the channels ticked on every device, choosing the kind
 * by the selected tab and taking the name from that tab's text box. The channel lists and devices
 * come from the MainViewModel set as DataContext. A null return means either no MainViewModel or a
 * rejected name.
 */
using Avalonia.Controls;
using SpeakerManager.Misc;
using SpeakerManager.ViewModels;

namespace SpeakerManager;

public partial class AddGroupDialog : UserControl
{
    public AddGroupDialog()
    {
        InitializeComponent();
    }

    public void SetGroup()
    {

    }

    public GroupViewModel? GetGroup()
    {
        if (DataContext is MainViewModel mainVM)
        {
            // Tab index 0 is the input tab; any other index yields an output group.
            bool isInput = tabControl.SelectedIndex == 0 ? true : false;
            if (!VerificationHelper.IsValidName(isInput ? groupNameTextBox.Text : groupNameTextBox2.Text, 64))
            {
                return null;
            }
            GroupViewModel? result = null;
            if (isInput)
            {
                result = new InputGroupViewModel(mainVM.GroupViewModelCollection.Count);
            }
            else
            {
                result = new OutputGroupViewModel(mainVM.GroupViewModelCollection.Count);
            }

            //所有被选中了的通道都要加入分组
            foreach (var device in mainVM.DeviceViewModelCollection)
            {
                var list = isInput ? (IEnumerable<ChannelViewModel>)device.InputViewModelCollection : device.OutputViewModelCollection;

                foreach (var channel in list)
                {
                    if (channel.IsGroupSelected == true && channel.IsCanAddGroup)
                    {
                        // Each entry keeps its owning device and uses the device's
                        // name-and-address text as its label.
                        GroupChannelViewModel groupChannel = new GroupChannelViewModel(device) { GroupChannelName = device.NameAndIpAddress, ChannelViewModel = channel };
                        result.ControlChannels.Add(groupChannel);

                        // The checkbox's IsEnabled is bound to this flag, so the channel can no
                        // longer be ticked.
                        channel.IsCanAddGroup = false;
                    }
                }
            }

            if (isInput)
            {
                // The name is validated before it is assigned; on failure no group is returned.
                if (VerificationHelper.IsValidName(groupNameTextBox.Text, 64))
                {
                    result.GroupName = groupNameTextBox.Text;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (VerificationHelper.IsValidName(groupNameTextBox2.Text, 64))
                {
                    result.GroupName = groupNameTextBox2.Text;
                }
                else
                {
                    return null;
                }
            }

            return result;
        }

        // Reached when DataContext is not a MainViewModel.
        return null;
    }
}
