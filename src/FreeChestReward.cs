/*
 * Runs the free chest opening as a state machine over States, where AdvanceState steps to the next
 * value in declaration order. SetState runs each state's one-time entry action, such as the server
 * request, animator triggers, sounds, showing cards or the OK button. Update polls input and
 * timers for the states that end on their own. The remaining states move on only when outside code
 * calls AdvanceState, SetState or the back-button handler. Awake spawns one chest and three hidden
 * reward cards that every run reuses. OnChestOpenSuccessful fills the rewards array and credits
 * currencies, and Finished resets everything back to ChestAppear.
 */
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using UnityEngine;

public class FreeChestReward : MonoBehaviour {
    private enum States { ChestAppear, CalculateRewards, Idle, Opening, Open, ShowingPrize, ChestDisappear, NextChestOrClaimPrompt, NextChestFallingIn, Finished }

    /// <summary>
    /// This constant sizes both card and reward arrays and sets where the slot index wraps in
    /// OnChestOpenSuccessful.
    /// </summary>
    public const int        NUM_REWARDS_FROM_CHEST = 3; // Hardcoded elsewhere

    [Header("Chest")]
    [SerializeField] GameObject chestPrefab;
    [SerializeField] Transform  chestParentContainer;
    [SerializeField] Material   purpleChestMaterial, purpleKeyMaterial;

    [Header("Rewards")]
    public Camera camera3D;
    [SerializeField] Transform  rewardCardParentContainer;
    [SerializeField] GameObject rewardCardPrefab;
    public GameObject OKButton;

    // General
    LootBox lootBoxScript;
    /// <summary>
    /// Starts as ChestAppear, the enum's first value, before any SetState call.
    /// </summary>
    States state;
    ChestTypes chestType;
    /// <summary>
    /// Set on every SetState, so the duration checks in Update count from entering the current
    /// state.
    /// </summary>
    float stateStartTime;
    public static FreeChestReward instance;

    // Transition
    PanelSwitchNotifier panelSwitchNotifier;

    [SerializeField] string animIntroName        = "FX_LootBox_Intro";
    [SerializeField] string animOpenTrigger      = "Open";
    [SerializeField] string animDisappearTrigger = "Disappear";
    [SerializeField] string anim2DTo3DTrigger    = "SwitchTo3D";

    Animator chestAnimator { get { return lootBoxScript.lootBoxAnimator; } }

    ChestRewardCard[] rewardCards       = new ChestRewardCard[NUM_REWARDS_FROM_CHEST];
    /// <summary>
    /// Parallel to rewardCards: rewards[i] is shown on rewardCards[i] in ShowingPrize.
    /// </summary>
    ChestRewardScreen.Reward[] rewards  = new ChestRewardScreen.Reward[NUM_REWARDS_FROM_CHEST];

    /// <summary>
    /// Seconds spent in Open, ShowingPrize and ChestDisappear before Update advances automatically.
    /// </summary>
    float rewardsShowingDuration        = .5f;
    float prizeDisplayDuration          = 2.0f;
    float disappearAnimDuration         = .5f;

    float cameraStartingOrthoSize;
    /// <summary>
    /// A smaller orthographic size shows less of the scene, so moving toward 2.5 zooms in.
    /// </summary>
    float zoomedInOrthoSize             = 2.5f;

    /// <summary>
    /// Relies on the enum order matching the sequence; from Finished the result is no named state,
    /// but SetState(Finished) immediately resets to ChestAppear, so state never rests there.
    /// </summary>
    public void AdvanceState()          { SetState(state + 1); }
    public void ResetState()            { SetState(States.ChestAppear); }
    public void SetFinishState()        {SetState(States.Finished); }

    private void Awake() {
        instance = this;
        SpawnLootBox();
        SpawnRewardCards();
        // Captured before any zoom so ResetFromChestAppear can restore it.
        cameraStartingOrthoSize = camera3D.orthographicSize;
        panelSwitchNotifier = gameObject.GetComponent<PanelSwitchNotifier>();
    }

    private void Update() {
        switch (state) {
            case States.ChestAppear:
                break;
            case States.CalculateRewards:
                break;
            case States.Idle:
                // Any primary mouse press or tap anywhere opens the chest.
                if (Input.GetMouseButtonDown(0)) {
                    AdvanceState();
                }
                break;
            case States.Opening:
                break;
            case States.Open:
                if (Time.time > stateStartTime + rewardsShowingDuration) {
                    AdvanceState();
                }
                break;
            case States.ShowingPrize:
                if (Time.time > stateStartTime + prizeDisplayDuration) {
                    AdvanceState();
                }
                else {
                    // The lerp fraction runs from 0 to 1 over prizeDisplayDuration; with a start
                    // size of 5, at 1 second the size is 5 + (2.5 - 5) * 0.5 = 3.75.
                    camera3D.orthographicSize = Mathf.LerpUnclamped(cameraStartingOrthoSize, zoomedInOrthoSize, (Time.time - stateStartTime) / prizeDisplayDuration);
                }
                break;
            case States.ChestDisappear:
                if (Time.time > stateStartTime + disappearAnimDuration) {
                    AdvanceState();
                }
                break;
            case States.NextChestOrClaimPrompt:
                break;
            case States.NextChestFallingIn:
                break;
            case States.Finished:
                break;
            default:
                throw new UnityException("Unhandled State " + state);
        }
    }

    void SpawnLootBox() {
        GameObject chestGO = Instantiate(chestPrefab, chestParentContainer);
        lootBoxScript = chestGO.GetComponent<LootBox>();
        if (lootBoxScript == null) {
            throw new UnityException("Could not find LootBox component on '" + chestPrefab.name + "'");
        }

        // Applies the purple chest and key materials over the prefab's own ones.
        lootBoxScript.SwapMaterials(purpleChestMaterial, purpleKeyMaterial); // Override anim material
        AnimationEventRelay.LinkChildAnimRelays (this.gameObject);
    }
    

    /// <summary>
    /// Cards are created once and hidden; a null component on any card aborts Awake with an
    /// exception.
    /// </summary>
    void SpawnRewardCards() {
        // Spawn a grey placeholder for each of the 3 possible items from our chest
        for (int i = 0; i < rewardCards.Length; i++) {
            GameObject rewardCard = Instantiate(rewardCardPrefab, rewardCardParentContainer);
            rewardCards[i] = rewardCard.GetComponent<ChestRewardCard>();
            if (rewardCards[i] == null) {
                throw new UnityException("Could not find ChestRewardCard component on '" + rewardCardPrefab + "'");
            }
            rewardCards[i].gameObject.SetActive(false);
        }
    }
    
    void SetState(States a_state) {
        States prevState = state;
        // State and start time are updated before the entry switch, so an entry action that calls
        // SetState again, as Finished does, overwrites them.
        state = a_state;
        stateStartTime = Time.time;
        switch (state) {
            case States.ChestAppear:
                // Entering this state is handled below in 'ResetFromChestAppear()' below
                break;
            case States.CalculateRewards:
                // The server call completes later through OnChestOpenSuccessful or
                // OnChestOpenFailed, and both hide the spinning screen.
                PlayfabManager.instance.UseChest(
                    ChestTypes.Free,
                    OnChestOpenSuccessful, 
                    OnChestOpenFailed
                );

                // anim to load screen
                PanelManager.Instance.EnableScreen(PanelID.SpinningAnimator);
                break;
            case States.Idle:
                chestAnimator.SetTrigger("Excited");

                AudioController.Play("UI_Loot_Unlock");
                break;
            case States.Opening:
                chestAnimator.SetTrigger(animOpenTrigger);
                break;
            case States.Open:
                AudioController.Play("UI_Loot_Open");

                lootBoxScript.openPFX.SetActive(false);
                // Deactivating first makes the effect object go through activation again even if
                // it was still active.
                lootBoxScript.openPFX.SetActive(true);
                break;
            case States.ShowingPrize:
                for (int i = 0; i < rewardCards.Length; ++i) {
                    rewardCards[i].gameObject.SetActive(true);
                    // The loop index doubles as the card position, so slot 0, 1 and 2 map to the
                    // first three ChestRewardCard.Positions values.
                    rewardCards[i].Populate(rewards[i], (ChestRewardCard.Positions)i, true);
                }
                break;
            case States.ChestDisappear:
                chestAnimator.SetTrigger(animDisappearTrigger);
                break;
            case States.NextChestOrClaimPrompt:
                // Currencies were added silently when rewards arrived, so the displayed counts
                // only change once the claim prompt appears.
                Inventory.currencies.UpdateUI (Inventory.CurrencyTypes.Gems);
                Inventory.currencies.UpdateUI (Inventory.CurrencyTypes.PowerBlobs);
                Inventory.currencies.UpdateUI (Inventory.CurrencyTypes.Coins);
                OKButton.SetActive(true);
                lootBoxScript.openPFX.SetActive(false);
                break;
            case States.NextChestFallingIn:
                break;
            case States.Finished:
                // Back to first screen
                ResetState();
                ResetFromChestAppear();
                break;
            default:
                throw new UnityException("Unhandled State " + state);
        }
    }

    void ResetFromChestAppear() {
        OKButton.SetActive(false);
    
        for (int i = 0; i < rewardCards.Length; i++) {
            rewardCards[i].gameObject.SetActive(false);
        }
        camera3D.orthographicSize = cameraStartingOrthoSize;
    }

    /// <summary>
    /// a_duplicateIds is indexed in step with a_obtainedItems and must be at least as long; an
    /// empty entry means the item is new to the player.
    /// </summary>
    public void OnChestOpenSuccessful(List<ItemInstance> a_obtainedItems, string[] a_duplicateIds, string freetime)
    {
        PlayfabManager.instance.LogEvent(
               StaticStrings.AnalyticEvents.purchasedChest,
               new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.chestType, ChestTypes.Free.ToString())
           );
        // A random start slot shuffles the card layout; starting at 2 with three items fills slots
        // 2, 0, 1.
        int gridCellIndex = UnityEngine.Random.Range(0, NUM_REWARDS_FROM_CHEST);
        // The next unlock time comes from the server's response.
        PlayfabManager.instance.nextFreeChestTime = ConvertTime(freetime);
        for (int i = 0; i < a_obtainedItems.Count; ++i)
        {
            rewards[gridCellIndex] = new ChestRewardScreen.Reward(a_obtainedItems[i], a_duplicateIds[i]);

            // Currency items are matched by ItemId prefix and credited locally without a UI
            // refresh. The other items only raise notification badges, and only when they are new.
            if (a_obtainedItems[i].ItemId.StartsWith("GemPack"))
            {
                Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.Gems, rewards[gridCellIndex].itemCount);               
            }
            else if (a_obtainedItems[i].ItemId.StartsWith("Gem_"))
            {
                Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.Gems, rewards[gridCellIndex].itemCount);              
            }
            else if (a_obtainedItems[i].ItemId.StartsWith("Coin_"))
            {
                Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.Coins, rewards[gridCellIndex].itemCount);               
            }
            else if (a_obtainedItems[i].ItemId.StartsWith("PowerGelPack"))
            {
                Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.PowerBlobs, rewards[gridCellIndex].itemCount);
            }
            else if (string.IsNullOrEmpty(a_duplicateIds[i]))
            {
                if(rewards[gridCellIndex].itemType == ChestItemTypes.Rune)
                {
                    NotiIcon.SetCatalogueItemNotSelected(a_obtainedItems[i].ItemId);
                    NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Upgrades_Runes);
                    NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.MainMenu_Upgrades);
                }
                else
                {
                    NotiIcon.SetCatalogueItemNotSelected(a_obtainedItems[i].ItemId);
                    // Unlisted equipment types still get the item and loadout badges, just no
                    // category badge.
                    switch (SelectionMenuEquipment.GetTypeFromPlayFabItemId(a_obtainedItems[i].ItemId))
                    {
                        case SelectionMenuEquipment.EquipmentTypes.COLOR:
                            NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Equipment_Color);
                            break;
                        case SelectionMenuEquipment.EquipmentTypes.HAT:
                            NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Equipment_Hats);
                            break;
                        case SelectionMenuEquipment.EquipmentTypes.FACE:
                            NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Equipment_Faces);
                            break;
                        case SelectionMenuEquipment.EquipmentTypes.TAIL:
                            NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Equipment_Tails);
                            break;
                        case SelectionMenuEquipment.EquipmentTypes.WEAPON:
                            NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Equipment_Weapons);
                            break;
                    }
                    NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.MainMenu_Loadout);
                }
            }
            ++gridCellIndex;
            // Wraps the slot back to 0 after the last slot, so more items than slots overwrite
            // earlier rewards.
            if (gridCellIndex > NUM_REWARDS_FROM_CHEST - 1) {
                gridCellIndex = 0;
            }
        }
        MenuManager.instance.equipMenu.PopulateItemsList();
        PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
        // Moves from CalculateRewards to Idle, which plays the excited animation and unlock sound.
        this.AdvanceState();
    }

    public void OnChestOpenFailed()
    {
        PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
        PopupMessageBase.PopupInfo popupInfo = new PopupMessageBase.PopupInfo(
            "CHEST OPEN FAILED!",
            null,
            "THERE WAS A PROBLEM OPENING YOUR CHEST.",
            "OK",
            PopupWindowContainer.PopupIDs.SingleOption,
            null,
            null
        );
        MenuManager.instance.popupController.PopupOrQueue(popupInfo, true);
        // Returns to ChestAppear without ResetFromChestAppear, which is fine here because no cards
        // or zoom were shown yet.
        SetState(States.ChestAppear);
        panelSwitchNotifier.Switch();
    }



    /// <summary>
    /// Empty input yields the current time, so the chest becomes free right away. A trailing Z is
    /// appended when absent, so both forms match the pattern. If parsing fails, TryParseExact sets
    /// res to DateTime.MinValue, and that value is returned.
    /// </summary>
    private DateTime ConvertTime(string date)
    {
        DateTime res = DateTime.UtcNow;
        if(!string.IsNullOrEmpty(date))
        {
            if (!date.EndsWith("Z")) date += "Z";
            if(DateTime.TryParseExact(date, "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out res))
            {
                res = res.ToUniversalTime();
            }
            else
            {
                Debug.LogError("Cannot convert time");
            }
        }

        return res;
       
    }
    /// <summary>
    /// Back in Idle skips the tap and starts opening. In the claim prompt it finishes and fades
    /// back to the main menu. Every other state ignores the button.
    /// </summary>
    public void OnAndroidBackButtonPushed()
    {
        switch(state)
        {
            case States.ChestAppear:
                break;
            case States.CalculateRewards:
                break;
            case States.Idle:
                // skip our way through!
                AdvanceState();
                break;
            case States.Opening:
                break;
            case States.Open:
                break;
            case States.ShowingPrize:
                break;
            case States.ChestDisappear:
                break;
            case States.NextChestOrClaimPrompt:
                SetFinishState();
                ChestFadeOut.instance.FadeOutChest(PanelID.MainMenu);
                break;
            case States.NextChestFallingIn:
                break;
            case States.Finished:
                break;
        }

    }
}
