using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LogManager.Tests;

// One class, so its tests, which share the log file and ConfigStorage, run one after another.
public class LoggerTests
{
    private static string[] LogLines() => File.ReadAllLines(Path.Combine(
        AppContext.BaseDirectory, "Logs", $"{DateTime.Now:dd-MM-yyyy}_{Process.GetCurrentProcess().ProcessName}.log"));

    [Fact]
    public void EachCallAppendsOneLineAtItsLevelToTodaysFile()
    {
        var logger = new Logger("Tests");
        logger.Info("info");
        logger.Warning("warning");
        logger.Error("error");
        logger.Error(new InvalidOperationException("boom"), "error with exception");

        var tail = LogLines()[^5..];
        Assert.EndsWith("[INF] info", tail[0]);
        Assert.EndsWith("[WRN] warning", tail[1]);
        Assert.EndsWith("[ERR] error", tail[2]);
        Assert.EndsWith("[ERR] error with exception", tail[3]);
        Assert.Equal("System.InvalidOperationException: boom", tail[4]);
    }
}
