/*
 * Backs the change-password dialog: three masked boxes, capped at four characters by their markup,
 * strip non-digits as the text changes, and the caller reads the result through IsSamePassword and
 * GetPasswordModifyParamPayload. Only the current and new boxes reach the payload; the
 * confirmation box serves just the equality check.
 */
using System;
using System.Text;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager;

/// <summary>
/// 修改密码弹窗
/// </summary>
public partial class ChangePasswordDialog : UserControl
{
    public ChangePasswordDialog()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// 获取修改密码参数
    /// </summary>
    /// <returns>修改密码参数</returns>
    public PasswordModifyParamPayload GetPasswordModifyParamPayload()
    {
        var payload = new PasswordModifyParamPayload();
        if (!string.IsNullOrEmpty(this.currentTextBox.Text))
        {
            var passwordBuffer = System.Text.Encoding.ASCII.GetBytes(this.currentTextBox.Text);
            // Writes only the first passwordBuffer.Length bytes, so "1234" fills four of them;
            // empty text skips the copy and leaves the array as the payload constructed it.
            Array.Copy(passwordBuffer, payload.OldPassword, passwordBuffer.Length);
        }

        if (!string.IsNullOrEmpty(this.newTextBox.Text))
        {
            var passwordBuffer = System.Text.Encoding.ASCII.GetBytes(this.newTextBox.Text);
            Array.Copy(passwordBuffer, payload.NewPassword, passwordBuffer.Length);
        }

        return payload;
    }

    /// <summary>
    /// 判断两次修改密码输入的新密码是否相同
    /// </summary>
    /// <returns>是否相同</returns>
    public bool IsSamePassword()
    {
        // Ordinal string comparison, so both boxes empty also counts as a match.
        return this.newTextBox2.Text == this.newTextBox.Text;
    }

    private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            if (!textBox.Text.IsAllNumber())
            {
                var filteredString = textBox.Text.RemoveNonNumberCharacters();
                textBox.Text = filteredString;
            }
        }
    }
}
