/*
 * Builds a canvas of per-channel controls for one device and binds each control to that channel's
 * settings. LoadCanvas clears and refills the canvas from a DeviceViewModel: the input columns
 * come first, then a gap, then the output columns. Each group has a column of row labels, and
 * flowCanvas gets geometry worked out from the same spacing constants. Each control's value binds
 * to its channel's view model, and GetBinding adds an inverted lock flag so that locked settings
 * are disabled. Each input row's source combo box has a hidden signal button stored in
 * signalButtons at index row−1. ComboBox_SelectionChanged hides that button, and
 * SignalButton_Click opens the test-signal dialog.
 */
#pragma warning disable CS0169,CS0649,CS0414
namespace SpeakerManager.Views
{
    using Avalonia;
    using Avalonia.Collections;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Interactivity;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml;
    using Avalonia.Media;
    using Avalonia.Styling;
    using FluentAvalonia.UI.Controls;
    using SpeakerManager.Assets;
    using SpeakerManager.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// DeviceControlView.axaml.cs.
    /// </summary>
    public partial class DeviceControlView : UserControl
    {
        /// <summary>
        /// Rebuilds the whole control grid, so it must run again whenever the device or its channel
        /// counts change. Hidden columns take no space within their group, but the x offset of the
        /// output group grows by one column pitch for each of them.
        /// </summary>
        private void LoadCanvas(DeviceViewModel deviceViewModel)
        {

            // Clears the list first so that signalButtons[k] always belongs to row k+1 of the
            // layout being built.
            this.signalButtons.Clear();
            // Clearing the children also removes flowCanvas. It is added back at once, before any
            // control, so it is drawn beneath them.
            this.canvas.Children.Clear();

            this.canvas.Children.Add(this.flowCanvas);
            double x = 0;
            double y = 4;
            double canvasX = x;
            double canvasY = y;
            // Used only for the horizontal gap between the input group and the output group.
            const double labelDeviceSpace = 218;

            const double columnWidth = 44;
            const double buttonWidth = 90;
            const int nameHeight = 24;
            const double rowHeight = 44;
            const double columnGap = 17;
            // The vertical gap between control rows: y advances by rowHeight + rowGap per row. It
            // is recomputed for each group so that the rows fill useableHeight.
            double rowGap = 10;
            const double controlPanelHeight = 10;
            const double useableHeight = 482;
            _ = deviceViewModel.DeviceTypeViewModel.InputNumber;
            // Row 0 is the header row for column labels, and rows 1..InputNumber hold one input
            // channel each. That is why the controls below use channel index j − 1.
            int maxRow = deviceViewModel.DeviceTypeViewModel.InputNumber + 1;
            // With InputNumber = 8, maxRow = 9, the spacing is (482 − 4 − 396 − 10) / 7 = 72 / 7 ≈
            // 10.29. InputNumber must be at least 2, or the divisor is zero or negative.
            rowGap = (useableHeight - 4 - (maxRow * rowHeight) - 10) / (maxRow - 2);
            int visibleInputCount = deviceViewModel.DeviceTypeViewModel.GetInputVisibleNumber();
            this.flowCanvas.InputColumnCount = visibleInputCount;
            this.flowCanvas.InputRowCount = maxRow - 1;
            // The flow canvas's row pitch equals the y step between control rows, so the lines it
            // draws stay level with each row.
            double linePadding = rowHeight + rowGap;
            this.flowCanvas.InLinePadding = linePadding;
            // The y value reduces to 4 + 10 + 22 + 24 = 60. The first control row starts at 4 + 24
            // + 10 = 38, so 60 is its vertical middle (38 + 44/2). The x value is 0 + 44 + 17 + 2
            // = 63.
            this.flowCanvas.StartPoint = new Point(x + columnWidth + columnGap + 2, y + rowHeight + controlPanelHeight + (columnWidth / 2) + nameHeight - rowHeight);
            // Spans the visible input columns. With six visible columns, X = 63 + (5·44 + 4·17) −
            // 4 + (90 − 44) = 393, and y is the same as the start point.
            this.flowCanvas.EndPoint = new Point(this.flowCanvas.StartPoint.X + (((visibleInputCount - 1) * columnWidth) + ((visibleInputCount - 2) * columnGap)) - 4 + (buttonWidth - columnWidth), y + rowHeight + controlPanelHeight + (columnWidth / 2) + nameHeight - rowHeight);
            this.flowCanvas.DataContext = deviceViewModel.MixerViewModel;
            const float iconScale = 0.6f;
            // Walks every possible input column. An invisible column adds no controls and does not
            // advance canvasX.
            for (int i = 0; i < DataProvider.InputColumn; i++)
            {
                if (deviceViewModel.DeviceTypeViewModel.IsInputVisible(i))
                {
                    // Each column starts again at the top of the grid.
                    y = 4;
                    // Column 0 holds the row letters. Every other column takes its header and keys
                    // from index i − 1, because column 0 has no entry in InputLabels, InputKeys or
                    // InputIndexes.
                    if (i != 0)
                    {
                        TextBlock label = new TextBlock();
                        label.Text = DataProvider.InputLabelDictionary[DataProvider.InputLabels[i - 1]];
                        double labelX = canvasX;

                        // Small hand-tuned nudges for the headers of columns 1–5. Headers longer
                        // than two characters move back 4 units, so a column-3 header of three
                        // letters sits at canvasX + 3.
                        if (i < 6)
                        {
                            labelX = canvasX + 7;
                            if (label.Text.Length > 2)
                            {
                               labelX -= 4;
                            }
                        }                      

                        label.SetValue(Canvas.LeftProperty, labelX);
                        label.SetValue(Canvas.TopProperty, y + 6);
                        this.canvas.Children.Add(label);

                        // j = 0 only moves y past the header. Controls are created for j ≥ 1 and
                        // bound to channel j − 1.
                        for (int j = 0; j < maxRow; j++)
                        {
                            if (j != 0)
                            {
                                if (i == 1)
                                {
                                    // Column 1 is the source selector. The list of sources depends
                                    // on whether the device is Dante.
                                    ComboBox comboBox = new ComboBox();
                                    comboBox.ItemsSource = deviceViewModel.IsDante ? DataProvider.SignalSourceCollection : DataProvider.AnalogSignalSourceCollection;
                                    comboBox.SelectedValueBinding = new Binding { Path = "KeyValue" };
                                    comboBox.DisplayMemberBinding = new Binding()
                                    {
                                        Path = "StringValue",
                                    };
                                    // Items match on their KeyValue, which is bound to the
                                    // channel's SignalSource.Value. DisplayMemberBinding shows
                                    // each item's StringValue.
                                    comboBox.Bind(ComboBox.SelectedValueProperty, new Binding { Source = deviceViewModel.InputViewModelCollection[j - 1], Path = "SignalSource.Value" });
                                    deviceViewModel.InputViewModelCollection[j - 1].PropertyChanged -= this.DeviceControlView_PropertyChanged;
                                    deviceViewModel.InputViewModelCollection[j - 1].PropertyChanged += this.DeviceControlView_PropertyChanged;
                                    comboBox.SelectedIndex = deviceViewModel.InputViewModelCollection[j - 1].SignalSource.Value;
                                    comboBox.Width = buttonWidth;
                                    comboBox.Height = rowHeight;
                                    // The 1-based row number goes in Tag.
                                    // ComboBox_SelectionChanged uses it to find signalButtons[row
                                    // − 1].
                                    comboBox.Tag = j;
                                    comboBox.SetValue(Canvas.LeftProperty, canvasX);
                                    comboBox.SetValue(Canvas.TopProperty, y);
                                    this.canvas.Children.Add(comboBox);
                                    comboBox.SelectionChanged += this.ComboBox_SelectionChanged;
                                    // Every source row gets a signal button that starts hidden. It
                                    // is appended in row order, which keeps signalButtons aligned
                                    // with the Tag numbers of the combo boxes.
                                    Button signalButton = new Button();
                                    signalButton.Click += this.SignalButton_Click;
                                    signalButton.IsVisible = false;
                                    signalButton.Width = 30;
                                    signalButton.Height = 30;
                                    signalButton.FontFamily = DataProvider.IconFontFamily;
                                    signalButton.Content = "\uE641";
                                    signalButton.SetValue(Canvas.LeftProperty, canvasX);
                                    // On row 4 the 30-unit button sits above its combo box with a
                                    // 4-unit gap. On all other rows it sits 4 units below the box.
                                    if (j == 4)
                                    {
                                        signalButton.SetValue(Canvas.TopProperty, y - 30 - 4);
                                    }
                                    else
                                    {
                                        signalButton.SetValue(Canvas.TopProperty, y + rowHeight + 4);
                                    }

                                    this.signalButtons.Add(signalButton);
                                    this.canvas.Children.Add(signalButton);
                                }
                                else if (i == 2 || i == 5)
                                {
                                    // Columns 2 and 5 are toggles: column 2 uses the mute theme
                                    // and binds Mute, and column 5 binds Invert. Both bind through
                                    // the channel's Value property.
                                    CheckBox checkBox = new CheckBox();
                                    string key = i == 2 ? "MuteIconCheckButton" : "IconCheckButton";
                                    checkBox.Theme = (ControlTheme)Application.Current.FindResource(key);
                                    checkBox.Background = (LinearGradientBrush)Application.Current.FindResource("ButtonLinearBrush");
                                    Binding isCheckedBinding = new Binding
                                    {
                                        Source = i == 2 ? deviceViewModel.InputViewModelCollection[j - 1].Mute : deviceViewModel.InputViewModelCollection[j - 1].Invert,
                                        Path = "Value",
                                    };
                                    checkBox.Bind(ToggleButton.IsCheckedProperty, isCheckedBinding);
                                    checkBox.Tag = $"Output:{i}:{j}";
                                    checkBox.Width = i == 1 ? buttonWidth : columnWidth;
                                    checkBox.Height = rowHeight;
                                    checkBox.FontFamily = DataProvider.IconFontFamily;
                                    
                                    // Only the mute toggle swaps its icon on change. The invert
                                    // toggle keeps the icon set below.
                                    if (i == 2)
                                    {
                                        checkBox.IsCheckedChanged += this.CheckBox_IsCheckedChanged;
                                    }

                                    // If the icon resource is missing or is not an Image, the
                                    // toggle is left without content.
                                    string iconKey = (DataProvider.InputKeys[i - 1]);
                                    Image iconImage = Application.Current.FindResource(iconKey) as Image;
                                    if (iconImage != null)
                                    {
                                        Image icon2 = new Image()
                                        {
                                            Source = iconImage.Source,
                                            Width = columnWidth * iconScale,
                                            Height = rowHeight * iconScale,
                                        };

                                        checkBox.Content = icon2;
                                    }

                                    // A null binding means no lockable model was found, so the
                                    // control stays enabled.
                                    Binding binding = this.GetBinding(DataProvider.InputLabels[i - 1], ChannelViewModelType.Input, deviceViewModel, j - 1);
                                    if (binding != null)
                                    {
                                        checkBox.Bind(IsEnabledProperty, binding);
                                    }

                                    checkBox.SetValue(Canvas.LeftProperty, canvasX);
                                    checkBox.SetValue(Canvas.TopProperty, y);
                                    this.canvas.Children.Add(checkBox);
                                }
                                else
                                {
                                    // All other input columns are plain buttons. Button_Click
                                    // reads their Tag, in the form "Input:<index>:<row>".
                                    Button button = new Button();
                                    button.Tag = $"Input:{DataProvider.InputIndexes[i - 1]}:{j}";
                                    button.Click += this.Button_Click;
                                    button.Width = i == 1 ? buttonWidth : columnWidth;
                                    button.Height = rowHeight;
                                    Binding binding = this.GetBinding(DataProvider.InputLabels[i - 1], ChannelViewModelType.Input, deviceViewModel, j - 1);
                                    if (binding != null)
                                    {
                                        button.Bind(IsEnabledProperty, binding);
                                    }

                                    string iconKey = (DataProvider.InputKeys[i - 1]);
                                    Image iconImage = Application.Current.FindResource(iconKey) as Image;
                                    if (iconImage != null)
                                    {
                                        Image icon = new Image()
                                        {
                                            Source = iconImage.Source,
                                            Width = columnWidth * iconScale,
                                            Height = rowHeight * iconScale,
                                        };

                                        button.Content = icon;
                                    }

                                    button.SetValue(Canvas.LeftProperty, canvasX);
                                    button.SetValue(Canvas.TopProperty, y);
                                    this.canvas.Children.Add(button);
                                }
                            }

                            // After the header row y moves 24 + 10 = 34. After each control row it
                            // moves 44 + rowGap.
                            y += j == 0 ? nameHeight + controlPanelHeight : rowHeight + rowGap;
                        }
                    }
                    else
                    {
                        // Row labels count up from 'A' by incrementing the character, giving one
                        // letter per input channel.
                        char index = 'A';
                        for (int j = 0; j < maxRow; j++)
                        {
                            if (j != 0)
                            {
                                TextBlock label = new TextBlock
                                {
                                    Height = rowHeight,
                                    TextAlignment = TextAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Right,
                                    Text = index.ToString(),
                                };
                                label.SetValue(Canvas.LeftProperty, canvasX + 30);
                                label.SetValue(Canvas.TopProperty, y + (nameHeight / 2));
                                index++;
                                this.canvas.Children.Add(label);
                            }

                            y += j == 0 ? nameHeight + controlPanelHeight : rowHeight + rowGap;
                        }
                    }

                    // Column 1 is wider: it advances 90 + 17 = 107, while every other column
                    // advances 44 + 17 = 61.
                    canvasX += i == 1 ? buttonWidth + columnGap : columnWidth + columnGap;
                }
            }

            int visibleOutputCount = deviceViewModel.DeviceTypeViewModel.GetOutputVisibleNumber();

            int hiddenOutputNumber = deviceViewModel.DeviceTypeViewModel.GetHiddenOutputNumber();

            // The output group starts past the inputs and labelDeviceSpace, plus 61 for each
            // hidden input or output column. With canvasX = 500, two hidden inputs and no hidden
            // outputs, x = 500 + 218 + 122 = 840.
            x = canvasX + labelDeviceSpace + (deviceViewModel.DeviceTypeViewModel.GetHiddenInputNumber() * (columnWidth + columnGap)) + (hiddenOutputNumber * (columnWidth + columnGap));
            y = 6;
            canvasX = x;
            canvasY = y;
            maxRow = deviceViewModel.DeviceTypeViewModel.OutputNumber + 1;
            // The same fill formula as the inputs, but it starts from y = 6. With OutputNumber = 8
            // this gives (482 − 6 − 396 − 10) / 7 = 10.
            rowGap = (useableHeight - y - (maxRow * rowHeight) - 10) / (maxRow - 2);
            _ = deviceViewModel.DeviceTypeViewModel.OutputNumber;
            this.flowCanvas.OutputColumnCount = visibleOutputCount;
            this.flowCanvas.OutLinePadding = rowHeight + rowGap;
            this.flowCanvas.OutputRowCount = maxRow - 1;
            // As for the inputs, y = 6 + 10 + 22 + 24 = 62, which is the middle of the first
            // output row (6 + 34 + 22).
            this.flowCanvas.StartColPoint = new Point(x + 2, y + rowHeight + controlPanelHeight + (columnWidth / 2) + nameHeight - rowHeight);
            this.flowCanvas.EndColPoint = new Point(this.flowCanvas.StartColPoint.X + (((visibleOutputCount - 1) * columnWidth) + ((visibleOutputCount - 2) * columnGap)) - 4 + (buttonWidth - columnWidth), y + rowHeight + controlPanelHeight + (columnWidth / 2) + nameHeight - rowHeight);
            // Asks flowCanvas to redraw, since its counts and endpoints have just changed.
            this.flowCanvas.InvalidateVisual();
            // Output columns use OutputLabels and OutputKeys at index i directly, with no offset.
            for (int i = 0; i < DataProvider.OutputColumn; i++)
            {
                if (deviceViewModel.DeviceTypeViewModel.IsOutputVisible(i))
                {
                    y = canvasY;
                    // The last output column holds the row numbers. Every other visible column
                    // holds controls.
                    if (i != DataProvider.OutputColumn - 1)
                    {
                        TextBlock label2 = new TextBlock();
                        label2.Text = DataProvider.OutputLabelDictionary[DataProvider.OutputLabels[i]];
                        double labelX = canvasX;
                        // Hand-tuned header nudges: column 2 moves 8 right, column 3 moves 4 left,
                        // and later columns move 2 right.
                        if (i == 2)
                        {
                            labelX += 8;
                        }

                        if (i == 3)
                        {
                            labelX -= 4;
                        }

                        if (i > 3)
                        {
                            labelX += 2;
                        }

                        label2.SetValue(Canvas.LeftProperty, labelX);
                        label2.SetValue(Canvas.TopProperty, y + 6);
                                               
                        this.canvas.Children.Add(label2);

                        for (int j = 0; j < maxRow; j++)
                        {
                            if (j != 0)
                            {
                                // The second-to-last column is a wide combo box with a single
                                // fixed analog entry, preselected. It is not bound to any channel.
                                if (i == DataProvider.OutputColumn - 2)
                                {
                                    ComboBox comboBox = new ComboBox();
                                    _ = comboBox.Items.Add(SpeakerManager.Assets.Resources.Analog);
                                    comboBox.SelectedIndex = 0;
                                    comboBox.Width = buttonWidth;
                                    comboBox.Height = rowHeight;
                                    comboBox.SetValue(Canvas.LeftProperty, canvasX);
                                    comboBox.SetValue(Canvas.TopProperty, y);
                                    this.canvas.Children.Add(comboBox);
                                }
                                else if (i == 5 || i == 7)
                                {
                                    CheckBox checkBox = new CheckBox();
                                    string key = i == 7 ? "MuteIconCheckButton" : "IconCheckButton";
                                    checkBox.Theme = (ControlTheme)Application.Current.FindResource(key);
                                    checkBox.Background = (LinearGradientBrush)Application.Current.FindResource("ButtonLinearBrush");
                                    Binding isCheckedBinding = new Binding
                                    {
                                        Source = i == 7 ? deviceViewModel.OutputViewModelCollection[j - 1].Mute : deviceViewModel.OutputViewModelCollection[j - 1].Invert,
                                        Path = "Value",
                                    };
                                    checkBox.Bind(ToggleButton.IsCheckedProperty, isCheckedBinding);
                                    Binding isEnableBinding = this.GetBinding(DataProvider.OutputLabels[i], ChannelViewModelType.Output, deviceViewModel, j - 1);
                                    if (isEnableBinding != null)
                                    {
                                        checkBox.Bind(IsEnabledProperty, isEnableBinding);
                                    }

                                    // As on the input side, only the mute toggle gets the
                                    // icon-swapping handler.
                                    if (i == 7)
                                    {
                                        checkBox.IsCheckedChanged += this.CheckBox_IsCheckedChanged;
                                    }

                                    checkBox.Tag = $"Output:{i}:{j}";
                                    checkBox.Width = i == DataProvider.OutputColumn - 2 ? buttonWidth : columnWidth;
                                    checkBox.Height = rowHeight;
                                    checkBox.FontFamily = DataProvider.IconFontFamily;
                                    

                                    string iconKey = (DataProvider.OutputKeys[i]);
                                    Image iconImage = Application.Current.FindResource(iconKey) as Image;
                                    if (iconImage != null)
                                    {
                                        Image icon = new Image()
                                        {
                                            Source = iconImage.Source,
                                            Width = columnWidth * iconScale,
                                            Height = rowHeight * iconScale,
                                        };

                                        checkBox.Content = icon;
                                    }

                                    checkBox.SetValue(Canvas.LeftProperty, canvasX);
                                    checkBox.SetValue(Canvas.TopProperty, y);
                                    this.canvas.Children.Add(checkBox);
                                }
                                else
                                {
                                    // All other output columns are buttons. Button_Click reads
                                    // their Tag, in the form "Output:<column>:<row>".
                                    Button button = new Button();
                                    button.Tag = $"Output:{i}:{j}";
                                    button.Click += this.Button_Click;
                                    button.Width = i == DataProvider.OutputColumn - 2 ? buttonWidth : columnWidth;
                                    button.Height = rowHeight;
                                    button.FontFamily = DataProvider.IconFontFamily;
                                    Binding isEnableBinding = this.GetBinding(DataProvider.OutputLabels[i], ChannelViewModelType.Output, deviceViewModel, j - 1);
                                    if (isEnableBinding != null)
                                    {
                                        button.Bind(IsEnabledProperty, isEnableBinding);
                                    }

                                    string iconKey = (DataProvider.OutputKeys[i]);
                                    Image iconImage = Application.Current.FindResource(iconKey) as Image;
                                    if (iconImage != null)
                                    {
                                        Image icon = new Image()
                                        {
                                            Source = iconImage.Source,
                                            Width = columnWidth * iconScale,
                                            Height = rowHeight * iconScale,
                                        };

                                        button.Content = icon;
                                    }

                                    button.SetValue(Canvas.LeftProperty, canvasX);
                                    button.SetValue(Canvas.TopProperty, y);
                                    this.canvas.Children.Add(button);
                                }
                            }

                            y += j == 0 ? nameHeight + controlPanelHeight : rowHeight + rowGap;
                        }
                    }
                    else
                    {
                        // Row numbers count up from '1' by incrementing the character.
                        char index = '1';
                        for (int j = 0; j < maxRow; j++)
                        {
                            if (j != 0)
                            {
                                TextBlock label = new TextBlock
                                {
                                    Height = rowHeight,
                                    TextAlignment = TextAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Text = index.ToString(),
                                };
                                label.SetValue(Canvas.LeftProperty, canvasX);
                                label.SetValue(Canvas.TopProperty, y + (nameHeight / 2));
                                index++;
                                this.canvas.Children.Add(label);
                            }

                            y += j == 0 ? nameHeight + controlPanelHeight : rowHeight + rowGap;
                        }
                    }

                    // Like input column 1, the second-to-last output column is 90 wide and
                    // advances 107. The others advance 61.
                    canvasX += i == DataProvider.OutputColumn - 2 ? buttonWidth + columnGap : columnWidth + columnGap;
                }
            }
        }

        /// <summary>
        /// Opens a modal test-signal dialog. The dialog view shares the whole DeviceViewModel as
        /// its DataContext, and the handler only awaits the dialog closing.
        /// </summary>
        private async void SignalButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the view's DataContext is a DeviceViewModel.
            if (this.DataContext is DeviceViewModel deviceViewModel)
            {
                FAContentDialog dialog = new FAContentDialog
                {
                    PrimaryButtonText = SpeakerManager.Assets.Resources.GetString("OK"),
                    CloseButtonText = SpeakerManager.Assets.Resources.GetString("Cancel"),
                    BorderThickness = new Thickness(2),
                };
                TestSignalDialog view = new TestSignalDialog();
                view.Width = 400;
                view.Height = 140;
                view.DataContext = deviceViewModel;
                dialog.Content = view;
                dialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"), 1);

                await dialog.ShowAsync();
            }
        }

        /// <summary>
        /// Any selection other than index 1 hides the signal button of that row. Selecting index 1
        /// leaves the button's visibility unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // Only the input source combo boxes carry an int Tag, which is their 1-based row,
                // so other senders are ignored.
                if (comboBox.Tag is int index)
                {
                    int buttonIndex = index - 1;
                    if (comboBox.SelectedIndex != 1)
                    {
                        this.signalButtons[buttonIndex].IsVisible = false;
                    }
                }
            }
        }

        private void DeviceControlView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SignalSource")
            {
            }
        }

        /// <summary>
        /// Builds an IsEnabled binding from the lock state of the named setting on channel i. It
        /// returns null when the device view model has no model for that name, type and channel.
        /// </summary>
        public Binding GetBinding(string name, ChannelViewModelType channelViewModelType, DeviceViewModel deviceViewModel, int i)
        {
            string path = "IsLock";
            AudioModelBase property = deviceViewModel.GetAudioModelBase(name, channelViewModelType, i);
            if (property == null)
            {
                return null;
            }

            // A ChannelViewModel keeps separate locks: "Gain" maps to IsLockGain, and any other
            // name maps to IsLockInvert.
            if (property is ChannelViewModel)
            {
                path = name == "Gain" ? "IsLockGain" : "IsLockInvert";
                Binding binding = new Binding { Source = property, Path = path };
                // The inverse converter turns a true lock into IsEnabled false. For example, Gain
                // with IsLockGain true disables the control.
                binding.Converter = SpeakerManager.Converters.Converts.InverseBooleanValueConverter;
                return binding;
            }

            // Any other model uses its single IsLock flag, inverted in the same way.
            Binding binding2 = new Binding { Source = property, Path = path };
            binding2.Converter = SpeakerManager.Converters.Converts.InverseBooleanValueConverter;
            return binding2;
        }

        /// <summary>
        /// Swaps the mute toggle's icon: "muteImage2" when checked and "muteImage" otherwise. A
        /// null IsChecked counts as unchecked.
        /// </summary>
        private void CheckBox_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                string key = checkBox.IsChecked.GetValueOrDefault() ? "muteImage2" : "muteImage";
                Image iconImage = Application.Current.FindResource(key) as Image;
                const float iconScale = 0.6f;
                // If the resource is missing, the previous icon stays. The new icon is 44 × 0.6 =
                // 26.4 square, the same size as the icons created in LoadCanvas.
                if (iconImage != null)
                {
                    Image icon = new Image()
                    {
                        Source = iconImage.Source,
                        Width = 44 * iconScale,
                        Height = 44 * iconScale,
                    };

                    checkBox.Content = icon;
                }
            }
        }
    }
}
