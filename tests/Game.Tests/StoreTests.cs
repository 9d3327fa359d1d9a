/*
 * Drives the store and chest screens of the menu by invoking buttons, stepping frames and tapping,
 * then compares the game's balances and HUD labels with the simulated server account after each
 * purchase or chest open. Menu seeds the server's random source with 1, so chest draws repeat
 * across runs, and runs three frames so the bars are filled. TapAndOpen follows a chest screen
 * from its idle wait to the claim prompt. Failure cases push the two sides apart on purpose, so
 * the game thinks a purchase or open will pass while the server refuses it.
 */
using System;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Inventory.CurrencyTypes;

/// <summary>
/// The store and the chests from the menu: buying with virtual currency (equipment, chests, coin
/// packs) and gems with money, opening chests, the free chest after an ad, the next-level rewards.
/// Each purchase is checked on both sides: the game's balance and HUD, and the server's account.
/// </summary>
public class StoreTests : Game
{
    /// <summary>
    /// Reads the game's own balance, as opposed to Account.Currencies on the server.
    /// </summary>
    static int Local(Inventory.CurrencyTypes a_type) => Inventory.currencies.Get(a_type);

    /// <summary> A returning player's menu, once its bars are up. </summary>
    MenuScene Menu(Action<PlayFabAccount> a_account = null)
    {
        // A fixed seed makes chest draws repeat: a common chest here gives coins, power gel and
        // COLOR_Red.
        PlayFabHost.random = new System.Random(1);
        var menu = ToMenu(a => { PlayedTutorial(a); a_account?.Invoke(a); });
        EngineHost.RunFrames(3);
        return menu;
    }

    /// <summary>
    /// Shadows the base class Press for buttons, stepping a_frames frames after the click so
    /// answers and transitions land.
    /// </summary>
    static void Press(Button a_button, int a_frames = 3)
    {
        a_button.onClick.Invoke();
        EngineHost.RunFrames(a_frames);
    }

    /// <summary> The title and message of the popup showing, or null. </summary>
    static string PopupText() => Popup == null ? null : PopupTitle + " " + PopupMessage;

    /// <summary>
    /// Reads the screen's private state field as its name, such as "Idle" or "ChestAppear".
    /// </summary>
    static string State(Component a_screen) => SceneKit.Get(a_screen, "state").ToString();

    /// <summary>
    /// After the server's answer the chest waits for a tap, then opens when its clip's event comes;
    /// the prize is shown and the chest leaves until the claim prompt.
    /// </summary>
    static void TapAndOpen(Component a_screen)
    {
        Assert.Equal("Idle", State(a_screen));
        // The mouse is held for two frames so the tap is seen, then released.
        Input.SetMouseButton(0, true);
        EngineHost.RunFrames(2);
        Input.SetMouseButton(0, false);
        // Up to 10 simulated seconds for the opening clip to reach the claim prompt; the assertion
        // fails on timeout.
        Assert.True(EngineHost.RunUntil(() => State(a_screen) == "NextChestOrClaimPrompt", 10f));
    }

    // ---- buying with virtual currency ----

    [Fact]
    public void EquipmentIsBoughtWithCoinsAfterTheConfirmation()
    {
        var menu = Menu();
        BuyEquipment(menu, SelectionMenuEquipment.EquipmentTypes.COLOR, "COLOR_Red", 1);
        // The confirmation comes first; coins stay 500 until Okay.
        Assert.StartsWith("PURCHASE ITEM?", PopupText());
        Assert.Equal(500, Local(Coins));

        Okay();

        Assert.StartsWith("PURCHASE SUCCESSFUL!", PopupText());
        // COLOR_Red costs 250, leaving 250 locally and on the server, shown as "00250".
        Assert.Equal(250, Local(Coins));
        Assert.Equal(250, Account.Currencies["CO"]);
        Assert.Equal("00250", Label(menu.coins));
        Assert.Contains(Account.Inventory, i => i.ItemId == "COLOR_Red");
        Assert.NotNull(PlayfabManager.instance.GetInventoryItem("COLOR_Red"));
        Assert.False(EquipmentRow(menu, "COLOR_Red").CanBePurchased());
        Assert.False(menu.buyEquipmentButton.gameObject.activeSelf);
    }

    [Fact]
    public void AChestIsBoughtWithCoinsOnTheChestScreen()
    {
        var menu = Menu();
        Press(menu.chestsButton);
        // 30 frames let the carousel slide finish before buying.
        Press(menu.nextChestTypeButton, 30);
        Press(menu.buyChestButton, 1);
        Assert.StartsWith("MAKE PURCHASE? ARE YOU SURE YOU WANT TO PURCHASE A '<color=#FF8000FF>COMMON CHEST</color>' FOR <color=#FFFFFFFF>200</color>", PopupText());

        Okay();

        Assert.Null(PopupText());
        // The common chest costs 200 coins: 500 to 300, and one "CC" chest on both sides.
        Assert.Equal((300, 1), (Local(Coins), Local(CommonChests)));
        Assert.Equal((300, 1), (Account.Currencies["CO"], Account.Currencies["CC"]));
        Assert.Equal(("00300", "00001"), (Label(menu.coins), Label(menu.chests[(int)ChestTypes.Common])));
        Assert.Equal("1", TextOf(menu.chestScreen, "centerChestAmountText").text);
        Assert.True(menu.openChestButton.interactable);
    }

    [Fact]
    public void ACoinPackIsBoughtWithGemsInTheStore()
    {
        var menu = Menu();
        Press(menu.goToStoreButtons[0]);
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.IAP));
        // The first coin pack trades 10 gems for 500 coins.
        Assert.Equal(("10  GEMS", "500  COINS"), (Label(TextOf(menu.coinPacks[0], "m_txtPrice")), Label(TextOf(menu.coinPacks[0], "m_txtReward"))));
        Press(menu.coinPackButtons[0], 1);
        Assert.StartsWith("MAKE PURCHASE?", PopupText());

        Okay();

        // Gems 50 to 40 and coins 500 to 1000 on both sides.
        Assert.Equal((40, 1000), (Local(Gems), Local(Coins)));
        Assert.Equal((40, 1000), (Account.Currencies["GE"], Account.Currencies["CO"]));
        Assert.Equal(("00040", "01000"), (Label(menu.gems), Label(menu.coins)));
    }

    [Fact]
    public void TooLittleCurrencyIsRefusedByTheGameOrElseByTheServer()
    {
        var menu = Menu();
        // The crown, the legendary chest and coin pack 2 each cost more gems than the 50 held, so
        // the game refuses all three before asking the server.
        BuyEquipment(menu, SelectionMenuEquipment.EquipmentTypes.HAT, "HAT_Crown", 3);
        Assert.Equal("PURCHASE FAILED! YOU DON'T HAVE ENOUGH <color=#FFEB04FF>GEMS</color> TO PURCHASE THIS!", PopupText());
        Okay();
        Press(menu.navButtons[2].button, 30);
        Press(menu.chestsButton);
        Assert.Equal("CHEST_Legendary", ((PurchaseChestButton)SceneKit.Get(menu.chestScreen, "buyChestButton")).itemId);
        Press(menu.buyChestButton);
        Assert.Equal("PURCHASE FAILED! YOU DON'T HAVE ENOUGH <color=#FFEB04FF>GEMS</color> TO PURCHASE THIS!", PopupText());
        Okay();
        Press(menu.chestBackButton, 30);
        Press(menu.goToStoreButtons[0]);
        Press(menu.coinPackButtons[2]);
        Assert.Equal("PURCHASE FAILED! YOU DON'T HAVE ENOUGH <color=#FFEB04FF>GEMS</color> TO PURCHASE THIS!", PopupText());
        Okay();

        // Spent on another device: the game still counts 50 gems, the server has 5.
        Account.Currencies["GE"] = 5;
        // The local 50 gems pass the game's check, so the request goes to the server, whose 5 gems
        // make it refuse.
        Press(menu.coinPackButtons[0], 1);
        Okay();

        Assert.Equal("PURCHASE FAILED! THERE WAS A PROBLEM PURCHASING '<color=#FFFFFFFF>500  COIN</color>'.", PopupText());
        Assert.Equal((50, 500), (Local(Gems), Local(Coins)));
        // Nothing moves on either side, and "LC" stays 0.
        Assert.Equal((5, 500, 0), (Account.Currencies["GE"], Account.Currencies["CO"], Account.Currencies["LC"]));
        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.SpinningAnimator));
    }

    // ---- buying gems with money ----

    [Fact]
    public void GemsForMoneyFailWhileTheBillingAnswersUnpaidAndAreCreditedOncePaidAlsoAfterALogout()
    {
        var menu = Menu(a => { a.Username = "blob"; a.Password = "secret1"; });
        Press(menu.goToStoreButtons[0]);
        Assert.Equal(("$ 0.99", "100  GEMS"), (Label(TextOf(menu.gemPacks[0], "m_txtPrice")), Label(TextOf(menu.gemPacks[0], "m_txtReward"))));

        Press(menu.gemPackButtons[0]);

        // While the billing host answers unpaid, no gems are credited and no goods are reported
        // sent.
        Assert.Equal("PURCHASE FAILED! PURCHASE FAILED!", PopupText());
        Assert.Equal((50, 50), (Local(Gems), Account.Currencies["GE"]));
        Assert.Empty(Yodo1U3dPayment.goodsSent);
        Okay();

        Yodo1U3dPayment.hostAnswersPaid = true;
        Press(menu.gemPackButtons[0]);

        Assert.Null(PopupText());
        // One paid pack adds 100 gems: 50 to 150, locally and on the server.
        Assert.Equal((150, 150), (Local(Gems), Account.Currencies["GE"]));
        Assert.Equal("00150", Label(menu.gems));
        // The order id is reported as delivered once the gems are granted.
        Assert.Equal(new[] { "order-1" }, Yodo1U3dPayment.goodsSent);

        // the SDK's callbacks stay with the kept manager, not the splash's new copy that destroys itself
        menu.settingsButton.onClick.Invoke();
        menu.logoutButton.onClick.Invoke();
        // After logging out and back in, a second paid pack still reaches the credit path,
        // bringing gems to 250.
        menu = Login(SignIn("blob", "secret1"));
        EngineHost.RunFrames(3);
        Press(menu.goToStoreButtons[0]);
        Press(menu.gemPackButtons[0]);
        Assert.Equal((250, 250), (Local(Gems), Account.Currencies["GE"]));
        Press(menu.freeChestButton.GetComponent<Button>());
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.FreeChestScreen));
        // The free chest still opens after the relogin.
        TapAndOpen(menu.freeChestReward);
    }

    // ---- opening chests ----

    [Fact]
    public void OpeningAChestGrantsItsDrawsShowsThemAndBadgesTheNewItem()
    {
        // Two common chests, so after one open the next button shows rather than claim.
        var menu = Menu(a => a.Currencies["CC"] = 2);
        Press(menu.chestsButton);
        Assert.True(ChestScreenRarityTitle.commonInstance.activeSelf);

        Press(menu.openChestButton);
        TapAndOpen(menu.chestScreen);

        var cards = menu.chestScreen.GetComponentsInChildren<ChestRewardCard>();
        // Card names are sorted so the check does not depend on card order.
        Assert.Equal(new[] { "COINS", "POWERGEL", "RED" }, cards.Select(c => ((TextMesh)SceneKit.Get(c, "itemNameLabel")).text).OrderBy(n => n));
        Assert.Equal((1, 1), (Local(CommonChests), Account.Currencies["CC"]));
        // The draws add 50 coins (500 to 550) and 25 power blobs, with the chest count down from 2
        // to 1.
        Assert.Equal((550, 125), (Local(Coins), Local(PowerBlobs)));
        Assert.Equal((550, 125), (Account.Currencies["CO"], Account.Currencies["PO"]));
        Assert.Equal(("00550", "00125", "00001"), (Label(menu.coins), Label(menu.powerBlobs), Label(menu.chests[(int)ChestTypes.Common])));
        // COLOR_Red is the only item on the server and is in the game's inventory too.
        Assert.Equal(new[] { "COLOR_Red" }, Account.Inventory.Select(i => i.ItemId));
        Assert.NotNull(PlayfabManager.instance.GetInventoryItem("COLOR_Red"));
        Assert.True(menu.nextChestButton.gameObject.activeSelf && !menu.claimChestButton.gameObject.activeSelf);
        // The newly drawn item is marked on the loadout nav button and on its equipment row.
        Assert.True(menu.scrollNav.notiIconLoadout.ShouldBeVisible());
        Assert.True(Marked(menu.scrollNav.notiIconLoadout));
        Assert.True(EquipmentRow(menu, "COLOR_Red").GetComponentInChildren<NotiIconWithCatalogItem>(true).ShouldBeVisible());

        // The first back press returns the chest to "ChestAppear"; the second leaves the chest
        // screen for the main menu.
        Press(menu.chestBackButton);
        Assert.Equal("ChestAppear", State(menu.chestScreen));
        Press(menu.chestBackButton, 30);
        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.Chest));
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.MainMenu));
    }

    [Fact]
    public void TheCarouselStepsThroughCommonEpicAndLegendaryChests()
    {
        var menu = Menu(a => { a.Currencies["CC"] = 1; a.Currencies["EC"] = 3; a.Currencies["LC"] = 2; });
        // Formats the current chest type followed by the left, center and right count texts.
        string Shown() => SceneKit.Get(menu.chestScreen, "chestType") + " " + string.Join("/", new[] { "left", "center", "right" }
            .Select(slot => TextOf(menu.chestScreen, slot + "ChestAmountText").text));

        Press(menu.chestsButton);
        // The center shows Epic's 3, with Common's 1 left and Legendary's 2 right; each step
        // rotates the order Common, Epic, Legendary.
        Assert.Equal("Epic 1/3/2", Shown());
        Press(menu.nextChestTypeButton, 30);
        Assert.Equal("Legendary 3/2/1", Shown());
        Assert.True(ChestScreenRarityTitle.legendaryInstance.activeSelf && !ChestScreenRarityTitle.epicInstance.activeSelf);
        Assert.Equal("CHEST_Legendary", ((PurchaseChestButton)SceneKit.Get(menu.chestScreen, "buyChestButton")).itemId);
        Press(menu.nextChestTypeButton, 30);
        Assert.Equal("Common 2/1/3", Shown());
        Press(menu.previousChestTypeButton, 30);
        Assert.Equal("Legendary 3/2/1", Shown());

        Press(menu.openChestButton);
        TapAndOpen(menu.chestScreen);
        // Opening on the legendary page spends a legendary chest: 2 to 1.
        Assert.Equal((1, 1), (Local(LegendaryChests), Account.Currencies["LC"]));
    }

    [Fact]
    public void ADrawnItemAlreadyOwnedIsPaidOutInCoins()
    {
        var menu = Menu(a =>
        {
            a.Currencies["CC"] = 1;
            // COLOR_Red is already owned, so the seeded draw of it becomes a duplicate.
            a.Inventory.Add(new PlayFab.ClientModels.ItemInstance { ItemId = "COLOR_Red", ItemInstanceId = "OWNED", ItemClass = "common" });
        });
        Press(menu.chestsButton);
        Press(menu.openChestButton);
        TapAndOpen(menu.chestScreen);

        var card = menu.chestScreen.GetComponentsInChildren<ChestRewardCard>().Single(c => ((GameObject)SceneKit.Get(c, "duplicateHierarchy")).activeSelf);
        // The duplicate pays 25 coins; with the 50 coin draw, 500 + 50 + 25 = 575.
        Assert.Equal("+25", ((TextMesh)SceneKit.Get(card, "duplicateAmount")).text);
        Assert.Equal((575, 575), (Local(Coins), Account.Currencies["CO"]));
        // The item is not added again.
        Assert.Single(PlayfabManager.instance.storedInventoryData, i => i.ItemId == "COLOR_Red");
        // The last chest is open, so claim shows instead of next.
        Assert.True(menu.claimChestButton.gameObject.activeSelf && !menu.nextChestButton.gameObject.activeSelf);
    }

    [Fact]
    public void NextChestOpensTheFollowingOneAndAFailedOpenKeepsTheChest()
    {
        var menu = Menu(a => a.Currencies["CC"] = 2);
        Press(menu.chestsButton);
        Press(menu.openChestButton);
        TapAndOpen(menu.chestScreen);

        // The next chest goes back to "Idle" and waits for a tap; its open already took the count
        // from 1 to 0.
        Press(menu.nextChestButton);
        Assert.True(EngineHost.RunUntil(() => State(menu.chestScreen) == "Idle", 5f));
        Assert.Equal((0, 0), (Local(CommonChests), Account.Currencies["CC"]));
        TapAndOpen(menu.chestScreen);
        Press(menu.claimChestButton);
        Assert.Equal("ChestAppear", State(menu.chestScreen));
        // With no chests left the open button is disabled after claiming.
        Assert.False(menu.openChestButton.interactable);

        // The game counts a chest the server no longer has.
        Inventory.currencies.AddInternal(CommonChests, 1);
        // The server has no chest, so it refuses; the screen stays at "ChestAppear", the local
        // count stays 1 and the spinner closes.
        Press(menu.openChestButton);

        Assert.Equal("CHEST OPEN FAILED! THERE WAS A PROBLEM OPENING YOUR CHEST.", PopupText());
        Assert.Equal("ChestAppear", State(menu.chestScreen));
        Assert.Equal(1, Local(CommonChests));
        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.SpinningAnimator));
    }

    // ---- the free chest ----

    [Fact]
    public void TheFreeChestOpensAfterTheAdAndTheButtonCountsDownToTheNextOne()
    {
        var menu = Menu();
        var button = menu.freeChestButton.GetComponent<Button>();
        // With a free chest ready the button is enabled and its video marker shows.
        Assert.True(button.interactable && menu.freeChestButton.videoObj.activeSelf);

        Press(button);

        // The ad's finish event, logged by the ad delegate, leads to the free chest screen.
        Assert.Contains("Log: yodo1sdk------RewardVideoDelegate--adEvent:-----AdEventFinish", log);
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.FreeChestScreen));
        TapAndOpen(menu.freeChestReward);
        Assert.Equal(new[] { "COLOR_Red" }, Account.Inventory.Select(i => i.ItemId));
        Assert.Equal((550, 550), (Local(Coins), Account.Currencies["CO"]));
        Assert.Equal((0, 0), (Local(FreeChests), Account.Currencies["FC"]));
        // The next free chest falls 4 hours after now, within a minute.
        Assert.InRange(PlayfabManager.instance.nextFreeChestTime - DateTime.UtcNow, TimeSpan.FromHours(4) - TimeSpan.FromMinutes(1), TimeSpan.FromHours(4));

        Press(menu.freeChestOkButton, 30);

        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.FreeChestScreen));
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.MainMenu));
        Assert.False(button.interactable || menu.freeChestButton.videoObj.activeSelf);
        // The timer shows 03:58 or 03:59 after the frames just run.
        Assert.Matches("^03:5[89]:[0-5][0-9]$", menu.freeChestButton.TimeText.text);
    }

    [Fact]
    public void TheFreeChestPressedBeforeItsTimeIsRefusedByTheServer()
    {
        // Recharge began an hour ago, so about 3 hours remain, as 02:58 or 02:59.
        var menu = Menu(a => { a.Currencies["FC"] = 0; a.RechargeFrom["FC"] = DateTime.UtcNow.AddHours(-1); });
        var button = menu.freeChestButton.GetComponent<Button>();
        EngineHost.RunSeconds(1);
        Assert.False(button.interactable);
        Assert.Matches("^02:5[89]:[0-5][0-9]$", menu.freeChestButton.TimeText.text);

        Press(button);

        // The disabled button's handler is invoked directly; the server refuses and nothing is
        // granted.
        Assert.Equal("CHEST OPEN FAILED! THERE WAS A PROBLEM OPENING YOUR CHEST.", PopupText());
        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.FreeChestScreen));
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.MainMenu));
        Assert.Equal("ChestAppear", State(menu.freeChestReward));
        Assert.Empty(Account.Inventory);
        Assert.Equal(500, Account.Currencies["CO"]);
    }

    // ---- the next level's rewards ----

    [Fact]
    public void TheNextRewardScreenPreviewsTheRewardsOfTheNextLevel()
    {
        // At level 4 the screen previews the rewards listed for the next level.
        var menu = Menu(a => a.Statistics["Level"] = 4);

        Press(menu.nextRewardButton);

        var chests = ((System.Collections.Generic.List<NextRewardScreen.NextRewardChest>)SceneKit.Get(menu.nextReward, "chestGroups")).Where(g => g.uiGroup.activeSelf);
        var abilities = ((System.Collections.Generic.List<NextRewardScreen.NextRewardAbility>)SceneKit.Get(menu.nextReward, "abilityGroups")).Where(g => g.uiGroup.activeSelf);
        // Only active groups count: one common chest and the Counter ability.
        Assert.Equal(new[] { ChestTypes.Common }, chests.Select(g => g.type));
        Assert.Equal(new[] { Warrior.Ability.EAbilityType.Counter }, abilities.Select(g => g.type));
        Assert.Equal("COMMON CHEST", TextOf(chests.Single().uiGroup.GetComponentInChildren<NextRewardScreenEntry>(), "entryName").text);
        Assert.Equal(("5", "90"), (TextOf(menu.nextReward, "gemsAmountText").text, TextOf(menu.nextReward, "coinsAmountText").text));
        // 5 gems and 90 coins, and no rune slot group for this level.
        Assert.False(((GameObject)SceneKit.Get(menu.nextReward, "runeSlotGroup")).activeSelf);

        Press(menu.closeNextRewardButton);
        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.NextReward));
    }
}
