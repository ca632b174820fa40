/*
 * Declares the app's dialog operations: awaitable message and two-button boxes, plus synchronous
 * wait-indicator and close calls.
 */
using System.Threading.Tasks;

namespace MineDor.Interface;

public interface IDialogService
{
    Task ShowOkBox(string title, string message);
    Task ShowErrorBox(string title, string message);
    Task<bool> ShowCustomDialog(string title, string message, string primaryButtonText, string secondaryButtonText);
    void ShowWaitIndicator(string title, string message);
    void CloseCurrentDialog();
}
