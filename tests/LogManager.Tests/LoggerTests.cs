/*
 * Checks Logger by what it leaves behind: lines appended to the day's file under Logs beside the
 * test binary, and CONNECT requests that its remote sinks send through a local proxy. All the
 * tests share that file and the static ConfigStorage. So each test reads only the tail of the file
 * or lines tagged with its own run id, and the proxy test restores whatever it changed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ConfigManager;
using Xunit;

namespace LogManager.Tests;

// One class, so its tests, which share the log file and ConfigStorage, run one after another.
public class LoggerTests
{
    /// <summary>
    /// Rebuilds the folder and the dd-MM-yyyy_process.log name, then reads the whole file.
    /// </summary>
    private static string[] LogLines() => File.ReadAllLines(Path.Combine(
        AppContext.BaseDirectory, "Logs", $"{DateTime.Now:dd-MM-yyyy}_{Process.GetCurrentProcess().ProcessName}.log"));

    // Runs each on its own thread, all at once, and waits for them.
    private static void AtOnce(int count, Action<int> run)
    {
        // Each lambda captures its own index, so run sees 0 through count-1.
        var threads = Enumerable.Range(0, count).Select(thread => new Thread(() => run(thread))).ToList();
        threads.ForEach(thread => thread.Start());
        // Starting every thread before joining any lets them overlap.
        threads.ForEach(thread => thread.Join());
    }

    [Fact]
    public void EachCallAppendsOneLineAtItsLevelToTodaysFile()
    {
        var logger = new Logger("Tests");
        logger.Info("info");
        logger.Warning("warning");
        logger.Error("error");
        logger.Error(new InvalidOperationException("boom"), "error with exception");

        // Four calls leave five lines, because the exception's type and message follow its error
        // line on a line of their own.
        var tail = LogLines()[^5..];
        Assert.EndsWith("[INF] info", tail[0]);
        Assert.EndsWith("[WRN] warning", tail[1]);
        Assert.EndsWith("[ERR] error", tail[2]);
        Assert.EndsWith("[ERR] error with exception", tail[3]);
        Assert.Equal("System.InvalidOperationException: boom", tail[4]);
    }

    [Fact]
    public void TwoLoggersOnTwoThreadsLoseNoLine()
    {
        // A fresh Guid marks this run's lines, so lines from earlier runs in the same file aren't
        // counted.
        var run = Guid.NewGuid();
        AtOnce(2, thread =>
        {
            var logger = new Logger("Tests");
            for (var i = 0; i < 200; i++)
                logger.Info($"{run} {thread} {i}");
        });

        // 2 threads × 200 messages = 400 lines; a line lost between the two Logger instances shows
        // up as fewer.
        Assert.Equal(400, LogLines().Count(line => line.Contains($"[INF] {run} ")));
    }

    [Fact]
    public void ExtendedLoggingSendsToRemoteHostsOnlyWhileOn()
    {
        // Records the host of each CONNECT that the remote sinks send through the proxy.
        var hosts = new ConcurrentQueue<string>();
        // Port 0 lets the system pick a free port, which is read back below for the proxy address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                // The first line of a tunnel request names the host, and the 502 reply ends the
                // attempt without any outside connection.
                hosts.Enqueue(new StreamReader(client.GetStream()).ReadLine());
                client.GetStream().Write("HTTP/1.1 502 Bad Gateway\r\n\r\n"u8);
            }
        });
        var proxy = HttpClient.DefaultProxy;
        // HttpClients that use the default proxy now tunnel through this listener.
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        int Connects(string host) => hosts.Count(line => line?.StartsWith($"CONNECT {host}:") is true);
        bool Reached(string host) => Connects(host) > 0;
        try
        {
            var logger = new Logger("Tests");
            // A null PluginConfig counts as off, so no connection may appear within 500 ms.
            ConfigStorage.PluginConfig = null;
            logger.Warning("off");
            Assert.False(SpinWait.SpinUntil(() => !hosts.IsEmpty, 500));

            ConfigStorage.PluginConfig = new PluginConfig { IsEnabledExtendedLogging = true };
            logger.Info("on");
            // Information reaches the log host but not the error-tracking host; only the warning
            // below reaches that one.
            Assert.True(SpinWait.SpinUntil(() => Reached("logs.example"), 10000));
            Assert.False(Reached("sentry.example"));

            logger.Warning("on");
            Assert.True(SpinWait.SpinUntil(() => Reached("sentry.example"), 10000));

            // The local file gets all three lines, whether extended logging is off or on.
            var tail = LogLines()[^3..];
            Assert.EndsWith("[WRN] off", tail[0]);
            Assert.EndsWith("[INF] on", tail[1]);
            Assert.EndsWith("[WRN] on", tail[2]);

            // Four threads at once: each warning still reaches the error-tracking service.
            var before = Connects("sentry.example");
            AtOnce(4, _ =>
            {
                for (var i = 0; i < 100; i++)
                    logger.Warning("at once");
            });
            // 4 threads × 100 warnings = 400 new CONNECTs; the wait stops once they are reached,
            // and Equal also catches any extras.
            SpinWait.SpinUntil(() => Connects("sentry.example") >= before + 400, 10000);
            Assert.Equal(before + 400, Connects("sentry.example"));
        }
        finally
        {
            // Restores the static state so that later tests see extended logging off and the
            // normal proxy.
            ConfigStorage.PluginConfig = null;
            HttpClient.DefaultProxy = proxy;
            listener.Stop();
        }
    }

    [Fact]
    public void MaskSecretKeepsOnlyTheLastFourCharacters()
    {
        // MaskSecret is private and static, so only reflection reaches it.
        var maskSecret = typeof(Logger).GetMethod("MaskSecret", BindingFlags.NonPublic | BindingFlags.Static);
        string Mask(string value) => (string)maskSecret.Invoke(null, new object[] { value });

        // Nine characters become four asterisks plus the last four; "abcd" is all asterisks, so
        // the mask never shows the secret's length.
        Assert.Equal("****f123", Mask("abcdef123"));
        Assert.Equal("****", Mask("abcd"));
        Assert.Null(Mask(null));
        Assert.Equal("", Mask(""));
    }
}
