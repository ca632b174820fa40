/*
 * Fills the view's canvas with lock-column headers: one label and one icon button per visible
 * input or output column, taken from the DataProvider tables and filtered by the device type's
 * visibility checks. The canvas is built on load and rebuilt each time the device type raises
 * FeatureUpdated. Three handlers turn dialog results or view-model state into payloads sent
 * through DeviceViewModel.SendPayLoad: changing the password, setting login permission with the
 * password prompt, and saving the lock configuration the view model builds. Every handler does
 * nothing unless DataContext is a LockViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Media.Animation;
using SkiaSharp;
using SpeakerManager.Assets;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.ViewModels;
using System;
using System.Text;
using Avalonia.Input;
using SpeakerManager.Views.Dialogs;

namespace SpeakerManager.Views;

public partial class LockView : UserControl
{
    public LockView()
    {
        InitializeComponent();

        this.Loaded += LockView_Loaded;
        this.Unloaded += LockView_Unloaded;
    }

    private DeviceViewModel? _featureDevice;

    private void LockView_Unloaded(object? sender, RoutedEventArgs e)
    {
        if (_featureDevice != null)
        {
            _featureDevice.DeviceTypeViewModel.FeatureUpdated -= DeviceTypeViewModel_FeatureUpdated;
            _featureDevice = null;
        }
    }

    private void DeviceTypeViewModel_FeatureUpdated(object? sender, EventArgs e)
    {
        if (_featureDevice != null)
        {
            LoadCanvas(_featureDevice);
        }
    }
    
    /// <summary>
    /// The direct call draws the first layout, and the FeatureUpdated handler redraws it whenever
    /// the visible channel set can change.
    /// </summary>
    private void LockView_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is LockViewModel viewModel)
        {
            //节点变化后 功放句柄可能会变化
            LoadCanvas(viewModel.DeviceViewModel);

            if (_featureDevice != null)
            {
                _featureDevice.DeviceTypeViewModel.FeatureUpdated -= DeviceTypeViewModel_FeatureUpdated;
            }
            _featureDevice = viewModel.DeviceViewModel;
            _featureDevice.DeviceTypeViewModel.FeatureUpdated += DeviceTypeViewModel_FeatureUpdated;
        }
    }

    /// <summary>
    /// Each column resets y to 6 and uses two row passes. Pass j=0 only moves y down by 24+10=34,
    /// which leaves room for the header label at the row top. Pass j=1 places the button or side
    /// label at y=40. After each drawn column, x grows by 44+18=62, so the first columns start at
    /// x=4, 66, 128.
    /// </summary>
    private void LoadCanvas(DeviceViewModel deviceViewModel)
    {

        // Clearing first keeps repeated calls from FeatureUpdated from stacking duplicate controls
        // on the canvas.
        canvas.Children.Clear();

        double width = 4;
        double height = 6;

        double x = width;
        double y = height;

        // input
        var input_column_height = 62;
        var input_row_1_width = 44;
        var input_row_2_size = 24;
        var input_normal_width = 44;
        var input_normal_height = 44;
        var label_width = 18;
        var group_margin = 10;

        var count_1 = 2;

        float bound = 0.6f;

        // Column 0 holds only the "Input" side label. Column i≥1 reads the DataProvider input
        // tables at i-1 and checks visibility with index i+2.
        for (int i = 0; i < DataProvider.InputLockColumn; i++)
        {
            y = height;
            //第一列左右对齐
            if (i != 0)
            {
                if (!deviceViewModel.DeviceTypeViewModel.IsInputVisible(i + 2))
                {
                    // Because continue skips the x advance at the end of the loop, a hidden column
                    // takes no horizontal space and the next visible column moves left into its
                    // place.
                    continue;
                }

                var label = new TextBlock();

                label.Text = (DataProvider.InputLabelDictionary[DataProvider.InputLockLabels[i - 1]]);

                label.SetValue(Canvas.LeftProperty, x);
                label.SetValue(Canvas.TopProperty, y);

                canvas.Children.Add(label);

                for (int j = 0; j < count_1; j++)
                {
                    if (j != 0)
                    {
                        var button2 = new Button();
                        // The tag has the form "Input:<InputIndexes entry>:1", since j is always 1
                        // here. It uses the table's index, not the column number i.
                        button2.Tag = $"Input:{DataProvider.InputIndexes[i - 1]}:{j }";
                        button2.Width = i == 1 ? input_row_1_width : input_normal_width;
                        button2.Height = input_normal_height;

                        string resource_key = DataProvider.InputLockKeys[i - 1];

                        // When the key does not resolve to an Image, the button is left with no
                        // content. The icon is 44×0.6 = 26.4 px square, and it reuses the resource
                        // image's Source rather than the Image control itself.
                        if (Application.Current.FindResource(resource_key) is Image image)
                        {
                            Image icon = new Image() { Source = image.Source, Width = input_normal_width * bound, Height = input_normal_height * bound };
                            button2.Content = icon;
                        }

                        button2.SetValue(Canvas.LeftProperty, x);
                        button2.SetValue(Canvas.TopProperty, y);

                        canvas.Children.Add(button2);
                    }

                    // Rows advance by 34 after the header pass and by 54 after the button pass, so
                    // the button's top edge is always 40 regardless of column.
                    y += j == 0 ? input_row_2_size + group_margin : input_normal_height + group_margin;
                }
            }
            else
            {

                // The side label gets no column header. It sits right of x by 10 and is dropped
                // half a header row (12) to y=52.
                string value = Assets.Resources.GetString("Input");

                for (int j = 0; j < count_1; j++)
                {
                    //只渲染第二行
                    if (j != 0)
                    {
                        var textBlock = new TextBlock();
                        textBlock.Height = input_normal_height;
                        textBlock.TextAlignment = TextAlignment.Center;
                        textBlock.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                        textBlock.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
                        textBlock.Text = value.ToString();

                        textBlock.SetValue(Canvas.LeftProperty, x + 10);
                        textBlock.SetValue(Canvas.TopProperty, y + input_row_2_size / 2);
                        canvas.Children.Add(textBlock);
                    }

                    y += j == 0 ? input_row_2_size + group_margin : input_normal_height + group_margin;
                }
            }


            x += i == 1 ? input_row_1_width + label_width : input_normal_width + label_width;
        }


        // Adds a 62 px gap between the last drawn input column and the first output column.
        x += input_column_height;

        // output
        height = 6;

        y = height;

        count_1 = 2;//2行

        // Output mirrors input, with two differences. The "Output" side label is the last column
        // instead of the first, and the tables and IsOutputVisible use i directly.
        for (int i = 0; i < DataProvider.OutputLockColumn; i++)
        {
            y = height;
            //最后一列左右对齐
            if (i != DataProvider.OutputLockColumn - 1)
            {
                if (!deviceViewModel.DeviceTypeViewModel.IsOutputVisible(i))
                {
                    continue;
                }

                var label = new TextBlock();

                label.Text = (DataProvider.OutputLabelDictionary[DataProvider.OutputLockLabels[i]]);

                label.SetValue(Canvas.LeftProperty, x);
                label.SetValue(Canvas.TopProperty, y);

                canvas.Children.Add(label);


                for (int j = 0; j < count_1; j++)
                {
                    if (j != 0)
                    {
                        var button2 = new Button();
                        // Unlike input, this tag carries the raw column number i, giving
                        // "Output:<i>:1".
                        button2.Tag = $"Output:{i }:{j}";
                        // The second-to-last column takes input_row_1_width. Both widths are 44,
                        // so every button is currently the same width.
                        button2.Width = i == DataProvider.OutputLockColumn - 2 ? input_row_1_width : input_normal_width;
                        button2.Height = input_normal_height;
                        button2.FontFamily = DataProvider.IconFontFamily;

                        string resource_key = DataProvider.OutputLockKeys[i];

                        if (Application.Current.FindResource(resource_key) is Image image)
                        {
                            Image icon = new Image() { Source = image.Source, Width = input_normal_width * bound, Height = input_normal_height * bound };
                            button2.Content = icon;
                        }

                        button2.SetValue(Canvas.LeftProperty, x);
                        button2.SetValue(Canvas.TopProperty, y);

                        canvas.Children.Add(button2);
                    }

                    y += j == 0 ? input_row_2_size + group_margin : input_normal_height + group_margin;
                }
            }
            else
            {
                string value = Assets.Resources.GetString("Output");


                for (int j = 0; j < count_1; j++)
                {
                    //只渲染第二行
                    if (j != 0)
                    {
                        var textBlock = new TextBlock();
                        textBlock.Height = input_normal_height;
                        textBlock.TextAlignment = TextAlignment.Center;
                        textBlock.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                        textBlock.Text = value.ToString();

                        textBlock.SetValue(Canvas.LeftProperty, x);
                        textBlock.SetValue(Canvas.TopProperty, y + input_row_2_size / 2);
                        canvas.Children.Add(textBlock);
                    }
                    y += j == 0 ? input_row_2_size + group_margin : input_normal_height + group_margin;
                }
            }

            // This uses the same width rule as the button above, so the x spacing stays in step
            // with any width change made there.
            x += i == DataProvider.OutputLockColumn - 2 ? input_row_1_width + label_width : input_normal_width + label_width;
        }
    }


    private async void AllowNonPasswordButton_Click(object? sender, RoutedEventArgs e)
    {
    }


    //修改密码
    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is LockViewModel viewModel)
        {

            // The OK button maps to ContentDialogResult.Primary. Cancel, or closing the dialog,
            // yields another result, and then nothing is sent.
            FAContentDialog dialog = new FAContentDialog
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
            };

            dialog.BorderThickness = new Thickness(2);

            var dialogContent = new ChangePasswordDialog();
            dialogContent.Width = 300;
            dialogContent.Height = 280;

            // The dialog content shares this page's LockViewModel, so its fields bind to the same
            // state the page uses.
            dialogContent.DataContext = viewModel;
            
            dialog.Content = dialogContent;

            dialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"));


            var result = await dialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                // The payload is built and sent only when the two entries match. On a mismatch, a
                // message is shown and no command goes to the device.
                if (dialogContent.IsSamePassword())
                {
                    PasswordModifyParamPayload payload = dialogContent.GetPasswordModifyParamPayload();
                    viewModel.DeviceViewModel.SendPayLoad(DspControlType.ModifyDevicePasswordCmd, payload);
                }
                else
                {
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("PasswordNotSame"));
                    return;
                }

            }

        }
    }

    //允许无密码访问
    private async void Border_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // This runs from the pointer press on the border around the disabled checkbox. The
        // checkbox itself cannot be clicked, so this press is the only way the page changes the
        // password-required setting.
        if (DataContext is LockViewModel viewModel)
        {
            FAContentDialog dialog = new FAContentDialog
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
            };

            dialog.BorderThickness = new Thickness(2);

            var dialogContent = new EnterPasswordDialog();
            dialogContent.Width = 300;
            dialogContent.Height = 120;

            dialogContent.DataContext = viewModel;

            dialog.Content = dialogContent;

            dialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"));


            var result = await dialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                // A fresh payload is built for each confirmation, so bytes left from an earlier
                // attempt never carry over.
                SecurityParamPayload securityLockConfigPayload = new SecurityParamPayload();

                string password = dialogContent.GetPassword();

                // Only an all-digit password is sent. Any other input shows a warning, and no
                // command goes to the device.
                if (StringHelper.IsAllNumber(password))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(password);
                    // At most six ASCII bytes are copied. "12345678" becomes "123456", while
                    // "1234" fills four bytes and leaves the rest of Password as the payload's
                    // constructor set it. Array.Copy throws if Password is shorter than minLength.
                    int minLength = bytes.Length >= 6 ? 6 : bytes.Length;
                    Array.Copy(bytes, securityLockConfigPayload.Password, minLength);
                    // The flag is the inverse of the view model's current IsNeedPassword: true
                    // sends 0, false sends 1. This handler does not change IsNeedPassword itself.
                    securityLockConfigPayload.AllowOtherLogin = (byte)(viewModel.IsNeedPassword ? 0 : 1);
                    viewModel.DeviceViewModel.SendPayLoad(DspControlType.LoginPermissionSettingsCmd, securityLockConfigPayload);
                }
                else
                {
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("PasswordWarning"));
                    return;
                }
            }

        }
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is LockViewModel viewmodel)
        {
            // The view model turns the grid's checked states into the module lock payload, and the
            // payload goes out as one SecurityLockConfigCmd.
            ModuleSecurityLockPayload payload = viewmodel.LockViewModelToPayload();
            viewmodel.DeviceViewModel.SendPayLoad(DspControlType.SecurityLockConfigCmd, payload);
        }
    }
}
