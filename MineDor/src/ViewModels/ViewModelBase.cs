using CommunityToolkit.Mvvm.ComponentModel;
using MineDor.Services;
using System.Threading.Tasks;

namespace MineDor.ViewModels;

public class ViewModelBase : ObservableObject
{
    /// <summary>The window this view model's messages open over; null: the active window, else the main one.</summary>
    public Avalonia.Controls.TopLevel? DialogOwner { get; init; }

    /// <summary>
    /// Show message dialog
    /// </summary>
    protected async Task ShowMessageAsync(string message, string title = "Information")
    {
        // The title is passed first here, while callers give the message first.
        await DialogService.ShowOkBox(title, message, DialogOwner);
    }

    /// <summary>
    /// Show error dialog
    /// </summary>
    protected async Task ShowErrorAsync(string message, string title = "Error")
    {
        await DialogService.ShowErrorBox(title, message, DialogOwner);
    }

    /// <summary>
    /// Show confirmation dialog
    /// </summary>
    protected async Task<bool> ShowConfirmationAsync(string message, string title = "Confirm")
    {
        // Returns the dialog's result, with "Yes" and "No" as the two button labels.
        return await DialogService.ShowCustomDialog(title, message, "Yes", "No");
    }
}
