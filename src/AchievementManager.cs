/*
 * Tracks achievement states and counters for the local player in static dictionaries shared by
 * every caller. Game events (match start, hits, NPC collection, level-ups, purchases, game end)
 * scan the AchievementStats.stats table, bump counters through IncrementAchievement and move
 * matching entries from NOT_COMPLETE to COMPLETE. ClaimAchievement then moves COMPLETE to CLAIMED
 * and grants rewards into Inventory.currencies. SetAchievementStatesFromPlayfab loads saved
 * tab-separated text and SyncToPlayfab writes the same format back. AchievementStats must be
 * loaded before any handler runs, since every scan reads its stats array.
 */
using UnityEngine;
using System.Collections.Generic;

using Warrior;

public class AchievementManager
{
    /// <summary>
    /// States only move forward: NOT_COMPLETE to COMPLETE in the event handlers, COMPLETE to
    /// CLAIMED in ClaimAchievement. Their integer values 0, 1 and 2 are what gets saved and parsed
    /// back.
    /// </summary>
    public enum AchievementState 
    {
        NOT_COMPLETE,
        COMPLETE,
        CLAIMED
    }

    /// <summary>
    /// Per-game counters, reset by OnGameStarted. gameStartTime holds Time.time from that call, in
    /// seconds.
    /// </summary>
    private static Dictionary<Warrior.Ability.EAbilityType, uint> hitPlayerWithAbility = new Dictionary<Warrior.Ability.EAbilityType, uint>();
    private static uint npcXPCollected;
    private static float gameStartTime;

    /// <summary>
    /// Persistent data keyed by achievement id: each achievement's state and the running counter
    /// for count-based types. OnGameStarted leaves these alone, so they carry across games until a
    /// reset or a load replaces them.
    /// </summary>
    private static Dictionary<string, AchievementState> achievements = new Dictionary<string, AchievementState>();
    private static Dictionary<string, int> achievementProgress = new Dictionary<string, int>();

    private static Dictionary<string, string> playFabData = new Dictionary<string, string>();

    /// <summary>
    /// Starts the per-game counters and the REACH_LEVEL_IN_TIME clock while keeping saved
    /// achievement progress.
    /// </summary>
    public static void OnGameStarted()
    {
        gameStartTime = Time.time;
        hitPlayerWithAbility.Clear();
        npcXPCollected = 0;
    }

    /// <summary>
    /// Scores the finished game against every stat row and saves once at the end. Count-based types
    /// add one to their stored counter and complete when it reaches the target, while threshold
    /// types compare live values instead.
    /// </summary>
    public static void OnGameComplete(bool a_wonGame)
    {
        int ability1 = SelectionMenuAbility.GetCurrentAbility(1);
        int ability2 = SelectionMenuAbility.GetCurrentAbility(2);

        for (int i = 0; i < AchievementStats.stats.Length; i++) 
        {
            AchievementStats.AchievementStat stat = AchievementStats.stats[i];

            switch (stat.type) 
            {
                case AchievementType.COMPLETE_GAME_WITH_ABILITY:
                    // value1 is the ability id and value2 the number of games needed. The game
                    // counts if either slot holds that ability, win or lose. IncrementAchievement
                    // creates a missing counter, so the lookup below cannot miss.
                    if (stat.value1 == ability1 || stat.value1 == ability2)
                    {
                        IncrementAchievement(stat.id);

                        if (achievementProgress[stat.id] >= stat.value2) 
                        {
                            CompleteAchievementIfNotComplete(stat.id);
                        }
                    }
                    break;

                case AchievementType.WIN_GAME_WITH_ABILITIES:
                    // The pair matches in either order: with value1 = 3 and value2 = 5, slots (5,
                    // 3) count as well as (3, 5). Only wins count, and value3 is the number
                    // needed.
                    if (a_wonGame && ((stat.value1 == ability1 && stat.value2 == ability2) || (stat.value1 == ability2 && stat.value2 == ability1))) 
                    {
                        IncrementAchievement(stat.id);

                        if (achievementProgress[stat.id] >= stat.value3)
                        {
                            CompleteAchievementIfNotComplete(stat.id);
                        }
                    }
                    break;

                case AchievementType.COMPLETE_GAMES:
                    // Compares the profile's total-games stat, not a local counter, so the outcome
                    // depends on whether that stat already includes this game.
                    if (PlayerProfile.GetStat(PlayerProfile.Stats.TotalGames, 0) >= stat.value1) 
                    {
                        CompleteAchievementIfNotComplete(stat.id);
                    }
                    break;

                case AchievementType.WIN_2V2_GAMES:
                    if (a_wonGame && GameModeManager.instance.gameMode == GameModeManager.GameMode.TEAM_2V2) 
                    {
                        IncrementAchievement(stat.id);

                        if (achievementProgress[stat.id] >= stat.value1) 
                        {
                            CompleteAchievementIfNotComplete(stat.id);
                        }
                    }
                    break;

                case AchievementType.WIN_5V5_GAMES:
                    // Wins in the 5v5 tutorial mode count toward 5v5 wins as well.
                    if (a_wonGame && (GameModeManager.instance.gameMode == GameModeManager.GameMode.TEAM_5V5 || GameModeManager.instance.gameMode == GameModeManager.GameMode.TEAM_5V5_TUTORIAL)) 
                    {
                        IncrementAchievement(stat.id);

                        if (achievementProgress[stat.id] >= stat.value1) 
                        {
                            CompleteAchievementIfNotComplete(stat.id);
                        }
                    }
                    break;
                    
                case AchievementType.WIN_STANDARD_GAMES:
                    if (a_wonGame && GameModeManager.instance.gameMode == GameModeManager.GameMode.FREE_FOR_ALL) 
                    {
                        IncrementAchievement(stat.id);

                        if (achievementProgress[stat.id] >= stat.value1) 
                        {
                            CompleteAchievementIfNotComplete(stat.id);
                        }
                    }
                    break;

                case AchievementType.GET_KILLS_AND_NOT_DEATHS:
                    // Uses the local player's totals: with value1 = 10 and value2 = 0, ten kills
                    // and no deaths complete it.
                    if (PlayerController.localInstance.kills >= stat.value1 && PlayerController.localInstance.deaths <= stat.value2) 
                    {
                        CompleteAchievementIfNotComplete(stat.id);
                    }
                    break;
            }
        }

        // Persists the completions and counters changed above, plus anything the other handlers
        // changed since the last sync.
        SyncToPlayfab();
    }

    /// <summary>
    /// Completes every PROFILE_LEVEL row whose value1 is at or below the new level, so jumping past
    /// several thresholds completes them all in one call. Nothing is saved here; the change stays
    /// in memory until a later SyncToPlayfab.
    /// </summary>
    public static void OnProfileLevelIncreased(int a_newLevel)
    {
        for (int i = 0; i < AchievementStats.stats.Length; i++)
        {
            if (AchievementStats.stats[i].type == AchievementType.PROFILE_LEVEL) 
            {
                if (a_newLevel >= AchievementStats.stats[i].value1) 
                {
                    CompleteAchievementIfNotComplete(AchievementStats.stats[i].id);
                }
            }
        }
    }

    public static void OnPlayerHitWithAbility(Warrior.Ability.EAbilityType a_ability)
    {
        // If the player is in PreGame then they didn't really hit another player with an ability
        if (PhotonGameController.instance && PhotonGameController.instance.isInPreGame) 
        {
            return;
        }

        // Hits are counted per ability for this game only. A matching row's value1 is the ability
        // id and value2 the number of hits needed.
        if (!hitPlayerWithAbility.ContainsKey(a_ability)) 
        {
            hitPlayerWithAbility.Add(a_ability, 0);
        }

        hitPlayerWithAbility[a_ability]++;

        for (int i = 0; i < AchievementStats.stats.Length; i++) 
        {
            AchievementStats.AchievementStat stat = AchievementStats.stats[i];

            if (stat.type == AchievementType.HIT_PLAYER_WITH_ABILITY && stat.value1 == (int)a_ability) 
            {
                if (hitPlayerWithAbility[a_ability] >= stat.value2) 
                {
                    CompleteAchievementIfNotComplete(stat.id);
                }
            }
        }
    }

    /// <summary>
    /// Each purchase adds one to the counter of every PURCHASE_SKINS row, so rows with different
    /// targets in value1 advance together.
    /// </summary>
    public static void OnEquipmentItemPurchased()
    {
        for (int i = 0; i < AchievementStats.stats.Length; i++)
        {
            if (AchievementStats.stats[i].type == AchievementType.PURCHASE_SKINS) 
            {
                string id = AchievementStats.stats[i].id;

                IncrementAchievement(id);

                if (achievementProgress[id] >= AchievementStats.stats[i].value1) 
                {
                    CompleteAchievementIfNotComplete(id);
                }
            }
        }
    }

    public static void OnNPCCollected(uint a_xpGain)
    {
        // If the player is in PreGame then they didn't collect actual NPCs
        if (PhotonGameController.instance && PhotonGameController.instance.isInPreGame) 
        {
            return;
        }

        // XP accumulates over the whole game; every COLLECT_XP_FROM_PIPS row whose value1 has been
        // reached completes.
        npcXPCollected += a_xpGain;

        for (int i = 0; i < AchievementStats.stats.Length; i++)
        {
            AchievementStats.AchievementStat stat = AchievementStats.stats[i];

            if (stat.type == AchievementType.COLLECT_XP_FROM_PIPS) 
            {
                if (npcXPCollected >= stat.value1)
                {
                    CompleteAchievementIfNotComplete(stat.id);
                }
            }
        }
    }

    public static void OnLevelIncreasedInGame(int a_newLevel)
    {
        // If the player is in PreGame then they didn't actually level up "in a game"
        if (PhotonGameController.instance && PhotonGameController.instance.isInPreGame) 
        {
            return;
        }

        // Seconds since OnGameStarted. With value1 = 5 and value2 = 120, reaching level 5 at 90
        // seconds completes the row, but at 130 seconds it does not.
        float timeSinceGameBegan = Time.time - gameStartTime;

        for (int i = 0; i < AchievementStats.stats.Length; i++)
        {
            AchievementStats.AchievementStat stat = AchievementStats.stats[i];

            if (stat.type == AchievementType.REACH_LEVEL_IN_TIME)
            {
                if (a_newLevel >= stat.value1 && timeSinceGameBegan <= stat.value2)
                {
                    CompleteAchievementIfNotComplete(stat.id);
                }
            }
        }
    }

    /// <summary>
    /// Clears memory only; the saved data stays as it was until the next SyncToPlayfab.
    /// </summary>
    public static void ResetAchievements()
    {
        achievements.Clear();
        achievementProgress.Clear();
    }

    /// <summary>
    /// Replaces all in-memory data with the saved text, one entry per line as id, tab and integer.
    /// The states text must not be null, while a null progress text leaves the counters empty.
    /// Blank lines are skipped; a repeated id, or a line without a tab or integer, throws.
    /// </summary>
    public static void SetAchievementStatesFromPlayfab(string a_achievementStates, string a_achievementProgress)
    {
        achievements.Clear();
        achievementProgress.Clear();

        string newLines = a_achievementStates.Replace("\r\n", "\n");
        string[] fileLines = newLines.Split("\n"[0]);

        foreach (string line in fileLines)
        {
            if (!string.IsNullOrEmpty(line.Trim()))
            {
                string[] items = line.Split("\t"[0]);
                achievements.Add(items[0], (AchievementState)int.Parse(items[1]));
            }
        }

        if (a_achievementProgress != null)
        {
            newLines = a_achievementProgress.Replace("\r\n", "\n");
            fileLines = newLines.Split("\n"[0]);

            foreach (string line in fileLines)
            {
                if (!string.IsNullOrEmpty(line.Trim()))
                {
                    string[] items = line.Split("\t"[0]);
                    achievementProgress.Add(items[0], int.Parse(items[1]));
                }
            }
        }
    }

    /// <summary>
    /// Writes each dictionary as lines of id, tab, integer value and newline, the layout
    /// SetAchievementStatesFromPlayfab reads, so a CLAIMED entry becomes its id, a tab and 2. Both
    /// strings go to PlayfabManager.SetPlayerData under separate keys.
    /// </summary>
    public static void SyncToPlayfab()
    {
        playFabData.Clear();

        string achievementsData = string.Empty;
        foreach (string key in achievements.Keys)
        {
            achievementsData += key + '\t' + ((int)achievements[key]).ToString() + '\n';
        }
        playFabData.Add(StaticStrings.PlayerDataKeys.achievements, achievementsData);

        string progressData = string.Empty;
        foreach (string key in achievementProgress.Keys)
        {
            progressData += key + '\t' + achievementProgress[key].ToString() + '\n';
        }
        playFabData.Add(StaticStrings.PlayerDataKeys.achievementProgress, progressData);

        PlayfabManager.instance.SetPlayerData(playFabData);
    }

    /// <summary>
    /// Inserts or overwrites the state. Only a move to COMPLETE logs the analytics event, whose
    /// single parameter is the achievement id.
    /// </summary>
    private static void SetAchievementState(string a_id, AchievementState a_state)
    {
        if (achievements.ContainsKey(a_id))
        {
            achievements[a_id] = a_state;
        }
        else
        {
            achievements.Add(a_id, a_state);
        }

        if (a_state == AchievementState.COMPLETE) 
        {
            KeyValuePair<string, object>[] eventParameters = new KeyValuePair<string, object>[]
            {
                new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.achievementId, a_id)
            };
            PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.getAchievement, eventParameters);
        }
    }

    /// <summary>
    /// An id not seen before is stored with the default state as a side effect, so it also appears
    /// in the next sync.
    /// </summary>
    public static AchievementState GetAchievementState(string a_id, AchievementState a_defaultValue = AchievementState.NOT_COMPLETE)
    {
        if (!achievements.ContainsKey(a_id)) 
        {
            achievements.Add(a_id, a_defaultValue);
        }

        return achievements[a_id];
    }

    /// <summary>
    /// Only NOT_COMPLETE moves to COMPLETE, so a CLAIMED achievement is never reopened and the
    /// analytics event fires once. The notification refresh runs on every call, even when nothing
    /// changed.
    /// </summary>
    private static void CompleteAchievementIfNotComplete(string a_id)
    {
        if (GetAchievementState(a_id) == AchievementState.NOT_COMPLETE)
        {
            SetAchievementState(a_id, AchievementState.COMPLETE);
        }

        if (NavButtonNotifications.instance != null) 
        {
            NavButtonNotifications.instance.UpdateAchievementNotification();
        }
    }

    /// <summary>
    /// A missing counter starts at 1 because this call is itself the first occurrence.
    /// </summary>
    private static void IncrementAchievement(string a_id)
    {
        if (!achievementProgress.ContainsKey(a_id)) 
        {
            achievementProgress.Add(a_id, 1);
        }
        else 
        {
            achievementProgress[a_id]++;
        }
    }

    /// <summary>
    /// Returns false and changes nothing unless the state is COMPLETE. Otherwise it marks the entry
    /// CLAIMED and saves before granting rewards. It then adds gems and coins, even when they are
    /// zero, and at most one chest of the row's type through Inventory.currencies.Add, which raises
    /// the inventory's events.
    /// </summary>
    public static bool ClaimAchievement(string a_id)
    {
        if (GetAchievementState(a_id) != AchievementState.COMPLETE) 
        {
            return false;
        }

        SetAchievementState(a_id, AchievementState.CLAIMED);
        SyncToPlayfab();
        
        AudioController.Play("UI_Upgrade");

        int rewardGems = AchievementStats.statsById[a_id].reward;
        int rewardCoins = AchievementStats.statsById[a_id].rewardCoins;
        ChestTypes? rewardChest = AchievementStats.statsById[a_id].rewardChest;

        Inventory.currencies.Add(Inventory.CurrencyTypes.Gems, rewardGems);
        Inventory.currencies.Add(Inventory.CurrencyTypes.Coins, rewardCoins);
        
        if (rewardChest.HasValue)
        {
            switch (rewardChest.Value) 
            {
                case ChestTypes.Common:
                    Inventory.currencies.Add(Inventory.CurrencyTypes.CommonChests, 1);
                    break;

                case ChestTypes.Rare:
                    Inventory.currencies.Add(Inventory.CurrencyTypes.RareChests, 1);
                    break;

                case ChestTypes.Epic:
                    Inventory.currencies.Add(Inventory.CurrencyTypes.EpicChests, 1);
                    break;

                case ChestTypes.Legendary:
                    Inventory.currencies.Add(Inventory.CurrencyTypes.LegendaryChests, 1);
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true at the first COMPLETE entry; CLAIMED entries do not count.
    /// </summary>
    public static bool GetIfThereAreUnclaimedAchievements()
    {
        foreach (var pair in achievements)
        {
            if (pair.Value == AchievementState.COMPLETE) 
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// COMPLETE and CLAIMED are counted alike.
    /// </summary>
    public static uint GetNumberOfCompletedAchievements()
    {
        uint numberOfAchievements = 0;
        foreach (var pair in achievements) 
        {
            if (pair.Value != AchievementState.NOT_COMPLETE) 
            {
                ++numberOfAchievements;
            }
        }

        return numberOfAchievements;
    }

    /// <summary>
    /// Returns current over target, not clamped: profile level 12 against value1 = 10 gives 1.2. A
    /// count-based id with no counter yet gives 0, and types without a stored counter give null. An
    /// id missing from statsById throws.
    /// </summary>
    public static float? GetAchievementProgress(string a_id)
    {
        AchievementStats.AchievementStat stat = AchievementStats.statsById[a_id];

        switch (stat.type) 
        {
            case AchievementType.PROFILE_LEVEL:
                return (float)PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0) / (float)stat.value1;
            
            case AchievementType.COMPLETE_GAMES:
                return (float)PlayerProfile.GetStat(PlayerProfile.Stats.TotalGames, 0) / (float)stat.value1;

            case AchievementType.COMPLETE_GAME_WITH_ABILITY:
                if (achievementProgress.ContainsKey(a_id))
                {
                    return (float)achievementProgress[a_id] / (float)stat.value2;
                }
                else 
                {
                    return 0;
                }

            case AchievementType.WIN_GAME_WITH_ABILITIES:
                if (achievementProgress.ContainsKey(a_id))
                {
                    return (float)achievementProgress[a_id] / (float)stat.value3;
                }
                else 
                {
                    return 0;
                }

            case AchievementType.PURCHASE_SKINS:
            case AchievementType.WIN_STANDARD_GAMES:
            case AchievementType.WIN_2V2_GAMES:
            case AchievementType.WIN_5V5_GAMES:
                if (achievementProgress.ContainsKey(a_id))
                {
                    return (float)achievementProgress[a_id] / (float)stat.value1;
                }
                else 
                {
                    return 0;
                }

            case AchievementType.GET_KILLS_AND_NOT_DEATHS:
            case AchievementType.HIT_PLAYER_WITH_ABILITY:
            case AchievementType.COLLECT_XP_FROM_PIPS:
            case AchievementType.REACH_LEVEL_IN_TIME:
                return null;
        }

        return null;
    }
}
