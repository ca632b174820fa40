/*
 * Keeps the password box, capped at four characters by its markup, holding only digits by
 * stripping any other characters as they are typed; GetPassword returns the box's current text.
 */
using Avalonia.Controls;

namespace SpeakerManager;

public partial class EnterPasswordDialog : global::Avalonia.Controls.UserControl
{
    public EnterPasswordDialog()
    {
        InitializeComponent();
        // Starts empty rather than null, so GetPassword returns an empty string when nothing is
        // typed.
        textBox.Text = string.Empty;
    }

    public string GetPassword()
    {
        return textBox.Text;
    }

    private void TextBox_TextChanged(object sender, global::Avalonia.Controls.TextChangedEventArgs e)
    {
        if (sender is TextBox box)
        {
            if (!SpeakerManager.Misc.StringHelper.IsAllNumber(box.Text))
            {
                string text = SpeakerManager.Misc.StringHelper.RemoveNonNumberCharacters(box.Text);
                box.Text = text;
            }
        }
    }
}
