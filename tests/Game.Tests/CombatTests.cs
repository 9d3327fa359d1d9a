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
    /// A returning player's offline match, played until the fighters' spawn guard has passed. The
    /// bots are held still (AI and nav agent off) away from the player unless a test uses them.
    /// </summary>
    void Play(Action<PlayFab.PlayFabAccount> a_account = null)
    {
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
        ((UnityEngine.AI.NavMeshAgent)SceneKit.Get(a_bot, "agent")).enabled = false;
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
}
