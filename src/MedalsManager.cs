using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awards the local player's medals of the current match, as the medal table (MedalTypesStats)
/// describes them, from the events the match reports, and shows each one on the HUD.
/// </summary>
public class MedalsManager : MonoBehaviour
{
    public static MedalsManager instance;

    // Times are one per medal, keyed by MedalId.
    public Dictionary<string, int> medalsObtainedThisGame = new Dictionary<string, int>();

    int killsThisGame;
    Dictionary<Controller, float> lastKillTimes = new Dictionary<Controller, float>();
    List<float> ownKillTimesThisLife = new List<float>();
    int deathsInARow;
    Controller lastKiller;
    int counters;
    float shieldedDamage;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Called on every client for every kill, before the killer's own OnOwnPlayerKill.
    /// </summary>
    public void OnAnyPlayerKill(Controller a_killer)
    {
        killsThisGame++;
        lastKillTimes[a_killer] = Time.time;
    }

    public void OnOwnPlayerKill(Player.DamageTypes a_damageType, Controller a_killed, byte a_levelAtTimeOfKill)
    {
        ownKillTimesThisLife.Add(Time.time);

        AwardWhere(a_stat => IsEarnedByKill(a_stat, a_damageType, a_killed, a_levelAtTimeOfKill));

        deathsInARow = 0;
        if (a_killed == lastKiller)
        {
            lastKiller = null;
        }
    }

    bool IsEarnedByKill(MedalTypesStats.MedalTypesStat a_stat, Player.DamageTypes a_damageType, Controller a_killed, byte a_level)
    {
        PlayerController me = PlayerController.localInstance;
        float lastKillTime;
        switch (a_stat.MedalType)
        {
            case MedalTypes.FirstKillOfGame:
                return killsThisGame == 1;
            case MedalTypes.KillStreak:
                return me.killsThisLife == (int)a_stat.Value1;
            case MedalTypes.MultiKill:
                return GetKillChainLength(a_stat.Value2) == (int)a_stat.Value1;
            case MedalTypes.KillAfterDeathsInARow:
                return deathsInARow >= a_stat.Value1;
            case MedalTypes.KillOwnKiller:
                return lastKiller != null && a_killed == lastKiller;
            case MedalTypes.KillRecentKiller:
                return lastKillTimes.TryGetValue(a_killed, out lastKillTime) && Time.time - lastKillTime <= a_stat.Value1;
            case MedalTypes.EndKillStreak:
                return a_killed.killsThisLife >= a_stat.Value1;
            case MedalTypes.KillLeader:
                return IsLeader(a_killed, me);
            case MedalTypes.KillHigherLevel:
                return a_killed.level - a_level >= a_stat.Value1;
            case MedalTypes.KillJustSpawned:
                return a_killed.timeAlive <= a_stat.Value1;
            case MedalTypes.KillWithDamageType:
                return (int)a_damageType == (int)a_stat.Value1;
            case MedalTypes.KillWhileCarryingFlag:
                return Flag.playerHoldingFlag != null && Flag.playerHoldingFlag == me.controlledPlayer;
            case MedalTypes.KillFlagCarrier:
                return Flag.playerHoldingFlag != null && Flag.playerHoldingFlag == a_killed.controlledPlayer;
            default:
                return false;
        }
    }

    /// <summary>
    /// Number of own kills this life ending with the latest, each within a_maxGap seconds of the
    /// one before.
    /// </summary>
    int GetKillChainLength(float a_maxGap)
    {
        int length = 1;
        for (int i = ownKillTimesThisLife.Count - 1; i > 0; i--)
        {
            if (ownKillTimesThisLife[i] - ownKillTimesThisLife[i - 1] > a_maxGap)
            {
                break;
            }
            length++;
        }
        return length;
    }

    static bool IsLeader(Controller a_killed, Controller a_me)
    {
        if (a_killed.score <= 0)
        {
            return false;
        }

        for (int i = 0; i < Controller.instances.Count; i++)
        {
            Controller other = Controller.instances[i];
            if (other != null && other != a_me && other != a_killed && other.score > a_killed.score)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Called on the own client after the kill has been reported through OnAnyPlayerKill.
    /// </summary>
    public void OnDeath(Controller a_killer)
    {
        deathsInARow++;
        ownKillTimesThisLife.Clear();
        lastKiller = a_killer;

        // The killer's latest kill was this one, which does not make them someone to avenge.
        if (a_killer != null)
        {
            lastKillTimes.Remove(a_killer);
        }
    }

    /// <summary>
    /// Both values are fractions of max health.
    /// </summary>
    public void OnHeal(float a_fromHealth, float a_toHealth)
    {
        if (a_toHealth <= a_fromHealth)
        {
            return;
        }

        AwardWhere(a_stat => (a_stat.MedalType == MedalTypes.Heal && (a_toHealth - a_fromHealth) * 100f >= a_stat.Value1) ||
            (a_stat.MedalType == MedalTypes.HealFromLowHealth && a_fromHealth * 100f <= a_stat.Value1 && a_toHealth * 100f >= a_stat.Value2));
    }

    public void OnCounter()
    {
        counters++;

        AwardWhere(a_stat => a_stat.MedalType == MedalTypes.Counter && (a_stat.Value1 <= 1 || counters % (int)a_stat.Value1 == 0));
    }

    public void OnShieldedDamage(float a_damage)
    {
        float before = shieldedDamage;
        shieldedDamage += a_damage;

        // One medal each time the total passes another multiple of Value1.
        AwardWhere(a_stat => a_stat.MedalType == MedalTypes.ShieldDamage && a_stat.Value1 > 0 &&
            Mathf.FloorToInt(shieldedDamage / a_stat.Value1) > Mathf.FloorToInt(before / a_stat.Value1));
    }

    public void OnBombKills(byte a_kills)
    {
        AwardHighestMet(MedalTypes.KillMultipleWithBomb, a_kills);
    }

    public void OnSlam(int a_hits)
    {
        AwardHighestMet(MedalTypes.SlamPlayers, a_hits);
    }

    public void OnHook(Player a_hookedPlayer)
    {
        Player me = PlayerController.localInstance.controlledPlayer;
        if (me == null)
        {
            return;
        }

        float distance = (a_hookedPlayer.position - me.position).magnitude;
        AwardWhere(a_stat => a_stat.MedalType == MedalTypes.HookPlayer && distance >= a_stat.Value1);
    }

    /// <summary>
    /// Every medal the condition holds for, in table order.
    /// </summary>
    void AwardWhere(System.Predicate<MedalTypesStats.MedalTypesStat> a_condition)
    {
        MedalTypesStats.MedalTypesStat[] stats = MedalTypesStats.stats;
        for (int i = 0; i < stats.Length; i++)
        {
            if (a_condition(stats[i]))
            {
                AwardMedal(stats[i]);
            }
        }
    }

    /// <summary>
    /// Of the medals of a_type whose Value1 a_count reaches, only the one with the highest Value1
    /// is given.
    /// </summary>
    void AwardHighestMet(MedalTypes a_type, int a_count)
    {
        MedalTypesStats.MedalTypesStat best = null;
        MedalTypesStats.MedalTypesStat[] stats = MedalTypesStats.stats;
        for (int i = 0; i < stats.Length; i++)
        {
            if (stats[i].MedalType == a_type && a_count >= stats[i].Value1 && (best == null || stats[i].Value1 > best.Value1))
            {
                best = stats[i];
            }
        }

        if (best != null)
        {
            AwardMedal(best);
        }
    }

    void AwardMedal(MedalTypesStats.MedalTypesStat a_stat)
    {
        int count;
        medalsObtainedThisGame.TryGetValue(a_stat.MedalId, out count);
        medalsObtainedThisGame[a_stat.MedalId] = count + 1;

        if (MedalsUI.instance != null)
        {
            MedalsUI.instance.AddMedal(a_stat.MedalId);
        }
    }

    /// <summary>
    /// Stores this match's medal counts as "MedalId<TAB>count" lines.
    /// </summary>
    public void SyncToPlayfab()
    {
        string medalsData = string.Empty;
        foreach (KeyValuePair<string, int> item in medalsObtainedThisGame)
        {
            medalsData += item.Key + '\t' + item.Value.ToString() + '\n';
        }

        Dictionary<string, string> playFabData = new Dictionary<string, string>();
        playFabData.Add(StaticStrings.PlayerDataKeys.medals, medalsData);
        PlayfabManager.instance.SetPlayerData(playFabData);
    }
}
