using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The engine's part that the Animator stand-in leaves out, played by the start: each frame it sees
/// which trigger each animated object's Animator (a fighter's, a podium blob's, the HUD's team feed
/// and floating score texts, the menu's loot box) was told to take, plays that state (or the default
/// state's clip an object starts with) and, as the state's clip runs, calls the methods the clip's
/// animation events name on the Animator's object, at the clip times below, as Unity does (e.g.
/// OnAttackCheckContact at the swing's contact frame, OnDeathAnimationComplete when the death clip
/// ends, the score text's FreezePoint and AnimationFinished, the team feed's DisableAnimComplete, the
/// loot box's AnimationEvent("AdvanceState") as it opens). It also raises the one trigger the game
/// handles, the slam radius's OnTriggerEnter, for fighters inside the radius, as the physics engine
/// would. Not game code: it only calls the game's methods.
/// </summary>
public class AnimationEvents : MonoBehaviour
{
    /// <summary> A state's clip: its length (seconds at speed 1), the float parameter that scales its
    /// speed, whether it holds its last frame, and its events (clip time, method, argument). </summary>
    class Clip
    {
        public string state, speedParameter;
        public float length;
        public bool holds;
        public (float time, string method, object argument)[] events;
    }

    static Clip Make(string a_state, float a_length, params (float, string, object)[] a_events) =>
        new Clip { state = a_state, length = a_length, events = a_events };

    static Clip Attack(int a_number) => new Clip
    {
        state = "Attack" + a_number, length = 0.5f, speedParameter = "AttackSpeedMultiplier",
        events = new (float, string, object)[] { (0.15f, "PlayAttackParticles", a_number), (0.25f, "OnAttackCheckContact", null), (0.5f, "OnAttackFinish", null) },
    };

    /// <summary>
    /// A fighter's trigger → the state it starts. Later entries win when several are set in one frame;
    /// a state that holds its last frame (death) takes no other.
    /// </summary>
    static readonly (string trigger, Clip clip)[] fighter =
    {
        ("Attack1", Attack(1)),
        ("Attack2", Attack(2)),
        ("Attack3", Attack(3)),
        ("Fireball", Make("Fireball", 0.5f, (0.1f, "PlayFireballOrHookStartPFX", null), (0.25f, "ThrowFireballOrHook", null))),
        ("Thrust_Special", Make("Thrust_Special", 0.6f, (0.2f, "ReachAttackImpactMoment", null), (0.5f, "ReachAttackEnd", null))),
        ("CounterAttack", Make("CounterAttack", 0.5f, (0.15f, "PlayAttackParticles", 1), (0.5f, "OnAttackFinish", null))),
        ("Stun", Make("Stun", 1f)),
        ("Death", new Clip { state = "Death", length = 1f, holds = true, events = new (float, string, object)[] { (0.5f, "SpawnDeathParticles", null), (1f, "OnDeathAnimationComplete", null) } }),
        ("Spawn", Make("Spawn", 1f, (0.5f, "PlayLandPFX", null))),
        ("FidgetTrigger", Make("Fidget", 1.5f, (1.5f, "FidgetEnd", null))),
    };

    /// <summary> The locomotion loop, played while the MoveSpeed parameter is up and no other clip runs: a bounce a cycle. </summary>
    static readonly Clip locomotion = Make("Run", 0.5f, (0.25f, "PlayBounceAudio", null));

    /// <summary>
    /// One kind of animated object, known by the component its clips' events reach on the Animator's
    /// object: its triggers and the states they start, the clip its default state plays from the start
    /// (if any), and whether it runs the locomotion loop.
    /// </summary>
    class Kind
    {
        public Type receiver;
        public (string trigger, Clip clip)[] states = new (string, Clip)[0];
        public Clip entry;
        public bool moves;
    }

    static readonly Kind[] kinds =
    {
        new Kind { receiver = typeof(AnimationReceiver), states = fighter, moves = true },
        new Kind { receiver = typeof(PregameBlobAnimationReceiver), states = fighter, moves = true },
        // the feed's closing clip (its disable trigger, "Off" in the match scene) ends by hiding it
        new Kind { receiver = typeof(TeamFeed), states = new[] { ("Off", Make("Off", 0.5f, (0.5f, "DisableAnimComplete", null))) } },
        // the floating "+ N SCORE" rises to its freeze point, fades, and removes itself at its end
        new Kind { receiver = typeof(ScoreText), entry = Make("ScoreGain", 1.5f, (0.5f, "FreezePoint", null), (1.5f, "AnimationFinished", null)) },
        // the loot box's opening clip tells the chest screen holding it that it is open, near its end
        new Kind { receiver = typeof(AnimationEventRelay), states = new[] { ("Open", Make("Open", 1f, (0.9f, "AnimationEvent", "AdvanceState"))) } },
    };

    const string DefaultState = "Idle";

    class Running
    {
        public Clip clip;
        public float time;
        public int next;
    }

    readonly Dictionary<Animator, Running> running = new Dictionary<Animator, Running>();
    /// <summary> Each Animator's kind (null for none), found the first time it is seen: its object's components stay. </summary>
    readonly Dictionary<Animator, Kind> kindOf = new Dictionary<Animator, Kind>();
    readonly Dictionary<Slam, HashSet<Player>> slams = new Dictionary<Slam, HashSet<Player>>();

    /// <summary> Puts the driver in the world (kept across scenes); Boot does it after each reset. </summary>
    public static void Install()
    {
        var go = new GameObject("AnimationEvents");
        DontDestroyOnLoad(go);
        go.AddComponent<AnimationEvents>();
    }

    void LateUpdate()
    {
        foreach (var animator in FindObjectsOfType<Animator>())
        {
            if (!kindOf.TryGetValue(animator, out Kind kind))
                kindOf[animator] = kind = Array.Find(kinds, k => animator.GetComponent(k.receiver));
            if (kind != null) Animate(animator, kind);
        }
        // every running Animator has its kind noted, so this prunes both
        foreach (var dead in new List<Animator>(kindOf.Keys))
        {
            if (dead) continue;
            kindOf.Remove(dead);
            running.Remove(dead);
        }
        RaiseSlamTriggers();
    }

    void Animate(Animator a_animator, Kind a_kind)
    {
        running.TryGetValue(a_animator, out Running run);
        if (run == null && a_kind.entry != null && a_animator.GetCurrentStateName(0) == null)
        {
            a_animator.Play(a_kind.entry.state, 0);
            running[a_animator] = run = new Running { clip = a_kind.entry };
        }
        foreach (var (trigger, taken) in a_kind.states)
        {
            if (run != null && run.clip.holds) break;
            if (!a_animator.IsTriggerSet(trigger)) continue;
            a_animator.ResetTrigger(trigger);
            a_animator.Play(taken.state, 0);
            running[a_animator] = run = new Running { clip = taken };
        }
        string current = a_animator.GetCurrentStateName(0);
        if (run == null && a_kind.moves && (current == null || current == DefaultState) && a_animator.GetFloat("MoveSpeed") > 0f)
        {
            a_animator.Play(locomotion.state, 0);
            running[a_animator] = run = new Running { clip = locomotion };
        }
        // a state the game played itself (Animator.Play) ends the running clip
        if (run == null || a_animator.GetCurrentStateName(0) != run.clip.state)
        {
            running.Remove(a_animator);
            return;
        }
        if (run.clip == locomotion && a_animator.GetFloat("MoveSpeed") <= 0f)
        {
            a_animator.Play(DefaultState, 0);
            running.Remove(a_animator);
            return;
        }

        Clip clip = run.clip;
        float speed = a_animator.speed * (clip.speedParameter != null ? a_animator.GetFloat(clip.speedParameter) : 1f);
        run.time += Time.deltaTime * speed;
        while (run.next < clip.events.Length && clip.events[run.next].time <= run.time + 1e-5f)
        {
            var e = clip.events[run.next++];
            if (e.argument != null) a_animator.SendMessage(e.method, e.argument);
            else a_animator.SendMessage(e.method);
            if (a_animator.GetCurrentStateName(0) != clip.state)
            {
                running.Remove(a_animator);
                return;
            }
        }
        if (run.time >= clip.length && !clip.holds)
        {
            a_animator.Play(DefaultState, 0);
            running.Remove(a_animator);
        }
    }

    /// <summary>
    /// Raises the slam radius's OnTriggerEnter once for each fighter whose collider overlaps its
    /// sphere, from the frame after it appeared (its Start sets the radius) while it lives.
    /// </summary>
    void RaiseSlamTriggers()
    {
        foreach (var gone in new List<Slam>(slams.Keys))
        {
            if (!gone) slams.Remove(gone);
        }
        // the slams of active objects, as FindObjectsOfType finds them (the game deactivates its spawned
        // abilities at the game's end), copied as a trigger may destroy one
        var live = new List<Slam>();
        if (SpawnedAbility.instances != null)
        {
            foreach (var ability in SpawnedAbility.instances)
            {
                if (ability is Slam slam && slam.gameObject.activeInHierarchy) live.Add(slam);
            }
        }
        List<Player> players = Player.instances;
        foreach (var slam in live)
        {
            if (!slam) continue;
            if (!slams.TryGetValue(slam, out HashSet<Player> entered))
            {
                slams[slam] = new HashSet<Player>();
                continue;
            }
            if (players == null) continue;
            float radius = slam.GetComponent<SphereCollider>().radius * slam.transform.lossyScale.x;
            foreach (var player in players.ToArray())
            {
                var body = player ? player.GetComponent<SphereCollider>() : null;
                if (body == null || entered.Contains(player)) continue;
                float reach = radius + body.radius * player.transform.lossyScale.x;
                if ((player.transform.position - slam.transform.position).sqrMagnitude >= reach * reach) continue;
                entered.Add(player);
                slam.SendMessage("OnTriggerEnter", body);
                if (!slam) break;
            }
        }
    }
}
