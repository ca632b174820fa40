/*
 * Shows a wrapped text message that the caller supplies through SetTextMessage after constructing
 * the dialog.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Net.NetworkInformation;

namespace SpeakerManager;

public partial class MessageDialog : UserControl
{
    public MessageDialog()
    {
        InitializeComponent();
    }

    public void SetTextMessage(string text)
    {
        TextMessage.Text = text;
    }
}
