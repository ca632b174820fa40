/*
 * Appends log entries to one file per day under the user's application data folder, encrypting
 * each entry when asked. Packs that folder into a zip archive in the temp folder, either plain or
 * password-protected, and opens a mail draft that names the archive. A static lock serialises
 * every append and archive.
 */
using System.Diagnostics;
using System.IO.Compression;
using SharpZip = ICSharpCode.SharpZipLib.Zip;
using MineDor.Interface;

namespace MineDor.Services;

/// <summary>
/// The plain logger under <see cref="EncryptedLoggingService"/>: one line an event in the app's Logs folder,
/// each line encrypted when <c>encryptLogs</c> is set.
/// </summary>
public class LoggingService : ILoggingService
{
    /// <summary>
    /// Static, so all instances share one lock for appends and archiving.
    /// </summary>
    private static readonly object FileLock = new();
    private readonly bool _encryptLogs;
    private readonly string _logDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MineDor", "Logs");

    public LoggingService(bool encryptLogs)
    {
        _encryptLogs = encryptLogs;
        Directory.CreateDirectory(_logDirectory);
    }

    /// <summary>
    /// Evaluated on every write, so entries after local midnight go to the next day's file.
    /// </summary>
    private string LogPath => Path.Combine(_logDirectory, $"app-{DateTime.Now:yyyyMMdd}.log");

    private void Write(string level, string message, Exception? ex, Dictionary<string, string>? metadata)
    {
        // Timestamp with offset, level and message, then metadata as key=value pairs, then the
        // exception on the following lines. Encryption covers the whole entry, exception included.
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff zzz} [{level}] {message}"
                   + (metadata is { Count: > 0 } ? " " + string.Join(", ", metadata.Select(m => $"{m.Key}={m.Value}")) : "")
                   + (ex != null ? Environment.NewLine + ex : "");
        lock (FileLock)
        {
            File.AppendAllText(LogPath, (_encryptLogs ? EncryptionService.Encrypt(line) : line) + Environment.NewLine);
        }
    }

    public void LogInfo(string message, Dictionary<string, string>? metadata = null) => Write("INF", message, null, metadata);

    public void LogError(string message, Exception? ex = null, Dictionary<string, string>? metadata = null) => Write("ERR", message, ex, metadata);

    public Task LogTelemetry(string message, Dictionary<string, string>? metadata = null)
    {
        Write("TEL", message, null, metadata);
        return Task.CompletedTask;
    }

    public string ZipLogs()
    {
        var zipPath = Path.Combine(Path.GetTempPath(), $"MineDor_Logs_{DateTime.Now:yyyyMMddHHmmss}.zip");
        lock (FileLock)
        {
            // Holding the lock keeps an append from changing a log file while it is being
            // archived.
            ZipFile.CreateFromDirectory(_logDirectory, zipPath);
        }
        return zipPath;
    }

    /// <summary>The same archive as <see cref="ZipLogs"/>, each entry AES-256 encrypted with the password.</summary>
    public string ZipLogsWithPassword(string password)
    {
        var zipPath = Path.Combine(Path.GetTempPath(), $"MineDor_Logs_{DateTime.Now:yyyyMMddHHmmss}.zip");
        lock (FileLock)
        {
            // The true argument includes subfolders, and the null filter takes every file.
            new SharpZip.FastZip { Password = password, EntryEncryptionMethod = SharpZip.ZipEncryptionMethod.AES256 }.CreateZip(zipPath, _logDirectory, true, null);
        }
        return zipPath;
    }

    public void OpenEmailWithLogs(string zipPath)
    {
        var body = Uri.EscapeDataString($"Please attach the log archive: {zipPath}");
        // UseShellExecute hands the mailto link to the default mail handler. The body gives the
        // archive's path, but nothing is attached.
        Process.Start(new ProcessStartInfo($"mailto:?subject=MineDor%20logs&body={body}") { UseShellExecute = true });
    }
}
