// Stand-in for the Sentry.Serilog package, which is not served: the WriteTo.Sentry call MineDor makes,
// a Serilog sink that hands events on to the Sentry SDK (breadcrumbs and captured events by level).
using Sentry;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog;

public class SentrySerilogOptions : SentryOptions
{
    public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;
    public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
}

public static class SentrySinkExtensions
{
    public static LoggerConfiguration Sentry(this LoggerSinkConfiguration writeTo, Action<SentrySerilogOptions> configure)
    {
        var options = new SentrySerilogOptions();
        configure(options);
        SentrySdk.Init(options);
        return writeTo.Sink(new SentrySink(options));
    }
}

internal sealed class SentrySink(SentrySerilogOptions options) : ILogEventSink
{
    public void Emit(LogEvent logEvent)
    {
        var message = logEvent.RenderMessage();
        if (logEvent.Level >= options.MinimumEventLevel)
        {
            if (logEvent.Exception != null) SentrySdk.CaptureException(logEvent.Exception);
            else SentrySdk.CaptureMessage(message, logEvent.Level >= LogEventLevel.Fatal ? SentryLevel.Fatal : SentryLevel.Error);
        }
        else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
        {
            SentrySdk.AddBreadcrumb(message, level: logEvent.Level == LogEventLevel.Warning ? BreadcrumbLevel.Warning : BreadcrumbLevel.Info);
        }
    }
}
