using System;
using System.Linq;
using UnityEngine;
using Warrior.Ability;
using Xunit;

/// <summary> Combat in an offline match started from the menu's play-offline button. </summary>
public class CombatTests : Game
{
    static Player Me => Fighter(PlayerController.localInstance);

    /// <summary>
    /// A returning player's offline match against the easy bots (an Elo of 0), played until the fighters'
    /// spawn guard has passed (random draws seeded, so spawns and pips repeat), with the player at the
    /// map's centre and the bots held still (AI off, movement locked) far north of it until a test brings
    /// one in.
    /// </summary>
    void Play(Action a_inMenu = null)
    {
        UnityEngine.Random.InitState(1);
        Playing(menu =>
        {
            a_inMenu?.Invoke();
            return menu.playOffline;
        }, "MatchFFA", 20f, a => { PlayedTutorial(a); a.Statistics["Elo"] = 0; }, () => Me);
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

    [Fact]
    public void ATouchOnTheStickCentreLeavesTheFighterWhereItWas()
    {
        Play();
        // the stick's direction is then not a number: the engine refuses the fighter's moves (and logs its error)
        Match.moveStick.OnPointerDown(Pointer(Screen.width * 0.5f, Screen.height * 0.5f));
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(Vector3.zero, Me.position);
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
        Tap(Match.attack);
        EngineHost.RunSeconds(Me.currentStats.attackSpeed + 0.05f);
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
            if (Time.time >= nextTap) { Tap(Match.attack); nextTap = Time.time + Me.currentStats.attackSpeed + 0.05f; }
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
        Player enemy = Striker(killer), dead = Me;
        Assert.True(EngineHost.RunUntil(() => Strike(enemy) || dead.isDead, 20f) && dead.isDead);
        Assert.True(EngineHost.RunUntil(() => Match.deathPopup.gameObject.activeSelf, 3f), "no death screen");
        Assert.Equal(killer.playerNameString, TextOf(Match.deathPopup, "killerNameText").text);
        Assert.False(Match.moveStick.gameObject.activeInHierarchy);
        Assert.Equal(1, me.deaths);
        Assert.Equal(1, killer.kills);
        Assert.True(EngineHost.RunUntil(() => Me && Me != dead, me.currentStats.respawnTime + 1f), "no respawn");
        Assert.False(Match.deathPopup.gameObject.activeSelf);
        Assert.True(Match.moveStick.gameObject.activeInHierarchy);
        Assert.Equal(Me.maxHealth, Me.health);
    }

    /// <summary> A held bot's fighter set to strike the player (movement unlocked, its AI still off). </summary>
    static Player Striker(BotController a_bot)
    {
        Player fighter = Face(a_bot);
        a_bot.SetMovementLocked(false);
        return fighter;
    }

    /// <summary> What the bot's AI does each frame against a target: walks its agent at it and swings. True once stunned. </summary>
    static bool Strike(Player a_striker)
    {
        ((UnityEngine.AI.NavMeshAgent)SceneKit.Get(a_striker.controller, "agent")).SetDestination(Me.position);
        a_striker.Attack();
        return a_striker.controller.stunPFX.activeSelf;
    }

    [Theory]
    [InlineData(EAbilityType.Counter, EAbilityType.Slam)]
    [InlineData(EAbilityType.Dash, EAbilityType.Heal)]
    [InlineData(EAbilityType.Shield, EAbilityType.Fireball)]
    [InlineData(EAbilityType.Hook, EAbilityType.Dash)]
    public void EachAbilityActsOnItsTargetsAndCoolsDownForItsTablesTime(EAbilityType a_first, EAbilityType a_second)
    {
        Play(() =>
        {
            PlayfabPrefs.SetInt("abilityChoice1", (int)a_first - 1);
            PlayfabPrefs.SetInt("abilityChoice2", (int)a_second - 1);
        });
        var me = PlayerController.localInstance;
        int level = me.level;
        Use(a_first, Match.ability1);
        float cooldown = AbilityStats.GetCooldown(a_first, level);
        Assert.False(Match.ability1.button.interactable);
        EngineHost.RunUntil(() => false, cooldown - 0.2f - (Time.time - usedAt));
        Assert.False(Match.ability1.button.interactable);
        EngineHost.RunSeconds(0.4f);
        Assert.True(Match.ability1.button.interactable, "cooled down");
        Use(a_second, Match.ability2);
    }

    float usedAt;

    void Use(EAbilityType a_type, AbilityButton a_button)
    {
        var me = PlayerController.localInstance;
        var foe = Bot(0);
        int level = me.level;
        switch (a_type)
        {
            case EAbilityType.Counter:
            {
                // a blow struck at a countering fighter stuns the striker and hurts it instead
                Player striker = Striker(foe);
                float health = Me.health, strikerHealth = striker.health;
                Tap(a_button);
                usedAt = Time.time;
                Assert.True(me.counterPFX.activeSelf);
                Assert.True(EngineHost.RunUntil(() => Strike(striker), 2f) && foe.stunPFX.activeSelf, "the striker is stunned");
                Assert.Equal(health, Me.health);
                Assert.Equal(strikerHealth - CounterAbilityStats.GetDamage(level), striker.health, 2);
                EngineHost.RunSeconds(0.3f);
                Assert.True(me.counterAttackPfx.activeSelf, "the counter-attack clip swings");
                break;
            }
            case EAbilityType.Dash:
            {
                // the fighter, hidden, rushes along the stick at the table's speed for the table's time
                WalkNorth();
                EngineHost.Step();
                float from = Me.position.z;
                Tap(a_button);
                usedAt = Time.time;
                Assert.Equal(Vector3.zero, Me.artContainer.artObject.transform.localScale);
                EngineHost.RunUntil(() => !me.abilityComponent.bIsPerformingAbility, 1f);
                float dash = DashAbilityStats.GetDashTime(level) * DashAbilityStats.GetDashSpeedMultiplier(level) * Me.currentStats.moveSpeed;
                Assert.InRange(Me.position.z - from, dash * 0.9f, dash * 1.1f + 0.5f);
                Assert.Equal(Vector3.one, Me.artContainer.artObject.transform.localScale);
                break;
            }
            case EAbilityType.Heal:
            {
                // hurt by a blow, the fighter heals the table's share of its full health
                Player striker = Striker(foe);
                float full = Me.health;
                Assert.True(EngineHost.RunUntil(() => Strike(striker) || Me.health < full, 2f));
                Hold(foe, new Vector3(25f, 0f, -25f));
                float hurt = Me.health;
                Tap(a_button);
                usedAt = Time.time;
                Assert.Equal(Mathf.Min(Me.maxHealth, hurt + Me.maxHealth * HealAbilityStats.GetHealPercent(level)), Me.health, 2);
                Assert.True(me.healPFX.activeSelf);
                break;
            }
            case EAbilityType.Shield:
            {
                // blows do no harm while the shield lasts
                Player striker = Striker(foe);
                Tap(a_button);
                usedAt = Time.time;
                Assert.True(Me.IsShieldActive());
                float health = Me.health;
                EngineHost.RunUntil(() => Strike(striker), ShieldAbilityStats.GetDuration(level) - 0.2f);
                Assert.Equal(health, Me.health);
                Assert.True(me.failedAttackImpactPfx.activeSelf);
                EngineHost.RunSeconds(0.3f);
                Assert.False(Me.IsShieldActive());
                break;
            }
            case EAbilityType.Slam:
            {
                // after its warm-up, slowed, the slam stuns the fighters within its radius
                Face(foe);
                Me.transform.rotation = Quaternion.identity;
                Tap(a_button);
                usedAt = Time.time;
                Assert.Equal(SlamAbilityStats.GetMoveSpeedMult(level), me.usingAbilitySpeedMult);
                Assert.True(EngineHost.RunUntil(() => foe.stunPFX.activeSelf, SlamAbilityStats.GetWarmupTime(level) + 0.3f), "the fighter in reach is stunned");
                Assert.False(Bot(1).stunPFX.activeSelf);
                Assert.Equal(1f, me.usingAbilitySpeedMult);
                Assert.True(EngineHost.RunUntil(() => !foe.stunPFX.activeSelf, SlamAbilityStats.GetStunTime(level) + 0.1f), "the stun ends");
                break;
            }
            case EAbilityType.Fireball:
            case EAbilityType.Hook:
            {
                // the cast's clip throws the projectile at its event
                Me.transform.rotation = Quaternion.identity;
                Tap(a_button);
                usedAt = Time.time;
                Assert.True(EngineHost.RunUntil(() => a_type == EAbilityType.Fireball ? Fireball.instances?.Count > 0 : Hook.instances?.Count > 0, 1f), "nothing thrown");
                Assert.False(me.abilityComponent.bIsPerformingAbility);
                Player caught = Fighter(foe);
                float health = caught.health;
                if (a_type == EAbilityType.Fireball)
                {
                    // it flies at the table's speed; a fighter in its path takes the table's damage and puts it out
                    Fireball ball = Fireball.instances[0];
                    Vector3 from = ball.transform.position;
                    EngineHost.RunSeconds(0.5f);
                    Assert.Equal(FireballAbilityStats.GetSpeed(level) * 0.5f, ball.transform.position.z - from.z, 0);
                    Hold(foe, ball.transform.position + new Vector3(0f, 0f, 2f));
                    Assert.True(EngineHost.RunUntil(() => !ball.gameObject.activeSelf, 0.5f), "the fireball missed");
                    Assert.Equal(health - FireballAbilityStats.GetDamage(level), caught.health, 2);
                    break;
                }
                // a fighter in the hook's path (the owner's sphere cast) is hurt, stunned, dragged back and slowed
                Hook hook = Hook.instances[0];
                caught.transform.position = hook.transform.position + new Vector3(0f, 0f, 2f);
                Assert.True(EngineHost.RunUntil(() => caught.health < health, 0.5f), "the hook missed");
                Assert.Equal(health - HookAbilityStats.GetOnHitDamage(level), caught.health, 2);
                Assert.True(EngineHost.RunUntil(() => !hook.gameObject.activeSelf, 2f), "the hook comes back");
                Assert.True((caught.position - Me.position).magnitude < HookAbilityStats.GetStopReturningRadius(level) + 1f, "dragged to the thrower");
                Assert.Equal(HookAbilityStats.GetOnReturnSlowAmount(level), foe.impactedByAbilitySpeedMult);
                break;
            }
        }
        Match.moveStick.OnPointerUp(null);
    }

    /// <summary> Kills a bot held in front of the player with the melee combo. </summary>
    void KillABot(BotController a_bot)
    {
        Player bot = Face(a_bot);
        WalkNorth();
        Assert.True(EngineHost.RunUntil(() => { if (bot.isDead) return true; Swing(); return false; }, 15f), "the bot survived");
        Match.moveStick.OnPointerUp(null);
    }

    [Theory]
    [InlineData(SkillType.Spin)]
    [InlineData(SkillType.SpikeDrop)]
    [InlineData(SkillType.Reach)]
    public void ALevelUpOffersTheChargedSkillsAndAHeldAttackReleasesTheChosenOne(SkillType a_skill)
    {
        Play();
        var me = PlayerController.localInstance;
        var select = (GameObject)SceneKit.Get(Match.skills, "selectSkillsHierarchy");
        Assert.False(select.activeSelf);

        // the kill and the pips it drops take the player past the level that gives a skill to pick
        KillABot(Bot(0));
        Assert.True(EngineHost.RunUntil(() => me.level >= Variables.GetInt("LevelsPerSkill"), 3f), "no level-up");
        Assert.True(select.activeSelf);
        Assert.Equal(new[] { SkillType.Reach, SkillType.Spin, SkillType.SpikeDrop }, Match.addSkillButtons.Select(b => (SkillType)SceneKit.Get(b, "typeToAdd")));
        var button = Match.addSkillButtons.First(b => (SkillType)SceneKit.Get(b, "typeToAdd") == a_skill);
        button.OnPointerDown(Pointer(0f, 0f));
        button.OnPointerUp(Pointer(0f, 0f));
        Assert.Equal(new[] { a_skill }, me.mySkillTree.activePlayerSkills);
        Assert.False(select.activeSelf);

        // held past the swing and the first hold time, the attack charges; released, the skill strikes
        var charge = me.mySkillTree.GetChargeSkill();
        BotController foe = Bot(1);
        Player target = Face(foe);
        float health = target.health;
        Match.attack.OnPointerDown(Pointer(100f, 100f));
        Assert.True(EngineHost.RunUntil(() => charge.currentCharge == 1, 2f), "no charge");
        Assert.True(me.chargePFX[0].activeSelf);
        Match.attack.OnPointerUp(null);
        switch (a_skill)
        {
            case SkillType.Spin:
                // the spin hurts everyone in its radius by a share of their health, every hit interval
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SpinAttack>());
                WalkNorth();
                EngineHost.RunSeconds(1f);
                float share = target.maxHealth * 0.08f;
                Assert.True(health - target.health >= 3 * share - 0.01f, "each hit takes its share");
                Assert.True(EngineHost.RunUntil(() => !UnityEngine.Object.FindObjectOfType<SpinAttack>(), 1f), "the spin ends");
                break;
            case SkillType.SpikeDrop:
                // spikes trail the player; an enemy touching one takes its damage and the spike goes
                Assert.True(EngineHost.RunUntil(() => Spike.instances?.Count > 0, 1f), "no spike");
                Spike spike = Spike.instances[0];
                target.transform.position = spike.transform.position;
                Assert.True(EngineHost.RunUntil(() => target.health < health, 0.5f), "the spike did no harm");
                Assert.Equal(health - spike.damage * target.maxHealth * 0.01f, target.health, 2);
                Assert.DoesNotContain(spike, Spike.instances);
                break;
            case SkillType.Reach:
                // the thrust's clip reaches its impact: the fighter in its reach takes the charge's damage; its end frees the attack again
                var reach = (ReachSkill)charge;
                Func<bool> thrusting = () => (bool)SceneKit.Get(reach, "isReachAttacking");
                Assert.True(thrusting());
                Assert.True(EngineHost.RunUntil(() => !thrusting(), 1f), "the thrust never ended");
                Assert.Equal(0, reach.currentCharge);
                Assert.Equal(health - ((float[])SceneKit.Get(reach, "damagePerCharge"))[0], target.health, 2);
                break;
        }

        // a respec clears the skills and offers the choice again
        Match.skills.GetComponentInChildren<RespecSkillsButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Empty(me.mySkillTree.activePlayerSkills);
        Assert.True(select.activeSelf);
    }
}
