/*
 * Shows a message in a FluentAvalonia ContentDialog with OK and Cancel buttons, with the text held
 * in a MessageDialog view, and returns which button closed the dialog.
 */
using Avalonia.Controls;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using System.Threading.Tasks;

namespace SpeakerManager.Views.Dialogs;

public class MessageContentDialog
{
    public static async Task<FAContentDialogResult> ShowMessage(string message)
    {
        var d = new FAContentDialog
        {
            PrimaryButtonText = Resources.GetString("OK"),
            CloseButtonText = Resources.GetString("Cancel"),
            BorderThickness = new(2),
        };
        var dialog = new MessageDialog
        {
            Width = 400,
            Height = 50
        };
        dialog.SetTextMessage(message);

        d.Content = dialog;
        d.Background = new SolidColorBrush(Color.Parse("#FF1C262F"));
        // Completes only when the dialog closes: OK yields ContentDialogResult.Primary and Cancel
        // yields ContentDialogResult.None.
        return await d.ShowAsync();
    }
}
