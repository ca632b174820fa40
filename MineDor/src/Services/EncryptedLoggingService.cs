/*
 * When encryption is on, messages and metadata are redacted and written through the process-wide
 * Serilog logger. They go to an encrypted daily file sink and, if configured, to Sentry. When
 * encryption is off, each logging and zipping call goes to the wrapped service with the original
 * arguments. The constructor fixes the file path and installs the global logger before any Log.*
 * call in this class can reach that file. Decryption, search and decrypted exports read the same
 * log directory back through EncryptionService.Decrypt, and they throw unless
 * BuildConfiguration.AllowLogDecryption is set. LogEntry carries one search hit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using SharpZip = ICSharpCode.SharpZipLib.Zip;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MineDor.Interface;
using Serilog;
using Serilog.Events;
using Newtonsoft.Json;

namespace MineDor.Services
{
    /// <summary>
    /// Implements ILoggingService; the _encryptAllLogs flag decides, on every call, between the
    /// redacting Serilog path and the wrapped service.
    /// </summary>
    public class EncryptedLoggingService : ILoggingService
    {
        /// <summary>
        /// Created with encryptLogs: true in the constructor. It receives the raw, unredacted
        /// arguments whenever _encryptAllLogs is false, and it is the one that finally opens the
        /// email in OpenEmailWithLogs.
        /// </summary>
        private readonly ILoggingService _baseLoggingService;
        private readonly bool _encryptAllLogs;
        private readonly string _encryptedLogPath;

        /// <summary>
        /// The default of true means callers get the redacting Serilog path unless they opt out.
        /// _encryptedLogPath is computed once here from the local date, as log-yyyyMMdd.log, and is
        /// not recomputed anywhere in this class.
        /// </summary>
        public EncryptedLoggingService(bool encryptAllLogs = true)
        {
            _baseLoggingService = new LoggingService(encryptLogs: true);
            _encryptAllLogs = encryptAllLogs;
            
            // GetEncryptedLogFiles, the export methods and both zip methods each rebuild this same
            // AppData path on their own, so changing it here alone would split writing from
            // reading.
            var logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MineDor",
                "Logs");
            
            // Ensure log directory exists
            Directory.CreateDirectory(logDirectory);
            
            var dateString = DateTime.Now.ToString("yyyyMMdd");
            _encryptedLogPath = Path.Combine(logDirectory, $"log-{dateString}.log");
            
            // Configure Serilog for encrypted logging
            InitializeEncryptedLogging();
        }

        /// <summary>
        /// Replaces the global Log.Logger, which the logging methods and OpenEmailWithLogs write
        /// to. Does nothing when encryption is off. Any exception while building the sink or logger
        /// is swallowed, and whatever Log.Logger held before stays in place.
        /// </summary>
        private void InitializeEncryptedLogging()
        {
            if (!_encryptAllLogs)
                return;

            // The output template starts each entry with a yyyy-MM-dd HH:mm:ss.fff zzz timestamp,
            // which is the shape TryParseLogTimestamp looks for when searching.
            try
            {
                // Create custom sink for encrypted logging
                var encryptedSink = new EncryptedFileSink(new Serilog.Formatting.Display.MessageTemplateTextFormatter(
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message}{NewLine}{Exception}"), _encryptedLogPath);

                // The Debug minimum lets every level reach the encrypted file; the Sentry sink
                // below applies its own, higher thresholds.
                var loggerConfig = new LoggerConfiguration()
                                      .MinimumLevel.Debug()
                                      .WriteTo.Sink(encryptedSink);

                // Sentry is added only when the setting is on and a DSN is present. Information
                // and above become breadcrumbs, and only Error and above are sent as events, with
                // stack traces and without default personal data.
                if (SecureAppSettings.SentryEnabled && !string.IsNullOrEmpty(SecureAppSettings.SentryDsn))
                {
                    loggerConfig.WriteTo.Sentry(options =>
                    {
                        options.Dsn = SecureAppSettings.SentryDsn;
                        options.MinimumBreadcrumbLevel = LogEventLevel.Information;
                        options.MinimumEventLevel = LogEventLevel.Error;
                        options.AttachStacktrace = true;
                        options.SendDefaultPii = false;
                    });
                }

                // Assigning Log.Logger makes this configuration process-wide, replacing any logger
                // installed earlier by other code.
                Log.Logger = loggerConfig.CreateLogger();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With encryption on, the message and metadata are redacted and the metadata is serialized
        /// to JSON, or to the literal {} when null; both go in as template properties. With it off,
        /// the base service gets the original values.
        /// </summary>
        public void LogInfo(string message, Dictionary<string, string>? metadata = null)
        {
            if (_encryptAllLogs)
            {
                var processedMessage = ProcessSensitiveData(message);
                var processedMetadata = ProcessSensitiveMetadata(metadata);
                
                Log.Information("{Message} - Metadata: {Metadata}", 
                    processedMessage, 
                    processedMetadata != null ? JsonConvert.SerializeObject(processedMetadata) : "{}");
            }
            else
            {
                _baseLoggingService.LogInfo(message, metadata);
            }
        }

        /// <summary>
        /// Routed the same way as LogInfo. The exception fills the {Exception} slot of the file
        /// template, and Error is the level the Sentry sink sends as an event.
        /// </summary>
        public void LogError(string message, Exception? ex = null, Dictionary<string, string>? metadata = null)
        {
            if (_encryptAllLogs)
            {
                var processedMessage = ProcessSensitiveData(message);
                var processedMetadata = ProcessSensitiveMetadata(metadata);
                
                Log.Error(ex, "{Message} - Metadata: {Metadata}", 
                    processedMessage, 
                    processedMetadata != null ? JsonConvert.SerializeObject(processedMetadata) : "{}");
            }
            else
            {
                _baseLoggingService.LogError(message, ex, metadata);
            }
        }

        /// <summary>
        /// Writes a TELEMETRY-prefixed information entry and, outside a debugger, sends a Sentry
        /// transaction named after the redacted message. The encrypted branch contains no await, so
        /// the returned task is already complete when the method returns.
        /// </summary>
        public async Task LogTelemetry(string message, Dictionary<string, string>? metadata = null)
        {
            if (_encryptAllLogs)
            {
                var processedMessage = ProcessSensitiveData(message);
                var processedMetadata = ProcessSensitiveMetadata(metadata);
                
                Log.Information("TELEMETRY: {Message} - Metadata: {Metadata}", 
                    processedMessage, 
                    processedMetadata != null ? JsonConvert.SerializeObject(processedMetadata) : "{}");
                
                // A debugger being attached skips the transaction. This path calls SentrySdk
                // directly and, unlike the logger setup, does not consult
                // SecureAppSettings.SentryEnabled.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    var transaction = Sentry.SentrySdk.StartTransaction(processedMessage, "app.telemetry");

                    // Each redacted metadata pair becomes a tag. The fixed tags below are set
                    // afterwards, so a metadata key named OS, AppVersion or Environment ends with
                    // the fixed value.
                    if (processedMetadata != null)
                    {
                        foreach (var item in processedMetadata)
                            transaction.SetTag(item.Key, item.Value);
                    }
                    transaction.SetTag("OS", Environment.OSVersion.ToString());
                    transaction.SetTag(
                        "AppVersion",
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown");
                    // Reads Test when the ENV_Environment variable is unset.
                    transaction.SetTag(
                        "Environment",
                        Environment.GetEnvironmentVariable("ENV_Environment") ?? "Test");
                    // Finish closes the transaction so the SDK can submit it.
                    transaction.Finish();
                }
            }
            else
            {
                await _baseLoggingService.LogTelemetry(message, metadata);
            }
        }

        /// <summary>
        /// In encrypted mode this returns the path of a zip in the temp folder, or an empty string
        /// when the directory is missing or zipping fails. Otherwise it returns whatever the base
        /// service returns.
        /// </summary>
        public string ZipLogs()
        {
            if (_encryptAllLogs)
            {
                return ZipEncryptedLogs();
            }
            return _baseLoggingService.ZipLogs();
        }

        /// <summary>
        /// The password guards the archive entries only; the log text inside stays in the form it
        /// was written.
        /// </summary>
        public string ZipLogsWithPassword(string password)
        {
            if (_encryptAllLogs)
            {
                return ZipEncryptedLogsWithPassword(password);
            }
            return _baseLoggingService.ZipLogsWithPassword(password);
        }

        /// <summary>
        /// Decrypts a log file and returns the content (only available in development/test builds)
        /// </summary>
        /// <param name="filePath">Path to the encrypted log file</param>
        /// <returns>Decrypted content</returns>
        public async Task<string> DecryptLogFileAsync(string filePath)
        {
            // The build gate is checked outside the try, so callers get this exception directly
            // and not wrapped as "Failed to decrypt log file".
            if (!BuildConfiguration.AllowLogDecryption)
            {
                throw new InvalidOperationException("Log decryption is only available in development and test builds");
            }

            try
            {
                // Thrown inside the try, so callers see it as the inner exception of the
                // InvalidOperationException in the catch below.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("Log file not found", filePath);
                }

                var encryptedContent = await File.ReadAllTextAsync(filePath);
                // Each line is decrypted on its own, so the file is read as one Base64 ciphertext
                // per line. Blank lines are dropped from the output, which shifts later line
                // positions relative to the file on disk.
                var lines = encryptedContent.Split(Environment.NewLine);
                var decryptedLines = new StringBuilder();

                foreach (var line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        try
                        {
                            var decryptedLine = EncryptionService.Decrypt(line);
                            decryptedLines.AppendLine(decryptedLine);
                        }
                        catch
                        {
                            // If decryption fails, keep the original line (might be unencrypted)
                            decryptedLines.AppendLine(line);
                        }
                    }
                }

                return decryptedLines.ToString();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to decrypt log file", ex);
            }
        }

        /// <summary>
        /// Gets all log files in the log directory
        /// </summary>
        /// <returns>Array of encrypted log file paths</returns>
        public string[] GetEncryptedLogFiles()
        {
            var logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MineDor",
                "Logs");

            // A missing directory yields an empty array, so callers' loops do nothing. The *.log
            // pattern returns every day's file, not only the current one.
            if (!Directory.Exists(logDirectory))
            {
                return Array.Empty<string>();
            }

            return Directory.GetFiles(logDirectory, "*.log");
        }

        /// <summary>
        /// Creates a zip file of the encrypted logs together with export metadata
        /// </summary>
        /// <returns>Path to the logs export zip file</returns>
        public async Task<string> CreateEncryptedLogsExportAsync()
        {
            // Every failure, including the two checks below, reaches the caller wrapped as "Failed
            // to create encrypted logs export".
            try
            {
                var logDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "MineDor",
                    "Logs");
                
                if (!Directory.Exists(logDirectory))
                {
                    throw new DirectoryNotFoundException("Log directory not found");
                }

                // Unlike GetEncryptedLogFiles, an empty directory is an error here, so no zip
                // holding only metadata is ever produced.
                var logFiles = Directory.GetFiles(logDirectory, "*.log");
                if (logFiles.Length == 0)
                {
                    throw new InvalidOperationException("No log files found to export");
                }

                // Create a temporary directory for the export
                var exportDir = Path.Combine(Path.GetTempPath(), $"MineDor_Logs_Export_{DateTime.Now:yyyyMMddHHmmss}");
                Directory.CreateDirectory(exportDir);

                // Copy encrypted log files to export directory (no decryption)
                foreach (var logFile in logFiles)
                {
                    var fileName = Path.GetFileName(logFile);
                    var exportPath = Path.Combine(exportDir, fileName);
                    
                    // Copy the encrypted file as-is - no decryption during export
                    File.Copy(logFile, exportPath, true);
                }

                // Create metadata file
                var metadata = new
                {
                    ExportDate = DateTime.Now,
                    BuildConfiguration.EnvironmentName,
                    BuildConfiguration.ConfigurationName,
                    FileCount = logFiles.Length,
                    Files = logFiles.Select(f => new
                    {
                        Name = Path.GetFileName(f),
                        Size = new FileInfo(f).Length,
                        CreatedDate = File.GetCreationTime(f),
                        ModifiedDate = File.GetLastWriteTime(f)
                    }).ToArray()
                };

                // The anonymous object is written as indented JSON beside the copies. Sizes and
                // dates are read from the original files, and names such as EnvironmentName come
                // from the BuildConfiguration members.
                var metadataPath = Path.Combine(exportDir, "export_metadata.json");
                await File.WriteAllTextAsync(metadataPath, Newtonsoft.Json.JsonConvert.SerializeObject(metadata, Newtonsoft.Json.Formatting.Indented));

                // Create zip file
                var zipPath = Path.Combine(Path.GetTempPath(), $"MineDor_Logs_Export_{DateTime.Now:yyyyMMddHHmmss}.zip");
                // The zip goes in the temp root, outside exportDir, so the archive cannot include
                // itself. CreateFromDirectory throws if zipPath already exists, and that error
                // ends in the catch below.
                ZipFile.CreateFromDirectory(exportDir, zipPath);

                // Clean up temporary directory
                Directory.Delete(exportDir, true);

                return zipPath;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to create encrypted logs export", ex);
            }
        }

        /// <summary>
        /// Creates a decrypted copy of a log file for development purposes
        /// </summary>
        /// <param name="encryptedFilePath">Path to encrypted log file</param>
        /// <param name="outputPath">Output path for decrypted file (optional)</param>
        /// <returns>Path to decrypted file</returns>
        public async Task<string> CreateDecryptedLogFileAsync(string encryptedFilePath, string? outputPath = null)
        {
            // DecryptLogFileAsync checks the same gate, but testing it here raises the unwrapped
            // exception before anything is read.
            if (!BuildConfiguration.AllowLogDecryption)
            {
                throw new InvalidOperationException("Log decryption is only available in development and test builds");
            }

            try
            {
                // Errors from DecryptLogFileAsync arrive already wrapped, so the catch below nests
                // them one level deeper.
                var decryptedContent = await DecryptLogFileAsync(encryptedFilePath);
                
                // Generate output path if not provided
                if (outputPath == null)
                {
                    // The default name is stamped to the second, so two calls within one second
                    // write the same file, and the later write replaces the earlier.
                    outputPath = Path.Combine(Path.GetTempPath(), $"decrypted_log_{DateTime.Now:yyyyMMddHHmmss}.log");
                }

                await File.WriteAllTextAsync(outputPath, decryptedContent);
                return outputPath;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to create decrypted log file", ex);
            }
        }

        /// <summary>
        /// Creates a zip file with decrypted logs for development purposes
        /// </summary>
        /// <returns>Path to decrypted logs zip file</returns>
        public async Task<string> CreateDecryptedLogsZipAsync()
        {
            if (!BuildConfiguration.AllowLogDecryption)
            {
                throw new InvalidOperationException("Log decryption is only available in development and test builds");
            }

            // tempDir is named before the try so the finally block can remove it when any step
            // fails. On success it is already deleted, and the Exists check skips a second delete.
            var tempDir = Path.Combine(Path.GetTempPath(), $"DecryptedLogs_{DateTime.Now:yyyyMMddHHmmss}");
            try
            {
                Directory.CreateDirectory(tempDir);

                var logFiles = GetEncryptedLogFiles();
                foreach (var logFile in logFiles)
                {
                    // For example, log-A.log becomes log-A_decrypted.log inside tempDir. With no
                    // log files, the zip is created empty.
                    var decryptedFileName = Path.GetFileNameWithoutExtension(logFile) + "_decrypted.log";
                    var decryptedPath = Path.Combine(tempDir, decryptedFileName);
                    
                    await CreateDecryptedLogFileAsync(logFile, decryptedPath);
                }

                // Placed outside tempDir so it is neither swept into its own archive nor removed
                // by the cleanup.
                var zipPath = Path.Combine(Path.GetTempPath(), $"DecryptedLogs_{DateTime.Now:yyyyMMddHHmmss}.zip");
                ZipFile.CreateFromDirectory(tempDir, zipPath);

                // Clean up temp directory
                Directory.Delete(tempDir, true);

                return zipPath;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to create decrypted logs zip", ex);
            }
            finally
            {
                if (Directory.Exists(tempDir))
                    Directory.Delete(tempDir, true);
            }
        }

        /// <summary>
        /// Searches through encrypted logs and returns matching entries (only available in development/test builds)
        /// </summary>
        /// <param name="searchTerm">Term to search for</param>
        /// <param name="fromDate">Start date for search (optional)</param>
        /// <param name="toDate">End date for search (optional)</param>
        /// <returns>List of matching log entries</returns>
        public async Task<List<LogEntry>> SearchEncryptedLogsAsync(string searchTerm, DateTime? fromDate = null, DateTime? toDate = null)
        {
            if (!BuildConfiguration.AllowLogDecryption)
            {
                throw new InvalidOperationException("Log decryption is only available in development and test builds");
            }

            var results = new List<LogEntry>();
            
            var logFiles = GetEncryptedLogFiles();
            foreach (var logFile in logFiles)
            {
                try
                {
                    // A file that fails to decrypt, or throws for any other reason, drops out of
                    // the results entirely without any signal to the caller.
                    var decryptedContent = await DecryptLogFileAsync(logFile);
                    // DecryptLogFileAsync has already removed blank lines, so i + 1 counts
                    // positions in the decrypted text, not in the file on disk.
                    var lines = decryptedContent.Split(Environment.NewLine);

                    // An empty searchTerm matches every non-blank line, because IndexOf with an
                    // empty string returns 0.
                    for (int i = 0; i < lines.Length; i++)
                    {
                        var line = lines[i];
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // Check if line contains search term
                        if (line.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Check date range if specified
                            if (fromDate.HasValue || toDate.HasValue)
                            {
                                // Both bounds are inclusive. A matching line whose timestamp
                                // cannot be parsed is kept even when a range is given, so lines
                                // without a timestamp pass any date filter.
                                if (TryParseLogTimestamp(line, out var logDate))
                                {
                                    if ((fromDate.HasValue && logDate < fromDate.Value) ||
                                        (toDate.HasValue && logDate > toDate.Value))
                                    {
                                        continue;
                                    }
                                }
                            }

                            // The timestamp is parsed a second time here. When none is found, the
                            // file's creation time is used instead.
                            results.Add(new LogEntry
                            {
                                FileName = Path.GetFileName(logFile),
                                LineNumber = i + 1,
                                Content = line,
                                Timestamp = TryParseLogTimestamp(line, out var timestamp) ? timestamp : File.GetCreationTime(logFile)
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    // Skip files that can't be decrypted
                    continue;
                }
            }

            return results;
        }

        /// <summary>
        /// Each pattern replaces the label, the separator and the run of non-whitespace after it,
        /// so "password = abc def" becomes "[REDACTED] def". Patterns run in array order on the
        /// already-changed text. "access_token=xyz" is first hit by the token pattern and ends as
        /// "access_[REDACTED]", and labels match inside words, so "apikey:1" becomes
        /// "api[REDACTED]".
        /// </summary>
        private string ProcessSensitiveData(string message)
        {
            // Null or empty input comes back unchanged.
            if (string.IsNullOrEmpty(message))
                return message;

            // Remove or mask sensitive patterns
            var sensitivePatterns = new[]
            {
                @"password\s*[:=]\s*[^\s]+",
                @"secret\s*[:=]\s*[^\s]+",
                @"token\s*[:=]\s*[^\s]+",
                @"key\s*[:=]\s*[^\s]+",
                @"client_secret\s*[:=]\s*[^\s]+",
                @"access_token\s*[:=]\s*[^\s]+"
            };

            string processedMessage = message;
            foreach (var pattern in sensitivePatterns)
            {
                processedMessage = Regex.Replace(processedMessage, pattern, "[REDACTED]", RegexOptions.IgnoreCase);
            }

            return processedMessage;
        }

        /// <summary>
        /// Redacts by key name only and never inspects values. Any key containing one of the words,
        /// ignoring case, gets [REDACTED], so ApiKey and Monkey are both redacted. The caller's
        /// dictionary is left untouched. Null comes back as null, which the callers log as {}.
        /// </summary>
        private Dictionary<string, string>? ProcessSensitiveMetadata(Dictionary<string, string>? metadata)
        {
            if (metadata == null)
                return metadata;

            var processedMetadata = new Dictionary<string, string>();
            var sensitiveKeys = new[] { "password", "secret", "token", "key", "client_secret", "access_token" };

            foreach (var kvp in metadata)
            {
                if (Array.Exists(sensitiveKeys, key => kvp.Key.ToLowerInvariant().Contains(key.ToLowerInvariant())))
                {
                    processedMetadata[kvp.Key] = "[REDACTED]";
                }
                else
                {
                    processedMetadata[kvp.Key] = kvp.Value;
                }
            }

            return processedMetadata;
        }

        /// <summary>
        /// Zips every file in the log directory, not just *.log, into a temp file named to the
        /// second. An existing file of that name is deleted first because CreateFromDirectory will
        /// not overwrite. A missing directory or any exception yields an empty string.
        /// </summary>
        private string ZipEncryptedLogs()
        {
            try
            {
                var logDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "MineDor",
                    "Logs");
                
                var zipPath = Path.Combine(Path.GetTempPath(), $"Logs_{DateTime.Now:yyyyMMddHHmmss}.zip");
                
                // Check if log directory exists
                if (Directory.Exists(logDirectory))
                {
                    // Create zip file
                    if (File.Exists(zipPath))
                        File.Delete(zipPath);
                    
                    ZipFile.CreateFromDirectory(logDirectory, zipPath);
                    return zipPath;
                }
                
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike ZipEncryptedLogs, only *.log files go in, each as its own entry. Disposing the
        /// ZipOutputStream at the end of the using finishes the archive and closes the file, so the
        /// path is returned only after that. Failures return an empty string.
        /// </summary>
        private string ZipEncryptedLogsWithPassword(string password)
        {
            try
            {
                var logDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "MineDor",
                    "Logs");
                
                var zipPath = Path.Combine(Path.GetTempPath(), $"Logs_{DateTime.Now:yyyyMMddHHmmss}.zip");
                
                if (Directory.Exists(logDirectory))
                {
                    if (File.Exists(zipPath))
                        File.Delete(zipPath);
                    
                    // Each entry is AES-256 encrypted with the password.
                    using (var archive = new SharpZip.ZipOutputStream(File.Create(zipPath)) { Password = password })
                    {
                        var files = Directory.GetFiles(logDirectory, "*.log");
                        
                        foreach (var file in files)
                        {
                            var entryName = Path.GetFileName(file);
                            archive.PutNextEntry(new SharpZip.ZipEntry(entryName) { AESKeySize = 256 });
                            
                            using (var fileStream = File.OpenRead(file))
                            {
                                fileStream.CopyTo(archive);
                            }
                        }
                    }
                    
                    return zipPath;
                }
                
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The regex finds the first substring shaped like the template's timestamp with its zone
        /// offset, anywhere in the line, and DateTime.TryParse converts it to local time. When
        /// nothing matches or parsing fails, it returns false with timestamp left at
        /// DateTime.MinValue.
        /// </summary>
        private bool TryParseLogTimestamp(string logLine, out DateTime timestamp)
        {
            timestamp = DateTime.MinValue;
            
            // Try to parse timestamp from log line (assuming format: 2024-01-01 12:00:00.000 +00:00)
            var match = Regex.Match(logLine, @"(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3} [+-]\d{2}:\d{2})");
            if (match.Success && DateTime.TryParse(match.Groups[1].Value, out timestamp))
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// With encryption on and decryption allowed, zipPath is ignored and a freshly built
        /// decrypted zip is sent instead, and .Result blocks the calling thread until it exists.
        /// Failures there arrive as an AggregateException; they are logged, and the given zipPath
        /// is used.
        /// </summary>
        public void OpenEmailWithLogs(string zipPath)
        {
            if (_encryptAllLogs)
            {
                if (BuildConfiguration.AllowLogDecryption)
                {
                    // In dev/test, create a decrypted version of logs before emailing
                    try
                    {
                        var decryptedZipPath = CreateDecryptedLogsZipAsync().Result;
                        _baseLoggingService.OpenEmailWithLogs(decryptedZipPath);
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to open email with decrypted logs");
                        // Fall back to regular email
                    }
                }
                
                // For test/production, just open regular email
                _baseLoggingService.OpenEmailWithLogs(zipPath);
            }
            else
            {
                _baseLoggingService.OpenEmailWithLogs(zipPath);
            }
        }
        
        /// <summary>
        /// Log sensitive information with redaction
        /// </summary>
        public void LogSensitiveInfo(string message, Dictionary<string, string>? metadata = null)
        {
            // Always redact sensitive values before logging
            var processedMessage = ProcessSensitiveData(message);
            // Unlike the other logging methods, this never delegates to the base service. It
            // writes through the global Log.Logger even when _encryptAllLogs is false, when
            // InitializeEncryptedLogging has not configured that logger.
            var processedMetadata = ProcessSensitiveMetadata(metadata);
            
            Log.Information("SENSITIVE: {Message} - Metadata: {Metadata}", 
                processedMessage, 
                processedMetadata != null ? JsonConvert.SerializeObject(processedMetadata) : "{}");
        }
    }

    /// <summary>
    /// One search hit: the file name without its folder, the line's position in the decrypted text
    /// counting from 1, the decrypted line, and its parsed or fallback timestamp.
    /// </summary>
    public class LogEntry
    {
        public string FileName { get; set; } = string.Empty;
        public int LineNumber { get; set; }
        public string Content { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }
    }
}
