using System;
using System.Linq;
using System.Reflection;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EAbility = Warrior.Ability.EAbilityType;

/// <summary>
/// The in-match systems in matches the start's scenes set going: pips, pickups and the flag, bots,
/// the HUD, emotes and the tutorial. The player's presses are the HUD's own
/// buttons and handlers; the move stick is steered by its direction.
/// </summary>
public class MatchSystemsTests : Game
{
    static PlayerController Me => PlayerController.localInstance;

    /// <summary> A member of any visibility (the game keeps much of its state internal). </summary>
    static T Get<T>(object a_target, string a_name)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (var t = a_target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(a_name, all | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(a_target);
            var p = t.GetProperty(a_name, all | BindingFlags.DeclaredOnly);
            if (p != null) return (T)p.GetValue(a_target);
        }
        throw new MissingMemberException(a_target.GetType().Name, a_name);
    }

    static int Score(Controller a_controller) => Get<int>(a_controller, "score");

    /// <summary> A returning player's offline bot match (the menu's offline button), in play. </summary>
    void Offline(int a_elo = 0)
    {
        Playing(menu => menu.playOffline, "MatchFFA", 30f, a =>
        {
            PlayedTutorial(a);
            a.Statistics["Elo"] = a_elo;
        });
    }

    static void Steer(Vector3 a_direction) => VirtualStick.controlInstance.direction3D = a_direction;

    static bool Alive(Controller a_fighter) => Fighter(a_fighter) && !Fighter(a_fighter).isDead;

    /// <summary> Steers the own fighter at a (moving) point each frame until within reach of it (waiting out a death). </summary>
    static bool WalkTo(Func<Vector3> a_at, float a_within = 0.5f, float a_maxSeconds = 20f)
    {
        bool reached = EngineHost.RunUntil(() =>
        {
            if (!Alive(Me)) return false;
            Vector3 to = a_at() - Fighter(Me).position;
            to.y = 0f;
            Steer(to.magnitude > a_within ? to.normalized : Vector3.zero);
            return to.magnitude <= a_within;
        }, a_maxSeconds);
        Steer(Vector3.zero);
        return reached;
    }

    static NPC NearestPip() => NPC.instances.Where(n => n && Get<bool>(n, "canBeAbsorbed")).OrderBy(n => (n.position - Fighter(Me).position).sqrMagnitude).First();

    // ---- 5. XP pips ----

    [Fact]
    public void CollectingPipsLevelsTheFighterUp()
    {
        Offline();
        Assert.InRange(NPC.instances.Count, Variables.GetInt("FFAStartupNPCs"), Variables.GetInt("FFAMaxNPCs"));
        var bar = Fighter(Me).statsBar;
        while (Me.level == 1)
        {
            EngineHost.RunUntil(() => Alive(Me), 10f);
            var pip = NearestPip();
            Assert.True(WalkTo(() => pip ? pip.position : Fighter(Me).position, 0.5f), "a pip out of reach");
            EngineHost.RunSeconds(0.2f);
        }
        // each pip gives its XP and score; the XP past a level's carries over
        int eaten = Get<int>(Me, "npcsEaten"), xp = eaten * Variables.GetInt("PipXP"), level = 1;
        while (xp >= PlayerStats.GetPlayerStats(level).xp) xp -= PlayerStats.GetPlayerStats(level++).xp;
        Assert.Equal(eaten * Variables.GetInt("PipScore"), Score(Me));
        Assert.Equal((xp, level.ToString()), (Me.xp, TextOf(bar, "amountLabel").text));
        Assert.True(Get<Animator>(bar, "levelAnimator").IsTriggerSet("LevelUp"));
        // a level up is announced over the fighter, and the second level brings the first skill to pick
        Assert.Contains(Match.hud.GetComponentsInChildren<Text>(), t => t.name == "LevelUpText(Clone)" && t.text == "LEVEL UP!");
        Assert.Equal(level / 2, Me.mySkillTree.skillsToAdd);
        Assert.True(Match.addSkillButtons[0].isActiveAndEnabled);
        // the bar's XP ring settles on the XP into the level
        Assert.True(EngineHost.RunUntil(() => Mathf.Abs(Get<Image>(bar, "xpBar").fillAmount - (float)Me.xp / Me.currentStats.xp) < 1e-3f, 1f));
    }

    [Fact]
    public void XpCarriesOverSeveralLevelsAndStopsShortOfTheTop()
    {
        Offline();
        int Xp(int a_level) => PlayerStats.GetPlayerStats(a_level).xp;
        Me.SetXP(Xp(1) + Xp(2) + Xp(3) + 7);
        Assert.Equal((4, 7), (Me.level, Me.xp));
        // a skill to pick at every second level: 2 and 4
        Assert.Equal(2, Me.mySkillTree.skillsToAdd);
        int top = PlayerStats.GetMaxPlayerLevel();
        Me.SetXP(100000);
        Assert.Equal((top, Xp(top) - 1), (Me.level, Me.xp));
        Me.SetXP(Me.xp + 50);
        Assert.Equal((top, Xp(top) - 1), (Me.level, Me.xp));
        Assert.True(Get<GameObject>(Fighter(Me).statsBar, "maxAmountHierarchy").activeSelf);
    }

    [Fact]
    public void AFallenFightersPipsFlyOutAndAreWorthMore()
    {
        Offline();
        EngineHost.RunSeconds(2f);
        // the bot furthest from the others, so nobody takes its pips where it fell
        var bot = Controller.instances.Where(c => c.isBot && Alive(c) && Fighter(c).damageReduction == 0f).OrderBy(c => -Player.instances.Where(o => o != Fighter(c)).Min(o => (o.position - Fighter(c).position).magnitude)).First();
        Vector3 at = Fighter(bot).position;
        Fighter(bot).TakeDamage(1000f, Me, Player.DamageTypes.Fireball);
        var dropped = NPC.instances.Where(n => n.name.StartsWith("NPC_FromPlayer")).ToList();
        Assert.Equal(bot.currentStats.npcsToSpawnOnDeath, dropped.Count);
        // in the air they cannot be taken; each lands within the spread radius, worth a dead fighter's pip
        Assert.All(dropped, n => Assert.False(Get<bool>(n, "canBeAbsorbed")));
        Assert.All(dropped, n => Assert.Equal(Variables.GetInt("DeadPlayerPipXP"), Get<int>(n, "xpGain")));
        Assert.True(EngineHost.RunUntil(() => dropped.All(n => Get<bool>(n, "canBeAbsorbed")), 1f));
        float radius = Get<float>(NPCSpawner.instance, "playerDeathNPCSpawnRadius");
        Assert.All(dropped, n => Assert.InRange((n.position - at).magnitude, 0f, radius + 0.01f));

        // a pip asked for a fighter who is gone takes the master client's error
        Assert.Throws<UnityException>(() => NPCSpawner.instance.photonView.RPC("MasterClientSpawnFromPlayer", PhotonTargets.MasterClient, 12345, false));
    }

    // ---- 6. Pickups and flag ----

    [Fact]
    public void APickupIsTakenAndUsedFromThePickupButton()
    {
        Offline();
        var button = Get<Button>(Match.pickup, "button");
        Assert.Equal(4, PickupSpawner.instances.Count);
        Assert.False(button.interactable);
        // walk to the nearest pickup on show until one is ours
        Assert.True(EngineHost.RunUntil(() =>
        {
            var next = Alive(Me) ? Pickup.instances.Where(p => !p.isDead).OrderBy(p => (p.position - Fighter(Me).position).sqrMagnitude).FirstOrDefault() : null;
            Steer(next ? (next.position - Fighter(Me).position).normalized : Vector3.zero);
            return Me.currentPickup != null;
        }, 120f));
        Steer(Vector3.zero);
        var held = Me.currentPickup;
        Assert.True(held.isDead);
        Assert.Equal(held.pickupName, TextOf(Match.pickup, "labelText").text);
        Assert.Same(held.sprite, Get<Image>(Match.pickup, "iconImage").sprite);
        Assert.True(button.interactable);

        Tap(Match.pickup, Pointer());
        Assert.Null(Me.currentPickup);
        Assert.False(button.interactable);
        if (held is PickupBomb)
        {
            // thrown ahead; it bursts at its distance, then is gone
            var bomb = UnityEngine.Object.FindObjectsOfType<Bomb>().Single(x => Get<Controller>(x, "thrower") == Me);
            Vector3 from = bomb.transform.position;
            Assert.True(EngineHost.RunUntil(() => !bomb.gameObject.activeSelf, 2f));
            Assert.InRange((bomb.transform.position - from).magnitude, Variables.GetFloat("BombDistance"), Variables.GetFloat("BombDistance") + 0.5f);
            EngineHost.RunSeconds(5.1f);
            Assert.False(bomb);
        }
        else
            Assert.True(Me.healPickupPFX.activeSelf);
        // its spawner brings a new one after the respawn time (which may be taken at once)
        var spawner = Get<PickupSpawner>(held, "spawner");
        double due = Get<double>(spawner, "respawnTime");
        Assert.True(EngineHost.RunUntil(() => Get<double>(spawner, "respawnTime") != due, (float)(due - PhotonNetwork.time) + 0.2f));
        Assert.True(PhotonNetwork.time >= due);
    }

    [Fact]
    public void ABombHurtsTheFoesWhereItLandsAndTwoKillsEarnAMedal()
    {
        Offline();
        // three bots held still (as in the countdown; none with a heal to hand or a shield up)
        bool Fit(Controller c) => c.isBot && Alive(c) && !c.IsInvincible() && !(c.currentPickup is PickupHealth) && !Abilities(c).Contains(EAbility.Heal) && Fighter(c).damageReduction == 0f;
        Assert.True(EngineHost.RunUntil(() => Controller.instances.Count(Fit) >= 3, 20f));
        var bots = Controller.instances.Where(Fit).Take(3).ToList();
        bots.ForEach(b => b.SetMovementLocked(true));

        Assert.True(Me.TryPickupItem(Pickup.instances.OfType<PickupBomb>().First()));
        Assert.Equal("BOMB", TextOf(Match.pickup, "labelText").text);
        Tap(Match.pickup, Pointer());
        var bomb = UnityEngine.Object.FindObjectsOfType<Bomb>().Single(x => Get<Controller>(x, "thrower") == Me);
        Vector3 lands = bomb.transform.position + bomb.transform.forward * Variables.GetFloat("BombDistance");
        // where it lands: two inside its radius, one outside; all weakened just before
        var at = new[] { new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 1.5f), new Vector3(0f, 0f, 5f) };
        for (int i = 0; i < 3; i++) Fighter(bots[i]).transform.position = lands + at[i];
        EngineHost.RunUntil(() => Get<float>(bomb, "distanceTravelled") > Variables.GetFloat("BombDistance") - 0.3f, 2f);
        foreach (var b in bots)
            Fighter(b).TakeDamage(Fighter(b).health - Fighter(b).maxHealth * 0.2f, Me, Player.DamageTypes.Fireball);
        Assert.True(EngineHost.RunUntil(() => !bomb.gameObject.activeSelf, 1f));
        Assert.Equal((true, true, false), (Fighter(bots[0]).isDead, Fighter(bots[1]).isDead, Fighter(bots[2]).isDead));
        Assert.Equal(2, Me.kills);
        Assert.Equal(1, MedalsManager.instance.medalsObtainedThisGame["Bomber"]);
        Assert.False(MedalsManager.instance.medalsObtainedThisGame.ContainsKey("Nuclear"));
    }

    [Fact]
    public void TheFlagScoresItsHoldersTeamUntilTheHolderFalls()
    {
        Playing(menu => menu.play2v2, "Match2v2", 30f);
        string Feed() => TextOf(Match.hud.teamFeed, "messageLabel").text;
        // announced, then spawned at the centre; everyone goes for it
        Assert.True(EngineHost.RunUntil(() => Feed() == "THE GOLDEN PIP WILL SPAWN IN 5 SECONDS!", Variables.GetFloat("FlagSpawnTime")));
        Assert.True(EngineHost.RunUntil(() => Feed() == "THE GOLDEN PIP HAS SPAWNED!", 6f));
        var flag = Pickup.instances.OfType<PickupFlag>().Single();
        Assert.True(EngineHost.RunUntil(() =>
        {
            // hands must be free for it
            if (Alive(Me) && Me.currentPickup != null) Tap(Match.pickup, Pointer());
            Steer(Alive(Me) ? (flag.position - Fighter(Me).position).normalized : Vector3.zero);
            return Flag.playerHoldingFlag != null;
        }, 20f));
        Steer(Vector3.zero);
        var holder = Flag.playerHoldingFlag.controller;
        bool ours = holder.team == Me.team;
        Assert.Equal(ours ? "YOUR TEAM HAS THE PIP!" : "THE ENEMY TEAM HAS THE PIP!", Feed());
        Assert.True(flag.isDead && holder.flagHeldPFX.activeSelf);
        Assert.Same(Fighter(holder).statsBar.GetMainRectTransform(), Get<RectTransform>(LeaderIndicator.instance, "leadersTransform"));

        // while held it scores for the holder every period, and the team's score shows it
        int before = Score(holder);
        EngineHost.RunSeconds(3f * Variables.GetFloat("FlagScorePeriod") + 0.1f);
        Assert.Same(Fighter(holder), Flag.playerHoldingFlag);
        Assert.True(Score(holder) - before >= 3 * Variables.GetInt("FlagScoreAmount"));
        var board = Match.scoreboard;
        Assert.Equal(Get<int>(board, ours ? "ownTeamsScore" : "otherTeamsScore").ToString(), TextOf(board, ours ? "ownTeamsScoreLabel" : "otherTeamsScoreLabel").text);
        Assert.Equal(Controller.instances.Where(c => c.team == holder.team).Sum(Score), Get<int>(board, ours ? "ownTeamsScore" : "otherTeamsScore"));

        // the holder falls: the flag drops (the feed says so, the arrow goes) and comes back at the centre
        EngineHost.RunUntil(() => Fighter(holder).damageReduction == 0f, 10f);
        Fighter(holder).TakeDamage(10000f, Controller.instances.First(c => c.team != holder.team), Player.DamageTypes.Fireball);
        Assert.True(EngineHost.RunUntil(() => Flag.playerHoldingFlag == null, 3f));
        Assert.Equal(ours ? "YOUR TEAM HAS DROPPED THE PIP!" : "THE ENEMY TEAM HAS DROPPED THE PIP!", Feed());
        Assert.Null(Get<RectTransform>(LeaderIndicator.instance, "leadersTransform"));
        Assert.True(EngineHost.RunUntil(() => !flag.isDead || Flag.playerHoldingFlag != null, 2f));
    }

    // ---- 7. Bots fight ----

    static EAbility[] Abilities(Controller a_bot) => new[] { Get<EAbility>(a_bot, "ability1"), Get<EAbility>(a_bot, "ability2") };

    [Fact]
    public void BotsFightUseAbilitiesAndPickupsLevelUpAndComeBack()
    {
        Offline(1000);
        var bots = Controller.instances.Where(c => c.isBot).ToList();
        Assert.Equal(7, bots.Count);
        // each plays the difficulty near the player's Elo, with two different abilities its profile level has unlocked
        Assert.All(bots, b =>
        {
            Assert.Equal(1000, ((BotController)b).stats.eloRating);
            Assert.Equal(2, Abilities(b).Distinct().Count());
            Assert.All(Abilities(b), a => Assert.InRange(MetaAbilitiesStats.sortedStats[a].unlockLevel, 1, Get<int>(b, "profileLevel")));
        });

        bool ability = false, pickup = false, back = false;
        var held = new System.Collections.Generic.Dictionary<Controller, Pickup>();
        var fell = new System.Collections.Generic.HashSet<Controller>();
        Assert.True(EngineHost.RunUntil(() =>
        {
            foreach (var b in bots)
            {
                ability |= b.abilityComponent.bIsPerformingAbility;
                if (!Alive(b))
                {
                    fell.Add(b);
                    held[b] = null;
                    continue;
                }
                back |= fell.Contains(b);
                pickup |= held.TryGetValue(b, out var h) && h != null && b.currentPickup == null;
                held[b] = b.currentPickup;
            }
            return ability && pickup && back && bots.Any(b => b.kills > 0) && bots.Any(b => b.level >= 5);
        }, 150f), $"ability {ability}, pickup used {pickup}, respawn {back}, kills {bots.Sum(b => b.kills)}");
        // they grow on pips and kills, and pick skills on the way: a charged one first, at most five
        Assert.All(bots.Where(b => b.level >= 2), b => Assert.True(SkillTree.IsSkillCharged(b.mySkillTree.activePlayerSkills[0])));
        Assert.All(bots, b => Assert.InRange(b.mySkillTree.activePlayerSkills.Count, b.level / 2 > 0 ? 1 : 0, 5));
    }

    [Fact]
    public void AStrongPlayerMeetsTheHardestBotsWhoKeepTheirHealthUntilHurt()
    {
        Offline(2000);
        // no profile within the accepted Elo range: the nearest one
        var bots = Controller.instances.Where(c => c.isBot).Cast<BotController>().ToList();
        Assert.All(bots, b => Assert.Equal(1300, b.stats.eloRating));

        bool Fit(BotController b) => Alive(b) && !b.IsInvincible() && b.currentPickup == null && !Abilities(b).Contains(EAbility.Heal) && Fighter(b).health > 0.9f * Fighter(b).maxHealth;
        EngineHost.RunUntil(() => bots.Any(Fit), 10f);
        var bot = bots.Where(Fit).OrderBy(b => -Player.instances.Where(o => o != Fighter(b)).Min(o => (o.position - Fighter(b).position).magnitude)).First();
        var health = Pickup.instances.OfType<PickupHealth>().First();
        Assert.True(bot.TryPickupItem(health));
        EngineHost.RunSeconds(0.6f);
        Assert.Same(health, bot.currentPickup);
        // below its profile's share of health it uses it
        Fighter(bot).TakeDamage(Fighter(bot).health - Fighter(bot).maxHealth * (bot.stats.maxHealthPercentToUseHealthPickup - 0.3f), Me, Player.DamageTypes.Bomb);
        Assert.True(EngineHost.RunUntil(() => bot.currentPickup == null, 1f));
        Assert.True(bot.healPickupPFX.activeSelf);
    }

    // ---- 8. HUD during play ----

    /// <summary>
    /// Goes for the nearest bot with the attack button (the swing's contact is the clip's event, which
    /// the start's driver plays) until the own fighter has a_kills kills; after a death, waits to respawn.
    /// </summary>
    static bool FightUntil(int a_kills, float a_maxSeconds = 120f)
    {
        float end = Time.time + a_maxSeconds;
        while (Me.kills < a_kills && Time.time < end)
        {
            if (!Alive(Me))
            {
                EngineHost.RunUntil(() => Alive(Me), 10f);
                continue;
            }
            var target = Controller.instances.Where(c => c.isBot && Alive(c)).OrderBy(c => (Fighter(c).position - Fighter(Me).position).sqrMagnitude).First();
            bool close = false;
            EngineHost.RunUntil(() =>
            {
                if (!Alive(Me) || !Alive(target) || Me.kills >= a_kills) return true;
                Vector3 to = Fighter(target).position - Fighter(Me).position;
                Steer(to.normalized);
                return close = to.magnitude < Me.currentStats.attackRange + Fighter(target).scaledRadius - 0.2f;
            }, 3f);
            Steer(Vector3.zero);
            if (close) Tap(Match.attack, Pointer());
            EngineHost.RunUntil(() => Me.kills >= a_kills, 0.4f);
        }
        return Me.kills >= a_kills;
    }

    [Fact]
    public void TheHudFollowsTheFight()
    {
        Offline();
        Assert.True(FightUntil(1), "no kill");

        // the blow shakes the camera and floats its damage; the kill counts and pops the victim's name
        Assert.True(Get<float>(CameraShake.instance, "timeLeft") > 0f);
        Assert.Contains(Match.hud.GetComponentsInChildren<Text>(), t => t.name == "EventText(Clone)" && int.TryParse(t.text, out _));
        Assert.Equal("1", TextOf(KillCountUI.instance, "text").text);
        var victim = Assert.Single(Match.hud.killStreakPopup.GetComponentsInChildren<YouKilledEntry>()).name.text;
        Assert.Contains(Controller.instances, c => c.isBot && c.playerNameString == victim);
        EngineHost.RunSeconds(Get<float>(Match.hud.killStreakPopup, "popupDuration"));
        Assert.Empty(Match.hud.killStreakPopup.GetComponentsInChildren<YouKilledEntry>());

        // the scoreboard ranks everyone by score, the first five shown, and the own row below them
        EngineHost.RunSeconds(1.1f);
        var rows = Match.scoreboard.entries.Values.OrderBy(e => Get<int>(e, "position")).ToList();
        Assert.Equal(Controller.instances.Count, rows.Count);
        var shown = rows.Select(e => int.Parse(TextOf(e, "scoreText").text)).ToList();
        Assert.Equal(shown.OrderByDescending(x => x), shown);
        Assert.Equal(rows.Select(e => e.controller.playerNameString), rows.Select(e => TextOf(e, "playerNameText").text));
        Assert.All(rows, e => Assert.Equal(Get<int>(e, "position") < 5 || e.controller == Me, e.gameObject.activeSelf));
        // the leader arrow points at the highest level's stats bar (of equal levels, the higher ranked)
        Assert.True(EngineHost.RunUntil(() =>
        {
            var ranked = Controller.instances.Where(Alive).ToList();
            ranked.Sort(HUDScoreboard.ScoreComparison);
            var leader = ranked.First(c => c.level == ranked.Max(r => r.level));
            return Fighter(leader).statsBar.GetMainRectTransform() == Get<RectTransform>(LeaderIndicator.instance, "leadersTransform");
        }, 3f));
        Assert.All(Controller.instances.Where(Alive), c => Assert.Equal(c.level.ToString(), TextOf(c.statsBar, "amountLabel").text));
        Assert.Equal((Vector3)Helpers.WorldToCanvas(Fighter(Me).position), Fighter(Me).statsBar.transform.localPosition);
    }

    [Fact]
    public void QuickKillsEarnStreakAndMultiKillMedalsRevengeFollowsADeathAndTheResultsCountTheirXP()
    {
        Offline();
        EngineHost.RunSeconds(2.5f);
        var medals = MedalsManager.instance.medalsObtainedThisGame;
        bool Fit(Controller c) => c.isBot && Alive(c) && !c.IsInvincible() && Fighter(c).damageReduction == 0f;
        Controller[] Victims(int a_count)
        {
            Assert.True(EngineHost.RunUntil(() => Controller.instances.Count(Fit) >= a_count, 20f));
            return Controller.instances.Where(Fit).Take(a_count).ToArray();
        }
        void Kill(Controller a_victim, Controller a_killer) => Fighter(a_victim).TakeDamage(100000f, a_killer, Player.DamageTypes.Fireball);

        // three kills within the multi-kill gap in one life
        foreach (var victim in Victims(3)) Kill(victim, Me);
        Assert.Equal(3, Me.killsThisLife);
        Assert.True(new[] { "Double Kill", "Triple Kill", "Killing Spree" }.All(medals.ContainsKey));
        Assert.Equal(StaticStrings.KillChainStarts.self + "ON A KILLING SPREE", TextOf(Match.hud.teamFeed, "messageLabel").text);
        Assert.Equal(3, Match.hud.killStreakPopup.GetComponentsInChildren<YouKilledEntry>().Length);
        // the medals pop in order, the first few at once, and scroll away one by one
        int awarded = medals.Values.Sum();
        EngineHost.Step();
        var shown = MedalsUI.instance.medalUIParent.GetComponentsInChildren<SingleMedalUI>(true);
        Assert.Equal(awarded, shown.Length);
        Assert.Equal(Math.Min(awarded, MedalsUI.instance.medalsShownOnScreen), shown.Count(m => m.root.activeSelf && m.cg.alpha == 1f));
        Assert.True(EngineHost.RunUntil(() => shown.All(m => !m.root.activeSelf), awarded * 2f + 1f));

        // killed by a bot, back after the respawn time; killing that bot is a revenge
        var killer = Victims(1)[0];
        Kill(Me, killer);
        Assert.True(EngineHost.RunUntil(() => Alive(Me) && !Me.IsInvincible() && Fit(killer), 20f));
        Assert.Equal(0, Me.killsThisLife);
        Kill(killer, Me);
        Assert.Equal(1, medals["Revenge"]);
        Assert.Equal(1, medals["Killing Spree"]);

        // the results show a row a medal and count their XP up to the profile's
        Assert.True(EngineHost.RunUntil(() => Match.ended.gameObject.activeSelf, 200f));
        Match.continueButton.onClick.Invoke();
        var rows = Get<Transform>(Match.ended, "medalParent").GetComponentsInChildren<SingleMedalUI>();
        Assert.Equal(medals.Count, rows.Length);
        Assert.True(EngineHost.RunUntil(() =>
        {
            if (Match.levelUpContinueButton.isActiveAndEnabled) Match.levelUpContinueButton.onClick.Invoke();
            return Match.exitButton.isActiveAndEnabled;
        }, 60f));
        Assert.All(rows, r => Assert.Equal(1f, r.cg.alpha));
        Assert.Equal(PlayerProfile.GetStat(PlayerProfile.Stats.SubLevelProgress).ToString(), TextOf(Match.ended, "currentXPText").text);
        Assert.Equal(PlayerProfile.GetStat(PlayerProfile.Stats.Level).ToString(), TextOf(Match.ended, "dialLevelText").text);
        Match.exitButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => Scene == "Menu", 5f));
    }

    [Fact]
    public void TeamScoresTakeTheLeadNearTheLimitAndEndTheMatch()
    {
        Playing(menu => menu.play2v2, "Match2v2", 30f);
        var board = Match.scoreboard;
        var feed = Match.hud.teamFeed;
        var foe = Controller.instances.First(c => c.team != Me.team);
        int Own() => Get<int>(board, "ownTeamsScore");
        int Other() => Get<int>(board, "otherTeamsScore");
        void Add(Controller a_to, int a_score) => a_to.pv.RPC("AddScore", PhotonTargets.All, (byte)a_score);

        if (Own() > Other()) Add(foe, Own() - Other());
        Add(Me, Other() - Own() + 5);
        Assert.Equal("YOUR TEAM HAS GAINED THE LEAD!", TextOf(feed, "messageLabel").text);
        Add(foe, 10);
        Assert.Equal("YOUR TEAM HAS LOST THE LEAD!", TextOf(feed, "messageLabel").text);
        int nearly = GameModeManager.instance.GetScoreToWin() - Variables.GetInt("ScoreBeforeAlmostWinning");
        Add(Me, nearly - 1 - Own());
        Assert.Equal("YOUR TEAM HAS GAINED THE LEAD!", TextOf(feed, "messageLabel").text);
        Add(Me, 1);
        Assert.Equal("YOUR TEAM IS CLOSE TO VICTORY!", TextOf(feed, "messageLabel").text);
        Assert.Equal(Own().ToString(), TextOf(board, "ownTeamsScoreLabel").text);

        // the message goes when its time is up and its closing clip has played (the clip's event comes from the start's driver)
        EngineHost.RunSeconds(Get<float>(feed, "displayDuration") + 0.1f);
        Assert.Equal("Off", Get<Animator>(feed, "anim").GetCurrentStateName(0));
        Assert.True(feed.gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => !feed.gameObject.activeSelf, 1f), "the feed did not hide");

        // the limit ends the match, the label capped at it
        Add(Me, 30);
        Assert.True(PhotonGameController.instance.isGameEnded);
        Assert.Equal(GameModeManager.instance.GetScoreToWin().ToString(), TextOf(board, "ownTeamsScoreLabel").text);
    }

    [Fact]
    public void ScoreGainsFloatAsOneTextUntilItsClipPassesTheFreezePoint()
    {
        Offline();
        Me.pv.RPC("AddScore", PhotonTargets.All, (byte)2);
        Me.pv.RPC("AddScore", PhotonTargets.All, (byte)3);
        var first = ScoreText.instance;
        var clip = first.GetComponent<Animator>();
        Assert.Equal("+ 5 SCORE", Label(first));

        // its clip reaches the freeze point (the clip's events come from the start's driver): it waits
        // while score keeps coming, then runs on; later gains float a new text, and the clip's end removes it
        Assert.True(EngineHost.RunUntil(() => clip.speed == 0f, 1f), "the clip did not wait at its freeze point");
        EngineHost.RunSeconds(1.1f);
        Assert.Equal(1f, clip.speed);
        Me.pv.RPC("AddScore", PhotonTargets.All, (byte)4);
        Assert.NotSame(first, ScoreText.instance);
        Assert.Equal("+ 5 SCORE", Label(first));
        Assert.True(EngineHost.RunUntil(() => !first, 2f), "the clip's end did not remove the text");
    }

    // ---- 9. Emotes ----

    [Fact]
    public void AnEmoteFollowsTheFighterUntilItEnds()
    {
        Offline();
        var buttons = Get<EmoteButton[]>(Match.emotes, "emoteButtons");
        Assert.False(buttons[2].GetComponent<CanvasGroup>().interactable);
        Match.emotes.GetComponent<Button>().onClick.Invoke();
        Assert.True(buttons[2].GetComponent<CanvasGroup>().interactable);
        Assert.Equal("On", buttons[2].GetComponent<Animator>().GetCurrentStateName(0));

        // (bots emote too, over their own fighters)
        Emote[] Mine() => Match.hud.spawnContainer.GetComponentsInChildren<Emote>().Where(e => Get<Player>(e, "playerToTrack") == Fighter(Me)).ToArray();
        buttons[2].GetComponent<Button>().onClick.Invoke();
        buttons[0].GetComponent<Button>().onClick.Invoke();
        var emote = Assert.Single(Mine());
        Assert.Equal("Emote_Laugh(Clone)", emote.name);
        Steer(Vector3.right);
        EngineHost.RunSeconds(1f);
        Steer(Vector3.zero);
        EngineHost.Step();
        Assert.Equal((Vector3)Helpers.WorldToCanvas(Fighter(Me).position), emote.transform.localPosition);
        Assert.Equal("On", emote.animator.GetCurrentStateName(0));

        EngineHost.RunSeconds(emote.displayTime);
        Assert.Equal("Off", emote.animator.GetCurrentStateName(0));
        EngineHost.RunSeconds(0.5f);
        Assert.False(emote);
        buttons[0].GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Emote_Happy(Clone)", Assert.Single(Mine()).name);
        Match.emotes.GetComponent<Button>().onClick.Invoke();
        Assert.False(buttons[2].GetComponent<CanvasGroup>().interactable);
    }

    // ---- 10. The tutorial ----

    static TutorialStep Step => Get<TutorialStep>(TutorialManager.instance, "step");

    /// <summary>
    /// One charged attack (a spin or a thrust) at a_target: press the attack button on the way to it, hold it
    /// while chasing until charged and close, let go and keep after it while the skill lasts.
    /// </summary>
    static void Charged(Controller a_target)
    {
        bool Chase(float a_seconds, Func<float, bool> a_until) => EngineHost.RunUntil(() =>
        {
            Vector3 to = Fighter(a_target).position - Fighter(Me).position;
            Steer(to.magnitude > 1f ? to.normalized : Vector3.zero);
            return Fighter(a_target).isDead || a_until(to.magnitude);
        }, a_seconds);
        WalkTo(() => Fighter(a_target).position, 5f, 10f);
        Match.attack.OnPointerDown(Pointer());
        Chase(2.5f, d => Me.isChargingAttack && d < 1.5f);
        Match.attack.OnPointerUp(Pointer());
        Chase(1.5f, d => false);
        Steer(Vector3.zero);
    }

    [Theory]
    [InlineData(SkillType.Spin)]
    [InlineData(SkillType.Reach)]
    public void TheTutorialRunsFromTheFirstStartToItsChestAndBackToTheMenu(SkillType a_skill)
    {
        ToMenu();
        Assert.True(EngineHost.RunUntil(() => Scene == "MatchTutorial" && Fighter(Me), 10f));
        var steps = Match.tutorial.GetComponentsInChildren<TutorialStep>(true);
        Assert.Equal(steps[0], Step);
        Assert.True(steps[0].transform.GetChild(0).gameObject.activeSelf);

        // the how-to-play card is dismissed once for good (kept with the account's saved prefs)
        var gotIt = Match.tutorial.GetComponentInChildren<SimpleFTUE>().GetComponentInChildren<Button>();
        Assert.True(gotIt.gameObject.activeInHierarchy);
        gotIt.onClick.Invoke();
        Assert.False(gotIt.gameObject.activeInHierarchy);
        EngineHost.Step();
        var account = Account;
        Assert.Contains("SimpleFTUE_Shown_Hint/HowToPlay/MoveAndCollect", account.Data["PrefsInt"].Value);

        // 1: the pips ahead; 2: their XP brings the first skill, one of the three charged ones
        Steer(Vector3.forward);
        Assert.True(EngineHost.RunUntil(() => Step == steps[1], 6f));
        Assert.True(steps[1].transform.GetChild(0).gameObject.activeSelf);
        Steer(Vector3.zero);
        Assert.Equal(new[] { SkillType.Reach, SkillType.Spin, SkillType.SpikeDrop }, Match.addSkillButtons.Select(b => Get<SkillType>(b, "typeToAdd")));
        Match.addSkillButtons.First(b => Get<SkillType>(b, "typeToAdd") == a_skill).GetComponent<Button>().onClick.Invoke();

        // 3: one bot comes in (the easiest), which only charged attacks hurt; no pips meanwhile
        Assert.Equal(steps[2], Step);
        var bot = Assert.Single(Controller.instances, c => c.isBot && Fighter(c));
        Assert.Equal(700, ((BotController)bot).stats.eloRating);
        float full = Fighter(bot).health, pressed = 0f;
        Assert.True(EngineHost.RunUntil(() =>
        {
            Vector3 to = Fighter(bot).position - Fighter(Me).position;
            Steer(to.normalized);
            if (to.magnitude < Me.currentStats.attackRange + Fighter(bot).scaledRadius - 0.2f && Time.time > pressed + 0.7f)
            {
                pressed = Time.time;
                Tap(Match.attack, Pointer());
            }
            return bot.failedAttackImpactPfx.activeSelf;
        }, 30f));
        Steer(Vector3.zero);
        Assert.Equal(full, Fighter(bot).health);
        Assert.Empty(NPC.instances);
        for (int i = 0; i < 40 && !Fighter(bot).isDead; i++) Charged(bot);
        Assert.Equal(steps[3], Step);

        // 4: free play with every bot and pips until the tutorial's clock runs out; then its chest and the menu
        // (the fallen bot is back once its death has played and its respawn time passed)
        Assert.True(EngineHost.RunUntil(() => Controller.instances.Count(c => c.isBot && Fighter(c) && !Fighter(c).isDead) == Variables.GetInt("BotsInTutorialGame"), bot.currentStats.respawnTime + 2f));
        Assert.NotEmpty(NPC.instances);
        Assert.True(EngineHost.RunUntil(() => Scene == "Menu", Variables.GetFloat("GameTimeTutorial") + 20f));
        EngineHost.RunSeconds(1f);
        Assert.Equal(1, Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests));
        Assert.Equal((1, (int)PlayerProfile.TutorialStates.HasPlayedTutorialButNotClaimedChest), (account.Currencies["CC"], account.Statistics["HasPlayedTutorial"]));
        Assert.Equal(new[] { "tutorialCollectedPips", "tutorialSelectedSkill", "tutorialKilledBot", "tutorialGameplayFinished" },
            PlayFabHost.events.Select(e => e.EventName).Where(n => n.StartsWith("tutorial") && n != "tutorialChestOpen"));
        Assert.True(MenuScene.last.panelManager.IsScreenEnabled(PanelID.Chest));
        // opening it claims it
        MenuScene.last.openChestButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => account.Statistics["HasPlayedTutorial"] == (int)PlayerProfile.TutorialStates.HasClaimedChest, 5f));
        Assert.Equal(0, account.Currencies["CC"]);
    }
}
