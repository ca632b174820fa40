/*
 * Declares logging, telemetry and log-export operations; telemetry is awaitable, while info and
 * error logging return immediately.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MineDor.Interface;

public interface ILoggingService
{
    /// <summary>
    /// Metadata defaults to null, so every implementation must accept calls that pass no
    /// dictionary.
    /// </summary>
    void LogInfo(string message, Dictionary<string, string> metadata = null);
    void LogError(string message, Exception ex = null, Dictionary<string, string> metadata = null);
    Task LogTelemetry(string message, Dictionary<string, string> metadata = null);
    /// <summary>
    /// Returns a string path that can be passed to OpenEmailWithLogs as its zipPath argument.
    /// </summary>
    string ZipLogs();
    string ZipLogsWithPassword(string password);
    void OpenEmailWithLogs(string zipPath);
}
