/*
 * Shows the ready room as a row of podiums, one slot per player, and drives one status button
 * whose meaning depends on whether the local user hosts the room and whether they are ready.
 * OnEnable first fills slot 0 from the local profile and hides the other slots, then UpdateStatus
 * redraws every slot from FriendsManager.ReadyRoomList, and it runs again whenever FriendsManager
 * raises UpdateStatusCallBack. ClickState turns a press into StartGame or SetReady calls, while
 * ResetStatusButton, ResetStatus and HostTipText change the label over time through Unity Invoke
 * timers. AddSelfToReadyRoom sets the host flag and OnDisable clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InviteDisplayUI : MonoBehaviour {

    /// <summary>
    /// Visual states of the status button; each one maps to a label and a sprite in
    /// ResetStatusButton.
    /// </summary>
    private enum ButtonType { START, READY, CANCEL, GRAY }

    [SerializeField]
    private Button statusButton;
    [SerializeField]
    private Button backButton;
    [SerializeField]
    private Image statusImage;
    [SerializeField]
    private Text statusText;
    [SerializeField]
    private Text tipText;

    [SerializeField]
    private PregameDisplayUI.PodiumData[] podiumData;
    [SerializeField]
    private PodiumExtraData[] podiumExtraData;
    [SerializeField]
    private Material emptyPodiumMat;
    [SerializeField]
    private Material filledPodiumMat;
    [SerializeField]
    private Material reflectionRingEmptyMat;
    [SerializeField]
    private Material reflectionRingFilledMat;

    private List<Controller> ownTeamControllers = new List<Controller>();
    private float nextTimeToRefreshList = 0;
    private int defaultPodiumLength = 5;

    /// <summary>
    /// Current dot suffix shown after the waiting text; HostTipText steps it through a cycle, and
    /// the starting value falls into its default case, which resets it to empty.
    /// </summary>
    private string tip = "Waiting host to start";
    /// <summary>
    /// Seconds left in the lock-out countdown that runs after a player marks ready; ClickState sets
    /// it and ResetStatus counts it down.
    /// </summary>
    private int count = 3;

    /// <summary>
    /// The local user's entry in the ready room list, found by matching the PlayFab user id; the
    /// non-host button state is read from its status.
    /// </summary>
    private GameFriendInfo tempGameFriendInfo;
    private int podiumLength;

    [System.Serializable]
    public class PodiumExtraData
    {
        public Transform levelIconParent;
        public Text waiting;
        public GameObject Ready;
    }

    public static InviteDisplayUI instance;

    private void Awake()
    {
        instance = this;

        // The slot count is taken from the arrays only when their lengths agree; for example 4 and
        // 4 give 4, while 4 and 5 fall back to defaultPodiumLength, which is 5.
        podiumLength = podiumData.Length == podiumExtraData.Length ? podiumData.Length : defaultPodiumLength;
        for (int i = 0; i < podiumLength; ++i)
        {
            // Each slot's blob is spawned once here, so the later code only shows, hides and
            // re-equips it.
            podiumData[i].playerBlob = podiumData[i].playerBlobSpawner.GetSpawnedObjectOrSpawnIfNotYetSpawned().GetComponent<ArtContainer>();
            if (podiumData[i].onLandPFX)
            {
                podiumData[i].onLandPFX.SetActive(false);
            }
            if (podiumData[i].onSpawnPFX)
            {
                podiumData[i].onSpawnPFX.SetActive(false);
            }
        }
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps room updates from reaching the
        // panel while it is inactive.
        FriendsManager.UpdateStatusCallBack += UpdateStatus;

        // The back button stays hidden until the HasPlayedTutorial stat reaches 4.
        bool NotPlayedTutorial = PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial) < 4;
        if (NotPlayedTutorial)
        {
            backButton.gameObject.SetActive(false);
        }
        else
        {
            backButton.gameObject.SetActive(true);
        }

        // A host starts on START and a guest starts on CANCEL; UpdateStatus below replaces this
        // once the room list is available.
        var buttonType = FriendsManager.Instance.isRoomHost ? ButtonType.START : ButtonType.CANCEL;
        ResetStatusButton(buttonType);

        for (int i = 0; i < podiumLength; ++i)
        {
            // Slot 0 shows the local player straight from the saved profile and elo, so the podium
            // is filled before any room data has arrived.
            if (i == 0) {
                Helpers.RemoveAllChildren(podiumExtraData[i].levelIconParent);
                int elo = PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));
                var levelIconStat = LevelIconsStats.GetLevelIconStatsForElo(elo);
				GameObject icon = Instantiate(levelIconStat.icon, podiumExtraData[i].levelIconParent.position, podiumExtraData[i].levelIconParent.rotation, podiumExtraData[i].levelIconParent);
				icon.GetComponent<LevelIcon>().Populate(levelIconStat.level, PlayerProfile.GetStat(PlayerProfile.Stats.Level), PlayerPrefs.GetString("name"), 0, 0, 0);
                podiumExtraData[i].waiting.gameObject.SetActive(false);

                // The saved cosmetic choices default to empty strings and are then used as keys
                // into the Global.settings lookups below.
                Equipment _equipment = new Equipment(
                    PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty),
                    PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty),
                    PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty),
			        PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty),
			        PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty)
                );

                podiumData[i].playerBlob.EquipItems(
                    Global.settings.weaponPrefabSingleHanded,
                    Global.settings.shieldPrefab,
                    Global.settings.hatPrefab,
                    Global.settings.facePrefab,
			        Global.settings.tailPrefab,
                    Global.settings.weaponsSingleHanded[_equipment.weapon],
                    Global.settings.hats[_equipment.hat],
                    Global.settings.faces[_equipment.face],
			        Global.settings.tails[_equipment.tail]);

                var colourSettings = Global.settings.colours[_equipment.colour];
                podiumData[i].playerBlob.SwapMaterial(colourSettings.innerMaterial, colourSettings.outerMaterial);

                podiumData[i].podiumRenderer.sharedMaterial = filledPodiumMat;
                podiumData[i].reflectionRing.sharedMaterial = reflectionRingFilledMat;
                podiumData[i].podiumPFX.SetActive(true);
                podiumData[i].playerBlob.gameObject.SetActive(true);
            }
            else { 
                podiumData[i].playerBlob.gameObject.SetActive(false);
                Helpers.RemoveAllChildren(podiumExtraData[i].levelIconParent);
                // Slots after the first are hidden here and wait for UpdateStatus to fill them
                // from the room list.
                podiumData[i].podiumPFX.SetActive(false);
            }
        }

        tipText.gameObject.SetActive(false);
        statusButton.enabled = true;
        // Any Photon room still joined is left before the ready room is shown.
        if (PhotonNetwork.inRoom)
            PhotonNetwork.Disconnect();

        UpdateStatus();
    }

    public void OnDisable()
    {
		FriendsManager.UpdateStatusCallBack -= UpdateStatus;

        for (int i = 0; i < podiumLength; ++i)
        {
            podiumExtraData[i].Ready.SetActive(false);
            podiumExtraData[i].waiting.gameObject.SetActive(true);
        }

        FriendsManager.Instance.MarkRoomHost(false);
    }

    public void AddSelfToReadyRoom()
    {
        FriendsManager.Instance.MarkRoomHost(true);
        ChatManager.Instance.UpdateClientStatus(ChatManager.UserStatus.READY_GAME);
        FriendsManager.Instance.AddSelfToReadyRoom(true);
    }

    void UpdateStatus()
    {
        var ReadyRoomList = FriendsManager.Instance.ReadyRoomList;

        // With no list yet, the slots and button keep whatever OnEnable set.
        if (ReadyRoomList == null)
            return;

		ownTeamControllers.Clear ();
		if (PlayerController.localInstance != null && PlayerController.localInstance.hasSpawnedFirstPlayer) {
			ownTeamControllers.Add (PlayerController.localInstance);
			for (int i = 0; i < Controller.instances.Count; ++i) {
				if (Controller.instances [i].team != PlayerController.localInstance.team || !GameModeManager.instance.teamsEnabled)
					continue;
				if (Controller.instances [i] == PlayerController.localInstance)
					continue;
				if (!Controller.instances [i].hasSpawnedFirstPlayer)
					continue;
				ownTeamControllers.Add (Controller.instances [i]);
			}
		}

		// Only players who are not the host count toward allready; for example a host, one
		// READY_GAME guest and one guest in any other status give false.
		bool allready = true;
		for (int i = 0; i < podiumLength; ++i)
		{
			// Slots with a matching list entry are filled, and slots beyond the list length are
			// shown as empty and waiting; entries past podiumLength are ignored.
			if (ReadyRoomList.Count > i)
			{
                //Find Self friend
                if(PlayfabManager.instance.UserID == ReadyRoomList[i].playfabID)
                {
                    // If no entry matches, the value from an earlier call is kept.
                    tempGameFriendInfo = ReadyRoomList[i];
                }

                if (!ReadyRoomList[i].isHost && ReadyRoomList[i].status != ChatManager.UserStatus.READY_GAME)
					allready = false;

                if (ReadyRoomList[i].status == ChatManager.UserStatus.READY_GAME)
                {
                    podiumExtraData[i].Ready.SetActive(true);
                }
                else
                {
                    podiumExtraData[i].Ready.SetActive(false);
                }

                // The old level icon is removed before a new one is made, so repeated refreshes do
                // not stack icons on the podium.
                Helpers.RemoveAllChildren(podiumExtraData[i].levelIconParent);
				var levelIconStat = LevelIconsStats.GetLevelIconStatsForElo (ReadyRoomList [i].eloRating);
				GameObject icon = Instantiate (levelIconStat.icon, podiumExtraData [i].levelIconParent.position, podiumExtraData [i].levelIconParent.rotation, podiumExtraData[i].levelIconParent);
				icon.GetComponent<LevelIcon> ().Populate (levelIconStat.level, ReadyRoomList [i].level, ReadyRoomList [i].name);
				podiumExtraData [i].waiting.gameObject.SetActive (false);
				podiumData [i].playerBlob.EquipItems (
					Global.settings.weaponPrefabSingleHanded,
					Global.settings.shieldPrefab,
					Global.settings.hatPrefab,
					Global.settings.facePrefab,
			        Global.settings.tailPrefab,
					Global.settings.weaponsSingleHanded [ReadyRoomList [i].equip.weapon],
					Global.settings.hats [ReadyRoomList [i].equip.hat],
					Global.settings.faces [ReadyRoomList [i].equip.face],
					Global.settings.tails [ReadyRoomList [i].equip.tail]);
				var colourSettings = Global.settings.colours [ReadyRoomList [i].equip.colour];
				podiumData [i].playerBlob.SwapMaterial (colourSettings.innerMaterial, colourSettings.outerMaterial);
				podiumData [i].podiumRenderer.sharedMaterial = filledPodiumMat;
				podiumData [i].reflectionRing.sharedMaterial = reflectionRingFilledMat;
				podiumData [i].podiumPFX.SetActive (true);
				podiumData [i].playerBlob.gameObject.SetActive (true);
				if (podiumData [i].onSpawnPFX) {
					// Switching the effect off and then on again restarts its activation, so the
					// spawn effect plays again on every refresh.
					podiumData [i].onSpawnPFX.SetActive (false);
					podiumData [i].onSpawnPFX.SetActive (true);
				}
			} else {
				Helpers.RemoveAllChildren (podiumExtraData [i].levelIconParent);
				podiumExtraData [i].waiting.gameObject.SetActive (true);
                podiumExtraData[i].Ready.SetActive(false);
                podiumData [i].playerBlob.gameObject.SetActive (false);
				podiumData [i].podiumRenderer.sharedMaterial = emptyPodiumMat;
				podiumData [i].reflectionRing.sharedMaterial = reflectionRingEmptyMat;
				podiumData [i].podiumPFX.SetActive (false);
			}
		}

        // The host gets an enabled START only once every guest is ready, and otherwise a disabled
        // gray START; a guest's button shows the opposite of their current ready state.
        if (FriendsManager.Instance.isRoomHost)
        {
            if (allready)
            {
                statusButton.enabled = true;
                ResetStatusButton(ButtonType.START);
            }
            else
            {
                statusButton.enabled = false;
                ResetStatusButton(ButtonType.GRAY);
            }
        }
        else if(tempGameFriendInfo.status == ChatManager.UserStatus.READY_GAME)
        {
            ResetStatusButton(ButtonType.CANCEL);
        }
        else
        {
            ResetStatusButton(ButtonType.READY);
        }
    }

    /// <summary>
    /// Runs every half second while the guest waits and steps the suffix from empty to one, two and
    /// three dots and then back to empty, appending it to the fixed waiting text.
    /// </summary>
    void HostTipText()
    {
        switch (tip)
        {
            case "":
                tip = ".";
                break;
            case ".":
                tip = ".. ";
                break;
            case ".. ":
                tip = "...";
                break;
            case "...":
                tip = string.Empty;
                break;
            default:
                tip = string.Empty;
                break;
        }

        tipText.text = string.Format("{0}{1}", "Waiting host to start", tip);
    }

    /// <summary>
    /// On Status Button Click
    /// </summary>
    public void ClickState()
    {
        // Falls back to searching the room list when UpdateStatus has not yet recorded the local
        // entry.
        if (tempGameFriendInfo == null)
        {
            tempGameFriendInfo = FriendsManager.Instance.ReadyRoomList.Find(user => user.playfabID == PlayfabManager.instance.UserID);
        }

        if (FriendsManager.Instance.isRoomHost)
        {
            FriendsManager.Instance.StartGame();
        }
        else
        {
            if (tempGameFriendInfo.status == ChatManager.UserStatus.READY_GAME)
            {
                // Un-readying stops the dot animation and gives back the back button before
                // setting the button to READY.
                CancelInvoke("HostTipText");
                tipText.gameObject.SetActive(false);
                FriendsManager.Instance.SetReady(false);
                backButton.gameObject.SetActive(true);
                ResetStatusButton(ButtonType.READY);
            }
            else
            {
                FriendsManager.Instance.SetReady(true);
                backButton.gameObject.SetActive(false);
                // Marking ready locks the button for about three seconds: it shows CANCEL(3) now,
                // and ResetStatus then shows 2 after one second, 1 after two, and re-enables it as
                // CANCEL after three.
                count = 3;
                statusButton.enabled = false;
                statusText.text = string.Format("<color=#767676FF>CANCEL({0})</color>", count);
                statusImage.sprite = loadSprite("MM_btn_tint");
                count--;
                InvokeRepeating("ResetStatus", 1, 1);
            }
        }
    }

    /// <summary>
    /// Called once a second by InvokeRepeating; while count is positive it only updates the number,
    /// and when it reaches zero it restores the CANCEL button and stops its own timer.
    /// </summary>
    void ResetStatus()
    {
        if (count > 0)
        {
            statusText.text = string.Format("<color=#767676FF>CANCEL({0})</color>", count);
        }
        else
        {
            ResetStatusButton(ButtonType.CANCEL);
            statusButton.enabled = true;
            CancelInvoke("ResetStatus");
        }
        count--;
    }

    private void ResetStatusButton(ButtonType type)
    {
        switch (type)
        {
            case ButtonType.START:
                statusText.text = "<color=#0C9440FF>START</color>";
                statusImage.sprite = loadSprite("MM_btn_teal");
                break;
            case ButtonType.READY:
                statusText.text = "<color=#0C9440FF>READY</color>";
                statusImage.sprite = loadSprite("MM_btn_teal");
                break;
            case ButtonType.CANCEL:
                statusText.text = "<color=#9C571BFF>CANCEL</color>";
                statusImage.sprite = loadSprite("MM_btn_gold");
                // CANCEL means the local user is waiting on the host, so the back button is hidden
                // and the dot animation restarts from empty.
                backButton.gameObject.SetActive(false);

                tip = string.Empty;
                tipText.gameObject.SetActive(true);
                // Cancelling first stops a second repeating timer from stacking on the first,
                // which would make the dots advance faster.
                CancelInvoke("HostTipText");
                InvokeRepeating("HostTipText", 1, 0.5f);

                break;
            case ButtonType.GRAY:
                statusText.text = "<color=#767676FF>START</color>";
                statusImage.sprite = loadSprite("MM_btn_tint");
                break;
            default:
                break;
        }
    }

    private Sprite loadSprite(string spriteName)
    {
        // Resources.Load looks the sprite up by path in a Resources folder and returns null when
        // none exists there.
        return Resources.Load<Sprite>(spriteName);
    }

    public void LeaveRoom()
    {
        // Leaves the ready room and then fades back to the main menu panel.
        FriendsManager.Instance.LeaveReadyRoom();
        ChestFadeOut.instance.FadeOutChest(PanelID.MainMenu);
    }
}
