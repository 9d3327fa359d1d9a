/*
 * Signs the player in to PlayFab, then starts six loads at once and, when all have answered, feeds
 * the title tables and player data to the game's static systems in a fixed order before loading
 * the Menu scene. The sign-in path (guest id or username and password) is remembered in
 * PlayerPrefs, so Initialise repeats it on the next start. After start-up the same instance serves
 * shop, chest, selling, friend, statistics and analytics requests, each taking callbacks. Several
 * of these also update the local inventory cache from the server's answer. Local currency
 * increases reach the server through an Inventory event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

/// <summary>
/// The game's only gateway to PlayFab. Signs in, loads the title data, catalogue, inventory, player
/// data and statistics, hands them to the systems that read them, then opens the menu. Kept across
/// scenes; the newest copy wins, so a reloaded splash scene signs in afresh.
/// </summary>
public class PlayfabManager : MonoBehaviour
{
    /// <summary>
    /// Stored as an int in PlayerPrefs under loginTypeKey, so the member order (ANONYMOUS 0,
    /// RECOVERABLE 1) must not change.
    /// </summary>
    public enum PlayfabLoginType
    {
        ANONYMOUS,
        RECOVERABLE
    }

    public static PlayfabManager instance;

    // Sign-in choice and credentials live in PlayerPrefs, so a logout (which deletes them all)
    // brings the account login panel back.
    private const string loginTypeKey = "LoginType";
    private const string customIdKey = "LoginCustomId";
    private const string usernameKey = "LoginUsername";
    private const string passwordKey = "LoginPassword";
    /// <summary>
    /// UseChest appends the ChestTypes name, so ChestTypes.Rare buys the container item
    /// CHESTBOX_Rare.
    /// </summary>
    private const string chestIdPrefix = "CHESTBOX_";
    /// <summary>
    /// OnChestUnlocked appends the capitalised rarity, so an item of class rare maps to the
    /// catalogue item Coin_DuplicateRare.
    /// </summary>
    private const string duplicateCoinsIdPrefix = "Coin_Duplicate";
    /// <summary>
    /// Must equal the number of requests OnLoggedIn starts; each answer counts down once, and
    /// StartSystems runs at zero.
    /// </summary>
    private const int loadsAtStartup = 6;

    public PlayfabLoginType loginType;
    /// <summary>0 to 1 while signing in and loading; 1 once the menu is being opened.</summary>
    public float loadPercent;

    public string UserID { get; private set; }
    public string UserDisplayName { get; private set; }
    public string UserAvatar { get; private set; }
    public bool isSetNickName { get; private set; }

    /// <summary>Every title-data key; GetCorrectVersionData picks the one for this build.</summary>
    public Dictionary<string, string> storedTitleData_Hide = new Dictionary<string, string>();
    public bool isUpdatingTitleData { get; private set; }

    public List<CatalogItem> storedCatalogueData = new List<CatalogItem>();
    /// <summary>
    /// Rebuilt from storedCatalogueData on load; if an ItemId repeats, the last entry is kept.
    /// </summary>
    public Dictionary<string, CatalogItem> catalogueDataByItemId = new Dictionary<string, CatalogItem>();
    public List<ItemInstance> storedInventoryData = new List<ItemInstance>();
    /// <summary>UTC time the free chest is next available; now or earlier when it is available.</summary>
    public DateTime nextFreeChestTime;

    /// <summary>
    /// Null until GetUserData answers; until then GetPlayerData returns null for every key.
    /// </summary>
    private Dictionary<string, UserDataRecord> storedUserData;
    private List<StatisticValue> storedStatistics;
    // Bought items wait here until the buyer adds them with AddInventoryItem.
    private List<ItemInstance> purchasedItems = new List<ItemInstance>();
    /// <summary>
    /// Loads still outstanding. OnStartupError sets it to zero, so answers that arrive after a
    /// failure are ignored.
    /// </summary>
    private int pendingLoads;
    private DateTime loginTime;

    void Awake()
    {
        // A scene reload brings a new copy. Destroying the old copy's object runs its OnDestroy,
        // which unhooks that copy's currency handler.
        if (instance != null && instance != this)
        {
            Destroy(instance.gameObject);
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The instance is kept until the next copy wakes: after a logout the menu's teardown still
    /// saves through it (unsigned, so the request fails).
    /// </summary>
    void OnDestroy()
    {
        // Removing a handler that was never added does nothing, so this is harmless when no
        // inventory was loaded.
        Inventory.currencies.amountIncreasedEvent -= OnCurrencyIncreased;
    }

    void OnApplicationQuit()
    {
        // UserID is set only once sign-in succeeds, so quitting at the login panel logs nothing.
        // Times use the round-trip format "o", and play time is truncated to whole seconds.
        if (UserID != null)
        {
            DateTime quitTime = DateTime.UtcNow;
            LogEvent(StaticStrings.AnalyticEvents.PlayTimeofEachLogin,
                new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.LoginType, loginType.ToString()),
                new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.LoginTime, loginTime.ToString("o")),
                new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.QuitTime, quitTime.ToString("o")),
                new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.playTime, (int)(quitTime - loginTime).TotalSeconds));
        }
    }

    /// <summary>
    /// Maps each currency to its two-letter PlayFab virtual currency code. A currency without a
    /// case throws, so SetInventory fails for any value added to CurrencyTypes without a code here.
    /// </summary>
    public static string CurrencyTypeToString(Inventory.CurrencyTypes a_currency)
    {
        switch (a_currency)
        {
            case Inventory.CurrencyTypes.Gems:              return "GE";
            case Inventory.CurrencyTypes.PowerBlobs:        return "PO";
            case Inventory.CurrencyTypes.Coins:             return "CO";
            case Inventory.CurrencyTypes.CommonChests:      return "CC";
            case Inventory.CurrencyTypes.RareChests:        return "RC";
            case Inventory.CurrencyTypes.EpicChests:        return "EC";
            case Inventory.CurrencyTypes.LegendaryChests:   return "LC";
            case Inventory.CurrencyTypes.FreeChests:        return "FC";
        }
        throw new UnityException("Unhandled currency type " + a_currency);
    }

    /// <summary>
    /// The four paid chest types map to their own currency; any other value, Free included, falls
    /// through to FreeChests.
    /// </summary>
    static Inventory.CurrencyTypes ChestCurrency(ChestTypes a_chestType)
    {
        switch (a_chestType)
        {
            case ChestTypes.Common:      return Inventory.CurrencyTypes.CommonChests;
            case ChestTypes.Rare:        return Inventory.CurrencyTypes.RareChests;
            case ChestTypes.Epic:        return Inventory.CurrencyTypes.EpicChests;
            case ChestTypes.Legendary:   return Inventory.CurrencyTypes.LegendaryChests;
        }
        return Inventory.CurrencyTypes.FreeChests;
    }

    #region Login

    /// <summary>
    /// Signs in the way this device did last time; on a first start (or after a logout) the account
    /// login panel asks for guest or named play.
    /// </summary>
    public void Initialise()
    {
        loadPercent = 0f;
        // The -1 default means no successful sign-in was stored, which takes the default branch.
        switch (PlayerPrefs.GetInt(loginTypeKey, -1))
        {
            case (int)PlayfabLoginType.ANONYMOUS:
                LoginAnonymous();
                break;
            case (int)PlayfabLoginType.RECOVERABLE:
                // Stored credentials are passed with a_createAccount false, so this path signs in
                // and never registers.
                LoginRecoverable(PlayerPrefs.GetString(usernameKey), PlayerPrefs.GetString(passwordKey), false);
                break;
            default:
                AccountLoginPopup.instance.Show();
                break;
        }
    }

    /// <summary>A guest account tied to an id made once on this device.</summary>
    public void LoginAnonymous()
    {
        string customId = PlayerPrefs.GetString(customIdKey, string.Empty);
        // The id is made once and kept. "N" gives 32 hex digits without hyphens, and CreateAccount
        // true lets the first call create the guest account.
        if (string.IsNullOrEmpty(customId))
        {
            customId = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(customIdKey, customId);
        }
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = customId, CreateAccount = true },
            a_result => OnLoggedIn(a_result.PlayFabId, PlayfabLoginType.ANONYMOUS), OnStartupError);
    }

    /// <summary>A named account, recoverable on any device with its username and password.</summary>
    public void LoginRecoverable(string a_username, string a_password, bool a_createAccount)
    {
        // Sign-in failures go back to the login panel instead of OnStartupError, so the player can
        // correct the name or password rather than see a retry popup.
        Action<PlayFabError> failed = a_error =>
        {
            Debug.LogWarning("PlayFab sign-in failed: " + a_error.GenerateErrorReport());
            AccountLoginPopup.instance.LoginFailed(a_error);
        };
        // Credentials are saved only after the server accepts them, so a failed attempt leaves the
        // stored ones as they were.
        Action<string> succeeded = a_playFabId =>
        {
            PlayerPrefs.SetString(usernameKey, a_username);
            PlayerPrefs.SetString(passwordKey, a_password);
            OnLoggedIn(a_playFabId, PlayfabLoginType.RECOVERABLE);
        };
        if (a_createAccount)
        {
            PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Username = a_username, Password = a_password },
                a_result => succeeded(a_result.PlayFabId), failed);
        }
        else
        {
            PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest { Username = a_username, Password = a_password },
                a_result => succeeded(a_result.PlayFabId), failed);
        }
    }

    void OnLoggedIn(string a_playFabId, PlayfabLoginType a_loginType)
    {
        UserID = a_playFabId;
        loginType = a_loginType;
        loginTime = DateTime.UtcNow;
        // Saved at once, so a crash before quitting still lets Initialise repeat this sign-in
        // path.
        PlayerPrefs.SetInt(loginTypeKey, (int)a_loginType);
        PlayerPrefs.Save();
        AccountLoginPopup.instance.Hide();
        LogEvent(a_loginType == PlayfabLoginType.ANONYMOUS ? StaticStrings.AnalyticEvents.loginWithGuestAccount : StaticStrings.AnalyticEvents.loginWithMakeAccount);
        // From here each of the six answers adds 0.1 in OnStartupDataLoaded: 0.2 after the first
        // and 0.7 after the sixth, before StartSystems sets 1.
        loadPercent = 0.1f;

        // All six requests run at once and may answer in any order. Each success calls
        // OnStartupDataLoaded, and any failure calls OnStartupError.
        pendingLoads = loadsAtStartup;
        PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest(), a_result =>
        {
            UserDisplayName = a_result.PlayerProfile.DisplayName;
            UserAvatar = a_result.PlayerProfile.AvatarUrl;
            // True only when the profile already holds a non-empty display name.
            isSetNickName = !string.IsNullOrEmpty(UserDisplayName);
            OnStartupDataLoaded();
        }, OnStartupError);
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), a_result =>
        {
            storedTitleData_Hide = a_result.Data;
            OnStartupDataLoaded();
        }, OnStartupError);
        PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(), a_result =>
        {
            storedCatalogueData = a_result.Catalog;
            catalogueDataByItemId = new Dictionary<string, CatalogItem>();
            for (int i = 0; i < storedCatalogueData.Count; i++)
            {
                catalogueDataByItemId[storedCatalogueData[i].ItemId] = storedCatalogueData[i];
            }
            OnStartupDataLoaded();
        }, OnStartupError);
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), a_result =>
        {
            // SetInventory also sets every currency amount and the free chest time.
            SetInventory(a_result);
            OnStartupDataLoaded();
        }, OnStartupError);
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), a_result =>
        {
            storedUserData = a_result.Data;
            OnStartupDataLoaded();
        }, OnStartupError);
        PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(), a_result =>
        {
            storedStatistics = a_result.Statistics;
            OnStartupDataLoaded();
        }, OnStartupError);
    }

    void OnStartupDataLoaded()
    {
        // Guards against answers that arrive after OnStartupError zeroed the count.
        if (pendingLoads <= 0)
        {
            return;
        }
        pendingLoads--;
        loadPercent = 0.1f + 0.1f * (loadsAtStartup - pendingLoads);
        if (pendingLoads == 0)
        {
            StartSystems();
        }
    }

    /// <summary>Each table is read before the systems that use it.</summary>
    void StartSystems()
    {
        ReadTitleTables();
        // Player data keys PrefsInt and PrefsString are handed over as null when the player has
        // never saved them.
        PlayfabPrefs.SetStatesFromPlayfab(GetPlayerData("PrefsInt"), GetPlayerData("PrefsString"));
        // The "new" marks are kept in those prefs; Global read them before the sign-in.
        NotiIcon.DeserializeItemsNotYetSelected();
        // Achievement states get an empty string in place of null, while progress is passed as it
        // is, which is null when missing.
        AchievementManager.SetAchievementStatesFromPlayfab(GetPlayerData(StaticStrings.PlayerDataKeys.achievements) ?? string.Empty,
                                                           GetPlayerData(StaticStrings.PlayerDataKeys.achievementProgress));
        PlayerProfile.SetStatsFromPlayfab(storedStatistics);
        PlayerProfile.SetMaxSubLevelProgressFromPlayfab();
        RuneManager.SetCurrentRunesBasedOnPlayfabData();
        Global.instance.InitAllSystems();
        MetaAbilitiesStats.ReadFromPlayFab();
        MetaSkillsStats.ReadFromPlayFab();
        // Without a ChatManager in the scene, the chat connection is skipped.
        if (ChatManager.Instance != null)
        {
            ChatManager.Instance.ConnectToChatServer();
        }
        RefreshFriendList();
        // Copied into PlayerPrefs under "name"; a player with no display name gets an empty
        // string.
        PlayerPrefs.SetString("name", UserDisplayName ?? string.Empty);
        loadPercent = 1f;
        // The scene change comes last, after every system above has its data.
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Each reader gets the versioned table for this build if one exists, or an empty string when
    /// neither key exists. UpdateTitleDataIfNecessary also calls this, so every reader is run again
    /// when the data changes.
    /// </summary>
    void ReadTitleTables()
    {
        AbilityUnlockLevelsStats.ReadFromString(GetCorrectVersionData("AbilityUnlockLevelsStats"));
        AchievementStats.ReadFromString(GetCorrectVersionData("AchievementStats"));
        BotControllerStats.ReadFromString(GetCorrectVersionData(BotControllerStats.TITLE_DATA_KEY));
        ChestRewardCard.ReadCardTransformsFromString(GetCorrectVersionData("ChestRewardCard"));
        CounterAbilityStats.ReadStatsFromString(GetCorrectVersionData("CounterAbilityStats"));
        DashAbilityStats.ReadStatsFromString(GetCorrectVersionData("DashAbilityStats"));
        FireballAbilityStats.ReadStatsFromString(GetCorrectVersionData("FireballAbilityStats"));
        HealAbilityStats.ReadStatsFromString(GetCorrectVersionData("HealAbilityStats"));
        HookAbilityStats.ReadStatsFromString(GetCorrectVersionData("HookAbilityStats"));
        ShieldAbilityStats.ReadStatsFromString(GetCorrectVersionData("ShieldAbilityStats"));
        SlamAbilityStats.ReadStatsFromString(GetCorrectVersionData("SlamAbilityStats"));
        DescriptionTextStats.ReadAbilitiesFromString(GetCorrectVersionData("AbilityDescriptions"));
        DescriptionTextStats.ReadSkillsFromString(GetCorrectVersionData("SkillDescriptions"));
        ItemsNotInChestsStats.ReadFromString(GetCorrectVersionData("ItemsNotInChestsStats"));
        KillChainPopupsStats.ReadFromString(GetCorrectVersionData("KillChainPopupsStats"));
        MedalTypesStats.ReadFromString(GetCorrectVersionData("MedalTypesStats"));
        OutOfGameXPStats.ReadFromString(GetCorrectVersionData("OutOfGameXPStats"));
        PickupStats.ReadFromString(GetCorrectVersionData("PickupStats"));
        RewardsPerRoundStats.ReadFromString(GetCorrectVersionData("RewardsPerRoundStats"));
        // Rune rows are matched to the catalogue, which is loaded by now.
        RuneManager.ReadFromString(GetCorrectVersionData("RuneManager"));
        SkillTooltipTextStats.ReadFromString(GetCorrectVersionData("SkillTooltipTextStats"));
        StringVariables.ReadFromString(GetCorrectVersionData("StringVariables"));
        Variables.ReadFromString(GetCorrectVersionData("Variables"));
        VersionCheckInfo.ReadFromString(GetCorrectVersionData("VersionCheckInfo"));
        WinrateEloMultiplierStats.ReadFromString(GetCorrectVersionData("WinrateEloMultiplierStats"));
        LevelIconsStats.ReadLevelIconStatsFromString(GetCorrectVersionData("LevelIconsStats"));
        PlayerStats.ReadTitleData();
    }

    void OnStartupError(PlayFabError a_error)
    {
        Debug.LogError("PlayFab start-up failed: " + a_error.GenerateErrorReport());
        // Zeroing the count makes OnStartupDataLoaded ignore answers still in flight, so
        // StartSystems does not run on partial data.
        pendingLoads = 0;
        // The retry button calls Initialise, which repeats the stored sign-in. Without a splash
        // popup, the error is only logged.
        if (SplashScreen.instance != null && SplashScreen.instance.popupUI != null)
        {
            SplashScreen.instance.popupUI.PopupOrQueue(new PopupMessageBase.PopupInfo("CONNECTION FAILED", null,
                "COULD NOT REACH THE GAME SERVER.", "RETRY", PopupWindowContainer.PopupIDs.SingleOption, Initialise));
        }
    }

    /// <summary>
    /// Used for requests made after start-up. The failure is logged, and the caller's own callback,
    /// if any, decides what the player sees.
    /// </summary>
    void OnRequestError(PlayFabError a_error)
    {
        Debug.LogWarning("PlayFab request failed: " + a_error.GenerateErrorReport());
    }

    /// <summary>Error 1 = length (3 to 13 characters), 2 = taken by another player.</summary>
    public void AttemptSetNickname(string a_name, Action<string, bool, bool, int> a_onComplete)
    {
        // Length is counted in C# chars. "ab" and a 14-character name both report error 1 without
        // contacting the server.
        if (a_name.Length < 3 || a_name.Length > 13)
        {
            a_onComplete(a_name, false, false, 1);
            return;
        }
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = a_name }, a_result =>
        {
            // The name the server returns is used, not a_name. When Menu.instance exists it takes
            // the update; otherwise only PlayerPrefs changes.
            UserDisplayName = a_result.DisplayName;
            isSetNickName = true;
            if (Menu.instance != null)
            {
                Menu.instance.OnUpdateName(UserDisplayName);
            }
            else
            {
                PlayerPrefs.SetString("name", UserDisplayName);
            }
            // The third callback argument is false on every path here.
            a_onComplete(UserDisplayName, true, false, 0);
        }, a_error =>
        {
            OnRequestError(a_error);
            // Any failure other than a taken name is reported as error 1.
            a_onComplete(a_name, false, false, a_error.Error == PlayFabErrorCode.NameNotAvailable ? 2 : 1);
        });
    }

    #endregion

    #region Title data

    /// <summary>The key for this build ("Table_1.0.1") wins over the plain table key.</summary>
    public string GetCorrectVersionData(string a_table)
    {
        string data;
        // For table Variables with CurrentBundleVersion.Version 1.0.1, this tries Variables_1.0.1
        // first and then Variables.
        if (storedTitleData_Hide.TryGetValue(a_table + "_" + CurrentBundleVersion.Version, out data) || storedTitleData_Hide.TryGetValue(a_table, out data))
        {
            return data;
        }
        Debug.LogError("No title data for " + a_table);
        return string.Empty;
    }

    /// <summary>Fetches the title data again and re-reads the tables only when it has changed.</summary>
    public void UpdateTitleDataIfNecessary()
    {
        // The flag stops overlapping fetches; both callbacks clear it.
        if (isUpdatingTitleData)
        {
            return;
        }
        isUpdatingTitleData = true;
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), a_result =>
        {
            // Different counts mean a change. With equal counts, the data is identical only if
            // every new key exists in the old data with the same value, so this comparison is
            // complete.
            bool changed = a_result.Data.Count != storedTitleData_Hide.Count;
            foreach (KeyValuePair<string, string> entry in a_result.Data)
            {
                string old;
                changed |= !storedTitleData_Hide.TryGetValue(entry.Key, out old) || old != entry.Value;
            }
            if (changed)
            {
                // Runes are reset after the re-read because RuneManager's table may have changed.
                storedTitleData_Hide = a_result.Data;
                ReadTitleTables();
                RuneManager.SetCurrentRunesBasedOnPlayfabData();
            }
            isUpdatingTitleData = false;
        }, a_error =>
        {
            OnRequestError(a_error);
            isUpdatingTitleData = false;
        });
    }

    #endregion

    #region Catalogue and inventory

    public CatalogItem GetCatalogItem(string a_itemId)
    {
        CatalogItem item;
        // Returns null for an id that is not in the catalogue.
        catalogueDataByItemId.TryGetValue(a_itemId, out item);
        return item;
    }

    public ItemInstance GetInventoryItem(string a_itemId)
    {
        // Returns the first instance with that id, or null if there is none.
        return storedInventoryData.Find(a_item => a_item.ItemId == a_itemId);
    }

    /// <summary>Different owned items whose id starts with the prefix.</summary>
    public int GetTotalMatchingInventoryItems(string a_idPrefix)
    {
        // The set counts each id once: three instances of one item and one instance of another
        // give 2.
        HashSet<string> ids = new HashSet<string>();
        for (int i = 0; i < storedInventoryData.Count; i++)
        {
            if (storedInventoryData[i].ItemId.StartsWith(a_idPrefix))
            {
                ids.Add(storedInventoryData[i].ItemId);
            }
        }
        return ids.Count;
    }

    /// <summary>Records a bought item as owned once the buyer has shown the purchase.</summary>
    public void AddInventoryItem(CatalogItem a_item)
    {
        // Only the first matching bought instance is taken, so buying the same item twice needs
        // two calls. With none waiting, a local instance is built from the catalogue entry,
        // without a server instance id.
        ItemInstance item = purchasedItems.Find(a_bought => a_bought.ItemId == a_item.ItemId);
        if (item != null)
        {
            purchasedItems.Remove(item);
        }
        else
        {
            item = new ItemInstance { ItemId = a_item.ItemId, ItemClass = a_item.ItemClass, DisplayName = a_item.DisplayName };
        }
        storedInventoryData.Add(item);
    }

    void SetInventory(GetUserInventoryResult a_result)
    {
        storedInventoryData = a_result.Inventory;
        foreach (Inventory.CurrencyTypes currency in Enum.GetValues(typeof(Inventory.CurrencyTypes)))
        {
            // A currency the server does not return is set to 0, because TryGetValue leaves amount
            // at its default.
            int amount;
            a_result.VirtualCurrency.TryGetValue(CurrencyTypeToString(currency), out amount);
            Inventory.currencies.Set(currency, amount);
        }
        nextFreeChestTime = GetNextFreeChestTime(a_result);
        // Amounts the game grants by itself (rewards, bought gems) are sent on to the server.
        Inventory.currencies.amountIncreasedEvent -= OnCurrencyIncreased;
        // Removing before adding keeps a single subscription, however often the inventory is set.
        Inventory.currencies.amountIncreasedEvent += OnCurrencyIncreased;
    }

    DateTime GetNextFreeChestTime(GetUserInventoryResult a_result)
    {
        string freeChests = CurrencyTypeToString(Inventory.CurrencyTypes.FreeChests);
        int available;
        VirtualCurrencyRechargeTime recharge;
        a_result.VirtualCurrency.TryGetValue(freeChests, out available);
        // If free chests are still available, the result is now. With none left, the server's
        // recharge time is used when it reports one, and otherwise now as well.
        if (available < 1 && a_result.VirtualCurrencyRechargeTimes != null && a_result.VirtualCurrencyRechargeTimes.TryGetValue(freeChests, out recharge))
        {
            return recharge.RechargeTime;
        }
        return DateTime.UtcNow;
    }

    void OnCurrencyIncreased(Inventory.CurrencyTypes a_currency, int a_amount)
    {
        // Decreases and zero are not sent. The request's success needs no handling.
        if (a_amount > 0)
        {
            PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = CurrencyTypeToString(a_currency), Amount = a_amount },
                null, OnRequestError);
        }
    }

    /// <summary>The server checks the price and the balance; the caller takes the cost off locally on success.</summary>
    public void PurchaseItem(Inventory.CurrencyTypes a_currency, int a_cost, string a_itemId, Action a_onSuccess, Action<PlayFabError> a_onFail)
    {
        PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = a_itemId, VirtualCurrency = CurrencyTypeToString(a_currency), Price = a_cost }, a_result =>
        {
            // Items missing from the catalogue and bundles are not queued for AddInventoryItem.
            // a_onSuccess runs after the queue is filled.
            for (int i = 0; i < a_result.Items.Count; i++)
            {
                CatalogItem item = GetCatalogItem(a_result.Items[i].ItemId);
                if (item != null && item.Bundle == null)
                {
                    purchasedItems.Add(a_result.Items[i]);
                }
            }
            a_onSuccess();
        }, a_error =>
        {
            OnRequestError(a_error);
            a_onFail(a_error);
        });
    }

    public void SellInventoryItem(Inventory.CurrencyTypes a_currency, int a_price, string a_itemInstanceId, Action a_onSuccess, Action a_onFail)
    {
        Action<PlayFabError> failed = a_error =>
        {
            OnRequestError(a_error);
            a_onFail();
        };
        // Two steps: consume the instance, then grant the price. The local copy is removed as soon
        // as consumption succeeds, before the grant, and both steps share the failure handler.
        PlayFabClientAPI.ConsumeItem(new ConsumeItemRequest { ItemInstanceId = a_itemInstanceId, ConsumeCount = 1 }, a_consumed =>
        {
            storedInventoryData.RemoveAll(a_item => a_item.ItemInstanceId == a_itemInstanceId);
            PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = CurrencyTypeToString(a_currency), Amount = a_price },
                a_added => a_onSuccess(), failed);
        }, failed);
    }

    /// <summary>
    /// Spends one chest of the type (the CHESTBOX_ container is bought with its chest currency) and
    /// opens it. Equipment already owned is paid out in coins instead: its slot holds the
    /// Coin_Duplicate item and the duplicate id names the equipment. The free chest also reports
    /// when the next one is due ("yyyy-MM-ddTHH:mm:ssZ").
    /// </summary>
    public void UseChest(ChestTypes a_chestType, Action<List<ItemInstance>, string[], string> a_onSuccess, Action a_onFail)
    {
        string containerId = chestIdPrefix + a_chestType;
        Action<PlayFabError> failed = a_error =>
        {
            OnRequestError(a_error);
            a_onFail();
        };
        // Chained steps: buy the container for 1 of the chest's currency, unlock it, then sort the
        // granted items. A failure at any step runs OnRequestError and a_onFail once.
        PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = containerId, VirtualCurrency = CurrencyTypeToString(ChestCurrency(a_chestType)), Price = 1 },
            a_bought => PlayFabClientAPI.UnlockContainerItem(new UnlockContainerItemRequest { ContainerItemId = containerId },
                a_unlocked => OnChestUnlocked(a_chestType, a_unlocked.GrantedItems, a_onSuccess, failed), failed), failed);
    }

    void OnChestUnlocked(ChestTypes a_chestType, List<ItemInstance> a_granted, Action<List<ItemInstance>, string[], string> a_onSuccess, Action<PlayFabError> a_onFail)
    {
        List<ItemInstance> obtained = new List<ItemInstance>();
        // Same length as a_granted; a slot stays null unless its item was a duplicate.
        string[] duplicateIds = new string[a_granted.Count];
        for (int i = 0; i < a_granted.Count; i++)
        {
            ItemInstance item = a_granted[i];
            CatalogItem catalogItem = GetCatalogItem(item.ItemId);
            // The inventory check sees non-bundle items this loop already added. Two copies of the
            // same new equipment in one chest therefore give one new item and one duplicate.
            if (catalogItem.Tags.Contains(StaticStrings.CatalogItemTags.equipment) && GetInventoryItem(item.ItemId) != null)
            {
                // The class is capitalised to form the coin item id: rare becomes Rare, and an
                // empty class counts as Common.
                string rarity = string.IsNullOrEmpty(item.ItemClass) ? "Common" : char.ToUpper(item.ItemClass[0]) + item.ItemClass.Substring(1);
                CatalogItem coins = GetCatalogItem(duplicateCoinsIdPrefix + rarity);
                foreach (KeyValuePair<string, uint> amount in coins.Bundle.BundledVirtualCurrencies)
                {
                    // Each bundled currency is granted on the server by its own request, and these
                    // requests are not awaited.
                    PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = amount.Key, Amount = (int)amount.Value }, null, OnRequestError);
                }
                duplicateIds[i] = item.ItemId;
                item = new ItemInstance { ItemId = coins.ItemId, ItemClass = coins.ItemClass, DisplayName = coins.DisplayName };
            }
            else if (catalogItem.Bundle == null)
            {
                storedInventoryData.Add(item);
            }
            obtained.Add(item);
        }

        // Paid chests finish here with an empty date string.
        if (a_chestType != ChestTypes.Free)
        {
            a_onSuccess(obtained, duplicateIds, string.Empty);
            return;
        }
        // The free chest refetches the inventory to get the new free chest count and recharge
        // time. The invariant-culture format keeps the date string independent of the device's
        // locale.
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), a_inventory =>
        {
            int freeChests;
            a_inventory.VirtualCurrency.TryGetValue(CurrencyTypeToString(Inventory.CurrencyTypes.FreeChests), out freeChests);
            Inventory.currencies.Set(Inventory.CurrencyTypes.FreeChests, freeChests);
            DateTime next = GetNextFreeChestTime(a_inventory);
            a_onSuccess(obtained, duplicateIds, next.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
        }, a_onFail);
    }

    #endregion

    #region Player data, statistics and events

    string GetPlayerData(string a_key)
    {
        UserDataRecord record;
        return storedUserData != null && storedUserData.TryGetValue(a_key, out record) ? record.Value : null;
    }

    public void SetPlayerData(Dictionary<string, string> a_data)
    {
        // Callers reuse their dictionary, so the request gets its own copy.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string>(a_data) }, null, OnRequestError);
    }

    public void SetPlayerStats(List<StatisticUpdate> a_stats)
    {
        if (a_stats.Count == 0)
        {
            return;
        }
        // An empty list makes no request; otherwise the list is copied, like the dictionary in
        // SetPlayerData.
        PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate>(a_stats) }, null, OnRequestError);
    }

    public void LogEvent(string a_eventName, params KeyValuePair<string, object>[] a_parameters)
    {
        Dictionary<string, object> body = new Dictionary<string, object>();
        for (int i = 0; i < a_parameters.Length; i++)
        {
            // A repeated key keeps its last value.
            body[a_parameters[i].Key] = a_parameters[i].Value;
        }
        PlayFabClientAPI.WritePlayerEvent(new WriteClientPlayerEventRequest { EventName = a_eventName, Body = body }, null, OnRequestError);
    }

    /// <summary>Reports true once PhotonNetworkManager holds the token for Photon's custom authentication.</summary>
    public void GetPhotonAuthenticationToken(Action<bool> a_onComplete)
    {
        PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest(), a_result =>
        {
            // The token is stored before the callback, so the caller can connect as soon as it
            // hears true.
            PhotonNetworkManager.instance.PhotonCustomAuthenticationToken = a_result.PhotonCustomAuthenticationToken;
            a_onComplete(true);
        }, a_error =>
        {
            OnRequestError(a_error);
            a_onComplete(false);
        });
    }

    #endregion

    #region Friends

    /// <summary>Friends go to FriendsManager.OnRefreshFriendList, friend requests to OnGetFriendRequestsList.</summary>
    public void RefreshFriendList()
    {
        // The two requests run independently, and either may answer first. Each answer is dropped
        // when no FriendsManager exists.
        PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest(), a_result =>
        {
            if (FriendsManager.Instance != null)
            {
                FriendsManager.Instance.OnRefreshFriendList(a_result);
            }
        }, OnRequestError);
        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "GetFriendRequests" }, a_result =>
        {
            // A cloud script that throws still reaches this success callback with Error set, and
            // such results are dropped.
            if (a_result.Error == null && FriendsManager.Instance != null)
            {
                FriendsManager.Instance.OnGetFriendRequestsList(a_result);
            }
        }, OnRequestError);
    }

    /// <summary>Sends a friend request, which waits on the server until the other player answers it.</summary>
    public void AddFriend(string a_playfabId, Action<bool, string> a_onComplete)
    {
        JsonObject message = new JsonObject();
        // The message fields are copied into a JsonObject, which becomes the Message parameter of
        // the cloud script call.
        foreach (KeyValuePair<string, string> field in Message.FriendRequestMessage(UserID, a_playfabId).ToDictionary())
        {
            message.Add(field.Key, field.Value);
        }
        CallFriendFunction("SendFriendRequest", a_playfabId, message, a_onComplete, null);
    }

    public void AcceptFriendRequest(string a_playfabId, Action<bool, string> a_onComplete)
    {
        // The friends screen tells the new friend over the chat and refreshes the list.
        CallFriendFunction("AcceptFriendRequest", a_playfabId, null, a_onComplete, null);
    }

    public void RejectFriendRequest(string a_playfabId, Action<bool, string> a_onComplete)
    {
        CallFriendFunction("RejectFriendRequest", a_playfabId, null, a_onComplete, null);
    }

    public void RemoveFriend(string a_playfabId, Action<bool, string> a_onComplete)
    {
        // Removal refreshes the list on success; rejecting a request does not.
        CallFriendFunction("RemoveFriend", a_playfabId, null, a_onComplete, RefreshFriendList);
    }

    void CallFriendFunction(string a_function, string a_playfabId, JsonObject a_message, Action<bool, string> a_onComplete, Action a_onSuccess)
    {
        // Every friend function gets the other player's id as FriendPlayFabId; Message is added
        // only when one is given.
        JsonObject parameters = new JsonObject { { "FriendPlayFabId", a_playfabId } };
        if (a_message != null)
        {
            parameters.Add("Message", a_message);
        }
        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = a_function, FunctionParameter = parameters }, a_result =>
        {
            // Script errors and request errors both end in false with a message. Only a clean run
            // calls a_onSuccess, and it does so before a_onComplete.
            if (a_result.Error != null)
            {
                Debug.LogWarning("PlayFab " + a_function + " failed: " + a_result.Error.Message);
                a_onComplete?.Invoke(false, a_result.Error.Message);
                return;
            }
            a_onSuccess?.Invoke();
            a_onComplete?.Invoke(true, string.Empty);
        }, a_error =>
        {
            OnRequestError(a_error);
            a_onComplete?.Invoke(false, a_error.ErrorMessage);
        });
    }

    #endregion
}
