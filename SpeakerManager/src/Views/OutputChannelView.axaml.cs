/*
 * After each edit, cleans the strip's text boxes by writing filtered text back into the box: the
 * name box keeps only ASCII characters and the gain box keeps only numeric characters.
 */
using Avalonia.Controls;
using Avalonia.Input;
using SpeakerManager.Misc;

namespace SpeakerManager.Views;

public partial class OutputChannelView : UserControl
{
    private void OutputChannelView_KeyDown(object sender, KeyEventArgs e)
    {
        var key = e.Key;

    }

    private void TextBox_TextInput(object sender, TextInputEventArgs e)
    {
        
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {

        // Setting box.Text here raises TextChanged again, and that call changes nothing once the
        // check passes.
        if (sender is TextBox box && !StringHelper.IsAllAscii(box.Text!))
        {
            var txt = StringHelper.RemoveNonAsciiCharacters(box.Text!);
            box.Text = txt;
        }
    }

    public OutputChannelView()
    {
        InitializeComponent();
    }

    private void DSPTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is TextBox box && !StringHelper.IsAllMathChar(box.Text!))
        {
            var txt = StringHelper.RemoveNonMathCharacters(box.Text!);
            box.Text = txt;
        }
    }
}
