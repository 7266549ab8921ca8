/*
 * Tests NetworkManager's bug report and update check against a local HTTP server. The server is
 * started per test on a free loopback port, with its folders under a fresh temporary directory.
 * Each test loads the lobby and points both URLs at the server before its start-up runs. The tests
 * then read back the reports the server stored or answer with update files they wrote first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// NetworkManager's bug reports and update check against the replacement web server, started here on a free port.
public class WebTests : IDisposable
{
    /// <summary>
    /// The same key starts the server and recomputes the report hash, so both sides must agree.
    /// </summary>
    const string Key = "REPORT_KEY_PLACEHOLDER"; // the client's report key, as the README starts the server with
    const string UpdateUrl = "studio.example/MuffinFight/download";
    readonly string reports, updates, prefix;
    readonly HttpListener server;

    public WebTests()
    {
        string dir = Path.Combine(Path.GetTempPath(), "webtests-" + Guid.NewGuid().ToString("N"));
        reports = Path.Combine(dir, "reports");
        updates = Path.Combine(dir, "updates");
        Directory.CreateDirectory(updates);
        // Binding port 0 lets the system pick a free port, which is released at once so the server
        // can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        prefix = "http://127.0.0.1:" + port + "/";
        server = ReportServer.Start(prefix, Key, reports, updates);
    }

    public void Dispose()
    {
        server.Close();
        // reports sits directly under the temporary directory, so its parent is the whole tree
        // this instance made.
        Directory.Delete(Path.GetDirectoryName(reports), true);
    }

    // The lobby with its NetworkManager pointed at the server before its Start runs the update check.
    NetworkManager Lobby()
    {
        Harness.Load(1);
        NetworkManager net = Scenes.Lobby.network;
        net.BugRptPath = prefix + "BugReport/post.php";
        net.UpdatePath = prefix + "Updates/action-";
        return net;
    }

    [Fact]
    public void ReportBugStoresTheMessageAfterTheDeviceDetailsWithAHashTheServerAccepts()
    {
        NetworkManager net = Lobby();
        EngineLoop.Frame();

        net.ReportBug("Muffin stuck in the <b>oven</b> & won't come out");

        Assert.True(EngineLoop.RunUntil(() => Debug.Messages.Any(m => m.StartsWith("Response: ")), 1));
        Assert.Contains("Response: accepted-", Debug.Messages);
        // A report file splits at its first blank line into header lines and body.
        string[] parts = File.ReadAllText(Directory.GetFiles(reports).Single()).Split("\n\n", 2);
        string[] head = parts[0].Split('\n');
        string device = SystemInfo.operatingSystem + "</br>" + SystemInfo.deviceModel + " " + SystemInfo.deviceName + " "
            + SystemInfo.deviceType + " " + SystemInfo.deviceUniqueIdentifier + "</br>";
        Assert.Equal("MFIGHT-1", head[0]);
        // The third header line must be the lowercase hex MD5 of the first two lines followed by
        // the key.
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(head[0] + head[1] + Key))), head[2]);
        // The body is the device details, each group closed by </br>, then the message exactly as
        // sent with a newline after it.
        Assert.Equal(device + "Muffin stuck in the <b>oven</b> & won't come out\n", parts[1]);
    }

    [Theory]
    [InlineData("open", true, false)]
    [InlineData("warn", true, true)]
    [InlineData("close", false, true)]
    public void TheUpdateCheckForThisVersionOpensTheUrlAndQuitsAfterTheExitDelayAsItsCommandSays(string command, bool opens, bool quits)
    {
        // The server answers the check with this file's line: the URL and a command separated by
        // colons.
        File.WriteAllText(Path.Combine(updates, "action-4-0-3-0"), "action:" + UpdateUrl + ":" + command + "\n");
        NetworkManager net = Lobby();

        Assert.True(EngineLoop.RunUntil(() => Debug.Messages.Contains("Update response recieved."), 1));
        // Stops 0.1 s before ExitDelay, while the game must still be running; 0.2 s later only
        // warn and close have quit it.
        EngineLoop.Run(net.ExitDelay - 0.1f);

        Assert.Equal(opens ? new[] { "http://" + UpdateUrl } : new string[0], Application.OpenedURLs);
        Assert.True(Application.isPlaying);
        EngineLoop.Run(0.2f);
        Assert.Equal(quits, !Application.isPlaying);
    }

    [Fact]
    public void WithoutAnUpdateFileTheCheckOnlyLogsTheError()
    {
        NetworkManager net = Lobby();

        Assert.True(EngineLoop.RunUntil(() => Debug.Messages.Any(m => m.StartsWith("Response error HTTP/1.1 404")), 1));
        // Waiting past ExitDelay shows that a 404 neither opens a URL nor quits.
        EngineLoop.Run(net.ExitDelay + 1);

        Assert.Empty(Application.OpenedURLs);
        Assert.True(Application.isPlaying);
    }
}
