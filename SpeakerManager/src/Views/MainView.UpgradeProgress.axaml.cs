/*
 * Polls the upgrade upload off the UI thread, shows the percentage in a task dialog's progress
 * bar, and closes the dialog with OK at 100.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Controls;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Views;

public partial class MainView : UserControl
{
#if KEPT_OUT_OF_BUILD // MainView.InitializeComponent.axaml.cs builds the tree in code; there is no MainView.axaml
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
#endif

    private static async void ShowUpgradeProgress(DeviceViewModel viewModel, FATaskDialog td)
    {
        await Task.Run(async () =>
        {
            int progress = 0;
            var state = FATaskDialogProgressState.Normal;
            int delay = 200;
            while (progress < 100)
            {
                await Task.Delay(delay);
                var upgrade = viewModel.DataService.UpgradeTransmissionDataService;
                // Truncated percentage: 512 of 2048 bytes gives 25, and the loop ends only once
                // the position reaches the total.
                progress = (int)((float)upgrade.UploadPosition / upgrade.UploadTotalSize * 100f);
                // The dialog is the UI thread's; the percentage is posted there.
                int shown = progress;
                Dispatcher.UIThread.Post(() => td.SetProgressBarState(shown, state));
            }

            // Hide is posted to the UI thread because this loop runs on a pool thread.
            Dispatcher.UIThread.Post(() => td.Hide(FATaskDialogStandardResult.OK));
        });
    }
}
