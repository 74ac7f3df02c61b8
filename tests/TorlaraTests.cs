/*
 * Tests the Torlara ad SDK as the game runs it, against AdNetworkServer on a loopback port. The
 * SDK reads ADNETWORK_URL once per process, so a module initializer picks a free port before any
 * test runs. ClearSdk resets the SDK's static state through reflection, in the constructor and on
 * each Relaunch, to stand for a new process. Until polls in real seconds, stepping one engine
 * frame per loop. Tests check the captured console log, the SDK's appdata.json, cached image
 * files, and the sessions and clicks the server records.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using AdNetwork;
using Torlara.Engine.AdRenderers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TorlaraTests : World, IDisposable
{
    static string url;

    /// <summary>The SDK reads ADNETWORK_URL once per process: every test's process points it at a free port.</summary>
    [ModuleInitializer]
    internal static void PointAtFreePort()
    {
        // Port 0 lets the system choose a free port; the probe is stopped at once so
        // AdNetworkServer can bind it later.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("ADNETWORK_URL", url);
    }

    /// <summary>
    /// The base World constructor runs first, so the engine and data folder are fresh when the SDK
    /// is cleared.
    /// </summary>
    public TorlaraTests() { ClearSdk(); }

    void IDisposable.Dispose()
    {
        // Stops the server that StartOnline may have started, then runs World's own cleanup.
        AdNetworkServer.Stop();
        Dispose();
    }

    /// <summary>What a new process starts with: the SDK's static state cleared or renewed (names and addresses kept).</summary>
    static void ClearSdk()
    {
        // Every non-constant static field in a Torlara namespace is visited.
        foreach (var f in typeof(Torlara.Sdk).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("Torlara"))
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral))
        {
            object value = f.GetValue(null);
            MethodInfo clear = value?.GetType().GetMethod("Clear", Type.EmptyTypes);
            // Emptying through Clear keeps the same object, so read-only fields holding
            // collections are reset too.
            if (clear != null) clear.Invoke(value, null);
            else if (!f.IsInitOnly && !(value is string) && !(value is Array)) f.SetValue(null, f.FieldType.IsValueType || f.FieldType.IsNested ? Activator.CreateInstance(f.FieldType, true) : null);
        }
    }

    /// <summary>Quits and starts again as a new process, the SDK cleared while the app is closed.</summary>
    void Relaunch(Action whileClosed = null)
    {
        // whileClosed runs after the SDK is cleared and before the game starts again, so it can
        // read the files the last run left.
        Restart(() => { ClearSdk(); whileClosed?.Invoke(); });
    }

    /// <summary>The SDK waits on real clocks (web calls, its offline timer), so this counts real seconds.</summary>
    static bool Until(Func<bool> done, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // Gives up with false once the limit passes; the default is 20 seconds.
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Engine.Frame();
            // Sleeping between frames lets real time pass for the SDK's web calls and timers.
            Thread.Sleep(1);
        }
        return true;
    }

    /// <summary>Calls an internal SDK member.</summary>
    static object Sdk(string type, string method, params object[] args)
    {
        // Only static non-public methods are found, with the type name prefixed by "Torlara.".
        return typeof(Torlara.Sdk).Assembly.GetType("Torlara." + type).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
    }

    /// <summary>
    /// log holds the console output that World redirects.
    /// </summary>
    bool Logged(string text) { return log.ToString().Contains(text); }

    JsonElement Stored() { return JsonDocument.Parse(File.ReadAllText(Path.Combine(dataFolder, "torlara", "appdata.json"))).RootElement; }

    void StartOnline()
    {
        AdNetworkServer.Start(url);
        StartGame();
        // Online tests wait for the SDK to report ads before going on.
        Assert.True(Until(() => Logged("TORLARA has ads")));
    }

    [Fact]
    public void WithoutAdNetworkTheInitialiserHearsNoAdsAndWhy()
    {
        StartGame();
        // No server is started here; the 30 seconds leave room for the connection to fail and the
        // offline lookup to finish.
        Assert.True(Until(() => Logged("Torlara SDK does not have ads"), 30));
        Assert.True(Logged("Could not connect to TORLARA server") && Logged("No offline stored campaigns found"));
        Assert.False(Torlara.Sdk.HasAds());
        Do("click UIImageAdRenderer.OnPointerClick");
        // With no ads, tapping the slot opens no URL.
        Assert.False(Logged("OpenURL"));
    }

    [Fact]
    public void T1_InitialiserStartsTheSdkAndHearsItHasAds()
    {
        StartOnline();
        Assert.True(Logged("Torlara SDK Inititializing. Game ID : placeholder-game-id") && Logged("TORLARA has ads"));
        Assert.False(Logged("Torlara SDK does not have ads"));
    }

    [Fact]
    public void T1_AnSdkThatCannotMakeItsFolderStillAnswersNoAds()
    {
        Directory.CreateDirectory(dataFolder);
        // A file named torlara takes the path of the SDK's folder, so the folder cannot be made.
        File.WriteAllText(Path.Combine(dataFolder, "torlara"), "");
        StartGame();
        Assert.True(Until(() => Logged("Torlara SDK does not have ads")));
    }

    [Fact]
    public void T2_RequestsAdsOnlineThenRunsOfflineFromTheStoredCampaign()
    {
        // Sets the clock from a server timestamp through the string overload, found by reflection.
        typeof(Torlara.Sdk).Assembly.GetType("Torlara.Utils.TimeUtil").GetMethod("SyncUsingTimestamp", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(string) })
            .Invoke(null, new object[] { "2018-05-01T10:00:00Z" });
        Assert.Equal(0L, Sdk("Utils.TimeUtil", "GetOffset")); // an unreadable server time leaves the clock as it is
        StartOnline();
        Assert.True(Logged("Connected to TORLARA server") && Logged("Server response received"));
        AdNetworkServer.Stop();
        bool stored = false;
        // Reads the stored last response while the app is closed, before the SDK can touch the
        // file again.
        Relaunch(() => stored = Stored().GetProperty("lastResponse").GetProperty("success").GetBoolean());
        Assert.True(stored);
        Assert.True(Until(() => Logged("Looking for offline store ads"), 30));
        // With the server stopped, the ads come from the stored campaign.
        Assert.True(Until(() => Torlara.Sdk.HasAds()));
        Until(() => false, 1); // the stored fragment's upload fails meanwhile: it must be kept
        int kept = 0;
        Relaunch(() => kept = Stored().GetProperty("sessionFrags").GetArrayLength());
        // Both stored fragments are still on disk after the failed upload.
        Assert.Equal(2, kept);
    }

    [Fact]
    public void T3_DownloadsAndCachesTheFourteenImages()
    {
        Sdk("Engine.AdCache", "AddImage", "R_old", "gone.png"); // a file gone from disk holds up no other image
        StartOnline();
        // Exactly one campaign folder is expected; its 14 files are 7 ratios times 2 kinds.
        string campaign = Directory.GetDirectories(Path.Combine(dataFolder, "torlara", "images")).Single();
        Assert.True(Until(() => Directory.GetFiles(campaign, "*.png").Length == 14));
        int cached = 0;
        foreach (string ratio in new[] { "1x1", "6x5", "6x1", "2x1", "2x3", "3x1", "1x3" })
            foreach (string kind in new[] { "_N", "_A" })
                Sdk("Engine.AdCache", "LoadImage", "R_" + ratio + kind, (Action<Texture2D>)(tex => { if (tex.width == 1) cached++; }));
        Assert.True(Until(() => cached == 14));
    }

    [Fact]
    public void T4_PauseUploadsTheFragmentResumeStartsTheNextQuitKeepsIt()
    {
        StartOnline();
        Do("pause");
        Assert.True(Until(() => AdNetworkServer.Sessions.Count == 1));
        // The first session uploaded on pause is fragment 0 and carries a non-empty ad id and
        // userSince.
        Assert.Equal("0", AdNetworkServer.Sessions[0]["fragmentIndex"]);
        Assert.NotEqual("", AdNetworkServer.Sessions[0]["torlaraAdId"]);
        Assert.NotEqual("", AdNetworkServer.Sessions[0]["userSince"]);
        Do("resume");
        Assert.True(Logged("Re-initializing TORLARA SDK"));
        Until(() => false, 1); // what is still in flight would end with the process: let it land before the relaunch
        int kept = -1;
        Relaunch(() => kept = Stored().GetProperty("sessionFrags")[0].GetProperty("fragmentIndex").GetInt32());
        // After the relaunch, the first stored fragment is number 1, the one that resume started.
        Assert.Equal(1, kept);
        Assert.True(Until(() => AdNetworkServer.Sessions.Count >= 2));
        // Sessions is locked while it is enumerated, as the server may add to it meanwhile.
        lock (AdNetworkServer.Sessions) Assert.Contains(AdNetworkServer.Sessions.Skip(1), s => s["fragmentIndex"] == "1");
    }

    [Fact]
    public void T5_TheSlotShowsTheAdCountsItsExposureAndATapIsReportedAndOpened()
    {
        StartOnline();
        // Waits until the renderer's Image has a sprite, then lets 2 seconds of exposure pass
        // before the tap.
        Assert.True(Until(() => Script<UIImageAdRenderer>().GetComponent<Image>().sprite != null));
        Engine.RunFor(2);
        Do("click UIImageAdRenderer.OnPointerClick");
        Assert.True(Until(() => Logged("OpenURL: " + url + "/v5/landing?click=")));
        var click = AdNetworkServer.Clicks.Single();
        // The click reports the R_6x1_N image, and its URL carries the game id.
        Assert.Equal("R_6x1_N", click["clickItem"]);
        Assert.Contains("game=placeholder-game-id", click["clickUrl"]);
        Do("pause");
        Assert.True(Until(() => AdNetworkServer.Sessions.Count == 1));
        // Exposure time from the showing above is sent with the pause's session, parsed with the
        // invariant culture.
        Assert.True(float.Parse(AdNetworkServer.Sessions[0]["exposureDuration"], CultureInfo.InvariantCulture) > 0);
    }
}
