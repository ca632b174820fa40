using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;

namespace OnionHopV3.App.Services;

/// <summary>
/// Copies text to the clipboard of the owner's window. With protection on, the copy is cleared
/// again after <see cref="ProtectionDelay"/> unless the clipboard holds something else by then or a
/// later copy was made, whose own delay then runs.
/// </summary>
public static class ClipboardHelper
{
    public static TimeSpan ProtectionDelay { get; set; } = TimeSpan.FromSeconds(30);
    static int _copies;

    public static async Task SetTextAsync(Visual owner, string? text, bool protectionEnabled)
    {
        // Both callers are async void click handlers, so nothing may escape from here.
        try
        {
            var clipboard = TopLevel.GetTopLevel(owner)?.Clipboard;
            if (clipboard is null || string.IsNullOrEmpty(text)) return;
            var copy = ++_copies;
            await clipboard.SetTextAsync(text);
            if (!protectionEnabled) return;
            await Task.Delay(ProtectionDelay);
            if (copy == _copies && await clipboard.TryGetTextAsync() == text) await clipboard.ClearAsync();
        }
        catch (Exception)
        {
        }
    }
}
