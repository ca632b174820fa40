/*
 * Code-behind for the main view: it builds the add-device menu from the view model's device types,
 * starts the audio and UDP services once loaded, and keeps deviceControlView showing the right
 * page for the selected device and channel. The navigation buttons call deviceControlView
 * directly. The flyout commands act on MainViewModel.CurrentDeviceViewModel, which each handler
 * reads again from DataContext. Preset files go through DataConverter to and from
 * PresetSceneFilePayload and are either uploaded to a connected device or applied locally.
 * Firmware files are uploaded while a progress dialog is open. Most handlers return without acting
 * when DataContext is not a MainViewModel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using FluentAvalonia.UI.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using System.Text.Json;
using System.IO;
using SpeakerManager.Misc;
using System.Threading.Tasks;
using SpeakerManager.Assets;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Avalonia.VisualTree;
using static SpeakerManager.Services.DataProtocol;
using System.Xml.Linq;
using Avalonia.Markup.Xaml.MarkupExtensions;
using SpeakerManager.Views.Dialogs;
using System.Text;
using Avalonia.Media.Immutable;
using Avalonia.Controls.Primitives;


namespace SpeakerManager.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
        // Setup that needs the DataContext waits for Loaded, because the view model is not yet
        // assigned while the constructor runs.
        Loaded += MainView_Loaded;
        this.SizeChanged += MainView_SizeChanged;
     
        presetComboBox.Items.CollectionChanged +=  Items_CollectionChanged;

     


    }
    private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
    
    }

    private void MainView_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
    
     
    } 

    /// <summary>
    /// Builds one add-device menu entry per DeviceTypeViewModel, then starts the audio data
    /// service. It also subscribes to the view model's changes. UDP.Start runs even when the
    /// DataContext is not a MainViewModel.
    /// </summary>
    private void MainView_Loaded(object? sender, RoutedEventArgs e)
    {

        object? dataContext = DataContext;
        MainViewModel? mainViewModel = dataContext as MainViewModel;

        if (mainViewModel is not null)
        {
            // The menu array has exactly as many entries as DeviceTypeViewModelCollection has when
            // the view loads. Device types added later get no entry.
            MenuItem[] menuItem = new MenuItem[mainViewModel.DeviceTypeViewModelCollection.Count];
            for (int i = 0; i < menuItem.Length; i++)
            {
                MenuItem subItem = new MenuItem();
                subItem.DataContext = this.DataContext;
                // Each iteration takes its own copies of the index and the device type, so every
                // entry's lambda sees its own type rather than the last one in the loop.
                int index = i;
                DeviceTypeViewModel dv = mainViewModel.DeviceTypeViewModelCollection[index];
                
                // Header, command and parameter are set each time the item joins the logical tree.
                // Clicking the entry therefore runs AddDeviceCommand on the MainViewModel with
                // this device type as its parameter.
                subItem.AttachedToLogicalTree += (_,_) =>
                {
                    subItem.Header = dv.ModelName;
                    subItem.Bind(MenuItem.CommandProperty, new Avalonia.Data.Binding() { Source = mainViewModel, Path = "AddDeviceCommand" });
                    subItem.CommandParameter = dv;
                };

                menuItem[i] = subItem;
           
                
            }


            addMenuItem.ItemsSource = menuItem;;

            // The audio data service starts only after the menu has been built and only when a
            // MainViewModel is present.
            AudioDataService.Instance.Start();
            mainViewModel.PropertyChanged += ViewModel_PropertyChanged;
            mainViewModel.GroupViewModelCollection.CollectionChanged += GroupViewModelCollection_CollectionChanged;
        }
        UDP.Start();
    }

    /// <summary>
    /// Shows or hides the splitter, group panel and group list together. It uses the collection's
    /// count after every change of any kind: for example, removing the last group hides all three,
    /// and adding the first shows them.
    /// </summary>
    private void GroupViewModelCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // 群組控制介面的顯示與隱藏
        MainViewModel? mainViewModel = this.DataContext as MainViewModel;
        if (mainViewModel is not null)
        {
            
            if (mainViewModel.GroupViewModelCollection.Count > 0)
            {
                deviceGridSplitter.IsVisible = true;
                groupStackPanel.IsVisible = true;
                groupListBox.IsVisible = true;
            }
            else
            {
                deviceGridSplitter.IsVisible = false;
                groupStackPanel.IsVisible = false;
                groupListBox.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Only changes to CurrentDeviceViewModel move the device view. Selecting a device with no
    /// current view goes to home. Otherwise the current channel's type picks the input or output
    /// page, at that channel's index.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "CurrentDeviceViewModel")
        {
            MainViewModel? mainViewModel = this.DataContext as MainViewModel;

            if (mainViewModel is not null && mainViewModel.CurrentDeviceViewModel is not null)
            {
                RegisterCurrentDeviceViewModelEvent(mainViewModel.CurrentDeviceViewModel);
                // When CurrentViewModel is set but CurrentChannelViewModel is null, neither branch
                // runs and the displayed page stays as it was.
                if (mainViewModel.CurrentDeviceViewModel.CurrentViewModel == null)
                {
                    deviceControlView.GotoHomeView();
                }

                else if (mainViewModel.CurrentDeviceViewModel.CurrentChannelViewModel is not null)
                {
                    int index = mainViewModel.CurrentDeviceViewModel.CurrentChannelViewModel.ChannelIndex;

                    if (mainViewModel.CurrentDeviceViewModel.CurrentChannelViewModel.ChannelViewModelType == ChannelViewModelType.Input)
                    {
                        deviceControlView.GotoInputView(index);
                    }
                    else
                    {
                        deviceControlView.GotoOutputView(index);
                    }
                }
            }
        }

    }

    private void RegisterCurrentDeviceViewModelEvent(DeviceViewModel deviceViewModel)
    {
        deviceViewModel.PropertyChanged -= DeviceViewModel_PropertyChanged;
        deviceViewModel.PropertyChanged += DeviceViewModel_PropertyChanged;
    }

    private async void DeviceViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A refused login asks for the device's password and logs in again with it.
        if (e.PropertyName == nameof(DeviceViewModel.IsLoginRefused) && sender is DeviceViewModel { IsLoginRefused: true } device)
        {
            var dialogContent = new EnterPasswordDialog { Width = 300, Height = 120 };
            var dialog = new FAContentDialog
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                Content = dialogContent,
            };
            if (await dialog.ShowAsync() == FAContentDialogResult.Primary)
            {
                device.Password = dialogContent.GetPassword();
                device.SetConnectStatus(true);
            }
        }

        if (e.PropertyName == "CurrentChannelViewModel")
        {

        }
    }

    private void Item_Click(object? sender, RoutedEventArgs e)
    {
 
    }

    private void HomeButtonClick(object? sender, RoutedEventArgs e)
    {
        deviceControlView.GotoHome(true);
    }
    private void MixerButtonClick(object? sender, RoutedEventArgs e)
    {
        deviceControlView.GotoMixView();
    }

    /// <summary>
    /// Switches to the input page at the current channel's index, so the channel number carries
    /// over from whichever page was open.
    /// </summary>
    private void InputButtonClick(object? sender, RoutedEventArgs e)
    {
        MainViewModel? mainViewModel = this.DataContext as MainViewModel;

        if (mainViewModel is not null && mainViewModel.CurrentDeviceViewModel is not null)
        {
            int index = mainViewModel.CurrentDeviceViewModel.CurrentChannelViewModel.ChannelIndex;
            deviceControlView.GotoInputView(index);
        }
    }

    /// <summary>
    /// Shows the about dialog with an AboutDialog as its content. The AboutDialog shares this
    /// view's DataContext so it can bind to the main view model.
    /// </summary>
    private async void AboutButtonClick(object? sender, RoutedEventArgs e)
    {
        FAContentDialog contentDialog = new FAContentDialog()
        {
            Title = Assets.Resources.GetString("About"),
            PrimaryButtonText = Assets.Resources.GetString("OK")
        };

        contentDialog.BorderThickness = new Avalonia.Thickness(2);
        contentDialog.BorderBrush = new SolidColorBrush(Color.Parse("#FF1483A2"), 1);
 
        AboutDialog aboutDialog = new AboutDialog();
   
        aboutDialog.Width = 300;
        aboutDialog.Height = 50;
        aboutDialog.DataContext = this.DataContext;
        contentDialog.Content = aboutDialog;

        contentDialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"), 1);
        await contentDialog.ShowAsync();
    }
    /// <summary>
    /// Same as the input button, but opens the output page at the current channel's index.
    /// </summary>
    private void OutputButtonClick(object? sender, RoutedEventArgs e)
    {
        MainViewModel? mainViewModel = this.DataContext as MainViewModel;

        if (mainViewModel is not null && mainViewModel.CurrentDeviceViewModel is not null)
        {
            int index = mainViewModel.CurrentDeviceViewModel.CurrentChannelViewModel.ChannelIndex;
            deviceControlView.GotoOutputView(index);
        }
      
    }

    private void SettingButton_Click(object sender, RoutedEventArgs e)
    {
        deviceControlView.GotoSettingView();
    }

    private void PresetButton_Click(object sender, RoutedEventArgs e)
    {
        deviceControlView.GotoPresetView();
    }

    private void SecurityButton_Click(object sender, RoutedEventArgs e)
    {
        deviceControlView.GotoLockView();
    }

    /// <summary>
    /// Opens the device flyout in transient or standard mode. Reset is enabled only when a device
    /// is selected and its ConnectStatusViewModel reports connected.
    /// </summary>
    public void ShowMenu(bool isTransient, Control control)
    {
        MainViewModel? mainViewModel = this.DataContext as MainViewModel;

        if (mainViewModel is not null)
        {
            FACommandBarFlyout? flyout = this.Resources["DeviceCommandBarFlyout"] as FACommandBarFlyout;
            flyout.ShowMode = isTransient ? FlyoutShowMode.Transient : FlyoutShowMode.Standard;

            if (mainViewModel.CurrentDeviceViewModel is not null)
            {
                ResetButton.IsEnabled = mainViewModel.CurrentDeviceViewModel.ConnectStatusViewModel.IsConnected;
            }
            else
            {
                ResetButton.IsEnabled = false;
            }

            flyout.ShowAt(control);
        }


    }

    /// <summary>
    /// Stores the target control in CopyButton.Tag so the copy and paste handlers can find the text
    /// box the flyout was opened for.
    /// </summary>
    public void ShowDefaultMenu(bool isTransient, Control control)
    {
        FACommandBarFlyout? flyout = this.Resources["DefaultCommandBarFlyout"] as FACommandBarFlyout;
        flyout.ShowMode = isTransient ? FlyoutShowMode.Transient : FlyoutShowMode.Standard;
        CopyButton.Tag = control;
        flyout.ShowAt(control);
    }

    /// <summary>
    /// Copies only when the stored target is a TextBox, and only its selected text. The flyout is
    /// hidden either way.
    /// </summary>
    private void CopyCommandBarButton_Click(object? sender, RoutedEventArgs e)
    {

        TextBox? textBox = CopyButton.Tag as TextBox;


        if (textBox is not null)
        {
            AppClipboard.SetData(textBox.SelectedText);
        }

        FACommandBarFlyout? defaultCommandBarFlyout = this.Resources["DefaultCommandBarFlyout"] as FACommandBarFlyout;
        defaultCommandBarFlyout.Hide();

    }

    private void PasteCommandBarButton_Click(object? sender, RoutedEventArgs e)
    {
        TextBox? textBox = CopyButton.Tag as TextBox;

        FACommandBarFlyout? defaultCommandBarFlyout = this.Resources["DefaultCommandBarFlyout"] as FACommandBarFlyout;
        defaultCommandBarFlyout.Hide();
    }

    /// <summary>
    /// A right-click opens the device flyout in standard mode at the pressed element. Any press,
    /// right-click or not, brings back the device control view and hides both group views.
    /// </summary>
    private void Border_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        Avalonia.Input.PointerPoint point = e.GetCurrentPoint(this);
        if (point.Properties.IsRightButtonPressed)
        {
            ShowMenu(false, sender as Control);
        }

        deviceControlView.IsVisible = true;
        inputGroupView.IsVisible = false;
        outputGroupView.IsVisible = false;
    }

    /// <summary>
    /// Loads a preset file chosen by the user. If the file's input and output channel counts match
    /// the current device, it is uploaded when the device is connected and applied to the view
    /// model when it is not.
    /// </summary>
    private async void LoadPresetCommandBar_Click(object? sender, RoutedEventArgs e)
    {
        // 讀檔，填入資料到viewModel
        IStorageProvider? sp = TopLevel.GetTopLevel(this)!.StorageProvider;


        IReadOnlyList<IStorageFile> files = await sp.OpenFilePickerAsync(new FilePickerOpenOptions()
        {
            FileTypeFilter = new List<FilePickerFileType>() { AppFilePickerFileTypes.PresetFile },
            AllowMultiple = false,
        });

        if (files.Count >= 1)
        {

            Stream stream = await files[0].OpenReadAsync();
            
            try
            {
                using BinaryReader streamReader = new BinaryReader(stream);
                // The whole file is read into one buffer. The same bytes are parsed here and, for
                // a connected device, sent unchanged.
                byte[] bytes = streamReader.ReadBytes((int)stream.Length);



                MainViewModel? mainViewModel = this.DataContext as MainViewModel;


                if (mainViewModel is not null)
                {
                    DeviceViewModel? deviceViewModel = mainViewModel.CurrentDeviceViewModel;
        
                    if (deviceViewModel is not null)
                    {
                        try
                        {
                            PresetSceneFilePayload presetSceneFilePayload = DataConverter.ToStruct<PresetSceneFilePayload>(bytes);
                            // Both counts must match. For example, a device with 4 inputs and 8
                            // outputs accepts only a file whose header says 4 and 8; any other
                            // combination shows the mismatch message.
                            if (deviceViewModel.InputViewModelCollection.Count == presetSceneFilePayload.FileHead.InputChannelNum &&
                            deviceViewModel.OutputViewModelCollection.Count == presetSceneFilePayload.FileHead.OutputChannelNum)
                            {
                                if (deviceViewModel.ConnectStatusViewModel.IsConnected)
                                {
                                    // On the connected path the bytes go to the device and the
                                    // local view model is not changed here.
                                    deviceViewModel.DataService.PresetFileTransmissionDataService.InitUploadBytes(
                                        255,
                                        bytes);

                                    deviceViewModel.DataService.SendFilePayload(deviceViewModel.DataService.PresetFileTransmissionDataService, 500, DspControlType.PcUploadPresetSceneFilePayloadCmd);
                                }
                                else
                                {
                                    deviceViewModel.SetPresetSceneFilePayloadToDeviceViewModel(presetSceneFilePayload);
                                }
                            }
                            else
                            {
                                await MessageContentDialog.ShowMessage(Assets.Resources.GetString("PresetChannelMismatch"));
                            }
                        }
                        catch (Exception ex)
                        {
                            await MessageContentDialog.ShowMessage(Assets.Resources.GetString("PresetFileError"));
                        }

                    }
                }
            }
            finally
            {
                // The stream is disposed in every outcome, including the mismatch message and the
                // error message.
                if (stream is not null)
                {
                    await stream.DisposeAsync();
                }
            }


         
            
        }


      
    }

    

    /// <summary>
    /// Sets the selected device's status to disconnected first, then removes it from the device
    /// list.
    /// </summary>
    private void DeleteCommandBar_Click(object? sender, RoutedEventArgs e)
    {

        MainViewModel? mainViewModel = this.DataContext as MainViewModel;
        if (mainViewModel is not null)
        {
            DeviceViewModel? deviceViewModel = mainViewModel.CurrentDeviceViewModel;
            if (deviceViewModel is not null)
            {
                deviceViewModel.SetConnectStatus(false);
                mainViewModel.DeviceViewModelCollection.Remove(deviceViewModel);
            }
        }
    }

    /// <summary>
    /// Saves the current device's settings as a preset file. The picker returns null when
    /// cancelled, and then nothing is written.
    /// </summary>
    private async void SavePresetCommandBar_Click(object? sender, RoutedEventArgs e)
    {
        // 儲存檔案

        IStorageProvider? sp = TopLevel.GetTopLevel(this)!.StorageProvider;
        var file = await sp.SaveFilePickerAsync(new FilePickerSaveOptions()
        {
            FileTypeChoices = new[]
            {
                  new FilePickerFileType("Preset File") { Patterns = new[] { "*.preset" } }
            }
        });
        if (file is not null)
        {
            Stream stream = await file.OpenWriteAsync();

            try
            {
                using BinaryWriter writer = new BinaryWriter(stream);

                MainViewModel? mainViewModel = this.DataContext as MainViewModel;
                if (mainViewModel is not null)
                {
                    DeviceViewModel? deviceViewModel = mainViewModel.CurrentDeviceViewModel;
                    if (deviceViewModel is not null)
                    {
                        PresetSceneFilePayload presetSceneFilePayload = deviceViewModel.DeviceViewModelToPresetSceneFilePayload();

                        // The six UTF-8 bytes of "PRESET" overwrite the start of the payload's
                        // Filename array. The rest of that array keeps what
                        // DeviceViewModelToPresetSceneFilePayload put there.
                        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes("PRESET");
                        Array.Copy(nameBytes, presetSceneFilePayload.Filename, nameBytes.Length);

                        // The payload is turned into bytes with the same DataConverter the load
                        // handler uses to read it back.
                        byte[] bytes = DataConverter.ToBytes(presetSceneFilePayload);
                        writer.Write(bytes);

                    }
                }
            }
            finally
            {
                if (stream is not null)
                {
                    await stream.DisposeAsync();
                }
            }
        
        }

   
    }

    /// <summary>
    /// Uploads a firmware file to the selected device and shows a progress dialog while it runs.
    /// Nothing is sent unless the device is connected.
    /// </summary>
    private async void UpgradeButton_Click(object? sender, RoutedEventArgs e)
    {

        

        try
        {
            // Yielding makes the rest of the handler continue as a later continuation instead of
            // running inside the click event itself.
            await Task.Yield();

            TopLevel? topLevel = TopLevel.GetTopLevel(this);

            // The pattern match ends the handler when there is no top level or it has no storage
            // provider.
            if (topLevel?.StorageProvider is not { } provider)
            {
                return;
            }


            IReadOnlyList<IStorageFile> files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions()
            {
                FileTypeFilter = new List<FilePickerFileType>() { AppFilePickerFileTypes.OtaFile },
                AllowMultiple = false,
            });

            if (files.Count >= 1)
            {

                Stream stream = await files[0].OpenReadAsync();
                try
                {
                    using var streamReader = new BinaryReader(stream);
                    byte[] bytes = streamReader.ReadBytes((int)stream.Length);


                    MainViewModel? mainViewModel = this.DataContext as MainViewModel;
                    if (mainViewModel is not null)
                    {
                        DeviceViewModel? viewModel = mainViewModel.CurrentDeviceViewModel;

                        if (viewModel is not null && viewModel.ConnectStatusViewModel.IsConnected)
                        {
                            // The upload data is loaded and the transfer started before the dialog
                            // appears, so the dialog only reports progress on a transfer already
                            // running.
                            viewModel.DataService.UpgradeTransmissionDataService.InitUploadBytes(bytes);
                            viewModel.DataService.SendFilePayload(viewModel.DataService.UpgradeTransmissionDataService, DataProvider.OnePacketSize, DspControlType.UpgradeCmd);

                            
                            FATaskDialog td = new()
                            {
                                ShowProgressBar = true,
                                IconSource = new FASymbolIconSource()
                                {
                                    Symbol = FASymbol.Important
                                },
                                SubHeader = Assets.Resources.GetString("Upgrading"),
                                Background = new SolidColorBrush(Color.Parse("#FF242D35"), 1),
                                HeaderBackground = new SolidColorBrush(Color.Parse("#FF242D35"), 1),
                                Content = Assets.Resources.GetString("UpgradeProgress"),
                                Buttons =
                            {
                                FATaskDialogButton.CancelButton,
                            }
                            };

                            td.Buttons[0].Text = Assets.Resources.GetString("Cancel");

                            td.BorderThickness = new Thickness(2);
                            td.CornerRadius = new CornerRadius(4);

                            // The Cancel button is disabled as soon as the dialog opens, so the
                            // user cannot close the dialog that way during the upload.
                            td.Opened += (s, e) =>
                            {
                                s.Buttons[0].IsEnabled = false;
                                ShowUpgradeProgress(viewModel, s);
                            };

                            // Setting XamlRoot places the TaskDialog on this view's window (Avalonia 12's
                            // VisualRoot is the window's host, which the dialog cannot own).
                            td.XamlRoot = TopLevel.GetTopLevel(this);

                            var result = await td.ShowAsync(false);

                            if (result is FATaskDialogStandardResult)
                            {
                                FATaskDialogStandardResult r = (FATaskDialogStandardResult)result;
                                // Only a Cancel or Close result clears the pending upload bytes.
                                // Other results leave them as they are.
                                if (r == FATaskDialogStandardResult.Cancel || r == FATaskDialogStandardResult.Close)
                                {
                                    viewModel.DataService.UpgradeTransmissionDataService.ClearUploadBytes();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (stream is not null)
                    {
                        await stream.DisposeAsync();
                    }
                }
            }
        }
        catch (System.Exception)
        {
        }
        
    }

    /// <summary>
    /// The clicked button's DataContext is a DeviceViewModel from the device list. Making it
    /// CurrentDeviceViewModel triggers ViewModel_PropertyChanged, which moves deviceControlView to
    /// that device's page.
    /// </summary>
    private void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        Button? button = e.Source as Button;
        if (button is not null)
        {
            DeviceViewModel? deviceViewModel = button.DataContext as DeviceViewModel;

            if (deviceViewModel is not null)
            {
                MainViewModel? mainViewModel = this.DataContext as MainViewModel;

                if (mainViewModel is not null)
                {
                    mainViewModel.CurrentDeviceViewModel = deviceViewModel;
                }
            }
        }
    }

    /// <summary>
    /// Sends a chosen file, as audio data, through the current device's ProcessAudioDataPayload in
    /// fixed chunks on a background thread.
    /// </summary>
    private async void TestButton_Click(object? sender, RoutedEventArgs e)
    {

        IReadOnlyList<IStorageFile> files = await TopLevel.GetTopLevel(this).StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
        {
            AllowMultiple = false
        });

        
        if (files.Count >= 1)
        {
            // 测试 Step 0: 取得选择的测试文档
            Stream stream = await files[0].OpenReadAsync();
            long streamLength = stream.Length;
            try
            {
                using var streamReader = new BinaryReader(stream);

                byte[] bytes = streamReader.ReadBytes((int)streamLength);

                // Each chunk is 2048 bytes and becomes a payload of len / 2 = 1024 samples.
                int len = 2048;
                int pos = 0;
                byte[] tempBytes = new byte[len];

                MainViewModel? mainViewModel = this.DataContext as MainViewModel;

                if (mainViewModel is not null && mainViewModel.CurrentDeviceViewModel is not null)
                {
                    await Task.Run(()=> {
                        // Only full chunks that end strictly before the end of the file are sent.
                        // For a 5000-byte file, chunks start at 0 and 2048. At 4096 the check 4096
                        // + 2048 < 5000 fails, so the last 904 bytes are not sent.
                        while (pos + len < bytes.Length)
                        {
                            UploadChannelAudioDataPayload uploadChannelAudioDataPayload =
                             new UploadChannelAudioDataPayload((ushort)(len / 2));
                            uploadChannelAudioDataPayload.AlgorithmTypeIndex = 256;
                            // The timestamp counts samples rather than bytes, two bytes per
                            // sample, matching len / 2. For example, the chunk at pos 2048 gets
                            // timestamp 1024.
                            uploadChannelAudioDataPayload.Timestamp = (uint)pos / (uint)2;
                            // tempBytes is reused for every chunk. Each chunk is converted into
                            // the payload's AudioData before the next chunk overwrites the buffer.
                            Array.Copy(bytes, pos, tempBytes, 0, len);
                            Array.Copy(AudioProcessService.Instance.ConvertSampleToFloat(tempBytes), 0, uploadChannelAudioDataPayload.AudioData, 0, len / 2);
                            pos = pos + len;

                            mainViewModel.CurrentDeviceViewModel.DataService.ProcessAudioDataPayload(uploadChannelAudioDataPayload);
                        }
                    });
                }

            }
            finally
            {
                if (stream is not null)
                {
                    await stream.DisposeAsync();
                }
            }





        }
        

    }


    /// <summary>
    /// When the combo box's DataContext is a DeviceViewModel, fills the combo box with that device's
    /// valid presets and binds the selection to PresetViewModel.CurrentSelectedPresetIndex.
    /// </summary>
    private void ComboBox_DataContextChanged(object? sender, EventArgs e)
    {
        ComboBox? comboBox = sender as ComboBox;

        if (comboBox is not null)
        {
            // The combo box's own DataContext is the current device (the view's is MainViewModel).
            DeviceViewModel? deviceViewModel = comboBox.DataContext as DeviceViewModel;

            if (deviceViewModel is not null)
            {
                comboBox.ItemsSource = deviceViewModel.PresetViewModel.ValidPresetCollection;
                comboBox.Bind(SelectingItemsControl.SelectedValueProperty, new Avalonia.Data.Binding()
                {
                    Source = deviceViewModel,
                    Path = "PresetViewModel.CurrentSelectedPresetIndex"
                });
                // The selected value is the item's PresetIndex, so that is the number kept in
                // CurrentSelectedPresetIndex, while the item's Name is what the list shows.
                comboBox.SelectedValueBinding = new Avalonia.Data.Binding() { Path = "PresetIndex" };
                comboBox.DisplayMemberBinding = new Avalonia.Data.Binding() { Path = "Name" };
            }
        }
    }

    /// <summary>
    /// After the user confirms, sends the device a PresetSceneFileClearCmd with a
    /// ClearPresetsSceneParamPayload.
    /// </summary>
    private async void PresetResetCommandBar_Click(object? sender, RoutedEventArgs e)
    {
        // PC 預設場景檔
        MainViewModel? mainViewModel = this.DataContext as MainViewModel;
        if (mainViewModel is not null)
        {
            DeviceViewModel? viewModel = mainViewModel.CurrentDeviceViewModel;
            if (viewModel is not null)
            {
                FAContentDialogResult result = await MessageContentDialog.ShowMessage(Assets.Resources.GetString("DSPRestTip"));
                // Only the primary button sends the clear command. Any other result leaves the
                // device unchanged.
                if (result == FAContentDialogResult.Primary)
                {
                    // 預設檔及元器件初始值到預設QD檔
                    ClearPresetsSceneParamPayload clearPresetsSceneParamPayload = new ClearPresetsSceneParamPayload()
                    {
                        Cmd = 0,
                        SceneID = 255,
                    };
                    viewModel.SendPayLoad(DspControlType.PresetSceneFileClearCmd,
                     clearPresetsSceneParamPayload);
                }
            }
        }
    }
}
