/*
 * Holds fixed text values used elsewhere as keys and labels, grouped into nested classes by
 * purpose: analytics event names and their parameter names, player-data keys, kill-chain message
 * fragments, catalog item tags, saved-preference keys and default-variable keys. None of the
 * classes has methods or instance state. Every value is a public static string field read through
 * its nested class name, such as StaticStrings.AnalyticEvents.getRune, so callers receive the
 * string value and never the field name.
 */
using UnityEngine;

public class StaticStrings
{
    public class AnalyticEvents
    {
        /// <summary>
        /// The ftue numbers are part of the event strings themselves, so editing them changes the
        /// text callers send, while renaming a field does not.
        /// </summary>
        public static string tutorialChestOpen = "ftue_9_chest_opened";
        public static string tutorialStart5v5 = "ftue_10_5v5_entered";
        public static string tutorialFinish5v5 = "ftue_11_5v5_complete";
        public static string upgradeAbility = "upgrade_ability";
        public static string upgradeSkill = "upgrade_skill";
        public static string unlockRuneSlot = "unlock_rune_slot";
        public static string getRune = "get_rune";
        public static string getEquipment = "get_equipment";
        public static string getAchievement = "get_achievement";
        public static string reachedLevel = "reached_level";

        public static string purchasedIAP = "purchased_IAP";
        public static string purchasedPowerGel = "purchased_power_gel";
        public static string purchasedCoins = "purchased_coins";
        public static string purchasedChest = "purchased_chest";

        public static string played5v5 = "played_5v5";
        public static string playedFFA = "played_FFA";

        /// <summary>
        /// firstTimePlayed5v5AndFFA is a separate third value, not a join of the two strings above
        /// it.
        /// </summary>
        public static string firstTimePlayed5v5 = "played_5v5_first_time";
        public static string firstTimePlayedFFA = "played_FFA_first_time";
        public static string firstTimePlayed5v5AndFFA = "played_5v5_and_FFA_first_time";

        public static string chestOpened = "opened_chest";

        public static string completedNTotal = "completed_N_total";
        public static string completedNFFA = "completed_N_FFA";
        public static string completedN5v5 = "completed_N_5v5";

        public static string quitFromWaitingForPlayers = "quit_from_waiting_for_players";
        public static string quitFrom5v5 = "quit_from_5v5";
        public static string quitFromFFA = "quit_from_FFA";

		/// <summary>
		/// These values say "guest" and "named", where the field names say Guest and Make; only the
		/// values reach callers.
		/// </summary>
		public static string loginWithGuestAccount = "login_guest";
		public static string loginWithMakeAccount = "login_named";
		public static string playWithGuestAccount = "play_guest";
		public static string playWithMakeAccount = "play_named";

        /// <summary>
        /// The value's casing ("Eachlogin") differs from the field name, and it must be kept
        /// character for character wherever existing data relies on it.
        /// </summary>
        public static string PlayTimeofEachLogin= "playtime_of_Eachlogin";

        /// <summary>
        /// These two values are PascalCase and equal their field names, unlike the snake_case
        /// events above.
        /// </summary>
        public static string FreeChest = "FreeChest";
        public static string LoginButtonClick = "LoginButtonClick";
    }

    public class AnalyticParameters
    {
        public static string chestType = "chest_type";
        public static string abilityType = "ability_type";
        public static string skillType = "skill_type";
        public static string upgradeAmount = "upgrade_amount";
        public static string itemId = "item_id";
        public static string achievementId = "achievement_id";
        public static string levelReached = "level_reached";
        public static string gamesPlayed5v5 = "games_played_5v5";
        public static string gamesPlayedFFA = "games_played_FFA";
        public static string gamesComplete5v5 = "games_complete_5v5";
        public static string gamesCompleteFFA = "games_complete_FFA";
        public static string runeSlotNumber = "rune_slot_number";
        public static string productId = "product_id";
        public static string currencyAmount = "currency_amount";

        /// <summary>
        /// From here on the keys switch from snake_case to camel or Pascal case, matching their
        /// field names.
        /// </summary>
        public static string playTime = "playTime";

        public static string FreeChestResult = "FreeChestResult";

        public static string LoginType = "LoginType";
        public static string LoginTime = "LoginTime";
        public static string QuitTime = "QuitTime";
    }

    public class PlayerDataKeys
    {
        public static string achievements = "Achievements";
        public static string achievementProgress = "AchievementProgress";
        public static string medals = "Medals";
    }

    public class KillChainStarts
    {
        /// <summary>
        /// The trailing space on self and the spaces around others let each fragment be joined
        /// straight to a name or streak word, e.g. name + " IS " + word, with no separator added.
        /// </summary>
        public static string self = "YOU ARE ";
        public static string others = " IS ";
    }

    public class CatalogItemTags
    {
        /// <summary>
        /// equipment and color are listed apart from the four slot tags below: face, hat, tail and
        /// weapon.
        /// </summary>
        public static string equipment = "equipment";
        public static string color = "color";

        public static string face = "face";
        public static string hat = "hat";
        public static string tail = "tail";
        public static string weapon = "weapon";
    }

    public class PlayfabPrefsKeys
    {
        /// <summary>
        /// There is one key for each of the five choices. colourChoice uses a different spelling
        /// from the catalog tag "color", so the two strings do not match.
        /// </summary>
        public static string colourChoice = "colourChoice";
        public static string weaponChoice = "weaponChoice";
        public static string hatChoice = "hatChoice";
        public static string faceChoice = "faceChoice";
        public static string tailChoice = "tailChoice";

        public static string hasResetElo = "hasResetElo";
    }

    public class DefaultVariablesKeys
    {
        /// <summary>
        /// These values are PascalCase: each repeats its field name with the first letter
        /// capitalised.
        /// </summary>
        public static string minGameSearchTime = "MinGameSearchTime";
        public static string startingElo = "StartingElo";
        public static string provisionalEloMultiplier = "ProvisionalEloMultiplier";
        public static string noOfProvisionalGames = "NoOfProvisionalGames";
    }
}
