/*
 * Code-behind for the channel strip view. Its text-change handlers filter what the user types,
 * removing non-ASCII characters from the name box and non-math characters from a gain text box,
 * and write the cleaned string back to the sender.
 */
using Avalonia.Controls;
using Avalonia.Input;
using SpeakerManager.Misc;

namespace SpeakerManager.Views;

public partial class ChannelView : UserControl
{
    public ChannelView()
    {
        InitializeComponent();
    }

    private void OutputChannelView_KeyDown(object? sender, KeyEventArgs e)
    {
        Key key = e.Key;
    }

    private void TextBox_TextInput(object? sender, TextInputEventArgs e)
    {

    }

    private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if(sender is TextBox thisTextbox)
        {
            // The name binding updates only on lost focus, so this filtering happens before the
            // view model sees the text.
            if (!StringHelper.IsAllAscii(thisTextbox.Text))
            {
                string str = StringHelper.RemoveNonAsciiCharacters(thisTextbox.Text);
                thisTextbox.Text = str;
            }
        }
    }

    private void DSPTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if(sender is TextBox textbox)
        {
            if (!StringHelper.IsAllMathChar(textbox.Text))
            {
                string str = StringHelper.RemoveNonMathCharacters(textbox.Text);
                textbox.Text = str;
            }
        }
    }
}
