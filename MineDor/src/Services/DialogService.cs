using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;

namespace MineDor.Services;

/// <summary>
/// Tracks one "current" dialog in shared static state. Every Show or Set call overwrites it, so
/// only the latest dialog can be closed through CloseCurrentDialog.
/// </summary>
public static class DialogService
{
    private static FAContentDialog? _currentDialog;

    public static FAContentDialog? CurrentDialog => _currentDialog;

    public static async Task ShowOkBox(string title, string message, TopLevel? owner = null)
    {
        // This replaces any tracked dialog without hiding it.
        _currentDialog = new FAContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = "Ok",
            IsPrimaryButtonEnabled = true,
            IsSecondaryButtonEnabled = false,
            DefaultButton = FAContentDialogButton.Primary,
            FullSizeDesired = false
        };
        await _currentDialog.ShowAsync(owner);
        // Clears the reference even if another dialog was registered while this one was open.
        _currentDialog = null;
    }

    /// <summary>
    /// Shows a success message dialog without blocking. The dialog will be closed when the user clicks OK.
    /// </summary>
    public static void ShowOkBoxNonBlocking(string title, string message)
    {
        // Close any existing dialog first
        CloseCurrentDialog();
        
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = "Ok",
            DefaultButton = FAContentDialogButton.Primary,
            FullSizeDesired = false
        };
        
        _currentDialog = dialog;

        // Show dialog non-blocking - when user clicks OK, ShowAsync returns and we clear the reference
        _ = dialog.ShowAsync().ContinueWith(_ =>
        {
            // Dialog completed - OK was clicked
            if (_currentDialog == dialog)
            {
                _currentDialog = null;
            }
        }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Error boxes are not tracked, so CloseCurrentDialog cannot dismiss them.
    /// </summary>
    public static async Task ShowErrorBox(string title, string message, TopLevel? owner = null)
    {
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = "Ok",
            IsPrimaryButtonEnabled = true,
            IsSecondaryButtonEnabled = false,
            DefaultButton = FAContentDialogButton.Primary,
            FullSizeDesired = false
        };
        await dialog.ShowAsync(owner);
    }

    public static async Task<bool> ShowCustomDialog(string title, string message, string primaryButtonText, string secondaryButtonText)
    {
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = primaryButtonText,
            SecondaryButtonText = secondaryButtonText,
            IsPrimaryButtonEnabled = true,
            IsSecondaryButtonEnabled = true,
            DefaultButton = FAContentDialogButton.Primary,
            FullSizeDesired = false
        };
        
        var result = await dialog.ShowAsync();
        return result == FAContentDialogResult.Primary;
    }

    public static async Task<string?> ShowEmailInputDialog(string title, string message)
    {
        var textBox = new TextBox
        {
            Watermark = "Enter your email address",
            Width = 300
        };
        
        var stackPanel = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Vertical,
            Spacing = 10,
            Children =
            {
                new TextBlock { Text = message },
                textBox
            }
        };
        
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = stackPanel,
            PrimaryButtonText = "Load",
            CloseButtonText = "Cancel",
            IsPrimaryButtonEnabled = true,
            IsSecondaryButtonEnabled = false,
            DefaultButton = FAContentDialogButton.Primary,
            FullSizeDesired = false
        };
        
        var result = await dialog.ShowAsync();
        // Returns raw text with no validation. Cancel, Escape or close all yield null.
        return result == FAContentDialogResult.Primary ? textBox.Text : null;
    }

    /// <summary>
    /// There are no buttons, so the only way to dismiss this is CloseCurrentDialog or a later
    /// replacement.
    /// </summary>
    public static void ShowWaitIndicator(string title, string message)
    {
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Vertical,
                Children =
                {
                    new FluentAvalonia.UI.Controls.FAProgressRing { IsActive = true, Width = 50, Height = 50 },
                    new TextBlock { Text = message, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center, Margin = new Avalonia.Thickness(0, 12, 0, 0) }
                }
            },
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
        };

        _currentDialog = dialog;
        // The dialog is tracked before it is shown, so a close call made right after this one
        // still reaches it.
        dialog.ShowAsync(); // Fire and forget
    }

    /// <summary>Waits until no content dialog is open over the main window.</summary>
    public static async Task WaitForOpenDialogs()
    {
        while (App.GetMainWindow()?.GetVisualDescendants().OfType<FAContentDialog>().Any() == true)
            await Task.Delay(200);
    }

    /// <summary>
    /// Sets the current dialog reference for closing purposes
    /// </summary>
    public static void SetCurrentDialog(FAContentDialog? dialog)
    {
        _currentDialog = dialog;
    }

    /// <summary>
    /// Closes the currently open dialog if one exists
    /// </summary>
    public static void CloseCurrentDialog()
    {
        if (_currentDialog != null)
        {
            _currentDialog.Hide();
            _currentDialog = null;
        }
    }

    /// <summary>
    /// Closes the registration dialog (which is the current dialog) and shows a success message
    /// </summary>
    public static async Task CloseCurrentDialogAndShowOkBox(string title, string message)
    {
        // The registration form dialog should be the current dialog
        var registrationDialog = _currentDialog;
        
        // Clear current dialog reference so ShowOkBox can show independently
        _currentDialog = null;

        // Show success message (this will be shown independently, not stacked)
        await ShowOkBox(title, message);

        App.LoggingService.LogInfo("Success message closed, now closing registration form");
        // Now close the registration form dialog
        if (registrationDialog != null)
        {
            // The form is hidden only after the user dismisses the success box.
            registrationDialog.Hide();
        }

        // Ensure current dialog is cleared
        _currentDialog = null;
    }
}
