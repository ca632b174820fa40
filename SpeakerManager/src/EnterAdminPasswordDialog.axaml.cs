/*
 * Backs the admin PIN dialog: one masked box, capped at four characters by its markup and filtered
 * to digits as it changes, whose text the caller reads through GetPassword.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.Misc;

namespace SpeakerManager;

/// <summary>
/// 解锁设置的密码触发弹窗
/// </summary>
public partial class EnterAdminPasswordDialog : UserControl
{
    public EnterAdminPasswordDialog()
    {
        this.InitializeComponent();
        // Starts the box empty, so GetPassword yields an empty string when nothing is typed.
        this.textBox.Text = string.Empty;
    }

    /// <summary>
    /// 获取输入的密码
    /// </summary>
    /// <returns>输入的密码</returns>
    public string GetPassword()
    {
        return this.textBox.Text;
    }

    private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // Text is rewritten only when IsAllNumber reports false, so an entry that passes is
            // never reassigned.
            if (!textBox.Text.IsAllNumber())
            {
                var filteredString = textBox.Text.RemoveNonNumberCharacters();
                textBox.Text = filteredString;
            }
        }
    }
}
