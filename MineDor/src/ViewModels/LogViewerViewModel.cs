/*
 * View model for a log viewer that lists encrypted log files from EncryptedLoggingService and
 * shows text about them in one string, DecryptedContent, which every command overwrites. A build
 * flag read once in the constructor switches between a mode that decrypts files for display and a
 * mode that only lists files and exports an encrypted package. Selection changes, the open-file
 * picker and the timestamp toggle all lead into DecryptLogFile, where a counter stops an older,
 * slower decryption from overwriting a newer one. RelayCommand generates the bound commands, and
 * derived display strings are refreshed through NotifyPropertyChangedFor or explicit
 * OnPropertyChanged calls.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MineDor.Services;

namespace MineDor.ViewModels;

public partial class LogViewerViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the file paths returned by the service, newest first; it is cleared and refilled in
    /// place, so bound lists update through collection change events rather than a new instance.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<string> _logFiles = new();

    /// <summary>
    /// Setting this runs OnSelectedLogFileChanged, which starts a decryption, and also refreshes
    /// HasSelectedFile and SelectedFileText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedFile), nameof(SelectedFileText))]
    private string _selectedLogFile = string.Empty;

    /// <summary>
    /// Holds whatever the viewer shows, not only decrypted logs: welcome banners, file listings,
    /// error text, search results and export summaries all go here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDecryptedContent), nameof(ContentLengthText), nameof(LineCountText))]
    private string _decryptedContent = string.Empty;

    /// <summary>
    /// Passed unchanged to the service by the Search command.
    /// </summary>
    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _statusMessage = "Ready";

    [ObservableProperty]
    private bool _wordWrap = true;

    [ObservableProperty]
    private bool _showTimestamps = true;

    [ObservableProperty]
    private bool _isDecryptionAvailable = false;

    [ObservableProperty]
    private bool _isExportMode = false;

    private readonly EncryptedLoggingService _encryptedLoggingService;

    /// <summary>
    /// Incremented at the start of each DecryptLogFile call; a call whose captured number no longer
    /// matches after its await knows a newer call has started.
    /// </summary>
    private int _decryptVersion;

    public LogViewerViewModel()
    {
        _encryptedLoggingService = new EncryptedLoggingService(true);
        
        // Determine if decryption is available based on build configuration
        IsDecryptionAvailable = BuildConfiguration.AllowLogDecryption;
        // Both flags are set only here, and this must come before the banner and the LoadLogFiles
        // call, which both branch on IsDecryptionAvailable.
        IsExportMode = !IsDecryptionAvailable;
        
        // Initialize with appropriate message
        if (IsDecryptionAvailable)
        {
            // The banner lasts only until LoadLogFiles writes DecryptedContent. That call is not
            // awaited, so it runs up to its first await before the constructor returns: with no
            // files or in production mode it replaces the banner at once, and in development mode
            // it replaces it when the first decryption finishes.
            DecryptedContent = "=== LOG VIEWER READY (DEVELOPMENT MODE) ===\n\n" +
                              "Log files are loaded automatically.\n" +
                              "Select a log file to view its decrypted content.\n\n" +
                              "Current time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        else
        {
            DecryptedContent = "=== LOG EXPORT MODE (PRODUCTION) ===\n\n" +
                              "Log decryption is not available in production builds.\n" +
                              "Use the Export Logs button to create an encrypted log package.\n\n" +
                              "Current time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        
        // Load log files
        LoadLogFiles();
    }

    public bool HasSelectedFile => !string.IsNullOrEmpty(SelectedLogFile);
    public bool HasDecryptedContent => !string.IsNullOrEmpty(DecryptedContent);
    
    public string LogCountText => $"Log Files: {LogFiles.Count}";
    /// <summary>
    /// With no selection this reads "Selected: ", since the file name of an empty path is empty.
    /// </summary>
    public string SelectedFileText => $"Selected: {Path.GetFileName(SelectedLogFile)}";
    public string ContentLengthText => $"Content: {DecryptedContent.Length:N0} characters";
    /// <summary>
    /// Counts the pieces between '\n' characters, so "a\nb" gives 2, "a\nb\n" gives 3 and an empty
    /// string gives 1.
    /// </summary>
    public string LineCountText => $"Lines: {DecryptedContent.Split('\n').Length:N0}";
    /// <summary>
    /// Computed at each read; nothing in this class raises a change notification for it, so a
    /// binding shows the time of its last read.
    /// </summary>
    public string LastUpdatedText => $"Updated: {DateTime.Now:HH:mm:ss}";

    [RelayCommand]
    private async Task LoadLogFiles()
    {
        try
        {
            StatusMessage = "Loading log files...";
            
            // Get all encrypted log files
            var encryptedFiles = _encryptedLoggingService.GetEncryptedLogFiles();
            
            // Clearing before the empty check means a load that finds nothing also removes the
            // previous list.
            LogFiles.Clear();

            if (encryptedFiles.Length == 0)
            {
                StatusMessage = "No encrypted log files found";
                if (IsDecryptionAvailable)
                {
                    DecryptedContent = "No encrypted log files found.";
                    return;
                }
                DecryptedContent = "No encrypted log files found.\nUse the Export Logs button to create a log package.";
                return;
            }

            // Sorting by creation time, descending, puts the newest file at index 0, which the
            // development branch below decrypts.
            foreach (var file in encryptedFiles.OrderByDescending(f => File.GetCreationTime(f))) // Show newest first
            {
                LogFiles.Add(file);
            }
            // LogCountText is not tied to LogFiles changes by any attribute, so it must be raised
            // by hand after filling the list.
            OnPropertyChanged(nameof(LogCountText));
            
            StatusMessage = $"Found {encryptedFiles.Length} log files";
            
            // Always display at least the first log file if available for testing purposes
            if (encryptedFiles.Length > 0)
            {
                if (IsDecryptionAvailable)
                {
                    // Development mode: attempt to decrypt and display the first log file
                    try
                    {
                        // This takes the first entry of the sorted LogFiles list, which is the
                        // newest file shown at the top.
                        var firstFile = LogFiles[0];
                        // This calls the service directly instead of DecryptLogFile, so it skips
                        // the version counter and the File.Exists check, and it does not change
                        // SelectedLogFile.
                        DecryptedContent = await _encryptedLoggingService.DecryptLogFileAsync(firstFile);
                    }
                    catch (Exception ex)
                    {
                        DecryptedContent = $"❌ ERROR: Failed to decrypt first file\n\nException: {ex.Message}";
                    }
                }
                else
                {
                    // Production mode: show file information without decryption
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine("=== AVAILABLE LOG FILES ===");
                    sb.AppendLine();
                    
                    // Walks the array as the service returned it, not the sorted LogFiles, so this
                    // listing may be in a different order from the file list.
                    foreach (var file in encryptedFiles)
                    {
                        var fileInfo = new FileInfo(file);
                        sb.AppendLine($"📄 {Path.GetFileName(file)}");
                        // N0 adds group separators and no decimals, so 12345 bytes shows as
                        // "12,345" in an English culture.
                        sb.AppendLine($"   Size: {fileInfo.Length:N0} bytes");
                        sb.AppendLine($"   Created: {fileInfo.CreationTime:yyyy-MM-dd HH:mm:ss}");
                        sb.AppendLine();
                    }
                    
                    sb.AppendLine("Use the Export Logs button to create a package with all log files.");
                    DecryptedContent = sb.ToString();
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure while listing is reported three ways: status bar, content pane and an
            // error dialog.
            StatusMessage = $"Error loading log files: {ex.Message}";
            DecryptedContent = $"ERROR: Failed to load log files\n\nException: {ex.Message}";
            await ShowErrorAsync($"Failed to load log files: {ex.Message}", "Error");
        }
    }

    [RelayCommand]
    private async Task OpenLogFile()
    {
        try
        {
            // Get top level window for file picker
            var topLevel = DialogOwner ?? TopLevel.GetTopLevel(App.GetMainWindow());
            // Prefers DialogOwner and falls back to the main window's TopLevel; the
            // null-conditional also covers a missing TopLevel, not only a missing StorageProvider.
            if (topLevel?.StorageProvider == null)
            {
                await ShowErrorAsync("File picker is not available", "Error");
                return;
            }

            var storageProvider = topLevel.StorageProvider;
            
            // Configure file picker for log files
            var options = new FilePickerOpenOptions
            {
                Title = "Open Log File",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType("Log Files")
                    {
                        Patterns = new[] { "*.log" }
                    },
                    new FilePickerFileType("All Files")
                    {
                        Patterns = new[] { "*.*" }
                    }
                }
            };

            // A cancelled picker gives an empty list, which the check below treats as doing
            // nothing.
            var result = await storageProvider.OpenFilePickerAsync(options);
            
            if (result != null && result.Count > 0)
            {
                var selectedFile = result[0];
                // LocalPath turns the picker's file URI into a file system path that File.Exists
                // and the service can use.
                var filePath = selectedFile.Path.LocalPath;
                
                // Add some debugging info
                StatusMessage = $"Opening file: {filePath}";
                
                // Awaiting here lets the checks below see the content this call produced, unless a
                // newer decryption started meanwhile and this one was discarded.
                await DecryptLogFile(filePath);
                
                // Force UI update
                if (string.IsNullOrEmpty(DecryptedContent))
                {
                    StatusMessage = "WARNING: No content was decrypted";
                }
                else
                {
                    StatusMessage = $"File opened successfully. Content length: {DecryptedContent.Length} characters";
                    // The generated setter only notifies when the value changes, so these calls
                    // raise the notifications again even if the same text was already shown.
                    OnPropertyChanged(nameof(DecryptedContent));
                    OnPropertyChanged(nameof(HasDecryptedContent));
                }
            }
        }
        catch (Exception ex)
        {
            await ShowErrorAsync($"Failed to open log file: {ex.Message}", "Error");
        }
    }

    [RelayCommand]
    private async Task ExportDecrypted()
    {
        try
        {
            // Exports whatever text is shown, which may be a banner, listing or error message
            // rather than decrypted log content.
            if (string.IsNullOrEmpty(DecryptedContent))
            {
                await ShowMessageAsync("No decrypted content to export.", "No Content");
                return;
            }

            // Get top level window for file picker
            var topLevel = DialogOwner ?? TopLevel.GetTopLevel(App.GetMainWindow());
            if (topLevel?.StorageProvider == null)
            {
                await ShowErrorAsync("File picker is not available", "Error");
                return;
            }

            var storageProvider = topLevel.StorageProvider;
            
            // Configure save file picker
            var options = new FilePickerSaveOptions
            {
                Title = "Export Decrypted Log",
                DefaultExtension = "log",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("Log Files")
                    {
                        Patterns = new[] { "*.log" }
                    },
                    new FilePickerFileType("Text Files")
                    {
                        Patterns = new[] { "*.txt" }
                    },
                    new FilePickerFileType("All Files")
                    {
                        Patterns = new[] { "*.*" }
                    }
                }
            };

            // SaveFilePickerAsync gives null when the user cancels, so nothing is written in that
            // case.
            var result = await storageProvider.SaveFilePickerAsync(options);
            
            if (result != null)
            {
                var filePath = result.Path.LocalPath;
                // Writes the shown text as is, replacing any existing file at the chosen path.
                await File.WriteAllTextAsync(filePath, DecryptedContent);
                await ShowMessageAsync("Log exported successfully.", "Success");
            }
        }
        catch (Exception ex)
        {
            await ShowErrorAsync($"Failed to export log: {ex.Message}", "Error");
        }
    }

    [RelayCommand]
    private async Task CreateDecryptedZip()
    {
        try
        {
            // In production mode this command does the encrypted export instead, so one button
            // works in both modes.
            if (!IsDecryptionAvailable)
            {
                await ExportEncryptedLogs(); // Redirect to export functionality
                return;
            }

            StatusMessage = "Creating decrypted logs zip...";
            
            var zipPath = await _encryptedLoggingService.CreateDecryptedLogsZipAsync();
            
            // A null or empty path from the service is read as there being no log files to zip.
            if (!string.IsNullOrEmpty(zipPath))
            {
                await ShowMessageAsync($"Decrypted logs zip created: {zipPath}", "Success");
                StatusMessage = "Decrypted logs zip created successfully";
            }
            else
            {
                await ShowMessageAsync("No log files found to zip.", "No Files");
                StatusMessage = "No log files found";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to create zip: {ex.Message}";
            await ShowErrorAsync($"Failed to create decrypted logs zip: {ex.Message}", "Error");
        }
    }

    [RelayCommand]
    private void ClearAll()
    {
        // SelectedLogFile is left as it is, so choosing the same file again raises no change and
        // does not decrypt it again until another file is selected first.
        DecryptedContent = string.Empty;
        StatusMessage = "Cleared all content";
    }

    [RelayCommand]
    private async Task CopyAll()
    {
        try
        {
            // Empty content shows a notice instead of going on.
            if (string.IsNullOrEmpty(DecryptedContent))
            {
                await ShowMessageAsync("No content to copy.", "No Content");
                return;
            }

            await ShowMessageAsync("Content copied to clipboard (placeholder).", "Copied");
        }
        catch (Exception ex)
        {
            await ShowErrorAsync($"Failed to copy content: {ex.Message}", "Error");
        }
    }

    [RelayCommand]
    private async Task SaveAs()
    {
        // Same as ExportDecrypted for now
        await ExportDecrypted();
    }

    [RelayCommand]
    private async Task ExportEncryptedLogs()
    {
        try
        {
            StatusMessage = "Creating encrypted log export...";
            
            var exportPath = await _encryptedLoggingService.CreateEncryptedLogsExportAsync();
            
            // As with the zip, a null or empty path means no log files were found.
            if (!string.IsNullOrEmpty(exportPath))
            {
                await ShowMessageAsync($"Encrypted logs exported successfully!\n\nLocation: {exportPath}", "Export Complete");
                StatusMessage = "Encrypted logs exported successfully";
                
                // Show export info in the log viewer
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("=== EXPORT COMPLETED ===");
                sb.AppendLine();
                sb.AppendLine($"Export file: {Path.GetFileName(exportPath)}");
                sb.AppendLine($"Location: {exportPath}");
                sb.AppendLine($"Created: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine();
                sb.AppendLine("The exported package contains:");
                sb.AppendLine("• All encrypted log files");
                sb.AppendLine("• Export metadata (JSON)");
                sb.AppendLine("• Ready for sharing with support team");
                // Replaces the viewer content with a summary of the export, so any decrypted text
                // shown before is gone.
                DecryptedContent = sb.ToString();
            }
            else
            {
                await ShowMessageAsync("No log files found to export.", "No Files");
                StatusMessage = "No log files found";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to export logs: {ex.Message}";
            await ShowErrorAsync($"Failed to export encrypted logs: {ex.Message}", "Error");
        }
    }

    private async Task DecryptLogFile(string filePath)
    {
        // Capturing the number before any await lets the checks after the await tell whether this
        // call is still the latest; for example, selecting A takes 1 and then B takes 2, so when A
        // finishes later, 1 differs from 2 and A's result is dropped.
        var version = ++_decryptVersion;
        try
        {
            // In production mode a selection never reaches the service; the fixed message is shown
            // instead.
            if (!IsDecryptionAvailable)
            {
                StatusMessage = "Decryption not available in production builds";
                DecryptedContent = "Log decryption is not available in production builds.\nUse the Export Logs button to create a log package.";
                return;
            }

            StatusMessage = "Decrypting log file...";

            // A missing file is reported in the content pane rather than thrown, so callers see
            // the message as ordinary content.
            if (!File.Exists(filePath))
            {
                StatusMessage = "File not found!";
                DecryptedContent = $"ERROR: File not found: {filePath}";
                return;
            }

            var decryptedContent = await _encryptedLoggingService.DecryptLogFileAsync(filePath);
            // Only the newest call may write status and content; a superseded call returns without
            // touching either.
            if (version != _decryptVersion)
            {
                return;
            }
            
            // An empty or null result is shown as an explanatory message rather than a blank pane.
            if (!string.IsNullOrEmpty(decryptedContent))
            {
                // Set content directly without timestamp filtering for now
                DecryptedContent = decryptedContent;
                StatusMessage = $"Log file decrypted successfully ({decryptedContent.Length:N0} characters)";
            }
            else
            {
                DecryptedContent = "No content found in the log file.";
                StatusMessage = "Log file is empty or could not be decrypted";
            }
        }
        catch (Exception ex)
        {
            // Failures from a superseded call are dropped in the same way, so an old error cannot
            // replace newer content.
            if (version != _decryptVersion)
            {
                return;
            }
            StatusMessage = $"Failed to decrypt log file: {ex.Message}";
            DecryptedContent = $"ERROR: Failed to decrypt log file\n\nException: {ex.Message}";
        }
    }

    /// <summary>Shows every line of the decrypted logs that holds the search text, with its file and line number.</summary>
    [RelayCommand]
    private async Task Search()
    {
        try
        {
            var matches = await _encryptedLoggingService.SearchEncryptedLogsAsync(SearchText);
            // Each match becomes one "file:line: text" line; no matches gives an empty string,
            // which makes HasDecryptedContent false.
            DecryptedContent = string.Join(Environment.NewLine, matches.Select(m => $"{m.FileName}:{m.LineNumber}: {m.Content}"));
            StatusMessage = $"Found {matches.Count} matching lines";
        }
        catch (Exception ex)
        {
            // On failure only the status bar changes; the previous content stays visible.
            StatusMessage = $"Search failed: {ex.Message}";
        }
    }

    partial void OnSelectedLogFileChanged(string value)
    {
        // Clearing the selection to empty starts nothing and leaves the current content shown.
        if (!string.IsNullOrEmpty(value))
        {
            // The returned task is discarded on purpose. DecryptLogFile catches every exception
            // itself, so nothing goes unobserved. Selecting files quickly can start overlapping
            // decryptions, and only the most recently started one sets DecryptedContent.
            _ = DecryptLogFile(value);
        }
    }

    partial void OnShowTimestampsChanged(bool value)
    {
        // Runs decryption of the current selection again; DecryptLogFile does not read
        // ShowTimestamps, so the toggle only reloads the same file.
        if (!string.IsNullOrEmpty(SelectedLogFile))
        {
            _ = DecryptLogFile(SelectedLogFile);
        }
    }
}
