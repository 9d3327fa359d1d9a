using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class MatchmakingTests
{
    readonly ITestOutputHelper output;
    public MatchmakingTests(ITestOutputHelper a_output) { output = a_output; }

    [Fact]
    public void Tutorial()
    {
        var log = Shell.Start(output);
        PhotonNetworkManager.instance.StartTutorialGame(false, false);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MatchTutorial", 5f));
        EngineHost.RunSeconds(2f);
        var me = PlayerController.localInstance;
        output.WriteLine("step " + ((TutorialStep)SceneKit.Get(TutorialManager.instance, "step")).name + " pos " + ((Player)SceneKit.Get(me, "controlledPlayer")).position + " bots " + Controller.instances.Count);
        VirtualStick.controlInstance.direction3D = Vector3.forward;
        EngineHost.RunSeconds(5f);
        output.WriteLine("step " + ((TutorialStep)SceneKit.Get(TutorialManager.instance, "step")).name + " pos " + ((Player)SceneKit.Get(me, "controlledPlayer")).position + " lvl " + me.level + " xp " + me.xp);
        foreach (var l in log) if (l.StartsWith("[")) output.WriteLine(l.Split('\n')[0]);
    }

    [Theory]
    [InlineData(GameModeManager.GameMode.OFFLINE_BOTS, "MatchFFA")]
    [InlineData(GameModeManager.GameMode.FREE_FOR_ALL, "MatchFFA")]
    [InlineData(GameModeManager.GameMode.TEAM_2V2, "Match2v2")]
    [InlineData(GameModeManager.GameMode.TEAM_5V5, "Match5v5")]
    public void OfflineBotMatch(GameModeManager.GameMode a_mode, string a_scene)
    {
        var log = Shell.Start(output);
        if (a_mode == GameModeManager.GameMode.OFFLINE_BOTS) PhotonNetworkManager.instance.StartSinglePlayerGame();
        else PhotonNetworkManager.instance.StartOrFindGame(a_mode);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == a_scene, 15f));
        EngineHost.RunSeconds(20f);
        output.WriteLine("controllers " + Controller.instances.Count);
        foreach (var c in Controller.instances) output.WriteLine(c.playerNameString + " team " + c.team + " lvl " + c.level + " kills " + c.kills);
        Assert.True(EngineHost.RunUntil(() => PhotonGameController.instance.isGameEnded, 200f));
        output.WriteLine("ended at " + Time.time);
        Assert.True(EngineHost.RunUntil(() => MatchScenes.last.ended.gameObject.activeSelf, 5f));
        MatchScenes.last.ended.SwitchToSecondPanel();
        EngineHost.RunSeconds(10f);
        MatchScenes.last.exitButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 5f));
        output.WriteLine("controllers " + Controller.instances.Count);
        foreach (var c in Controller.instances) output.WriteLine(c.playerNameString + " lvl " + c.level + " kills " + c.kills);
        Assert.Empty(log.FindAll(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]")));
    }
}

/// <summary> Temporary: splash and menu stand-ins until the shared start's scenes land. </summary>
static class Shell
{
    public static List<string> Start(ITestOutputHelper a_output)
    {
        var log = new List<string>();
        Boot.Prepare();
        var seen = new HashSet<string>();
        EngineHost.logHandler = (t, m) =>
        {
            string line = t == LogType.Log ? m : "[" + t + "] " + m;
            log.Add(line);
            string[] lines = line.Split('\n');
            string key = lines[0] + (lines.Length > 1 ? lines[1] : "");
            if (t != LogType.Log && seen.Add(key)) a_output.WriteLine(string.Join("\n", lines, 0, Math.Min(lines.Length, 4)));
        };
        Equipment();
        EngineHost.RegisterScene("Splash", Splash);
        EngineHost.RegisterScene("Menu", () =>
        {
            var panels = SceneKit.Make<PanelManager>("Panels");
            var searching = SceneKit.Make<Panel>("Searching", panels.gameObject);
            searching.id = PanelID.SearchingForGame;
            panels.panels = new[] { searching };
        });
        SceneManager.LoadScene("Splash");
        EngineHost.Step();
        AccountLoginPopup.instance.OnGuestButton();
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 10f), string.Join("\n", log));
        return log;
    }

    static void Equipment()
    {
        foreach (string n in new[] { "Weapon_Sword", "Weapon_Axe", "Weapon_Hammer", "Weapon_Mace", "Shield_Round", "Hat_Cap", "Hat_Crown", "Hat_Helmet", "Face_Glasses", "Face_Mask", "Face_Moustache", "Tail_Fox", "Tail_Cat", "Tail_Dragon" })
            EngineHost.CreatePrefab(n);
        var weapon = EngineHost.CreatePrefab("WeaponHolder");
        weapon.AddComponent<Animator>();
        SceneKit.Set(weapon.AddComponent<WeaponLocator>(), "meshContainer", SceneKit.Node("Mesh", weapon).transform);
        foreach (string n in new[] { "LeftHandHolder", "HatHolder", "FaceHolder", "TailHolder" })
        {
            var holder = EngineHost.CreatePrefab(n);
            SceneKit.Set(holder.AddComponent<ArtLocator>(), "meshContainer", SceneKit.Node("Mesh", holder).transform);
        }
        foreach (string n in new[] { "Emote_Happy", "Emote_Angry", "Emote_Laugh", "Emote_Sad" })
        {
            var e = EngineHost.CreatePrefab(n);
            e.AddComponent<Animator>();
            e.AddComponent<Emote>().animator = e.GetComponent<Animator>();
        }
        SceneKit.Add<LevelIcon>(EngineHost.CreatePrefab("LevelIcon"));
    }

    static void Splash()
    {
        SceneKit.Make<Global>("Global");
        SceneKit.Make<PlayfabManager>("PlayfabManager");
        var pnm = SceneKit.Make<PhotonNetworkManager>("PhotonNetworkManager");
        SceneKit.Set(pnm, "playersPerMode", new[]
        {
            new PlayersPerMode { mode = GameModeManager.GameMode.TEAM_2V2, minPlayersPerRoom = 4, maxPlayersPerRoom = 4 },
            new PlayersPerMode { mode = GameModeManager.GameMode.TEAM_5V5, minPlayersPerRoom = 10, maxPlayersPerRoom = 10 },
            new PlayersPerMode { mode = GameModeManager.GameMode.FREE_FOR_ALL, minPlayersPerRoom = 8, maxPlayersPerRoom = 8 },
            new PlayersPerMode { mode = GameModeManager.GameMode.TUTORIAL, minPlayersPerRoom = 1, maxPlayersPerRoom = 4 },
            new PlayersPerMode { mode = GameModeManager.GameMode.TEAM_5V5_TUTORIAL, minPlayersPerRoom = 10, maxPlayersPerRoom = 10 },
        });
        foreach (var (f, v) in new[] { ("room2v2", "Match2v2"), ("room5v5", "Match5v5"), ("roomFFA", "MatchFFA"), ("roomTutorial", "MatchTutorial"), ("room5v5Tutorial", "Match5v5Tutorial") })
            SceneKit.Set(pnm, f, v);
        var persistent = pnm.gameObject;
        SceneKit.Make<MusicManager>("Music", persistent);
        SceneKit.Make<AudioSnapshotManager>("Snapshots", persistent);
        SceneKit.Make<ChatManager>("Chat");
        SceneKit.Make<FriendsManager>("Friends");
        var panels = SceneKit.Make<PanelManager>("Panels");
        var login = SceneKit.Make<Panel>("AccountLogin", panels.gameObject);
        login.id = PanelID.AccountLogin;
        SceneKit.Add<AccountLoginPopup>(login.gameObject);
        panels.panels = new[] { login };
        SceneKit.Make<SplashScreen>("SplashScreen");
    }
}
