/*
 * Sends reports the way a game does and checks what the replacement analytics server saves. Before
 * each test, a server is started on a free loopback port, writing JSON lines to a new temporary
 * file, and AnalyticsSettings is pointed at it. Each test then calls Analytics and compares the
 * saved records, read back by Saved, with the "Response(...)" lines collected in _output. Dispose
 * stops the server and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Plugins.Report;
using UnityEngine;
using Xunit;

/// <summary>
/// Reports sent as a game sends them, to the replacement analytics server on a loopback port.
/// </summary>
public class AnalyticsTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the port, the file and _output all
    /// exist before the server is created.
    /// </summary>
    private readonly string _prefix = $"http://127.0.0.1:{FreePort()}/";
    private readonly string _file = Path.GetTempFileName();
    private readonly AnalyticsServer _server;
    private readonly StringWriter _output = Unity.Launch(RuntimePlatform.LinuxEditor);

    public AnalyticsTests()
    {
        _server = new AnalyticsServer(_prefix, _file);
        // Serve blocks until Stop closes the listener and GetContext throws, so it runs on a
        // background thread that cannot keep the test process alive.
        new Thread(_server.Serve) { IsBackground = true }.Start();
        // The settings live on one static instance shared by every test, so each test sets them
        // again here.
        AnalyticsSettings.BaseUrl = _prefix;
        AnalyticsSettings.IsDebug = true;
    }

    public void Dispose()
    {
        _server.Stop();
        File.Delete(_file);
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back and released for the server
        // to bind.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The saved records, each as its key and its fields.
    /// </summary>
    private List<(string record, Dictionary<string, string> fields)> Saved()
    {
        // Each line is one record as the server writes it: its key plus a map from field name to
        // value.
        return File.ReadAllLines(_file).Select(line => JsonDocument.Parse(line).RootElement)
            .Select(r => (r.GetProperty("record").GetString(), r.GetProperty("fields").Deserialize<Dictionary<string, string>>())).ToList();
    }

    [Fact]
    public void EventCarriesActionTimestampCommonAndCustomValues()
    {
        long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Analytics.LogEvent(new EventReportBuilder().SetAction("level_start").SetCustomVariable("level", "3"));
        var (record, fields) = Assert.Single(Saved());
        // The server groups fields by the name before the last bracket, e.g.
        // "Log[0][0][EventForm][action]" gives record "Log[0][0][EventForm]" and field "action".
        Assert.Equal("Log[0][0][EventForm]", record);
        Assert.Equal("level_start", fields["action"]);
        Assert.InRange(long.Parse(fields["timestamp"]), before, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        Assert.Equal("1.0", fields["version"]);
        Assert.Equal("LinuxEditor", fields["platform"]);
        Assert.Equal("3", fields["level"]);
        Assert.Contains("Response(saved 1)", _output.ToString());
    }

    [Fact]
    public void BundleKeepsEachValidBuildersIndexAndOneTimestamp()
    {
        Analytics.LogEventBundle(new List<EventReportBuilder> {
            new EventReportBuilder().SetAction("shop_open"), new EventReportBuilder(), new EventReportBuilder().SetAction("shop_close") });
        var saved = Saved();
        // The middle builder has no action and is skipped, yet the third keeps index 2, so indexes
        // follow the list and not the count sent.
        Assert.Equal(new[] { "Log[0][0][EventForm]", "Log[0][2][EventForm]" }, saved.Select(s => s.record));
        Assert.Equal("shop_close", saved[1].fields["action"]);
        Assert.Equal(saved[0].fields["timestamp"], saved[1].fields["timestamp"]);
        Assert.Contains("Response(saved 2)", _output.ToString());
    }

    [Fact]
    public void TimingCarriesTheInterval()
    {
        Analytics.LogTiming(new TimingReportBuilder().SetAction("load").SetInterval(1500).SetCustomVariable("scene", "menu"));
        var (record, fields) = Assert.Single(Saved());
        Assert.Equal("Report[0][TimingForm]", record);
        Assert.Equal("1500", fields["interval"]);
        Assert.Equal("menu", fields["scene"]);
        Assert.Contains("Response(saved 1)", _output.ToString());
    }

    [Fact]
    public void InvalidBuildersAndAnEmptyBundleSendNothing()
    {
        Analytics.LogEvent(new EventReportBuilder().SetCustomVariable("level", "3"));
        Analytics.LogTiming(new TimingReportBuilder().SetAction("load").SetInterval(-1));
        Analytics.LogTiming(new TimingReportBuilder().SetInterval(10));
        Analytics.LogEventBundle(new List<EventReportBuilder>());
        // GetTempFileName creates the file, so it exists here but holds no lines.
        Assert.Empty(File.ReadAllLines(_file));
        Assert.Equal(string.Empty, _output.ToString());
    }

    [Fact]
    public void ResultsOfAFailedReport()
    {
        AnalyticsSettings.IsEnable = false;
        Analytics.LogEvent(new EventReportBuilder().SetAction("a"));
        AnalyticsSettings.IsEnable = true;
        AnalyticsSettings.BaseUrl = _prefix + "wrong/";
        Analytics.LogEvent(new EventReportBuilder().SetAction("a"));
        // A port that was just released with nothing listening on it, so the connection is
        // refused.
        AnalyticsSettings.BaseUrl = $"http://127.0.0.1:{FreePort()}/";
        Analytics.LogTiming(new TimingReportBuilder().SetAction("a"));
        string[] results = _output.ToString().Split('\n').Where(line => line.StartsWith("Response(")).ToArray();
        Assert.Equal("Response(Analytics disabled - Event report cannot be sent.)", results[0]);
        // The server strips its base path, leaving "wrong/event", which is not a known report and
        // so gets 404.
        Assert.Equal("Response(error: 404)", results[1]);
        Assert.StartsWith("Response(error:Connection refused", results[2]);
        Assert.Empty(File.ReadAllLines(_file));
    }
}
