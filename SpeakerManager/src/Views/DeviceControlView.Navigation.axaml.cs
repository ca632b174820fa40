/*
 * Drives navigation in the device page. Tag strings on buttons are parsed into a channel type, a
 * tab index and a channel number. GotoView then shows the detail panel, marks the chosen channel
 * as selected in the DeviceViewModel, and picks a tab in either the input or the output tab
 * control. Tab changes flow back through UpdateCurrentDSPViewName, which stores the selected tab's
 * Tag as the current DSP view name and, when no channel is selected, re-enters navigation for the
 * current input channel. Copy and paste act on the control held in CopyButton.Tag, and the preset
 * combo box is bound in code to the preset view model.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using SpeakerManager.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Linq;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    /// <summary>
    /// Only one tab control is visible at a time. The index is applied to whichever one is shown,
    /// and the view name is refreshed afterwards so it matches the new tab.
    /// </summary>
    public void ShowView(bool isShowInput, int index)
    {
        outputTabControl.IsVisible = !isShowInput;
        inputTabControl.IsVisible = isShowInput;
        (isShowInput ? inputTabControl : outputTabControl).SelectedIndex = index;
        UpdateCurrentDSPViewName();
    }
    void UpdateCurrentDSPViewName()
    {
        if (DataContext is DeviceViewModel dc)
        {
            //update current DSPName in the datacontext
            var tabControl = dc.CurrentChannelViewModel.ChannelViewModelType == ChannelViewModelType.Input ? inputTabControl! : outputTabControl!;
            var currentSelected = tabControl.SelectedIndex;
            // The tab's Tag string is the DSP view name; a tab without a string Tag leaves
            // CurrentDSPViewName unchanged.
            if (tabControl.Items[currentSelected] is TabItem ti)
            {
                if (ti.Tag is string name)
                {
                    dc.CurrentDSPViewName = name;
                }
            }
            // isChanged ends up true when any input or output channel is already selected.
            bool isChanged = false;
            foreach (var i in dc.InputViewModelCollection)
            {
                if (i.IsSelected)
                {
                    isChanged = true;
                    break;
                }
            }
            foreach (var i in dc.OutputViewModelCollection)
            {
                if (i.IsSelected)
                {
                    isChanged = true;
                    break;
                }
            }

            //When select tab contol, we need to find the channel index,EXCEPT common view
            int selectIndex = inputTabControl.SelectedIndex;
            // When nothing is selected and the input tab is not one of the common pages,
            // navigation re-enters for the current input channel. GotoView marks that channel
            // selected and calls ShowView, which comes back here, and the second pass stops
            // because a channel now reports IsSelected. The check reads inputTabControl even while
            // the output control is visible.
            if (!OtherIndexList.Contains(selectIndex) && !isChanged)
            {
                var index = dc.CurrentInputViewModel.ChannelIndex;
                GotoInputView(index);
            }
        }
    }

    /// <summary>
    /// Update current view ui msg from view model when click button, such as lock button right cilcked by mouse, published event...
    /// </summary>
    void UpdateViewLockStatus()
    {
        if (DataContext is DeviceViewModel dc)
        {
            var tabControl = dc.CurrentChannelViewModel.ChannelViewModelType == ChannelViewModelType.Input ? inputTabControl! : outputTabControl!;
            var currentSelected = tabControl.SelectedIndex;
            if (tabControl.Items[currentSelected] is TabItem ti)
            {
                if (ti.Tag is string name)
                {
                    dc.CurrentDSPViewName = name;
                    var index = dc.CurrentChannelViewModel.ChannelIndex;
                    var lockname = tabControl.SelectedIndex;
                    var lockindex = DataProvider.GetLockIndex(name, dc.CurrentChannelViewModel.ChannelViewModelType);
                    var lockcollection = dc.CurrentChannelViewModel.ChannelViewModelType == ChannelViewModelType.Input ? dc.LockViewModel.InputLockView : dc.LockViewModel.OutputLockView;
                    // Only lock indices above zero are looked up, in the channel's lock collection
                    // indexed first by channel and then by lock index.
                    if (lockindex > 0)
                    {
                        var l = lockcollection[index].LockModelCollection[lockindex];
                        if (dc.CurrentChannelViewModel.DSPViews.ContainsKey(name))
                        {
                            var avmn = (object)dc.CurrentChannelViewModel.DSPViews[name] as AudioModelBase;
                        }
                        if (ti.Content is Avalonia.Controls.Border border)
                        {
                            var lv = border.Child as ILockView;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Example: "Output:3:2" yields (false, 3, 1), since any first field other than "Input" means
    /// output and the channel is made zero-based. Fewer than three fields throws
    /// IndexOutOfRangeException, and a non-numeric field throws FormatException from
    /// Convert.ToInt32.
    /// </summary>
    public (bool, int, int) ParseViewTypeString(string s)
    {
        bool isInput = false;
        //Input:index:1
        var ss = s.Split(':');
        if (ss[0] == "Input")
        {
            isInput = true;
        }

        int i = Convert.ToInt32(ss[1]);
        int chn = Convert.ToInt32(ss[2]) - 1;

        return (isInput, i, chn);
    }
    /// <summary>
    /// Buttons carry their destination as a tag string; a button without a string Tag does nothing.
    /// </summary>
    private void Button_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button b)
        {
            if (b.Tag is string s)
            {
                var v = ParseViewTypeString(s);
                GotoView(v.Item1, v.Item2, v.Item3);

            }
        }
    }
    /// <summary>
    /// Clearing CurrentViewModel drops the detail content; with false the detail panel is shown
    /// without choosing a tab.
    /// </summary>
    public void GotoHome(bool isGotoHome)
    {
        //clear current view
        if (DataContext is DeviceViewModel dc)
        {
            dc.CurrentViewModel = null;
        }


        homePanel.IsVisible = isGotoHome;
        detailPanel.IsVisible = !isGotoHome;
    }

    public void GotoView(bool isShowInput, int index, int chn)
    {
        homePanel.IsVisible = false;
        detailPanel.IsVisible = true;

        // For input, a remembered tab at or beyond MixerIndex falls back to 0, so channel
        // navigation never lands on the mixer or later pages; values outside 0 to 20 also reset to
        // 0. This remembered tab is kept only when index is negative, as GotoInputView and
        // GotoOutputView pass, so switching channels stays on the same processing page.
        int currentSelectTab = isShowInput ? inputTabControl.SelectedIndex >= MixerIndex ? 0 : inputTabControl.SelectedIndex : outputTabControl.SelectedIndex;
        if (currentSelectTab < 0 || currentSelectTab > 20) currentSelectTab = 0;
        //go to common index or to input/output view directly
        if (index >= 0)
        {
            //go to common...
            if (OtherIndexList.Contains(index))
            {
                outputTabControl.IsVisible = !isShowInput;
                inputTabControl.IsVisible = isShowInput;
                (isShowInput ? inputTabControl : outputTabControl).SelectedIndex = index;

                if (DataContext is DeviceViewModel dc1)
                {
                    // Except for the mixer, opening a common page also selects input channel 0, so
                    // a channel is selected afterwards and UpdateCurrentDSPViewName does not
                    // redirect.
                    if (index != MixerIndex)
                        dc1.InputViewModelCollection[0].IsSelected = true;
                }
                // Returning skips the channel selection and ShowView below, since the common page
                // has already chosen its tab.
                return;
            }
            //go to input output
            else
            {
                currentSelectTab = index;
                if (!isShowInput)
                {
                    // Output index mapping: 0 and 1 stay as they are, 2 to 4 become 1 to 3, and 6
                    // becomes 4 (first set to 5, then overwritten). An index of 5, or 7 and above,
                    // returns with no tab or channel chosen while the detail panel is already
                    // shown.
                    if (index >= 2) currentSelectTab = index - 1;
                    if (index >= 5 && index != 6) return;
                    if (index == 6) currentSelectTab = 4;
                }
            }
        }

        //Update device view model
        if (DataContext is DeviceViewModel dc)
        {
            // chn must be a valid position in the chosen channel collection.
            if (isShowInput)
                dc.InputViewModelCollection[chn].IsSelected = true;
            else
                dc.OutputViewModelCollection[chn].IsSelected = true;
        }

        //update view ui msg
        ShowView(isShowInput, currentSelectTab);
    }

    public void GotoMixView()
    {
        GotoView(true, MixerIndex, 0);
    }
    public void GotoInputView(int chn)
    {
        GotoView(true, -1, chn);
    }
    public void GotoOutputView(int chn)
    {
        GotoView(false, -1, chn);
    }
    public void GotoPresetView()
    {
        GotoView(true, PresetIndex, 0);
    }
    public void GotoLockView()
    {
        GotoView(true, LockIndex, 0);
    }
    public void GotoSettingView()
    {
        GotoView(true, SettingIndex, 0);
    }
    public void GotoHomeView()
    {
        GotoHome(true);
    }
    private void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        GotoPresetView();
    }
    private void Button_Click_2(object? sender, RoutedEventArgs e)
    {
        GotoLockView();
    }
    private void Button_Click_3(object? sender, RoutedEventArgs e)
    {
        GotoSettingView();
    }
    private void Button_Click_4(object? sender, RoutedEventArgs e)
    {
        GotoHomeView();
    }

    /// <summary>
    /// Runs both for user tab clicks and for SelectedIndex set in code, keeping CurrentDSPViewName
    /// in step with the visible tab.
    /// </summary>
    private void TabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is DeviceViewModel dc)
        {
            UpdateCurrentDSPViewName();
        }
    }

    //control command
    private void CopyCommandBarButton_Click(object sender, RoutedEventArgs e)
    {
        // CopyButton.Tag holds the control whose settings are copied. Its own DataContext is used
        // when it implements IClipboard, and a crossover view copies through the current output
        // channel's crossover view model instead.
        if (CopyButton.Tag is Control c)
        {
            if (c.DataContext is IClipboard clip)
            {
                clip.Copy();
            }
            if (c is XOverView xview)
            {
                if (xview.DataContext is DeviceViewModel dv)
                {
                    var vm = dv.CurrentOutputViewModel.XOverViewModel;
                    (vm as IClipboard)?.Copy();
                }
            }
        }
        // The flyout is looked up by key in this control's resources and hidden after the action;
        // a missing entry is skipped.
        var command = Resources[CommandBarFlyoutKey] as FACommandBarFlyout;
        command?.Hide();
    }
    private void PasteCommandBarButton_Click(object sender, RoutedEventArgs e)
    {
        if (CopyButton.Tag is Control c)
        {
            // Unlike copy, the IClipboard branch here also needs this view's DataContext to be a
            // DeviceViewModel, because it toggles that model's data service.
            if (DataContext is DeviceViewModel device)
            {
                if (c.DataContext is IClipboard clip)
                {
                    // IsBatch is true only while Paste runs and is reset right after it returns.
                    device.DataService.IsBatch = true;
                    clip.Paste();
                    device.DataService.IsBatch = false;
                }
            }
            if (c is XOverView xview)
            {
                if (xview.DataContext is DeviceViewModel dv)
                {
                    var vm = dv.CurrentOutputViewModel.XOverViewModel;
                    if (vm is not null)
                    {
                        dv.DataService.IsBatch = true;
                        ((IClipboard)vm).Paste();
                        dv.DataService.IsBatch = false;
                    }
                }
            }
        }
        var command = Resources[CommandBarFlyoutKey] as FACommandBarFlyout;
        command?.Hide();
    }

    private void DSPTextBox_KeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        var key = e.Key;
    }

    /// <summary>
    /// Runs on every DataContext change of the combo box and sets all bindings again each time.
    /// </summary>
    private void ComboBox_DataContextChanged(object? sender, EventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            if (DataContext is DeviceViewModel dc)
            {
                // Items and bindings come from the view's DataContext, not the combo box's. Each
                // item's PresetIndex is matched against CurrentSelectedPresetIndex, and its Name
                // is displayed; with CurrentSelectedPresetIndex at 3, the item whose PresetIndex
                // is 3 is selected.
                comboBox.ItemsSource = dc.PresetViewModel.ValidPresetCollection;
                comboBox.Bind(ComboBox.SelectedValueProperty, new Binding { Path = "PresetViewModel.CurrentSelectedPresetIndex", Source = dc });
                comboBox.SelectedValueBinding = new Binding { Path = "PresetIndex" };
                comboBox.DisplayMemberBinding = new Binding { Path = "Name" };
            }
        }
    }
}
