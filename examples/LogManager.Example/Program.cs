/*
 * Sets both configurations from the command line, then logs every argument except --extended at
 * information level, followed by a warning, an error and a caught exception. Finally it prints
 * where today's log file should be.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ConfigManager;
using ConfigManager.Helpers;
using LogManager;

// The caller's part: set the configurations, then log through Logger.
var extended = args.Contains("--extended");
// Extended logging is on only when --extended is among the arguments.
ConfigStorage.PluginConfig = new PluginConfig { IsEnabledExtendedLogging = extended };
ConfigStorage.FpsConfig = new FpsConfig
{
    Server = "https://fps.example", ApiKey = "api-key-1234", UserToken = "user-token-5678", MachineToken = "machine-token-9012"
};

var logger = new Logger("Example");
foreach (var message in args.Where(a => a != "--extended"))
    logger.Info(message);
logger.Warning("A warning from the example");
logger.Error("An error from the example");
try
{
    throw new InvalidOperationException("Something failed");
}
catch (Exception ex)
{
    logger.Error(ex, "A caught exception from the example");
}

// This is the same folder and day-and-process file name that LogLines in the tests reads.
Console.WriteLine(Path.Combine(PathHelper.ServiceLogsFolderPath, $"{DateTime.Now:dd-MM-yyyy}_{Process.GetCurrentProcess().ProcessName}.log"));
