using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using System.IO;

namespace MineDor.ViewModels;

public partial class UninstallDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Raised with true after the data folders are removed and with false when settings are kept.
    /// </summary>
    public event EventHandler<bool>? DialogClosed;

    /// <summary>
    /// Handle app data removal and dialog closure
    /// </summary>
    [RelayCommand]
    private async Task RemoveAllDataAsync()
    {
        try
        {
            // CLEANUP APP DATA FOLDERS
            CleanupAppDataFolders();
            
            // DIALOG RESULT SET -> TRUE (FULL CLEANUP REQUESTED)
            DialogClosed?.Invoke(this, true);
        }
        catch (Exception ex)
        {
            await ShowErrorAsync($"Failed to remove data: {ex.Message}", "Cleanup Error");
        }
    }

    /// <summary>
    /// Handle keep settings action and dialog closure
    /// </summary>
    [RelayCommand] 
    private void KeepSettings()
    {
        // DIALOG RESULT SET -> FALSE (KEEP SETTINGS, JUST MARK MSIX READY)
        DialogClosed?.Invoke(this, false);
    }

    /// <summary>
    /// Cleanup app data folders
    /// </summary>
    private static void CleanupAppDataFolders()
    {
        // Errors are passed to the caller, so a locked file leaves the rest of the data in place and
        // is reported.
        try
        {
            // CLEANUP LOCALAPPDATA
            var localAppDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "MineDor"
            );
            
            if (Directory.Exists(localAppDataPath))
            {
                // A recursive delete removes everything under the folder, not just files the app
                // wrote.
                Directory.Delete(localAppDataPath, true);
            }

            // CLEANUP APPDATA
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MineDor"
            );
            
            // Checked on its own, but a failure in the first delete skips this one because both
            // share one try.
            if (Directory.Exists(appDataPath))
            {
                Directory.Delete(appDataPath, true);
            }
        }
        catch
        {
            // PASS CLEANUP ERRORS TO THE CALLER
            throw;
        }
    }
}
