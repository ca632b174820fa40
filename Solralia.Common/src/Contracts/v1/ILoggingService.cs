/*
 * Declares asynchronous logging at info, debug and error levels, each overloaded for an exception
 * or a plain message, plus telemetry with optional string metadata.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v1
{
    public interface ILoggingService
    {
        /// <summary>
        /// functionName defaults to "n/a" when the caller omits it.
        /// </summary>
        Task LogInfoEvent(Exception ex, string functionName = "n/a");

        Task LogInfoEvent(string message, string functionName = "n/a");

        Task LogDebugEvent(Exception ex, string functionName = "n/a");

        Task LogDebugEvent(string message, string functionName = "n/a");

        Task LogErrorEvent(Exception ex, string functionName = "n/a");

        Task LogErrorEvent(string message, string functionName = "n/a");

        Task LogTelemetry(string message, Dictionary<string, string> metadata = null);
    }
}
