/*
 * Forwards each IDialogService call unchanged to the static DialogService, so code holding the
 * interface, such as App.DialogService, gets the same dialogs as code calling the static class
 * directly.
 */
using MineDor.Interface;

namespace MineDor.Services;

/// <summary>The <see cref="IDialogService"/> the app hands out: the static <see cref="DialogService"/>'s dialogs.</summary>
public class AppDialogService : IDialogService
{
    public Task ShowOkBox(string title, string message) => DialogService.ShowOkBox(title, message);
    public Task ShowErrorBox(string title, string message) => DialogService.ShowErrorBox(title, message);
    /// <summary>
    /// Returns the static dialog's bool unchanged; which button gives true is decided there.
    /// </summary>
    public Task<bool> ShowCustomDialog(string title, string message, string primaryButtonText, string secondaryButtonText) =>
        DialogService.ShowCustomDialog(title, message, primaryButtonText, secondaryButtonText);
    public void ShowWaitIndicator(string title, string message) => DialogService.ShowWaitIndicator(title, message);
    public void CloseCurrentDialog() => DialogService.CloseCurrentDialog();
}
