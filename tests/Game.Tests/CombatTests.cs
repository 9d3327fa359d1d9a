using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

/// <summary> Combat in an offline match started from the menu's play-offline button. </summary>
public class CombatTests : Game
{
    readonly ITestOutputHelper output;
    public CombatTests(ITestOutputHelper a_output) { output = a_output; }

    static MatchScenes.Built Match => MatchScenes.last;
    static Player Me => Fighter(PlayerController.localInstance);

    /// <summary> A controller's fighter (the game keeps it internal). </summary>
    static Player Fighter(Controller a_controller) => (Player)SceneKit.Get(a_controller, "controlledPlayer");

    /// <summary>
    /// A returning player's offline match, played until the fighters' spawn guard has passed (random draws seeded, so the bots' spawns and the pips repeat). The
    /// bots are held still (AI off, movement locked) away from the player unless a test uses them.
    /// </summary>
    void Play(Action<PlayFab.PlayFabAccount> a_account = null)
    {
        UnityEngine.Random.InitState(1);
        var menu = ToMenu(a => { PlayedTutorial(a); a_account?.Invoke(a); });
        menu.playOffline.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => PhotonGameController.instance && PhotonGameController.instance.isGamePlaying && Me, 20f), "no offline match");
        EngineHost.RunSeconds(Me.currentStats.spawnInvincibilityTime + 0.1f);
        var bots = Controller.instances.OfType<BotController>().ToList();
        for (int i = 0; i < bots.Count; i++) Hold(bots[i], new Vector3(-25f + 7f * i, 0f, 25f));
        Me.transform.position = Vector3.zero;
    }

    static void Hold(BotController a_bot, Vector3 a_at)
    {
        a_bot.enabled = false;
        a_bot.SetMovementLocked(true);
        Fighter(a_bot).transform.position = a_at;
    }

    static PointerEventData Pointer(float a_x, float a_y) => new PointerEventData(null) { position = new Vector2(a_x, a_y) };

    [Fact]
    public void TheStickMovesTheFighterWithinTheMapAndTheCameraFollows()
    {
        Play();
        float speed = Me.currentStats.moveSpeed;
        var camera = CameraLerp.instance.transform;
        var offset = (Vector3)SceneKit.Get(CameraLerp.instance, "offset");

        // a finger right of the stick's centre walks the fighter right; released, it stops and the camera settles over it
        Match.moveStick.OnPointerDown(Pointer(Screen.width * 0.75f, Screen.height * 0.5f));
        EngineHost.RunSeconds(1f);
        Match.moveStick.OnPointerUp(Pointer(0f, 0f));
        EngineHost.RunSeconds(1f);
        Assert.InRange(Me.position.x, speed * 0.8f, speed * 1.05f);
        Assert.Equal(0f, Me.position.z, 3);
        Assert.Same(Me, LevelManager.GetClosestEntityToPositionInRadius(Me.position, 1f, LevelManager.GridEntities.PLAYER, null));
        Assert.True((camera.position - (Me.position + offset)).magnitude < 0.05f, "the camera follows");

        // dragged up, it walks forward until the map's edge holds it
        Match.moveStick.OnPointerDown(Pointer(Screen.width * 0.5f, Screen.height * 0.5f + 100f));
        EngineHost.RunSeconds(BoundsManager.instance.mapZWidth / speed);
        Assert.Equal(BoundsManager.instance.mapZWidth / 2f, Me.position.z, 3);
        Vector3 held = Me.position;
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(held, Me.position);
    }

    static BotController Bot(int a_index) => Controller.instances.OfType<BotController>().ElementAt(a_index);

    /// <summary> Puts a held bot's fighter 2 units north of the player, facing it. </summary>
    static Player Face(BotController a_bot)
    {
        Player bot = Fighter(a_bot);
        bot.transform.position = Me.position + new Vector3(0f, 0f, 2f);
        bot.transform.rotation = Quaternion.LookRotation(Vector3.back);
        return bot;
    }

    /// <summary> The player's finger on the move stick, pushing north. </summary>
    void WalkNorth() => Match.moveStick.OnPointerDown(Pointer(Screen.width * 0.5f, Screen.height * 0.5f + 100f));

    /// <summary> A tap of the attack button, then the swing's time. </summary>
    void Swing()
    {
        Tap();
        EngineHost.RunSeconds(Me.currentStats.attackSpeed + 0.05f);
    }

    void Tap()
    {
        Match.attack.OnPointerDown(Pointer(100f, 100f));
        Match.attack.OnPointerUp(null);
    }

    /// <summary> XP earned this match: the levels' thresholds passed plus the current level's XP. </summary>
    static int TotalXP(Controller a_controller) => Enumerable.Range(1, a_controller.level - 1).Sum(l => PlayerStats.GetPlayerStats(l).xp) + a_controller.xp;

    [Fact]
    public void AComboKillsABotForXPAndScoreAndAKilledPlayerRespawns()
    {
        Play();
        var me = PlayerController.localInstance;
        var botController = Bot(0);
        Player bot = Face(botController);
        WalkNorth();
        float health = bot.health, damage = (Me.currentStats.damage + (float)SceneKit.Get(me, "skillDamageAdd")) * (float)SceneKit.Get(me, "damageRuneMult");
        int score = (int)SceneKit.Get(me, "score");

        // each tap swings the next blow of the combo; the blow lands at the clip's contact frame
        Swing();
        Assert.Equal(health - damage, bot.health, 2);
        Assert.True(me.attack1Pfx.activeSelf);
        Swing();
        Assert.Equal(health - 2 * damage, bot.health, 2);
        Assert.True(me.attack2Pfx.activeSelf);

        // the killing blow: the killer gains the victim's XP share and the kill's score; the body plays its death and goes
        int botXP = (int)(bot.currentStats.xp * bot.currentStats.xpPercentToGiveOnDeath), before = 0;
        float nextTap = 0f;
        Assert.True(EngineHost.RunUntil(() =>
        {
            if (bot.isDead) return true;
            before = TotalXP(me);
            if (Time.time >= nextTap) { Tap(); nextTap = Time.time + Me.currentStats.attackSpeed + 0.05f; }
            return false;
        }, 10f));
        // (the victim's dropped pips may be swallowed on the same frame)
        Assert.InRange(TotalXP(me) - before, botXP, botXP + bot.currentStats.npcsToSpawnOnDeath * Variables.GetInt("DeadPlayerPipXP"));
        Assert.Equal(1, me.kills);
        Assert.Equal(score + Variables.GetInt("ScorePerKill"), (int)SceneKit.Get(me, "score"));
        Assert.True(EngineHost.RunUntil(() => !bot, 2f), "the dead fighter is removed after its death clip");
        Assert.Equal(1, botController.deaths);

        // a bot's blows kill the player: the death screen names the killer, counts down and the player respawns
        var killer = Bot(1);
        Player enemy = Face(killer);
        killer.SetMovementLocked(false);
        ((UnityEngine.AI.NavMeshAgent)SceneKit.Get(killer, "agent")).enabled = false;
        Player dead = Me;
        Assert.True(EngineHost.RunUntil(() => { if (dead.isDead) return true; enemy.Attack(); return false; }, 20f));
        Assert.True(EngineHost.RunUntil(() => Match.deathPopup.gameObject.activeSelf, 3f), "no death screen");
        Assert.Equal(killer.playerNameString, ((UnityEngine.UI.Text)SceneKit.Get(Match.deathPopup, "killerNameText")).text);
        Assert.False(Match.moveStick.gameObject.activeInHierarchy);
        Assert.Equal(1, me.deaths);
        Assert.Equal(1, killer.kills);
        Assert.True(EngineHost.RunUntil(() => Me && Me != dead, me.currentStats.respawnTime + 1f), "no respawn");
        Assert.False(Match.deathPopup.gameObject.activeSelf);
        Assert.True(Match.moveStick.gameObject.activeInHierarchy);
        Assert.Equal(Me.maxHealth, Me.health);
    }
}
