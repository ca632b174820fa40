/*
 * Shows an FIR diagram for the crossover view model's FIR data and uploads that data to a device.
 * On load and on upload, the code acts only when Tag holds a DeviceViewModel and DataContext holds
 * an XOverViewModel. Each upload click disables the button and starts a five-second timer that
 * turns it back on. The click then checks the data, converts it to bytes, stages the bytes on the
 * device's FIR transmission service and sends them in packets.
 */
using System;
using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using Newtonsoft.Json;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using SpeakerManager.Views.Dialogs;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Views
{
    public partial class FIRView : UserControl
    {
        private FAContentDialog FAContentDialog { get; }

        /// <summary>
        /// Runs for 5000 ms; Elapsed stops it, so each click gives one re-enable.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(5000);

        public FIRView(FAContentDialog contentDialog)
        {
            InitializeComponent();
            FAContentDialog = contentDialog;
            Loaded += FIRView_Loaded;
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the button is changed
        /// through the UI dispatcher. Stopping the timer stops AutoReset from firing it again.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                uploadButton.IsEnabled = true;
            });
            _timer.Stop();
        }

        private void FIRView_Loaded(object sender, RoutedEventArgs e)
        {
            uploadButton.IsEnabled = true;

            if (Tag is DeviceViewModel deviceViewModel)
            {
                if (DataContext is XOverViewModel xOverViewModel)
                {
                    var firViewModel = xOverViewModel.FirViewModel;

                    firDiagram.Data = firViewModel.Data;

                    firDiagram.SampleRate = deviceViewModel.SampleRate;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FAContentDialog.Hide();
        }

        private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            uploadButton.IsEnabled = false;
            // The timer starts before any checks, so the button comes back after five seconds even
            // when the upload ends early.
            _timer.Start();
            if (Tag is DeviceViewModel deviceViewModel)
            {
                if (DataContext is XOverViewModel xOverViewModel)
                {
                    var firViewModel = xOverViewModel.FirViewModel;
                    // Null and empty data show the same tip and send nothing.
                    if (firViewModel.Data == null)
                    {
                        await MessageContentDialog.ShowMessage(SpeakerManager.Assets.Resources.GetString("FirUploadTip"));
                        return;
                    }
                    if (firViewModel.Data.Count == 0)
                    {
                        await MessageContentDialog.ShowMessage(SpeakerManager.Assets.Resources.GetString("FirUploadTip"));
                        return;
                    }

                    var payload = firViewModel.ToFirDataPayload().Payload;

                    byte[] bytes = DataConverter.ToBytes(payload);
                    // The bytes are staged on the same service object that SendFilePayload
                    // receives next.
                    deviceViewModel.DataService.FirFileTransmissionDataService.InitUploadBytes(bytes);
                    deviceViewModel.DataService.SendFilePayload(deviceViewModel.DataService.FirFileTransmissionDataService, DataProvider.OnePacketLength, DspControlType.FirFileDataUploadCmd);
                }
            }
        }
    }
}
