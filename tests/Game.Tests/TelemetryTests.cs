using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary> Match telemetry: LogStashData counts a match, LogstashLogger sends it to the log server (Boot.logServer). </summary>
public class TelemetryTests : Game
{
    public TelemetryTests() => FreshSender();

    /// <summary> A fresh sender, as at the app's start: a send loop cut off by a test's Reset leaves the old one marked busy. </summary>
    static void FreshSender() => typeof(LogstashLogger).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    /// <summary> A 2v2 match against bots from the menu, until it plays. Returns the real seconds the search took. </summary>
    double PlayA2v2()
    {
        var menu = ToMenu(PlayedTutorial);
        var search = Stopwatch.StartNew();
        menu.play2v2.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => !PhotonNetworkManager.instance.isSearchingForGame, 15f));
        double seconds = search.Elapsed.TotalSeconds;
        Assert.True(EngineHost.RunUntil(() => PhotonGameController.instance && PhotonGameController.instance.isGamePlaying, 30f));
        return seconds;
    }

    int Logged(string a_text) { lock (log) return log.Count(l => l.Contains(a_text)); }

    /// <summary> Runs frames until the server holds more than a_lines lines and the sender has closed its connection. </summary>
    bool Sent(int a_lines) => EngineHost.RunUntil(() => Boot.logServer.Lines.Count > a_lines && Logged("LogstashLoggerTask: Connection ") > 0, 30f);

    static int ClosedPort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void AMatchsReportReachesTheLogServerAsAJsonLineWithItsFigures()
    {
        int before = Boot.logServer.Lines.Count;
        double searched = PlayA2v2();
        var me = PlayerController.localInstance;

        // the player hits a bot once (the engine's animation event), then dashes (ability 2)
        var mine = Player.instances.First(p => p.controller == me);
        var bot = Player.instances.First(p => p.controller.team != me.team);
        Assert.True(EngineHost.RunUntil(() => !bot.controller.IsInvincible(), 10f));
        bot.transform.position = mine.transform.position + mine.transform.forward;
        float health = bot.health;
        mine.GetComponentInChildren<AnimationReceiver>().OnAttackCheckContact();
        float dealt = health - bot.health;
        Assert.True(dealt > 0);
        Tap(Match.ability2, Pointer(1700, 200));

        Assert.True(EngineHost.RunUntil(() => PhotonGameController.instance.isGameEnded, 240f));
        // the end-of-game banner (win, draw or loss) shows until the results screen takes its place
        bool won = Match.preEnded.teamWinHierarchy.activeSelf;
        Assert.True(Sent(before), "no report reached the log server");
        var lines = Boot.logServer.Lines;
        Assert.Equal(before + 1, lines.Count);
        var r = JsonDocument.Parse(lines[^1]).RootElement;

        Assert.Equal(PlayfabManager.instance.UserID, r.GetProperty("userID").GetString());
        Assert.Equal(PlayerProfile.GetStat(PlayerProfile.Stats.Level), r.GetProperty("level").GetInt32());
        Assert.Equal(Inventory.currencies.Get(Inventory.CurrencyTypes.Coins), r.GetProperty("coins").GetInt32());
        Assert.Equal(won ? 1 : -1, r.GetProperty("result5v5").GetInt32());
        Assert.Equal(TextOf(Match.ended, "placementNumberText").text, "#" + r.GetProperty("rankFFA").GetInt32());
        Assert.Equal(SceneKit.Get(me, "score"), r.GetProperty("score").GetInt32());
        Assert.Equal(3, r.GetProperty("AICount").GetInt32());
        Assert.Equal("Dash", SceneKit.Get(me, "ability2").ToString());
        Assert.Equal("Dash", r.GetProperty("ability2").GetString());
        Assert.Equal(1, r.GetProperty("dashCount").GetInt32());
        Assert.Equal(dealt, r.GetProperty("outDamageByPlayerAttackCount").GetSingle(), 3);
        Assert.InRange(r.GetProperty("searchingGameDuration").GetDouble(), 0.0, searched);
    }

    [Fact]
    public void AReportRefusedByTheServerIsRetriedAndAFullQueueDropsTheNext()
    {
        int before = Boot.logServer.Lines.Count;
        LogstashLogger.ServerPort = ClosedPort();
        PlayA2v2();

        // refused: the report stays queued; the sender tries again after its wait, now reaching the server
        LogstashLogger.Instance.ReportLog(0, 1, PlayerController.localInstance);
        EngineHost.RunSeconds(1f);
        LogstashLogger.ServerPort = Boot.logServer.Port;
        Assert.True(Sent(before), "the report was not retried");
        Assert.Equal(before + 1, Boot.logServer.Lines.Count);
        Assert.Equal(PlayfabManager.instance.UserID, JsonDocument.Parse(Boot.logServer.Lines[^1]).RootElement.GetProperty("userID").GetString());
        Assert.Equal(1, Logged("Error writing to logstash"));
        Assert.Equal(2, Logged("LoggerTask Run"));
        EngineHost.RunSeconds(1f);

        // while the server refuses, reports queue up to 1024 KB; the one that would reach it is dropped
        LogstashLogger.ServerPort = ClosedPort();
        var error = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(error);
        try
        {
            for (int i = 0; i < 1000 && error.ToString() == ""; i++)
                LogstashLogger.Instance.ReportLog(0, 1, PlayerController.localInstance);
        }
        finally { Console.SetError(stderr); }
        var drop = Regex.Match(error.ToString(), @"Dropping (\d+) bytes message because too much \((\d+) bytes\) would be queued");
        Assert.True(drop.Success, error.ToString());
        long size = long.Parse(drop.Groups[1].Value), total = long.Parse(drop.Groups[2].Value);
        Assert.True(total >= 1024 * 1024 && total - size < 1024 * 1024);
        FreshSender();
    }
}
