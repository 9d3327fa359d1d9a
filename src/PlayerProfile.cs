/*
 * Keeps the player's persistent statistics in one static dictionary keyed by the Stats enum, loads
 * them from PlayFab statistic values and pushes them back in batches. Level and sub-level XP live
 * in that dictionary too: added XP rolls over into level-ups, and each level-up past 1 grants
 * chest, gem and power-blob rewards and logs analytics. EndOfGameUpdate is the per-match entry
 * point; it updates counters, recomputes Elo, converts this round's XP and coins, then syncs stats
 * and achievements. levelMax must match the current level before XP is added, which SetLevel and
 * SetMaxSubLevelProgressFromPlayfab ensure.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab.ClientModels;

public class PlayerProfile
{
    /// <summary>
    /// Each name is also the PlayFab statistic name: SyncToPlayfab sends ToString() and
    /// SetStatsFromPlayfab parses it back, so renaming a member orphans its stored value.
    /// </summary>
    public enum Stats
    {
        Level,
        SubLevelProgress,
        TotalKills,
        TimePlayedInSeconds,
        Deaths,
        TotalGames,
        MultiKills,
        BestLeadInSeconds,
        Elo,
        HasPlayedTutorial,
        GamesFFA,
        Games5v5,
        GamesFFACompleted,
        Games5v5Completed,
        FFARanking_1,
        FFARanking_2,
        FFARanking_3,
        FFARanking_4,
        FFARanking_5,
        FFARanking_6,
        FFARanking_7,
        FFARanking_8,
        FFARanking_9,
        FFARanking_10,
        Game5v5Win,
        Game5v5Lose,
        Game5v5HaveFriends,
        Game5v5NoFriends,
        Game5v5HaveAI,
        Game5v5HaveAIWin,
        Game5v5HaveAILost,
        LoginDays,
        FriendsCount,
        ExitToMenu,
        GamesFFAPositiveElo,
    }

    /// <summary>
    /// Stored as its int value in Stats.HasPlayedTutorial, so member order is part of the saved
    /// data.
    /// </summary>
    public enum TutorialStates
    {
        HasNotPlayedTutorial,
        HasPlayedTutorialButNotClaimedChest,
        HasClaimedChest,
        HasEquippedItem,
        HasPlayedFakeGame
    }

    /// <summary>
    /// Holds every stat; only stats that were loaded, set, added to or read end up here, and so in
    /// the next sync.
    /// </summary>
    static Dictionary<Stats, int> allStats = new Dictionary<Stats, int>();
    /// <summary>
    /// Reusable batch buffer for SyncToPlayfab, cleared before each batch is filled.
    /// </summary>
    static List<StatisticUpdate> playFabStats = new List<StatisticUpdate>();

    /// <summary>
    /// XP needed to finish the current level, taken from that level's out-of-game XP table row;
    /// AddLevelProgress compares against it, so it must be set before XP is added.
    /// </summary>
    public static int levelMax;
    /// <summary>
    /// Set once a level-up would exceed the table's highest level; GetLevelAtLowerXPAmount then
    /// stops counting levels down.
    /// </summary>
    public static bool levelHasPassedMax = false;
    /// <summary>
    /// Elo K factor: before multipliers, one opponent moves the rating by at most 32 points.
    /// </summary>
    const int ELO_K_FACTOR = 32;

    /// <summary>
    /// True only for an exact state match, not for that state or any later one.
    /// </summary>
    public static bool GetIsInTutorialState(TutorialStates a_state)
    {
        return GetStat(Stats.HasPlayedTutorial) == (int)a_state;
    }

    /// <summary>
    /// Fills level and Elo only when absent, so calling it after loading keeps stored values;
    /// SetLevel(1) also sets levelMax and grants nothing, since rewards need a level above 1.
    /// </summary>
    public static void SetFirstTimeValues()
    {
        if (!allStats.ContainsKey(Stats.Level))
        {
            SetLevel(1);
        }

        if (!allStats.ContainsKey(Stats.Elo))
        {
            SetStat(Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));
        }
    }

    public static void SetStat(Stats a_stat, int a_value)
    {
        if (allStats.ContainsKey(a_stat))
        {
            allStats[a_stat] = a_value;
        }
        else
        {
            allStats.Add(a_stat, a_value);
        }
    }

    /// <summary>
    /// Reading has a side effect: a missing stat is stored with the default, so it is sent on the
    /// next SyncToPlayfab, and a later call with a different default returns the first stored
    /// value.
    /// </summary>
    public static int GetStat(Stats a_stat, int a_defaultValue = 0)
    {
        if (!allStats.ContainsKey(a_stat))
        {
            allStats.Add(a_stat, a_defaultValue);
        }

        return allStats[a_stat];
    }

    /// <summary>
    /// A missing stat starts at the amount, as if it had been 0.
    /// </summary>
    public static void AddStat(Stats a_stat, int a_amount)
    {
        if (allStats.ContainsKey(a_stat))
        {
            allStats[a_stat] += a_amount;
        }
        else
        {
            allStats.Add(a_stat, a_amount);
        }
    }

    /// <summary>
    /// Sets the level, capped at the table maximum, refreshes levelMax, and for any level above 1
    /// grants the rewards of the level just left and logs analytics. It does not touch sub-level
    /// progress; callers subtract levelMax themselves.
    /// </summary>
    private static void SetLevel(int a_level)
    {
        // Read before the new value is stored, since rewards and rune-slot checks are keyed on the
        // level being left.
        int lastLevel = GetStat(Stats.Level);

        int maxOOGLevel = OutOfGameXPStats.GetMaxOOGPlayerLevel();
        // Example with a maximum of 30: a request for 31 stores 30 and sets levelHasPassedMax. At
        // the cap lastLevel already equals 30, so each further level-up pays level 30's rewards
        // again.
        if (a_level > maxOOGLevel)
        {
            levelHasPassedMax = true;
            a_level = maxOOGLevel;
        }
        SetStat(Stats.Level, a_level);
        // Table rows are zero-based while levels start at 1.
        levelMax = OutOfGameXPStats.oogStats[a_level - 1].xp;

        // Achievements hear about level-ups only when a mode manager exists and the tutorial is
        // not running.
        if (GameModeManager.instance && !GameModeManager.instance.inTutorial)
        {
            AchievementManager.OnProfileLevelIncreased(a_level);
        }

        // only want to give rewards on level when levelling up
        if (a_level > 1)
        {
            // Rewards come from the level just completed. A null chest type grants no chest, and
            // the coin reward is credited as PowerBlobs, not Coins.
            ChestTypes? chestReward = OutOfGameXPStats.GetChestRewardTypeForLevel(lastLevel);
            int gemsReward = OutOfGameXPStats.GetGemRewardForLevel(lastLevel);
            int coinsReward = OutOfGameXPStats.GetCoinRewardForLevel(lastLevel);

            if (chestReward != null)
            {
                switch (chestReward.Value)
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
            Inventory.currencies.Add(Inventory.CurrencyTypes.Gems, gemsReward);
            Inventory.currencies.Add(Inventory.CurrencyTypes.PowerBlobs, coinsReward);

            // log any rune slots being unlocked
            for (int i = 0; i < 4; i++)
            {
                // Each of the four rune slots has its own unlock-level variable; a slot is logged
                // only on the level-up that crosses its threshold, e.g. unlock level 5 logs when
                // going from 4 to 5, not from 5 to 6.
                int runeUnlockLevel = Variables.GetInt("RuneSlotUnlockLevel" + i);
                if (lastLevel < runeUnlockLevel && a_level >= runeUnlockLevel)
                {
                    PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.unlockRuneSlot,
                        new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.runeSlotNumber, i));
                }
            }

            PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.reachedLevel,
                    new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.levelReached, a_level));
        }
    }

    /// <summary>
    /// Replaces all local stats with the server list. Names beginning with Achievement are skipped,
    /// matching is case-insensitive, and an unknown name is logged and dropped instead of aborting
    /// the load.
    /// </summary>
    public static void SetStatsFromPlayfab(List<StatisticValue> a_list)
    {
        allStats.Clear();
        for (int i = 0; i < a_list.Count; i++)
        {
            if (!a_list[i].StatisticName.StartsWith("Achievement"))
            {
                try
                {
                    Stats stat = (Stats)System.Enum.Parse(typeof(Stats), a_list[i].StatisticName, true);
                    SetStat(stat, a_list[i].Value);
                }
                catch (System.Exception)
                {
                    Debug.LogWarning("Invalid playfab stat name!");
                }
            }
        }
    }

    /// <summary>
    /// Run after loading: sets levelMax for the stored level (1 if absent) and, when stored
    /// progress exceeds it, turns the surplus into level-ups the same way AddLevelProgress does.
    /// </summary>
    public static void SetMaxSubLevelProgressFromPlayfab()
    {
        levelMax = OutOfGameXPStats.oogStats[GetStat(Stats.Level, 1) - 1].xp;
        int subLevelProgress = GetStat(Stats.SubLevelProgress);
        if (subLevelProgress > levelMax)
        {
            while (subLevelProgress >= levelMax)
            {
                subLevelProgress -= levelMax;
                SetLevel(GetStat(Stats.Level) + 1);
            }
            SetStat(Stats.SubLevelProgress, subLevelProgress);
        }
    }

    /// <summary>
    /// Sends every stat in batches of 25 through the shared buffer; for example 35 stats go out as
    /// one call of 25 and one of 10.
    /// </summary>
    public static void SyncToPlayfab()
    {
        playFabStats.Clear();
        foreach (Stats stat in allStats.Keys)
        {
            playFabStats.Add(new StatisticUpdate() { StatisticName = stat.ToString(), Value = allStats[stat] });
            if (playFabStats.Count == 25)
            {
                PlayfabManager.instance.SetPlayerStats(playFabStats);
                playFabStats.Clear();
            }
        }
        // Sends whatever is left, which is an empty list when the count is a multiple of 25.
        PlayfabManager.instance.SetPlayerStats(playFabStats);
    }

    /// <summary>
    /// Example: levelMax 100, progress 80, adding 150 gives 230; the loop subtracts 100 and levels
    /// up, and SetLevel swaps in the next level's requirement before the next check, so with 120 it
    /// subtracts again to 10 and stops below the following level's requirement, two levels gained.
    /// </summary>
    public static void AddLevelProgress(int a_amount)
    {
        int subLevelProgress = GetStat(Stats.SubLevelProgress);
        subLevelProgress += a_amount;
        while (subLevelProgress >= levelMax)
        {
            subLevelProgress -= levelMax;
            SetLevel(GetStat(Stats.Level) + 1);
        }
        SetStat(Stats.SubLevelProgress, subLevelProgress);
    }

    /// <summary>
    /// Per-match bookkeeping where order matters: TotalGames rises before AdjustEloRating, which
    /// divides by it; XP and coins are converted after Elo; and both sync calls run last, whether
    /// or not the game was completed, so they carry every change.
    /// </summary>
    public static void EndOfGameUpdate(bool a_gameCompleted)
    {
        // update if the player has just played the tutorial
        if (GetIsInTutorialState(TutorialStates.HasEquippedItem))
        {
            // Only a player who has just equipped an item moves to the final tutorial state.
            SetStat(Stats.HasPlayedTutorial, (int)TutorialStates.HasPlayedFakeGame);
            PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.tutorialFinish5v5);
        }

        // update kills
        PlayerController player = PlayerController.localInstance;
        AddStat(Stats.TotalKills, player.kills);
        // Truncated to whole seconds.
        AddStat(Stats.TimePlayedInSeconds, (int)PhotonGameController.instance.secondsSinceGameStarted);
        AddStat(Stats.Deaths, player.deaths);

        // update if the number of completed games has increased
        if (a_gameCompleted)
        {
            AddStat(Stats.TotalGames, 1);

            // The scan stops at the first bot; the with-AI 5v5 counter only rises in team modes,
            // while the with-AI win and loss counters below use the same flag.
            bool have5v5BotInGame = false;
            for (int i = 0; i < Controller.instances.Count; i++)
            {
                if (Controller.instances[i].isBot)
                {
                    have5v5BotInGame = true;
                    if (GameModeManager.instance.teamsEnabled)
                    {
                        AddStat(Stats.Game5v5HaveAI, 1);
                    }
                    break;
                }
            }
            switch (GameModeManager.instance.gameMode)
            {
                case GameModeManager.GameMode.FREE_FOR_ALL:
                    AddStat(Stats.GamesFFACompleted, 1);
                    break;
                case GameModeManager.GameMode.TEAM_5V5:
                    AddStat(Stats.Games5v5Completed, 1);
                    // A tie counts as a 5v5 win for these stats, while the win reward further down
                    // needs a strict lead.
                    if (HUDScoreboard.instance.ownTeamsScore >= HUDScoreboard.instance.otherTeamsScore)
                    {
                        AddStat(Stats.Game5v5Win, 1);

                        if (have5v5BotInGame)
                        {
                            AddStat(Stats.Game5v5HaveAIWin, 1);
                        }
                    }
                    else
                    {
                        AddStat(Stats.Game5v5Lose, 1);

                        if (have5v5BotInGame)
                        {
                            AddStat(Stats.Game5v5HaveAILost, 1);
                        }
                    }
                    break;
            }
            int no_FFA = GetStat(Stats.GamesFFACompleted);
            int no_5v5 = GetStat(Stats.Games5v5Completed);
            int every_N = Variables.GetInt("GamesForNGamesAnalytics");
            // The total-games event fires on every completed game once TotalGames exceeds the
            // variable by 2 or more; with 10, from the 12th game on.
            if (GetStat(Stats.TotalGames) - 1 > every_N)
            {
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.completedNTotal,
                    new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesComplete5v5, no_5v5),
                    new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesCompleteFFA, no_FFA));
            }
            switch (GameModeManager.instance.gameMode)
            {
                case GameModeManager.GameMode.FREE_FOR_ALL:
                    // The per-mode events fire once, on the game that brings that mode's count
                    // exactly to the variable.
                    if (no_FFA == every_N)
                    {
                        PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.completedNFFA,
                            new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesComplete5v5, no_5v5),
                            new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesCompleteFFA, no_FFA));
                    }
                    break;
                case GameModeManager.GameMode.TEAM_5V5:
                    if (no_5v5 == every_N)
                    {
                        PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.completedN5v5,
                            new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesComplete5v5, no_5v5),
                            new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesCompleteFFA, no_FFA));
                    }
                    break;
            }
        }

        // update if the personal record for leading the scoreboard has been beaten
        if (player.timeInScoreboard > GetStat(Stats.BestLeadInSeconds))
        {
            // The comparison uses the unrounded time, the stored record is truncated to whole
            // seconds.
            SetStat(Stats.BestLeadInSeconds, (int)player.timeInScoreboard);
        }

        // update matchmaking elo
        if (a_gameCompleted)
        {
            AdjustEloRating();
        }

        // sync to playfab
        MedalsManager.instance.SyncToPlayfab();
        if (a_gameCompleted)
        {
            switch (GameModeManager.instance.gameMode)
            {
                case GameModeManager.GameMode.TEAM_5V5:
                case GameModeManager.GameMode.TEAM_5V5_TUTORIAL:
                    player.profileXPGained += RewardsPerRoundStats.xpForFinishing5v5;
                    player.coinsGained += RewardsPerRoundStats.coinsForFinishing5v5;

                    if (HUDScoreboard.instance.ownTeamsScore > HUDScoreboard.instance.otherTeamsScore)
                    {
                        player.profileXPGained += RewardsPerRoundStats.xpForWinning5v5;
                        player.coinsGained += RewardsPerRoundStats.coinsForWinning5v5;
                    }

                    break;
                case GameModeManager.GameMode.FREE_FOR_ALL:
                    player.profileXPGained += RewardsPerRoundStats.xpForFinishingFFA;
                    player.coinsGained += RewardsPerRoundStats.coinsForFinishingFFA;

                    // for Free-for-all can do a separate xpForRank,
                    List<Controller> allControllers = Controller.instances;
                    // Sorts the shared Controller.instances list in place, so its order stays
                    // changed after this call; the player's index is the rank used for both reward
                    // arrays.
                    allControllers.Sort(HUDScoreboard.ScoreComparison);
                    int rank = allControllers.IndexOf(player);
                    player.profileXPGained += RewardsPerRoundStats.xpForFFAPositions[rank];
                    player.coinsGained += RewardsPerRoundStats.coinsForFFAPositions[rank];

                    break;
            }

            // for each medal,
            foreach (var item in MedalsManager.instance.medalsObtainedThisGame)
            {
                // Each medal earned this game adds its XP reward times the number of times it was
                // earned.
                player.profileXPGained += MedalTypesStats.statsById[item.Key].XPReward * item.Value;
            }

            // XP goes through AddLevelProgress, so one match can trigger several level-ups and
            // their rewards.
            AddLevelProgress(PlayerController.localInstance.profileXPGained);
            Inventory.currencies.Add(Inventory.CurrencyTypes.Coins, PlayerController.localInstance.coinsGained);
        }

        // Runs for uncompleted games too, so kills, deaths and time played are saved either way.
        SyncToPlayfab();
        AchievementManager.SyncToPlayfab();
    }

    /// <summary>
    /// Skipped offline. Uses the Elo expected score Ea = 1 / (1 + 10^((Rb - Ra) / 400)); in team
    /// modes Rb is the opposing team's average, in free-for-all each opponent is scored separately
    /// and the changes averaged. The change is scaled by a winrate multiplier and, for provisional
    /// players, a variable multiplier, rounded up, then clamped so the rating stays between 0 and
    /// int.MaxValue. Needs TotalGames of at least 1, which EndOfGameUpdate ensures.
    /// </summary>
    static void AdjustEloRating()
    {
        if (PhotonNetwork.offlineMode)
        {
            return;
        }

        // Falls back to the configured starting Elo when no rating is stored yet, and GetStat
        // stores that fallback.
        int startingElo = GetStat(Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));

        if (GameModeManager.instance.teamsEnabled)
        {
            // work out average elo of the other team
            int averageOtherTeamElo = 0;
            int noOfOpponents = 0;
            for (int i = 0; i < Controller.instances.Count; i++)
            {
                if (Controller.instances[i].team != PlayerController.localInstance.team)
                {
                    noOfOpponents++;
                    averageOtherTeamElo += Controller.instances[i].eloRating;
                }
            }
            if (noOfOpponents == 0)
            {
                return;
            }
            // Integer division truncates the average, e.g. 1001 and 1002 average to 1001.
            averageOtherTeamElo /= noOfOpponents;

            // calculate expected score
            float Qa = Mathf.Pow(10f, startingElo / 400f);
            float Qb = Mathf.Pow(10f, averageOtherTeamElo / 400f);
            // Example: own 1200 against 1000 gives Qa = 1000, Qb about 316, Ea about 0.76; a win
            // gives 32 × 0.24 = 7.68, rounded up to 8, a loss 32 × -0.76 = -24.32, rounded up to
            // -24.
            float Ea = Qa / (Qa + Qb);

            // calculate actual score
            float Sa;
            if (HUDScoreboard.instance.ownTeamsScore == HUDScoreboard.instance.otherTeamsScore)
            {
                Sa = 0.5f;
            }
            else if (HUDScoreboard.instance.ownTeamsScore > HUDScoreboard.instance.otherTeamsScore)
            {
                Sa = 1f;
            }
            else
            {
                Sa = 0f;
            }

            // calculate a multiplier based on match winrate
            float winrateFraction = (100f * (GetStat(Stats.GamesFFAPositiveElo) + GetStat(Stats.Game5v5Win)) / (float)GetStat(Stats.TotalGames) );
            // The winrate is the percentage of 5v5 wins plus free-for-all games with a positive
            // Elo change out of all games, this one included.
            float E_term = ELO_K_FACTOR * (Sa - Ea);
            float eloMultiplier;
            // The winrate multiplier applies only when it points the same way as the change: a
            // gain with a winrate of 50% or more, or a loss with less than 50%; otherwise the
            // change stays at 1x.
            if ((winrateFraction >= 50f) == (E_term > 0))
            {
                eloMultiplier = WinrateEloMultiplierStats.GetEloMultiplier(winrateFraction);
            }
            else {
                eloMultiplier = 1f;
            }

            // adjust multiplier if the player is still on provisional games
            if (GetStat(Stats.TotalGames) - 1 < Variables.GetInt(StaticStrings.DefaultVariablesKeys.noOfProvisionalGames))
            {
                // TotalGames already includes this match, hence the - 1; with 10 provisional
                // games, the first 10 completed games get the extra multiplier.
                eloMultiplier *= Variables.GetFloat(StaticStrings.DefaultVariablesKeys.provisionalEloMultiplier);
            }

            // work out change in elo. After some testing, seems like you should round this up, otherwise convergence is too slow
            int changeInElo = Mathf.CeilToInt(E_term * eloMultiplier);

            // this shouldn't be needed because rounding up counteracts this, but just in case
            if (changeInElo < -startingElo)
            {
                // Keeps the rating from dropping below zero; with a rating of 10 a change of -24
                // becomes -10.
                changeInElo = -startingElo;
            }

            // prevent integer overflow
            if (((long)startingElo + (long)changeInElo) > int.MaxValue)
            {
                // Caps the result at int.MaxValue instead of letting the sum wrap to a negative
                // number.
                changeInElo = int.MaxValue - startingElo;
            }

            // update elo
            AddStat(Stats.Elo, changeInElo);
        }
        else
        {
            // calculate expected score and the actual score for every other player
            int totalEloChange = 0;
            int noOfOpponents = 0;
            for (int i = 0; i < Controller.instances.Count; i++)
            {
                if (Controller.instances[i] == PlayerController.localInstance)
                {
                    continue;
                }

                // Every other controller, bots included, is a separate pairwise match decided by
                // score, with a tie counting as half a win.
                int opponentElo = Controller.instances[i].eloRating;

                // calculate expected score
                float Qa = Mathf.Pow(10f, startingElo / 400f);
                float Qb = Mathf.Pow(10f, opponentElo / 400f);
                float Ea = Qa / (Qa + Qb);

                // calculate actual score
                float Sa;
                if (PlayerController.localInstance.score == Controller.instances[i].score)
                {
                    Sa = 0.5f;
                }
                else if (PlayerController.localInstance.score > Controller.instances[i].score)
                {
                    Sa = 1f;
                }
                else
                {
                    Sa = 0f;
                }

                noOfOpponents++;
                // Each pairwise change is rounded up on its own; e.g. 7.68, -24.32 and 3.1 become
                // 8, -24 and 4, totalling -12.
                int changeInElo = Mathf.CeilToInt(ELO_K_FACTOR * (Sa - Ea));
                totalEloChange += changeInElo;
            }

            if (noOfOpponents != 0)
            {
                // The average stays fractional; -12 over 3 opponents gives -4 before the
                // multiplier is applied and the result rounded up again.
                float averageEloChange = (float)totalEloChange / (float)noOfOpponents;

                // count games with a positive elo change and calculate a multiplier based on match winrate
                if (averageEloChange > 0)
                {
                    // Counted before the winrate is computed, so this game already counts toward
                    // it.
                    AddStat(Stats.GamesFFAPositiveElo, 1);
                }
                float winrateFraction = (100f * (GetStat(Stats.GamesFFAPositiveElo) + GetStat(Stats.Game5v5Win)) / (float)GetStat(Stats.TotalGames));
                float eloMultiplier;
                if ((winrateFraction >= 50f) == (averageEloChange > 0))
                {
                    eloMultiplier = WinrateEloMultiplierStats.GetEloMultiplier(winrateFraction);
                }
                else
                {
                    eloMultiplier = 1f;
                }

                // adjust multiplier if the player is still on provisional games
                if (GetStat(Stats.TotalGames) - 1 < Variables.GetInt(StaticStrings.DefaultVariablesKeys.noOfProvisionalGames))
                {
                    eloMultiplier *= Variables.GetFloat(StaticStrings.DefaultVariablesKeys.provisionalEloMultiplier);
                }
                averageEloChange *= eloMultiplier;

                // work out change in elo. After some testing, seems like you should round this up, otherwise convergence is too slow
                int changeInElo = Mathf.CeilToInt(averageEloChange);

                // this shouldn't be needed because rounding up counteracts this, but just in case
                if (changeInElo < -startingElo)
                {
                    changeInElo = -startingElo;
                }

                // prevent integer overflow
                if (((long)startingElo + (long)changeInElo) > int.MaxValue)
                {
                    changeInElo = int.MaxValue - startingElo;
                }

                // update elo
                AddStat(Stats.Elo, changeInElo);
            }
        }
    }

    /// <summary>
    /// Works out the level and in-level XP the player would have with a_xpToRemove less XP, without
    /// changing any stored stat. It peels off the current progress, drops a level and refills with
    /// OutOfGameXPStats.GetXPToLevel for that level until the remainder fits. Example: level 5 with
    /// 30 progress, removing 50, GetXPToLevel(4) returning 100: 50 &gt; 30 so level 4 with 20 left,
    /// then 100 - 20 gives 80 XP at level 4.
    /// </summary>
    public static void GetLevelAtLowerXPAmount(int a_xpToRemove, out int a_newXP, out int a_newLevel)
    {
        int progressInLevel = GetStat(Stats.SubLevelProgress);
        int level = GetStat(Stats.Level);
        while (a_xpToRemove > progressInLevel && level > 0)
        {
            // Once past the maximum level the level stays fixed and each pass subtracts the same
            // level's XP again.
            if (!levelHasPassedMax)
            {
                level--;
            }
            a_xpToRemove -= progressInLevel;
            progressInLevel = OutOfGameXPStats.GetXPToLevel(level);
        }
        a_newLevel = level;
        // Clamped at 0 when the loop stops at level 0 with XP still left to remove.
        a_newXP = Mathf.Max(0, progressInLevel - a_xpToRemove);
    }
}
