/*
 * Drives the menu scene through its buttons, swipes and input fields and checks what each job
 * leaves behind. It covers the panels shown, the account's display name, data and statistics,
 * PlayerPrefs and the chat status a friend sees. Each test opens the menu through ToMenu with an
 * account setup such as Returning or PlayedTutorial. It advances the engine by frames, seconds or
 * RunUntil so UI transitions and account calls settle before asserting. Private fields are read by
 * name through SceneKit.Get, and panel visibility comes from the PanelManager singleton. Nickname,
 * navigation, popup, release-note, cosmetic, ability and logout/reset tests each start from a
 * fresh menu.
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
/// Menu jobs: the nickname, moving between screens and popups, cosmetics, the two abilities,
/// logging out and resetting.
/// </summary>
public class MenuTests : Game
{
    static bool Shown(PanelID a_id) => PanelManager.Instance.IsScreenEnabled(a_id);

    /// <summary> The weapon and hat a preview blob wears. </summary>
    static string Worn(SpawnObjectOnCreate a_preview)
    {
        // The hat is read from a private field. A missing hat leaves a trailing space, as in
        // "Weapon_Axe(Clone) " when no hat is worn.
        var art = a_preview.GetComponentInChildren<ArtContainer>();
        return art.weaponLocator.weaponArt.name + " " + ((Transform)SceneKit.Get(art, "spawnedHat"))?.name;
    }

    // ---- 1. nickname ----

    [Fact]
    public void NicknameSubmittedOnTheMenuIsSetOnTheAccountAndShown()
    {
        // The nickname screen is expected to be up as soon as this account reaches the menu.
        var menu = ToMenu(PlayedTutorial);
        Assert.True(Shown(PanelID.SetNickName));

        // Surrounding spaces are trimmed, so "  Blobby " is stored and shown as "Blobby" on the
        // account, the profile label and the network name.
        menu.nickNameInput.text = "  Blobby ";
        menu.submitNickNameButton.onClick.Invoke();
        EngineHost.RunFrames(2);

        Assert.Equal("Blobby", Account.DisplayName);
        Assert.Equal("Blobby", Label(menu.profileName));
        Assert.Equal("Blobby", PhotonNetwork.playerName);
        Assert.False(Shown(PanelID.SetNickName));
    }

    [Fact]
    public void NicknameTooShortTooLongOrTakenShowsItsErrorAndKeepsTheScreen()
    {
        // A second account claims "Taken" first, so the third attempt meets a name already in use.
        var other = PlayFabHost.CreateAccount("other device");
        PlayFabHost.As(other, () => PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = "Taken" }, _ => { }, _ => { }));
        var menu = ToMenu(PlayedTutorial);
        var error = TextOf(menu.setNickName, "m_errorText");

        // "ab" has 2 letters and "FourteenLetter" 14, and both get the length message; the taken
        // name gets its own message.
        foreach (var (name, message) in new[] { ("ab", "Name must be between"), ("FourteenLetter", "Name must be between"), ("Taken", "The name has been taken") })
        {
            menu.nickNameInput.text = name;
            menu.submitNickNameButton.onClick.Invoke();
            EngineHost.RunFrames(2);
            // The error label is the private m_errorText field of the nickname panel.
            Assert.StartsWith(message, error.text);
            Assert.True(error.gameObject.activeSelf && Shown(PanelID.SetNickName));
        }
        // None of the three attempts may set a display name or mark the nickname as set.
        Assert.Null(Account.DisplayName);
        Assert.False(PlayfabManager.instance.isSetNickName);
    }

    // ---- 2. pages, screens, popups ----

    static void Swipe(float a_fromX, float a_toX, bool a_touch)
    {
        // A press at the start x and y 500, one engine step, a release at the end x and another
        // step make a one-frame drag by touch or mouse.
        if (a_touch) Input.SetTouches(new Touch { position = new Vector2(a_fromX, 500f), phase = TouchPhase.Began });
        else
        {
            Input.mousePosition = new Vector3(a_fromX, 500f);
            Input.SetMouseButton(0, true);
        }
        EngineHost.Step();
        if (a_touch) Input.SetTouches(new Touch { position = new Vector2(a_toX, 500f), phase = TouchPhase.Ended });
        else
        {
            Input.mousePosition = new Vector3(a_toX, 500f);
            Input.SetMouseButton(0, false);
        }
        EngineHost.Step();
        // Called with no touches so the Ended touch is not left in place for later frames.
        Input.SetTouches();
        // One second lets the scroll animation settle before the current panel is read.
        EngineHost.RunSeconds(1f);
    }

    /// <summary>
    /// The tests use a panel's anchorMin.y as its slot: 0 is on screen, and negative or positive
    /// values lie to either side.
    /// </summary>
    static float Place(MenuScene a_menu, PanelID a_id) => ((RectTransform)a_menu[a_id].transform).anchorMin.y;

    [Fact]
    public void SwipesAndNavButtonsScrollBetweenTheScreens()
    {
        var menu = ToMenu(Returning);
        Assert.Equal(PanelID.MainMenu, menu.scroller.GetCurrentPanel());

        // A 400-pixel leftward mouse drag moves one panel along, from MainMenu to Upgrades.
        Swipe(1500f, 1100f, false);
        Assert.Equal(PanelID.Upgrades, menu.scroller.GetCurrentPanel());
        // After the move the five panels sit at -3 to 1, so Upgrades, fourth in the list, is at 0,
        // and only its nav button is not interactable.
        Assert.Equal(new[] { -3f, -2f, -1f, 0f, 1f }, menu.scroller.scrollPanelList.Select(p => Place(menu, p.id)));
        Assert.Equal(new[] { true, true, true, false, true }, menu.navButtons.Select(b => b.button.interactable));

        // A 600-pixel rightward touch drag brings MainMenu back to slot 0.
        Swipe(400f, 1000f, true);
        Assert.Equal(PanelID.MainMenu, menu.scroller.GetCurrentPanel());
        Assert.Equal(0f, Place(menu, PanelID.MainMenu));

        // Nav button 0 jumps to Profile. After the one-second move, that button is disabled and
        // the full-screen blocker is gone.
        menu.navButtons[0].button.onClick.Invoke();
        EngineHost.RunSeconds(1f);
        Assert.Equal(PanelID.Profile, menu.scroller.GetCurrentPanel());
        Assert.Equal(0f, Place(menu, PanelID.Profile));
        Assert.False(menu.navButtons[0].button.interactable || menu.menuManager.fullScreenBlocker.activeSelf);
    }

    [Fact]
    public void DragFollowsTheFingerAndAShortOneSpringsBack()
    {
        var menu = ToMenu(Returning);
        Input.mousePosition = new Vector3(1000f, 500f);
        Input.SetMouseButton(0, true);
        EngineHost.Step();
        // A 96-pixel drag shifts every panel by 0.05, so MainMenu moves to -0.05 and Upgrades to
        // 0.95 while the button is still held.
        Input.mousePosition = new Vector3(904f, 500f);
        EngineHost.Step();
        Assert.Equal(-0.05f, Place(menu, PanelID.MainMenu), 3);
        Assert.Equal(0.95f, Place(menu, PanelID.Upgrades), 3);

        // Released before reaching the threshold, the drag springs back to MainMenu at 0.
        Input.SetMouseButton(0, false);
        EngineHost.RunSeconds(1f);
        Assert.Equal(PanelID.MainMenu, menu.scroller.GetCurrentPanel());
        Assert.Equal(0f, Place(menu, PanelID.MainMenu));
    }

    [Fact]
    public void HidingAPanelHidesTheCompanionsNoOtherShownPanelLists()
    {
        var menu = ToMenu(Returning);
        Assert.True(Shown(PanelID.OptionButtons));
        // Settings is made to list OptionButtons, which MainMenu already shows.
        menu[PanelID.Settings].otherPanelsToShow = new[] { PanelID.OptionButtons };
        menu.settingsButton.onClick.Invoke();

        // OptionButtons stays shown because the open Settings panel still lists it.
        menu.panelManager.DisableScreen(PanelID.MainMenu);
        Assert.True(Shown(PanelID.OptionButtons));
        // Once Settings closes, no shown panel lists OptionButtons, so it is hidden and
        // deactivated.
        menu.closeSettingsButton.onClick.Invoke();
        Assert.False(Shown(PanelID.OptionButtons) || menu[PanelID.OptionButtons].gameObject.activeSelf);
        // Showing MainMenu again reactivates it.
        menu.panelManager.EnableScreen(PanelID.MainMenu);
        Assert.True(menu[PanelID.OptionButtons].gameObject.activeSelf);
    }

    [Fact]
    public void ASecondPopupWaitsForTheFirstToBeClosed()
    {
        var menu = ToMenu(Returning);
        // The lookup includes inactive children, because the popup window is hidden until a popup
        // opens.
        var window = menu.popup.GetComponentsInChildren<PopupWindowContainer>(true).First(c => c.popupId == PopupWindowContainer.PopupIDs.WithImage);

        // Both help buttons are pressed at once; the second popup is queued behind the first.
        // Button 0 is the 2v2 help and button 2 the free-for-all help.
        menu.gameModeHelpButtons[0].onClick.Invoke();
        menu.gameModeHelpButtons[2].onClick.Invoke();
        Assert.True(Shown(PanelID.Popups) && window.gameObject.activeSelf);
        Assert.Equal("ABOUT 2V2 MODE", TextOf(window, "titleText").text);

        // Closing the first popup brings up the queued one in the same window.
        Okay(0);
        Assert.Equal("ABOUT FREE-FOR-ALL MODE", TextOf(window, "titleText").text);
        Assert.True(Shown(PanelID.Popups));

        ((Button)SceneKit.Get(window, "cancelButton")).onClick.Invoke();
        Assert.False(Shown(PanelID.Popups));
    }

    [Fact]
    public void TutorialDialogueShowsUntilTappedThenPointsToThe5v5AndReleaseNotesWait()
    {
        // The account has a display name, so the nickname screen does not come ahead of the
        // dialogue.
        var menu = ToMenu(a => { a.Statistics["HasPlayedTutorial"] = (int)PlayerProfile.TutorialStates.HasEquippedItem; a.DisplayName = "Blob"; });
        Assert.True(Shown(PanelID.DialoguePopup));
        Assert.Equal("TIME FOR A REAL BATTLE! PLAY A 5V5 GAME WITH YOUR TEAM.", TextOf(menu.dialogue, "dialogueText").text);
        Assert.False(menu.menu.force5v5FTUE.activeSelf);

        // Only after the dialogue is dismissed does the 5v5 pointer appear. The release notes stay
        // hidden while the tutorial guides the player.
        menu.dismissDialogueButton.onClick.Invoke();
        Assert.False(Shown(PanelID.DialoguePopup));
        Assert.True(menu.menu.force5v5FTUE.activeSelf);
        Assert.False(Shown(PanelID.ReleaseNotes));
    }

    [Fact]
    public void ReleaseNotesShowOnceForThisBuildAndOnRequest()
    {
        var menu = ToMenu(Returning);
        Assert.True(Shown(PanelID.ReleaseNotes));
        Assert.StartsWith("WHAT'S NEW\n- ", menu.releaseNotesText.text);
        // Closing the notes stores the build date under ReleaseNotesShown, and that key keeps them
        // from showing again for the same build.
        menu.closeReleaseNotesButton.onClick.Invoke();
        Assert.False(Shown(PanelID.ReleaseNotes));
        Assert.Equal(CurrentBundleVersion.BuildDate, PlayerPrefs.GetString("ReleaseNotesShown"));

        // Reloading the menu with that key stored shows no notes, but the button still opens them.
        SceneManager.LoadScene("Menu");
        EngineHost.RunFrames(3);
        Assert.False(Shown(PanelID.ReleaseNotes));
        MenuScene.last.showReleaseNotesButton.onClick.Invoke();
        Assert.True(Shown(PanelID.ReleaseNotes));
    }

    // ---- 3. cosmetics ----

    [Fact]
    public void EquippedHatIsSavedAndWornAfterTheNextLoginWhileATriedOnWeaponIsNot()
    {
        // The account owns the crown but not the axe.
        var menu = ToMenu(a => { Returning(a); a.Inventory.Add(new ItemInstance { ItemId = "HAT_Crown", ItemInstanceId = "crown" }); });
        menu.navButtons[1].button.onClick.Invoke();
        EngineHost.RunSeconds(1f);

        menu.equipmentTabs[(int)SelectionMenuEquipment.EquipmentTypes.WEAPON].onClick.Invoke();
        // The unowned axe is only tried on, so the buy button shows its cost of 300.
        Press(EquipmentRow(menu, "WEAPON_Axe"));
        Assert.Equal("Weapon_Axe(Clone) ", Worn(menu.previews[0]));
        Assert.True(menu.buyEquipmentButton.gameObject.activeSelf);
        Assert.Equal("300", TextOf(menu.equipMenu, "buyButtonCostText").text);

        menu.equipmentTabs[(int)SelectionMenuEquipment.EquipmentTypes.HAT].onClick.Invoke();
        Press(EquipmentRow(menu, "HAT_Crown"));
        // The owned crown is worn on top of the tried-on axe, and the buy button goes away.
        Assert.Equal("Weapon_Axe(Clone) Hat_Crown(Clone)", Worn(menu.previews[0]));
        Assert.False(menu.buyEquipmentButton.gameObject.activeSelf);
        EngineHost.RunFrames(2);
        // Choices are saved as tab-separated lines in the account's PrefsString data.
        Assert.Contains("hatChoice\tHAT_Crown\n", Account.Data["PrefsString"].Value);

        // After the next login the owned crown is still worn while the tried-on axe is replaced by
        // the sword.
        menu = NextLogin();
        Assert.Equal("Weapon_Sword(Clone) Hat_Crown(Clone)", Worn(menu.previews[0]));
    }

    // ---- 4. abilities ----

    static AbilityListItem AbilityRow(MenuScene a_menu, EAbilityType a_type) =>
        Row<AbilityListItem>(a_menu.abilitySelection, r => (int)SceneKit.Get(r, "index") == (int)a_type - 1);

    [Fact]
    public void AbilityChosenForASlotIsEquippedAndTakenIntoTheNextMatch()
    {
        var menu = ToMenu(Returning);
        menu.navButtons[3].button.onClick.Invoke();
        menu.abilitySlotButtons[0].onClick.Invoke();
        Assert.True(Shown(PanelID.AbilitySelect));

        Press(AbilityRow(menu, EAbilityType.Shield));
        Assert.Equal("SHIELD", TextOf(menu.abilitySelection, "abilityNameText").text);
        menu.equipAbilityButton.onClick.Invoke();
        EngineHost.RunFrames(2);

        Assert.False(Shown(PanelID.AbilitySelect));
        Assert.Equal("SHIELD", ((Text[])SceneKit.Get(menu.abilityMenu, "slotNames"))[0].text);
        // Slots are numbered from 1: slot 1 now holds Shield while slot 2 keeps Dash.
        Assert.Equal((int)EAbilityType.Shield, SelectionMenuAbility.GetCurrentAbility(1));
        Assert.Equal((int)EAbilityType.Dash, SelectionMenuAbility.GetCurrentAbility(2));
        // The choice is stored as a tab-separated line in the account's PrefsInt data.
        Assert.Contains("abilityChoice1\t5\n", Account.Data["PrefsInt"].Value);

        // The offline match carries both slot choices into the local PlayerController's private
        // ability fields.
        menu.playOffline.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => PlayerController.localInstance != null, 15f), "no match");
        Assert.Equal(EAbilityType.Shield, SceneKit.Get(PlayerController.localInstance, "ability1"));
        Assert.Equal(EAbilityType.Dash, SceneKit.Get(PlayerController.localInstance, "ability2"));
    }

    [Fact]
    public void AbilityAboveThePlayersLevelStaysLockedAndTheOtherSlotsAbilitySwaps()
    {
        var menu = ToMenu(Returning);
        menu.abilitySlotButtons[0].onClick.Invoke();
        // Slam needs level 6, so the equip button is hidden, the unlock button shows and the row
        // shows as locked.
        Press(AbilityRow(menu, EAbilityType.Slam));
        Assert.False(menu.equipAbilityButton.gameObject.activeSelf);
        Assert.True(((GameObject)SceneKit.Get(menu.abilitySelection, "unlockButton")).activeSelf);
        Assert.Equal("6", TextOf(menu.abilitySelection, "requiredLevelText").text);
        Assert.True(((GameObject)SceneKit.Get(AbilityRow(menu, EAbilityType.Slam), "lockedHierarchy")).activeSelf);

        // Dash is picked for slot 1 while it sits in slot 2; afterwards slot 1 holds Dash and slot
        // 2 holds Counter.
        Press(AbilityRow(menu, EAbilityType.Dash));
        Assert.True(menu.equipAbilityButton.gameObject.activeSelf);
        menu.equipAbilityButton.onClick.Invoke();
        Assert.Equal((int)EAbilityType.Dash, SelectionMenuAbility.GetCurrentAbility(1));
        Assert.Equal((int)EAbilityType.Counter, SelectionMenuAbility.GetCurrentAbility(2));
    }

    // ---- 11. log out, reset ----

    [Fact]
    public void LogoutForgetsThisDevicesSignInAndAnotherAccountSignsIn()
    {
        // A second account, with its own username and password, belongs to another device.
        var alice = PlayFabHost.accounts[PlayFabHost.CreateAccount("alice's phone")];
        PlayedTutorial(alice);
        alice.DisplayName = "Alice";
        alice.Username = "alice";
        alice.Password = "secret1";
        var menu = ToMenu(Returning);

        menu.settingsButton.onClick.Invoke();
        menu.logoutButton.onClick.Invoke();
        Assert.Equal("Splash", Scene);
        // Logging out removes both saved sign-in keys, so the next start cannot sign in as this
        // device's account.
        Assert.False(PlayerPrefs.HasKey("LoginType") || PlayerPrefs.HasKey("LoginCustomId"));

        // Signing in by username and password loads that account, shows its name and records a
        // RECOVERABLE login.
        menu = Login(SignIn("alice", "secret1"));
        Assert.Equal(alice.PlayFabId, PlayfabManager.instance.UserID);
        Assert.Equal("Alice", Label(menu.profileName));
        Assert.Equal(PlayfabManager.PlayfabLoginType.RECOVERABLE, PlayfabManager.instance.loginType);
    }

    [Fact]
    public void ResetSignsOutClearsTheSavedDataAndTheGuestButtonMakesANewAccount()
    {
        var bob = new FriendsTests.Friend("Bob");
        // The befriended test friend can watch this account's chat status.
        var menu = ToMenu(a => { Returning(a); bob.Befriend(a); });
        var before = PlayfabManager.instance.UserID;
        // Chat must be online before the friend can see this player's status.
        Assert.True(EngineHost.RunUntil(() => ChatManager.Instance.IsChatOnline(), 5f));
        bob.GoOnline();
        // Polls the friend's chat for up to 2 s and compares the status stored for the old user
        // ID. GetValueOrDefault gives 0 when no status is stored.
        bool BobSees(int a_status) => EngineHost.RunUntil(() => { bob.chat.Service(); return bob.seen.GetValueOrDefault(before) == a_status; }, 2f);
        Assert.True(BobSees((int)ChatManager.UserStatus.ONLINE));

        menu.settingsButton.onClick.Invoke();
        menu.resetButton.onClick.Invoke();

        Assert.Equal("Splash", Scene);
        // Reset removes the saved custom ID along with the sign-in.
        Assert.False(PlayerPrefs.HasKey("LoginCustomId"));
        Assert.True(BobSees(0), "Bob still sees the old player online"); // Photon Chat's offline

        // The guest button creates a new account, with a different ID and a tutorial stat back at
        // 0.
        Login(() => SplashScene.last.guestButton.onClick.Invoke());
        Assert.NotEqual(before, PlayfabManager.instance.UserID);
        Assert.Equal(0, PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial));
    }
}
