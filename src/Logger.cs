/*
 * Writes each message for a named module by building a new Serilog logger per call and disposing
 * it when the call ends. Every logger writes to a daily file per process in the service logs
 * folder. When the plugin configuration turns on extended logging, it also gets context
 * properties, an HTTP sink and a Sentry sink. In those, credentials go through MaskSecret so that
 * only their last four characters are sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using ConfigManager;
using ConfigManager.Helpers;
using Sentry.Serilog;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;

namespace LogManager;

public class Logger : ILogger
{
    private const string ProjectPropertyName = "project";

    private const string SourcePropertyName = "source";

    private const string ReleasePropertyName = "release";

    private const string ReleaseTypePropertyName = "release_type";

    private const string ModuleNamePropertyName = "module_name";

    private const string FpsServerPropertyName = "Fps.server";

    private const string FpsApiKeyPropertyName = "Fps.api_key";

    private const string FpsUserTokenPropertyName = "Fps.user_token";

    private const string FpsMachineTokenPropertyName = "Fps.machine_token";

    /// <summary>
    /// ModuleName becomes a property and tag only on the extended path, because the file output
    /// template prints no properties.
    /// </summary>
    private readonly string ModuleName;

    public Logger(string moduleName) { ModuleName = moduleName; }

    public void Info(string message)
    {
        // The using disposes the logger when the method returns, which flushes and closes its
        // sinks, so every message pays for building and tearing them down.
        using var log = GetSerilogLogger();
        log.Information(message);
    }

    public void Warning(string message)
    {
        using var log = GetSerilogLogger();
        log.Warning(message);
    }

    public void Error(string message)
    {
        using var log = GetSerilogLogger();
        log.Error(message);
    }

    public void Error(Exception ex, string message)
    {
        using var log = GetSerilogLogger();
        log.Error(ex, message);
    }

    private Serilog.Core.Logger GetSerilogLogger()
    {
        // The process name and the local date form the file name, so a process named Svc writes to
        // a dd-MM-yyyy_Svc.log file for the current day.
        var processName = Process.GetCurrentProcess().ProcessName;

        // With shared: true, several loggers and processes can append to one file. Once it reaches
        // 1073741824 bytes, further events for that file are dropped until the date changes the
        // name.
        var serilog = new LoggerConfiguration()
            .WriteTo.File(
                Path.Combine(
                    PathHelper.ServiceLogsFolderPath,
                    $"{DateTime.Now:dd-MM-yyyy}_{processName}.log"
                ),
                LogEventLevel.Verbose,
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                shared: true,
                fileSizeLimitBytes: (long)Math.Pow(1024, 3) //1 Гб
            );

        // A null plugin config counts as disabled, and the flag is read on each call, so a change
        // applies from the next message.
        if (ConfigStorage.PluginConfig?.IsEnabledExtendedLogging is true)
            try
            {
                // If FpsConfig is null, the server property is null and MaskSecret passes the
                // nulls through unchanged.
                serilog.Enrich
                       .WithProperty(ProjectPropertyName, "iiko-fps")
                       .Enrich.WithProperty(SourcePropertyName, "updater")
                       .Enrich.WithProperty(ReleasePropertyName, "1.0.0.40540")
                       .Enrich.WithProperty(ReleaseTypePropertyName, "dev")
                       .Enrich.WithProperty(ModuleNamePropertyName, ModuleName)
                       .Enrich.WithProperty(FpsServerPropertyName, ConfigStorage.FpsConfig?.Server)
                       .Enrich.WithProperty(FpsApiKeyPropertyName, MaskSecret(ConfigStorage.FpsConfig?.ApiKey))
                       .Enrich.WithProperty(FpsUserTokenPropertyName, MaskSecret(ConfigStorage.FpsConfig?.UserToken))
                       .Enrich.WithProperty(FpsMachineTokenPropertyName, MaskSecret(ConfigStorage.FpsConfig?.MachineToken))
                       .WriteTo.Http("https://logs.example", queueLimitBytes: null)
                       .WriteTo.Sentry(o =>
                        {
                            o.Dsn = "https://SENTRY_PUBLIC_KEY@sentry.example/0";
                            o.SendDefaultPii = true;
                            o.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                            o.Environment = "dev";
                            o.Release = "1.0.0.40540";
                            // Only Warning and above reach Sentry as breadcrumbs or events, while
                            // Info messages still go to the file and HTTP sinks.
                            o.MinimumBreadcrumbLevel = LogEventLevel.Warning;
                            o.MinimumEventLevel = LogEventLevel.Warning;

                            //Дополнительно отправляем конфигурацию
                            o.DefaultTags.Add(ProjectPropertyName, "iiko-fps");
                            o.DefaultTags.Add(SourcePropertyName, "updater");
                            o.DefaultTags.Add(ReleasePropertyName, "1.0.0.40540");
                            o.DefaultTags.Add(ReleaseTypePropertyName, "dev");
                            o.DefaultTags.Add(ModuleNamePropertyName, ModuleName);
                            o.DefaultTags.Add(FpsServerPropertyName, ConfigStorage.FpsConfig?.Server);
                            o.DefaultTags.Add(FpsApiKeyPropertyName, MaskSecret(ConfigStorage.FpsConfig?.ApiKey));
                            o.DefaultTags.Add(FpsUserTokenPropertyName, MaskSecret(ConfigStorage.FpsConfig?.UserToken));
                            o.DefaultTags.Add(FpsMachineTokenPropertyName, MaskSecret(ConfigStorage.FpsConfig?.MachineToken));
                        }
                    );
            }
            catch (UriFormatException) { }

        // A UriFormatException from the sink setup is swallowed, and the logger is built from
        // whatever was configured, so file logging keeps working.
        return serilog.CreateLogger();
    }

    private static string MaskSecret(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        // For example, "abcdef12" becomes "****ef12", while "abcd" or "ab" becomes "****", hiding
        // the whole short value.
        return value.Length <= 4 ? "****" : "****" + value.Substring(value.Length - 4);
    }
}
