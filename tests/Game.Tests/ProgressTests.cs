/*
 * Drives the main menu through its upgrade, rune, achievement, profile, sound and currency screens
 * by invoking button handlers and stepping the engine, then checks the result on both sides: the
 * menu's widgets and balances, and the simulated server account (currencies, inventory, user
 * data). Each test seeds the account through ToMenu before the menu exists, so the menu loads what
 * the test wrote. The Upgrades and NextStart helpers reach a tab and restart the program.
 * Persistence is then checked by logging in or starting again on the same account and reading what
 * the menu rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Warrior.Ability;
using Xunit;

/// <summary>
/// Menu jobs: upgrades bought with power blobs, runes, achievements and the "new" marks, the
/// profile, muting and the currency bar.
/// </summary>
public class ProgressTests : Game
{
    /// <summary> The nav bar's upgrades button, then the tab (abilities, skills, runes). </summary>
    static void Upgrades(MenuScene a_menu, int a_tab)
    {
        // Nav button 3 opens the upgrades screen; a_tab then picks abilities, skills or runes.
        a_menu.navButtons[3].button.onClick.Invoke();
        a_menu.upgradeTabs[a_tab].onClick.Invoke();
        // One simulated second lets the panel transition finish, so rows exist before tests look
        // them up.
        EngineHost.RunSeconds(1f);
    }

    /// <summary> The program started afresh (a new world and mixer) on the same server account. </summary>
    MenuScene NextStart()
    {
        // The account is captured before Boot.Prepare, because the restart builds a fresh world
        // and the menu would otherwise start from a new account.
        var kept = Account;
        Boot.Prepare();
        // Only the display name, statistics, user data and inventory are copied onto the new
        // account, so whatever the menu saved there before the restart is what the new start
        // reads.
        var menu = ToMenu(a => { a.DisplayName = kept.DisplayName; a.Statistics = kept.Statistics; a.Data = kept.Data; a.Inventory = kept.Inventory; });
        EngineHost.RunFrames(3);
        return menu;
    }

    // ---- 5. skill and ability upgrades ----

    static MenuElementSkill Skill(MenuScene a_menu, SkillType a_type) => Row<MenuElementSkill>(a_menu.skillsMenu, r => r.skillStats.type == a_type);

    /// <summary>
    /// Reads the skills menu's private star icon array and counts the active ones, which gives the
    /// shown upgrade level of the selected skill.
    /// </summary>
    static int Stars(MenuScene a_menu) => ((GameObject[])SceneKit.Get(a_menu.skillsMenu, "starIcons")).Count(s => s.activeSelf);

    [Fact]
    public void SkillUpgradeIsBoughtWithPowerBlobsAndItsLevelKept()
    {
        var menu = ToMenu(Returning);
        Upgrades(menu, 1);
        Press(Skill(menu, SkillType.HealthBoost));
        Assert.Equal("HEALTH BOOST", TextOf(menu.skillsMenu, "skillNameText").text);
        Assert.Equal("50", TextOf(menu.skillsMenu, "upgradeButtonCostText").text);

        menu.upgradeSkillButton.onClick.Invoke();
        Assert.Equal("PURCHASE SKILL UPGRADE?", PopupTitle);
        Okay();

        // With a returning account's 100 power blobs, the 50 cost leaves 50 both in the game's
        // count and under the server's "PO" currency.
        Assert.Equal("PURCHASE SUCCESSFUL!", PopupTitle);
        Assert.Equal(50, Inventory.currencies.Get(Inventory.CurrencyTypes.PowerBlobs));
        Assert.Equal(50, Account.Currencies["PO"]);
        Assert.Contains(Account.Inventory, i => i.ItemId == "SKILL_HealthBoostUpgrade1");
        Assert.Equal(1, Stars(menu));
        Assert.Equal("100", TextOf(menu.skillsMenu, "upgradeButtonCostText").text);
        Assert.Equal("+10% effect", TextOf(menu.skillsMenu, "currentAdditionDescriptionText").text);

        // After a fresh login the level is rebuilt only from the owned SKILL_HealthBoostUpgrade1
        // item.
        NextLogin();
        Assert.Equal(1, MetaSkillsStats.sortedStats[SkillType.HealthBoost].level);
        Assert.Equal(5f, MetaSkillsStats.sortedStats[SkillType.HealthBoost].currentUpgrade);
    }

    [Fact]
    public void TooFewPowerBlobsShowTheCodesPopupAndARefusedPurchaseChangesNothing()
    {
        // 40 "PO" is below the Spin upgrade's price, so the game refuses locally and the server
        // balance stays 40.
        var menu = ToMenu(a => { Returning(a); a.Currencies["PO"] = 40; });
        Upgrades(menu, 1);
        Press(Skill(menu, SkillType.Spin));
        menu.upgradeSkillButton.onClick.Invoke();
        Assert.Equal("PURCHASE FAILED!", PopupTitle);
        Assert.Contains("YOU DON'T HAVE ENOUGH <color=#00FF00FF>POWER GEL</color> TO PURCHASE THIS!", PopupMessage);
        Okay();
        Assert.Equal(40, Account.Currencies["PO"]);

        // The menu believes it has enough; the server, whose balance is lower, refuses.
        Inventory.currencies.Set(Inventory.CurrencyTypes.PowerBlobs, 60);
        // The Okay here answers the confirmation, so the server is asked and refuses.
        menu.upgradeSkillButton.onClick.Invoke();
        Okay();
        Assert.Equal("PURCHASE FAILED!", PopupTitle);
        Assert.Contains("THERE WAS A PROBLEM PURCHASING", PopupMessage);
        // The refused request leaves the local 60 untouched: no deduction, no level, no SKILL_
        // item on the account.
        Assert.Equal(60, Inventory.currencies.Get(Inventory.CurrencyTypes.PowerBlobs));
        Assert.Equal(0, Skill(menu, SkillType.Spin).skillStats.level);
        Assert.DoesNotContain(Account.Inventory, i => i.ItemId.StartsWith("SKILL_"));
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.SpinningAnimator));
        // The server's refusal is logged as a warning; exactly one such line is expected, and
        // RemoveAll takes it out of the log.
        Assert.Equal(1, log.RemoveAll(l => l.StartsWith("Warning: PlayFab request failed: InsufficientFunds")));
    }

    [Fact]
    public void UpgradeLevelsAreTheHighestOwnedAndAMaxedSkillOffersNoUpgrade()
    {
        var menu = ToMenu(a =>
        {
            Returning(a);
            // Owning upgrade items 1 to 5 for Reach should yield level 5, the highest owned, not a
            // count or the first found.
            for (int level = 1; level <= 5; level++) a.Inventory.Add(new ItemInstance { ItemId = "SKILL_ReachUpgrade" + level, ItemInstanceId = "reach" + level });
            a.Inventory.Add(new ItemInstance { ItemId = "ABILITY_DashUpgrade3", ItemInstanceId = "dash3" });
        });
        Upgrades(menu, 1);
        Press(Skill(menu, SkillType.Reach));
        // Five stars with the upgrade button hidden; invoking its handler anyway must not open a
        // popup.
        Assert.Equal(5, Stars(menu));
        Assert.False(menu.upgradeSkillButton.gameObject.activeSelf);
        Assert.Equal("Fully upgraded", TextOf(menu.skillsMenu, "nextAdditionDescriptionText").text);
        menu.upgradeSkillButton.onClick.Invoke();
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.Popups));

        // Only ABILITY_DashUpgrade3 is owned, without 1 or 2, yet Dash reads level 3 with a
        // current upgrade of 15.
        Assert.Equal(3, MetaAbilitiesStats.sortedStats[EAbilityType.Dash].level);
        Assert.Equal(15f, MetaAbilitiesStats.sortedStats[EAbilityType.Dash].currentUpgrade);
        menu.abilitySlotButtons[0].onClick.Invoke();
        Assert.Equal("8", TextOf(menu.abilitySelection, "upgradedPercent").text);
    }

    // ---- 6. runes ----

    /// <summary> A level 4 player (two rune slots open) owning three runes. </summary>
    static void RuneOwner(PlayFabAccount a_account)
    {
        Returning(a_account);
        a_account.Statistics["Level"] = 4;
        string[] runes = { "RUNE_Damage1", "RUNE_Fury", "RUNE_Health1" };
        // Each rune gets instance id "rune" plus its index and a sortingIndex equal to that index,
        // so RUNE_Fury is "rune1".
        for (int i = 0; i < runes.Length; i++)
            a_account.Inventory.Add(new ItemInstance { ItemId = runes[i], ItemInstanceId = "rune" + i, RemainingUses = 1,
                                                       CustomData = new Dictionary<string, string> { { "sortingIndex", i.ToString() } } });
    }

    /// <summary>
    /// Finds the rune list row whose private index equals the position of the named rune in
    /// RuneManager.ownedRunes.
    /// </summary>
    static RuneListItem Rune(MenuScene a_menu, string a_name) =>
        Row<RuneListItem>(a_menu.runeSelection, r => (int)SceneKit.Get(r, "index") == RuneManager.ownedRunes.FindIndex(o => o.rune.name == a_name));

    /// <summary>
    /// Counts the children under each of the four rune slot parents; a count of 1 means art is
    /// shown in that slot.
    /// </summary>
    static int[] RuneArt(MenuScene a_menu) => ((Transform[])SceneKit.Get(a_menu.runeMenu, "runeParents")).Select(t => t.childCount).ToArray();

    [Fact]
    public void RuneEquippedInASlotIsSavedAndBackAtTheNextLogin()
    {
        var menu = ToMenu(RuneOwner);
        Upgrades(menu, 2);
        // Slots 2 and 3 are locked at level 4; slot 2's lock label names level 7.
        Assert.Equal(new[] { true, true, false, false }, menu.runeSlotButtons.Select(b => b.interactable));
        Assert.Equal("LVL 7", ((Text[])SceneKit.Get(menu.runeMenu, "lockedLevelNumbers"))[2].text);

        menu.runeSlotButtons[1].onClick.Invoke();
        Assert.True(PanelManager.Instance.IsScreenEnabled(PanelID.RuneSelect));
        Press(Rune(menu, "FURY RUNE"));
        Assert.Equal("60", TextOf(menu.runeSelection, "selectedRuneSellPrice").text);
        menu.equipRuneButton.onClick.Invoke();
        menu.closeRuneSelectButton.onClick.Invoke();
        EngineHost.RunFrames(2);

        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.RuneSelect));
        Assert.Equal(new[] { 0, 1, 0, 0 }, RuneArt(menu));
        Assert.Equal("+15%", TextOf(menu.runeMenu, "damagePercentText").text);
        Assert.Equal("-5%", TextOf(menu.runeMenu, "healthPercentText").text);
        // The equip is saved into the "PrefsString" record as slot key, tab, instance id, newline.
        Assert.Contains("EquippedRune1\trune1\n", Account.Data["PrefsString"].Value);

        menu = NextLogin();
        // At login equippedRunes is rebuilt from that record, with "" for empty slots.
        Assert.Equal(new[] { "", "rune1", "", "" }, RuneManager.equippedRunes);
        Assert.Equal(new[] { 0, 1, 0, 0 }, RuneArt(menu));
        Assert.Equal("+5%", TextOf(menu.runeMenu, "attackSpeedPercentText").text);
    }

    [Fact]
    public void SoldRuneLeavesItsSlotAndPaysGemsWhileARefusedSaleKeepsIt()
    {
        var menu = ToMenu(a =>
        {
            RuneOwner(a);
            // Fury ("rune1") starts equipped in slot 0.
            a.Data["PrefsString"] = new UserDataRecord { Value = "EquippedRune0\trune1\n" };
        });
        Upgrades(menu, 2);
        // Removing the health rune only on the server makes the game still list it while the
        // server's sale fails with ItemNotFound.
        Account.Inventory.RemoveAll(i => i.ItemId == "RUNE_Health1");
        menu.runeSlotButtons[0].onClick.Invoke();
        Press(Rune(menu, "HEALTH RUNE"));
        menu.sellRuneButton.onClick.Invoke();
        Okay();
        // After the failed sale the game still counts 3 owned runes.
        Assert.Equal("SELL FAILED!", PopupTitle);
        Assert.Equal(3, RuneManager.ownedRunes.Count);
        Okay();

        Press(Rune(menu, "FURY RUNE"));
        menu.sellRuneButton.onClick.Invoke();
        Assert.Equal("SELL RUNE?", PopupTitle);
        Okay();

        Assert.Equal(110, Inventory.currencies.Get(Inventory.CurrencyTypes.Gems));
        Assert.Equal(110, Account.Currencies["GE"]);
        Assert.DoesNotContain(Account.Inventory, i => i.ItemId == "RUNE_Fury");
        Assert.Equal("2", TextOf(menu.runeSelection, "currentRunesText").text);
        Assert.Equal(new[] { "", "", "", "" }, RuneManager.equippedRunes);
        // Selling an equipped rune clears its slot, and the empty slot is saved as "EquippedRune0"
        // with an empty value.
        Assert.Contains("EquippedRune0\t\n", Account.Data["PrefsString"].Value);
        Assert.Equal(1, log.RemoveAll(l => l.StartsWith("Warning: PlayFab request failed: ItemNotFound")));
    }

    // ---- 7. achievements, "new" marks ----

    [Fact]
    public void BuyingTheThirdItemCompletesAnAchievementWhoseRewardIsClaimedOnTheProfile()
    {
        var menu = ToMenu(a =>
        {
            Returning(a);
            a.Statistics["TotalGames"] = 4;
            // Progress 2 for ACH_SKINS_3; buying one more skin makes 3 and completes it.
            a.Data["AchievementProgress"] = new UserDataRecord { Value = "ACH_SKINS_3\t2\n" };
        });
        var mark = (GameObject)SceneKit.Get(menu.navNotifications, "achievementNotification");
        Assert.False(mark.activeSelf);

        // Buying a hat counts toward the skins achievement; the nav mark appears on the profile
        // button.
        BuyEquipment(menu, SelectionMenuEquipment.EquipmentTypes.HAT, "HAT_Cap", 0);
        Okay();
        Assert.True(mark.activeSelf);
        Assert.Same(menu.navButtons[0].transform, mark.transform.parent);

        menu.navButtons[0].button.onClick.Invoke();
        menu.achievementsButton.onClick.Invoke();
        Assert.Equal("1/12", TextOf(menu.achievements, "completedText").text);
        var rows = menu.achievements.GetComponentsInChildren<AchievementListItem>();
        var skins = rows.Single(r => TextOf(r, "nameText").text == "Fashionable");
        var games = rows.Single(r => TextOf(r, "nameText").text == "Regular");
        Assert.Equal(0.4f, ((Slider)SceneKit.Get(games, "progressBar")).value, 3);
        Assert.False(((Slider)SceneKit.Get(skins, "progressBar")).gameObject.activeSelf);

        var claim = (GameObject)SceneKit.Get(skins, "claimButton");
        claim.GetComponent<Button>().onClick.Invoke();
        EngineHost.RunFrames(2);

        Assert.False(claim.activeSelf || mark.activeSelf);
        Assert.True(((GameObject)SceneKit.Get(skins, "claimedHierarchy")).activeSelf);
        Assert.Equal(60, Account.Currencies["GE"]);
        // Coins start at 500, the cap costs 200 and the claim pays 100; gems go from 50 to 60.
        Assert.Equal(500 - 200 + 100, Account.Currencies["CO"]);
        // Claiming writes state 2 into "Achievements", and the progress record holds the count 3.
        Assert.Contains("ACH_SKINS_3\t2\n", Account.Data["Achievements"].Value);
        Assert.Contains("ACH_SKINS_3\t3\n", Account.Data["AchievementProgress"].Value);
        // A second claim of the same achievement returns false.
        Assert.False(AchievementManager.ClaimAchievement("ACH_SKINS_3"));
    }

    [Fact]
    public void NewRuneMarkShowsOnItsRowTabAndNavButtonUntilTheRuneIsSeen()
    {
        var menu = ToMenu(a =>
        {
            RuneOwner(a);
            // Fury is listed as not yet selected, with the parent path that puts marks on the
            // runes tab and the upgrades nav button.
            a.Data["PrefsString"] = new UserDataRecord { Value = "CatalogueItemsNotYetSelected\tRUNE_Fury\nParentItemsNotYetSelected\tUpgrades_Runes:MainMenu_Upgrades\n" };
        });
        // Only the upgrades nav and runes tab marks show; unrelated skills tab and loadout marks
        // stay off.
        Assert.True(Marked(menu.scrollNav.notiIconUpgrades) && Marked(menu.upgrades.runesTabNotiIcon));
        Assert.False(Marked(menu.upgrades.skillsTabNotiIcon) || Marked(menu.scrollNav.notiIconLoadout));

        Upgrades(menu, 2);
        menu.runeSlotButtons[0].onClick.Invoke();
        Assert.True(Marked(Rune(menu, "FURY RUNE").notiIcon));
        Assert.False(Marked(Rune(menu, "DAMAGE RUNE").notiIcon));
        // Selecting the rune clears its row mark and, with no other unseen rune, the tab and nav
        // marks above it.
        Press(Rune(menu, "FURY RUNE"));
        EngineHost.RunFrames(1);
        Assert.False(Marked(Rune(menu, "FURY RUNE").notiIcon) || Marked(menu.upgrades.runesTabNotiIcon) || Marked(menu.scrollNav.notiIconUpgrades));

        // Leaving the menu (for a match, here straight back) saves what was seen.
        SceneManager.LoadScene("Menu");
        EngineHost.RunFrames(3);
        // Reloading the scene saves both lists as empty values.
        Assert.Contains("CatalogueItemsNotYetSelected\t\nParentItemsNotYetSelected\t\n", Account.Data["PrefsString"].Value);
        Assert.False(Marked(MenuScene.last.scrollNav.notiIconUpgrades) || Marked(MenuScene.last.upgrades.runesTabNotiIcon));
    }

    // ---- 8. profile ----

    [Fact]
    public void ProfileShowsTheLevelXPRankAndStatsOfTheAccount()
    {
        var menu = ToMenu(a =>
        {
            Returning(a);
            // Level 3 with sub-level progress 50 of a 200 maximum gives 0.25 on every bar; 3725 s
            // prints as 01:02:05 and 95 s as 00:01:35.
            foreach (var (stat, value) in new[] { ("Level", 3), ("SubLevelProgress", 50), ("Elo", 1150), ("TotalKills", 42), ("Deaths", 7),
                                                  ("TotalGames", 12), ("MultiKills", 3), ("TimePlayedInSeconds", 3725), ("BestLeadInSeconds", 95) })
                a.Statistics[stat] = value;
        });
        menu.navButtons[0].button.onClick.Invoke();
        EngineHost.RunSeconds(1f);

        var screen = menu.profile;
        // Expected texts pair by position with the private Text fields named below.
        Assert.Equal(new[] { "3", "4", "50", "200", "42", "01:02:05", "7", "12", "3", "00:01:35" },
                     new[] { "currentLevelText", "nextLevelText", "subLevelText", "subLevelMaxText", "totalKillsText", "timePlayedText",
                             "deathsText", "totalGamesText", "multiKillsText", "bestLeadText" }.Select(f => TextOf(screen, f).text));
        // 50 / 200 = 0.25.
        Assert.Equal(0.25f, ((Slider)SceneKit.Get(screen, "levelBarSlider")).value);

        var icon = screen.GetComponentInChildren<OwnPlayerLevelIcon>().GetComponentInChildren<LevelIcon>();
        Assert.Equal(new[] { "4", "3", "Blob", "50", "200" },
                     new[] { "rankNumber", "levelNumber", "nameText", "currentXP", "maxXP" }.Select(f => TextOf(icon, f).text));
        Assert.Equal(0.25f, ((Image)SceneKit.Get(icon, "rankBar")).fillAmount);
        Assert.Equal(0.25f, ((Image)SceneKit.Get(icon, "xpBar")).fillAmount);
        Assert.Equal("Blob", Label(menu.profileName));
    }

    // ---- 9. sound ----

    static float Mixer(string a_parameter)
    {
        // The return value of GetFloat is ignored; a missing parameter would yield the default 0.
        MenuPrefabs.mixer.GetFloat(a_parameter, out float volume);
        return volume;
    }

    static string Icon(MuteAudioButton a_button) => ((Image)SceneKit.Get(a_button, "iconImage")).sprite.name;

    [Fact]
    public void MutedMusicAndEffectsStayMutedAtTheNextStart()
    {
        var menu = ToMenu(Returning);
        EngineHost.RunFrames(3);
        Assert.Contains(AudioController.requests, r => r.audioID == "Music_Menu" && !r.stop);
        Assert.Equal("enableSprite", Icon(menu.muteMusic));

        menu.muteMusic.GetComponent<Button>().onClick.Invoke();
        menu.muteSfx.GetComponent<Button>().onClick.Invoke();
        // Muting sets the mixer parameter to -90 and stores MusicMuted 1 in "PrefsInt".
        Assert.Equal((-90f, -90f), (Mixer("Music"), Mixer("Sfx")));
        Assert.Equal("disableSprite", Icon(menu.muteMusic));
        Assert.Contains("MusicMuted\t1\n", Account.Data["PrefsInt"].Value);

        // After a full restart the mute state is read back from the account, so the new mixer is
        // muted again.
        menu = NextStart();
        Assert.Equal((-90f, -90f), (Mixer("Music"), Mixer("Sfx")));
        Assert.Equal("disableSprite", Icon(menu.muteMusic));
        Assert.Equal("disableSprite", Icon(menu.muteSfx));

        menu.muteMusic.GetComponent<Button>().onClick.Invoke();
        // Unmuting music restores 0 while effects stay at -90, and the saved flag becomes 0.
        Assert.Equal((0f, -90f), (Mixer("Music"), Mixer("Sfx")));
        Assert.Contains("MusicMuted\t0\n", Account.Data["PrefsInt"].Value);
    }

    // ---- 10. currency bar ----

    [Fact]
    public void CurrencyBarFollowsARewardAndASpendAndShowsChestsOnlyWhenHeld()
    {
        var menu = ToMenu(a =>
        {
            Returning(a);
            a.Currencies["CO"] = 1234;
            // State 1 for ACH_PROFILE_5 leaves the "Rising" row with a claim button.
            a.Data["Achievements"] = new UserDataRecord { Value = "ACH_PROFILE_5\t1\n" };
        });
        EngineHost.RunFrames(3);
        var chestCount = (GameObject)SceneKit.Get(menu[PanelID.Currency].GetComponentInChildren<HUDInvShowIfNonZero>(), "hierarchyToToggle");
        // Balances print as five zero-padded digits; the chest count hierarchy stays hidden while
        // its count is 0.
        Assert.Equal(new[] { "01234", "00050", "00100", "00000" }, new[] { Label(menu.coins), Label(menu.gems), Label(menu.powerBlobs), Label(menu.chests[1]) });
        Assert.False(chestCount.activeSelf);

        menu.navButtons[0].button.onClick.Invoke();
        menu.achievementsButton.onClick.Invoke();
        var claim = (GameObject)SceneKit.Get(menu.achievements.GetComponentsInChildren<AchievementListItem>().Single(r => TextOf(r, "nameText").text == "Rising"), "claimButton");
        claim.GetComponent<Button>().onClick.Invoke();
        // The claim pays 20 gems (50 to 70) and one chest counted under chests[1]; the count
        // hierarchy then shows.
        Assert.Equal(new[] { "01234", "00070", "00001" }, new[] { Label(menu.coins), Label(menu.gems), Label(menu.chests[1]) });
        Assert.True(chestCount.activeSelf);

        Upgrades(menu, 1);
        Press(Skill(menu, SkillType.Reach));
        menu.upgradeSkillButton.onClick.Invoke();
        Okay();
        Assert.Equal("00050", Label(menu.powerBlobs));
        // The Reach upgrade spends 50 of 100 power blobs; the claimed gems and the "EC" chest
        // remain.
        Assert.Equal((70, 1, 50), (Account.Currencies["GE"], Account.Currencies["EC"], Account.Currencies["PO"]));
    }
}
