/*
 * Shows whether the free chest can be claimed yet, by comparing the current UTC time against
 * PlayfabManager.instance.nextFreeChestTime. OnEnable and Update drive the chest animator's
 * "Active" flag, the button's interactability and whether the video or countdown object is shown.
 * While waiting, Update refreshes the countdown text every half second. A click plays a rewarded
 * ad video with FreeChest as its callback. On success, FreeChest transitions panels and advances
 * the FreeChestReward state machine. On failure or when there is no ad, it shows a popup, and
 * every outcome logs an analytics event.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;

public class FreeChestButton : MonoBehaviour
{
    bool m_isFreeChest;
    public bool isFreeChest
    {
        get
        {
            // A comparison result of zero or more means now is at or past the unlock time, so an
            // exact match already counts as free; the field is rewritten on every read.
            m_isFreeChest = System.DateTime.Compare(DateTime.UtcNow, PlayfabManager.instance.nextFreeChestTime) >= 0;
            return m_isFreeChest;
        }
    }

    private LootBox lootBoxScript;
    /// <summary>
    /// Reads through lootBoxScript, so it only works after Awake has assigned it.
    /// </summary>
    private Animator chestAnimator { get { return lootBoxScript.lootBoxAnimator; } }

    private Button freeChestBtton;

    public GameObject lootBoxObj;
    public GameObject videoObj;
    public GameObject timeObj;
    public Text TimeText;
    private string formatTime;

    PanelNotifier panelSwitchNotifier;

    FreeChestReward freeChestReward;

    private void Awake()
    {
        lootBoxScript = lootBoxObj.GetComponent<LootBox>();
        freeChestBtton = gameObject.GetComponent<Button>();
        panelSwitchNotifier = gameObject.GetComponent<PanelNotifier>();
        // GameObject.Find only finds the root if it is active, while the Transform.Find path also
        // reaches inactive children.
        freeChestReward = GameObject.Find("UIContainer").transform.Find("Canvas_Main/FreeChestScreen").GetComponent<FreeChestReward>();
        TimeText.text = string.Empty;
    }


    private void OnEnable()
    {
        // isFreeChest dereferences PlayfabManager.instance, so without it the visuals keep
        // whatever state they already had.
        if (PlayfabManager.instance != null)
        {
            if (isFreeChest)
            {
                chestAnimator.SetBool("Active", true);
                freeChestBtton.interactable = true;
                videoObj.SetActive(true);
                timeObj.SetActive(false);
            }
            else
            {
                chestAnimator.SetBool("Active", false);
                freeChestBtton.interactable = false;
                videoObj.SetActive(false);
                timeObj.SetActive(true);
            }
        }
    }

    public void UpdateCountDown()
    {
        TimeSpan timeSpan = PlayfabManager.instance.nextFreeChestTime - DateTime.UtcNow;
        // D2 pads each field to two digits; unlock at 15:30:10 with now 14:00:05 shows 01:30:05.
        TimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    float updateCountDownDelta = 0;
    /// <summary>
    /// Update only switches to the ready visuals; switching back to the waiting visuals happens
    /// only in OnEnable.
    /// </summary>
    void Update()
    {
        if (isFreeChest == false)
        {
            updateCountDownDelta += Time.deltaTime;
            if (updateCountDownDelta >= 0.5f)
            {
                // Resetting to zero rather than subtracting 0.5 lets small per-frame overshoots
                // drop out instead of carrying forward.
                updateCountDownDelta = 0;
                UpdateCountDown();
            }
        }
        else
        {
            chestAnimator.SetBool("Active", true);
            freeChestBtton.interactable = true;
            videoObj.SetActive(true);
            timeObj.SetActive(false);
        }
    }

    public void FreeChestButtonClick()
    {
        // Once the tutorial's HasClaimedChest flag is set, the click does nothing and no ad is
        // requested.
        if (PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasClaimedChest))
        {
            return;
        }
        Yodo1SdkManager.Instance.ShowAdVideo(FreeChest);
    }

    void FreeChest(Yodo1AdvertState state)
    {
        switch (state)
        {
            case Yodo1AdvertState.SUCCESSFUL:
                panelSwitchNotifier.TransitionAll();
                // The reward screen starts in ChestAppear, so this step moves it to
                // CalculateRewards, which requests the chest from the server.
                freeChestReward.AdvanceState();
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.FreeChest, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.FreeChestResult, "SUCCESS"));               
                break;

            case Yodo1AdvertState.FAIL:
                PopupMessageBase.PopupInfo popupInfo1 = new PopupMessageBase.PopupInfo(
                    "Video Play Failed",
                    null,
                    "You can get the reward only when the video played completely.",
                    "OK",
                    PopupWindowContainer.PopupIDs.SingleOption,
                    null,
                    null
                );
                MenuManager.instance.popupController.PopupOrQueue(popupInfo1, true);
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.FreeChest, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.FreeChestResult, "FAIL"));
                break;

            case Yodo1AdvertState.NOADVERT:
                PopupMessageBase.PopupInfo popupInfo2 = new PopupMessageBase.PopupInfo(
                    "NO VIDEO",
                    null,
                    "NO VIDEO TO PLAY" + '\n' + "PLEASE TRY AGAIN LATER",
                    "OK",
                    PopupWindowContainer.PopupIDs.SingleOption,
                    null,
                    null
                );
                MenuManager.instance.popupController.PopupOrQueue(popupInfo2, true);
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.FreeChest, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.FreeChestResult, "NOAD"));
                break;
        }
    }
}
