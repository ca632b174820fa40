using System;
using System.IO;
using System.Text;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace MineDor.Services;

/// <summary>
/// Serilog sink that writes encrypted log data to file
/// </summary>
public class EncryptedFileSink : ILogEventSink
{
    /// <summary>
    /// Each event is formatted, encrypted as a whole, and appended as one line of the file.
    /// </summary>
    private readonly ITextFormatter _formatter;
    private readonly string _filePath;
    private readonly object _lock = new();

    public EncryptedFileSink(ITextFormatter formatter, string filePath)
    {
        _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
        _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        
        // Ensure directory exists before creating file
        var directory = System.IO.Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// Writes encrypted log event to file
    /// </summary>
    public void Emit(LogEvent logEvent)
    {
        if (logEvent == null)
            return;

        try
        {
            // The lock keeps lines from concurrent events from interleaving in the file.
            lock (_lock)
            {
                // Format log event to plain text - synchronous operation to avoid deadlocks
                var logText = new StringBuilder();
                using (var writer = new StringWriter(logText))
                {
                    _formatter.Format(logEvent, writer);

                    var plainText = logText.ToString();
                    // Blank output is skipped, so no empty encrypted lines are written.
                    if (string.IsNullOrWhiteSpace(plainText))
                        return;

                    // Encrypt the log text (synchronous to avoid deadlocks during initialization)
                    var encryptedLogText = EncryptionService.Encrypt(plainText);

                    // Append encrypted log to file
                    File.AppendAllText(_filePath, encryptedLogText + Environment.NewLine);
                }
            }
        }
        catch (Exception ex)
        {
            // Fallback: write to a separate error log if encryption fails
            try
            {
                // If the log path has no directory part, the error file goes to the current
                // working directory.
                var errorPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_filePath) ?? "", "encryption_errors.log");
                // Only the exception message is recorded. The log event itself is dropped.
                File.AppendAllText(errorPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - Encryption failed: {ex.Message}{Environment.NewLine}");
            }
            catch
            {
                // Silently fail if we can't even write the error
            }
        }
    }
}
