// Stand-in for the Sentry.Serilog package, which the registry does not serve: only what
// src/Logger.cs calls, handing each event on to the Sentry SDK.
using System;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }

        public LogEventLevel MinimumEventLevel { get; set; }
    }

    /// <summary>
    /// Sends through its own Sentry client and scope, not the process-wide SDK, so sinks on other
    /// threads neither replace nor close it; disposing flushes what is queued.
    /// </summary>
    public class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions Options;

        private readonly SentryClient Client;

        private readonly Scope Scope;

        public SentrySink(SentrySerilogOptions options)
        {
            Options = options;
            Client = new SentryClient(options);
            Scope = new Scope(options);
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= Options.MinimumEventLevel)
                Client.CaptureEvent(new SentryEvent(logEvent.Exception) { Message = message, Level = ToSentryLevel(logEvent.Level) }, Scope);
            if (logEvent.Level >= Options.MinimumBreadcrumbLevel)
                Scope.AddBreadcrumb(message, level: ToBreadcrumbLevel(logEvent.Level));
        }

        public void Dispose() => Client.Dispose();

        private static SentryLevel ToSentryLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => SentryLevel.Fatal,
            LogEventLevel.Error => SentryLevel.Error,
            LogEventLevel.Warning => SentryLevel.Warning,
            LogEventLevel.Information => SentryLevel.Info,
            _ => SentryLevel.Debug
        };

        private static BreadcrumbLevel ToBreadcrumbLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => BreadcrumbLevel.Fatal,
            LogEventLevel.Error => BreadcrumbLevel.Error,
            LogEventLevel.Warning => BreadcrumbLevel.Warning,
            LogEventLevel.Information => BreadcrumbLevel.Info,
            _ => BreadcrumbLevel.Debug
        };
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration writeTo, Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return writeTo.Sink(new SentrySink(options));
        }
    }
}
