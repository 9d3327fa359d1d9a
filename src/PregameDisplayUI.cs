/*
 * Drives the pregame lobby screen, which shows a player count, podiums for the local team and
 * landing effects. Awake prepares each podium's model and effect instances. Update refreshes the
 * countdown and count every frame and rebuilds the podiums once a second. Animation events call
 * back into PlayLandPFX. A static instance lets the front countdown and the blob animation
 * receivers reach this screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PregameDisplayUI : MonoBehaviour {
	[SerializeField] Text playerCount;
	[SerializeField] Text maxPlayerCount;
	[SerializeField] private PodiumData[] podiumData;
	[SerializeField] private Material emptyPodiumMat;
	[SerializeField] private Material filledPodiumMat;
	[SerializeField] private Material reflectionRingEmptyMat;
	[SerializeField] private Material reflectionRingFilledMat;
	
	List<Controller> ownTeamControllers = new List<Controller>();
    [SerializeField] float waitingElipseChangeTime;
    /// <summary>
    /// Time.time after which the podiums may be rebuilt. Starting at zero makes the first Update
    /// rebuild at once.
    /// </summary>
    float nextTimeToRefreshList = 0;

    static public PregameDisplayUI instance;

	[System.Serializable]
	public class PodiumData {
		public Renderer podiumRenderer;
		public Renderer reflectionRing;
		public GameObject podiumPFX;
		public GameObject podiumGameObject;
		public GameObject waitingText;
		public SpawnObjectOnCreate playerBlobSpawner;
		internal ArtContainer playerBlob;
		public Animator blobParentAnimator;
		public Transform onLandPFXParent;
		public GameObject onLandPFX;
		public Transform onSpawnPFXParent;
		public GameObject onSpawnPFX;
		public Transform levelIconParent;
		internal LevelIcon levelIcon;
	}

	void Awake() {
		instance = this;

		for(int i = 0; i < podiumData.Length; i++) {
			// Spawns or fetches each podium's character model so Update can equip and show it.
			podiumData[i].playerBlob = podiumData[i].playerBlobSpawner.GetSpawnedObjectOrSpawnIfNotYetSpawned().GetComponent<ArtContainer>();

			if(podiumData[i].onLandPFX) {
				// Replaces the prefab reference with an inactive instance under its parent, so
				// later code toggles this instance instead of spawning another.
				podiumData[i].onLandPFX = (GameObject)Instantiate(podiumData[i].onLandPFX, podiumData[i].onLandPFXParent.position, podiumData[i].onLandPFXParent.rotation, podiumData[i].onLandPFXParent);
				podiumData[i].onLandPFX.SetActive(false);
			}

			if(podiumData[i].onSpawnPFX) {
				podiumData[i].onSpawnPFX = (GameObject)Instantiate(podiumData[i].onSpawnPFX, podiumData[i].onSpawnPFXParent.position, podiumData[i].onSpawnPFXParent.rotation, podiumData[i].onSpawnPFXParent);
				podiumData[i].onSpawnPFX.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Turning the effect off and then on restarts it on every landing. Podium 0 gets the centre
	/// shake, 1 to 2 the side shake and 3 to 4 the outer shake; other indices get the effect only.
	/// </summary>
	public void PlayLandPFX(int podiumIndex) {
		if(podiumData[podiumIndex].onLandPFX) {
			podiumData[podiumIndex].onLandPFX.SetActive(false);
			podiumData[podiumIndex].onLandPFX.SetActive(true);
		}
		switch(podiumIndex) {
			case 0:
			CameraShake.pregameInstance.StartCameraShake("PregameCenterPlayer");
				AudioController.Play("NPC_Slam");
				break;
			case 1:
			case 2:
			CameraShake.pregameInstance.StartCameraShake("PregameSidePlayers");
				AudioController.Play("NPC_Slam");
				break;
			case 3:
			case 4:
			CameraShake.pregameInstance.StartCameraShake("PregameOuterPlayers");
				AudioController.Play("NPC_Slam");
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Refreshes the count before activation so the number is current when the screen appears.
	/// </summary>
	public void SetShown(bool shown) {
		if(shown) {
			UpdatePlayerCountText();
		}
		gameObject.SetActive(shown);
	}

	/// <summary>
	/// Shows the larger of the controller count (1 if the list is null) and a value that climbs
	/// from 0 to 10 as the display time falls. With PregameTime5v5 at 60 and 30 shown: 10 * (60 -
	/// 30) / 60 = 5. Nothing changes outside a room.
	/// </summary>
	public void UpdatePlayerCountText() {
		if(PhotonNetwork.room != null) {
			maxPlayerCount.text = PhotonNetwork.room.MaxPlayers.ToString();
			float displayTime = PhotonGameController.instance.GetDisplayTime();
			float defaultDisplayTime = Variables.GetInt("PregameTime5v5");
			int timeCalculation = (int)(10 * (defaultDisplayTime - displayTime) / defaultDisplayTime);
			int waitingForPlayers = (Controller.instances == null ? 1 : Controller.instances.Count);
			playerCount.text = ((timeCalculation > waitingForPlayers) ? timeCalculation : waitingForPlayers).ToString();
		}
	}

	/// <summary>
	/// Replaces the timer with the large countdown near the end of pregame.
	/// </summary>
	public void PregameAlmostEnded() {
		PregameDisplayInFront.instance.countdown.SetActive(true);
		PregameDisplayInFront.instance.timerContainer.gameObject.SetActive(false);
		UpdatePlayerCountText();
	}

	public void Back() {
        HUDManager.instance.QuitToMenu();
	}

	/// <summary>
	/// The countdown and count refresh every frame; the podium rebuild below is limited to once a
	/// second.
	/// </summary>
	void Update() {
		if(PhotonGameController.instance == null) {
			return;
		}
		PregameDisplayInFront.instance.RefreshCountdownText();
		UpdatePlayerCountText();

		if(Time.time > nextTimeToRefreshList) {
			nextTimeToRefreshList = Time.time + 1;
            if(PlayerController.localInstance != null) {
                string ownTeamText = string.Empty;
                string otherTeamText = string.Empty;

                int localTeam = PlayerController.localInstance.team;

                for(int i = 0; i < Controller.instances.Count; i++) {
                    Controller controller = Controller.instances[i];
                    if(controller.team == localTeam) {
                        ownTeamText += controller.playerNameString + "\n";
                    } else {
                        otherTeamText += controller.playerNameString + "\n";
                    }
                }

                // Setup the own team list
                ownTeamControllers.Clear();
                // The list stays empty until the local player has spawned, so every podium shows
                // as empty before then.
                if(PlayerController.localInstance.hasSpawnedFirstPlayer) {
                    ownTeamControllers.Add(PlayerController.localInstance);

                    for(int i = 0; i < Controller.instances.Count; i++) {

                        // With teams disabled, teammates are skipped as well, leaving only the
                        // local player.
                        if(Controller.instances[i].team != PlayerController.localInstance.team || !GameModeManager.instance.teamsEnabled) {
                            continue;
                        }
                        if(Controller.instances[i] == PlayerController.localInstance) {
                            continue;
                        }
                        if(!Controller.instances[i].hasSpawnedFirstPlayer) {
                            continue;
                        }
                        ownTeamControllers.Add(Controller.instances[i]);
                    }
                }

                // Slots past the list length are emptied. Other slots are rebuilt only when there
                // is no icon yet or its name no longer matches, so equipment and the spawn
                // animation are not replayed every second.
                for(int i = 0; i < podiumData.Length; i++) {
                    if(i >= ownTeamControllers.Count) {
						// Checking activeSelf makes the reset run once when a slot becomes empty,
						// not on every refresh.
						if(podiumData[i].playerBlob.gameObject.activeSelf) {
							podiumData[i].playerBlob.gameObject.SetActive(false);
							podiumData[i].podiumRenderer.sharedMaterial = emptyPodiumMat;
							podiumData[i].reflectionRing.sharedMaterial = reflectionRingEmptyMat;
							podiumData[i].podiumPFX.SetActive(false);
							podiumData[i].waitingText.SetActive(GameModeManager.instance.teamsEnabled);
							Helpers.RemoveAllChildren(podiumData[i].levelIconParent);
                        }

                    } else if(!podiumData[i].levelIcon || podiumData[i].levelIcon.nameText.text != ownTeamControllers[i].playerNameString) {
						podiumData[i].waitingText.SetActive(false);
						podiumData[i].playerBlob.EquipItems(
							Global.settings.weaponPrefabSingleHanded,
							Global.settings.shieldPrefab,
							Global.settings.hatPrefab,
							Global.settings.facePrefab,
							Global.settings.tailPrefab,
							
							Global.settings.weaponsSingleHanded[ownTeamControllers[i].equip.weapon],
							Global.settings.hats[ownTeamControllers[i].equip.hat],
							Global.settings.faces[ownTeamControllers[i].equip.face],
							Global.settings.tails[ownTeamControllers[i].equip.tail]
						);
						UnlockableColour colour = Global.settings.colours[ownTeamControllers[i].equip.colour];
						podiumData[i].playerBlob.SwapMaterial(colour.innerMaterial, colour.outerMaterial);
                        podiumData[i].playerBlob.gameObject.SetActive(true);
						podiumData[i].podiumRenderer.sharedMaterial = filledPodiumMat;
						podiumData[i].reflectionRing.sharedMaterial = reflectionRingFilledMat;
						podiumData[i].podiumPFX.SetActive(true);
						if(podiumData[i].onSpawnPFX) {
							podiumData[i].onSpawnPFX.SetActive(false);
							podiumData[i].onSpawnPFX.SetActive(true);
						}
						podiumData[i].blobParentAnimator.SetTrigger("Spawn");
						
						int eloRating = ownTeamControllers[i].eloRating;
						if(ownTeamControllers[i].isBot) {
							BotControllerStats.SingleDifficultyBotControllerStats botStats = ((BotController)ownTeamControllers[i]).stats;
							// Random.Range with integer bounds excludes the maximum, hence the +
							// 1. A rating of 100 with variance 50 becomes 50 to 150 inclusive, and
							// negative results are clamped to 0. The rating is rolled again on
							// each rebuild.
							eloRating += Random.Range(-botStats.eloCosmeticVariance, botStats.eloCosmeticVariance + 1);
							if(eloRating < 0) {
								eloRating = 0;
							}
						}
						// Old icons are removed, then the icon for the rating's band is spawned
						// and given the level, profile level and name. That name is what the
						// rebuild check compares.
						Helpers.RemoveAllChildren(podiumData[i].levelIconParent);
						LevelIconsStats.LevelIcon levelIconStats = LevelIconsStats.GetLevelIconStatsForElo(eloRating);
						GameObject iconObject = (GameObject)Instantiate(levelIconStats.icon, podiumData[i].levelIconParent.position, podiumData[i].levelIconParent.rotation, podiumData[i].levelIconParent);
						podiumData[i].levelIcon = iconObject.GetComponent<LevelIcon>();
						podiumData[i].levelIcon.Populate(levelIconStats.level, ownTeamControllers[i].profileLevel, ownTeamControllers[i].playerNameString);
                    }
                }

				// Without teams, only the centre podium at index 0 stays visible.
				if(!GameModeManager.instance.teamsEnabled) {
					for(int i = 1; i < podiumData.Length; i++) {
						podiumData[i].podiumGameObject.SetActive(false);
						podiumData[i].podiumPFX.SetActive(false);
					}
				}
            }
        }
	}
}
