/*
 * Drives one player's controller on top of the Controller base, both for the copy this client owns
 * and for copies owned by others. The owning client sends its chosen abilities, meta skill levels,
 * rune multipliers and Elo to everyone by RPC in Awake. In Start it sets the name, equipment and
 * team colours, then either fills the game with bots (offline) or starts a periodic score resync
 * (online free-for-all). Each frame the owner works out a host score from recent framerate and
 * ping and publishes it as a Photon player property, but only after it has stayed different for a
 * set time. The attack methods reset the shared charge timers and pass the input on to the
 * controlled Player.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections.Generic;
using Warrior.Ability;

[DisallowMultipleComponent]
public class PlayerController : Controller
{
	#region VARIABLES

	#region DEBUG

	[Header("Debug")]
	private bool usingDebugControls = false;
	internal Vector3 debugForcedMoveDirection;
	#endregion

	#region HOST SCORE

	/// <summary>
	/// Host score tuning values are read from Variables in Awake, and only on the owning client; on
	/// copies owned by others they stay 0.
	/// </summary>
	private float pingHostScoreMultiplier = 0;
	private float fpsHostScoreMultiplier = 0;
	private float framerateToCutOffSendingHostScores = 0;
	private int minDifferenceInHostScoreBeforeSync = 0;
	private float timeAtDifferentHostScoreBeforeSync = 0;
	/// <summary>
	/// Counts the seconds the computed host score has stayed outside the sync threshold, and goes
	/// back to 0 when it returns inside the threshold or is published.
	/// </summary>
	private float currentTimeAtDifferentHostScore = 0;
	#endregion

	#region GODMODE
	public bool inGodMode { get; private set; }
	#endregion
	#region REWARDS
	public int gemsGained { get; set; }

	public int profileXPGained { get; set; }

	public int coinsGained { get; set; }

	#endregion

	internal float totalTimeAlive = 0;
	/// <summary>
	/// Is assigned in Awake by the controller whose view this client owns.
	/// </summary>
	public static PlayerController localInstance;
	/// <summary>
	/// Seconds between the master client's score broadcasts in ResyncPlayerScores.
	/// </summary>
	private const float SYNC_PLAYER_SCORE_FREQUENCY = 10F;

	#endregion

	#region UNITY CALLBACKS
	protected override void Awake ()
	{
		base.Awake ();

		// Only the owner reads local profile, skill and rune data. The loadout RPC is buffered, so
		// players who join later still receive it.
		if (isMine) {
			localInstance = this;
			byte abilityOne = (byte)SelectionMenuAbility.GetCurrentAbility (1);
			byte abilityTwo = (byte)SelectionMenuAbility.GetCurrentAbility (2);
			// Both ability meta levels are always sent as 0.
			byte abilityOneMeta = 0;
			byte abilityTwoMeta = 0;
			byte healthMeta = (byte)MetaSkillsStats.sortedStats [SkillType.HealthBoost].level;
			byte damageMeta = (byte)MetaSkillsStats.sortedStats [SkillType.DamageBoost].level;
			byte speedMeta = (byte)MetaSkillsStats.sortedStats [SkillType.SpeedBoost].level;
			byte spinMeta = (byte)MetaSkillsStats.sortedStats [SkillType.Spin].level;
			byte reachMeta = (byte)MetaSkillsStats.sortedStats [SkillType.Reach].level;
			byte spikeMeta = (byte)MetaSkillsStats.sortedStats [SkillType.SpikeDrop].level;
			profileLevel = PlayerProfile.GetStat (PlayerProfile.Stats.Level, 0);
			// Fills the five rune multiplier fields inherited from the base, which the RPC below
			// then sends.
			RuneManager.GetTotalEquippedRuneMults (out damageRuneMult, out healthRuneMult, out moveSpeedRuneMult, out attackSpeedRuneMult, out magnetRuneMult);
			// Arguments follow the RPC signature order (health, speed, damage, spike, reach,
			// spin), which is not the order the locals above were read in.
			pv.RPC ("SetAbilitiesAndSkillsAndRunes", PhotonTargets.AllBufferedDontRemoveOnDisconnect, 
				abilityOne, abilityTwo, abilityOneMeta, abilityTwoMeta, 
				healthMeta, speedMeta, damageMeta, spikeMeta, reachMeta, spinMeta,
				damageRuneMult, healthRuneMult, moveSpeedRuneMult, attackSpeedRuneMult, magnetRuneMult);
			// Uses the configured starting Elo when the profile has none stored. This call is not
			// buffered, so players who join later do not get it from here.
			pv.RPC ("RpcSendElo", PhotonTargets.All, PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt (StaticStrings.DefaultVariablesKeys.startingElo)));

			pingHostScoreMultiplier = Variables.GetFloat ("PingHostScoreMultiplier");
			fpsHostScoreMultiplier = Variables.GetFloat ("FPSHostScoreMultiplier");
			minDifferenceInHostScoreBeforeSync = Variables.GetInt ("MinDifferenceInHostScoreBeforeSync");
			timeAtDifferentHostScoreBeforeSync = Variables.GetFloat ("TimeAtDifferentHostScoreBeforeSync");
			framerateToCutOffSendingHostScores = Variables.GetFloat ("FramerateToCutOffSendingHostScores");
			totalTimeAlive = 0;
		}
	}

	protected override void Start ()
	{
		base.Start ();

		// Online, the name and user id come from the Photon owner of this view, so every copy
		// shows its owner's name. Offline, only the locally saved name is available.
		if (!PhotonNetwork.offlineMode) {
			playerNameString = pv.owner.NickName;
			playFabUserID = pv.owner.UserId;
		} else {
			playerNameString = PlayerPrefs.GetString("name");
		}

		if (statsBar) {
			statsBar.SetName (playerNameString);
		}
				
		UniqueIdHasBeenSet ();

		if (isMine) {
			// Any cosmetic choice that has not been set is passed on as an empty string.
			Equipment equipment = new Equipment (PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty), 
				                      PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty), 
				                      PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty),
				                      PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty), 
				                      PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty)
			                      );
			team = PhotonNetworkManager.instance.GetPlayerTeam ();
			SetEquip (equipment, team);

			UIPlayerSkills.Instance.StartSkills ();

			// Recolours every other controller's stats bar as ally or enemy compared with the
			// local team. With teams disabled, sameTeam is false for everyone.
			for (int i = 0; i < instances.Count; i++) {
				if (instances [i] == this) {
					continue;
				}

				if (instances [i] == null) {
					Debug.LogError ("Why this is null ???");
					continue;
				}

				bool sameTeam = instances [i].team == team && GameModeManager.instance.teamsEnabled;
				instances [i].statsBar.SetTeam (sameTeam);
			}
		}

		if (PhotonNetwork.offlineMode) {
			BotManager.instance.FillGameWithBots ();
		} else {
			if (!GameModeManager.instance.teamsEnabled) {
				StartCoroutine (ResyncPlayerScores ());
			}

			// The master client opens the room and makes it visible once its own player has
			// started.
			if (PhotonNetwork.isMasterClient) {
				PhotonNetwork.room.IsOpen = true;
				PhotonNetwork.room.IsVisible = true;
			}
		}
	}

	protected override void Update ()
	{
		base.Update ();

		if (isMine) {
			// Below the cutoff framerate, -10000 is published when the timer first crosses the
			// threshold. This branch does not reset the timer, so once it is past the threshold
			// nothing more is published here.
			if (Framerate.Instance.m_fpsRecent < framerateToCutOffSendingHostScores) {
				if (currentTimeAtDifferentHostScore < timeAtDifferentHostScoreBeforeSync)
				{
					currentTimeAtDifferentHostScore += Time.deltaTime;
					if (currentTimeAtDifferentHostScore > timeAtDifferentHostScoreBeforeSync)
					{
						Hashtable hash = new Hashtable ();
						hash.Add ("hostScore", -10000);
						PhotonNetwork.SetPlayerCustomProperties (hash);
					}
				}
			} else {
				// Example: 60 fps × 2 − 100 ms ping × 0.5 = 70, cut to an int.
				int hostScore = (int)(Framerate.Instance.m_fpsRecent * fpsHostScoreMultiplier - PhotonNetwork.GetPing () * pingHostScoreMultiplier);
				// -10000 stands in when this player has never published a host score.
				int currentScoreInCustomProperties = -10000;
				if (PhotonNetwork.player.CustomProperties.ContainsKey ("hostScore")) {
					currentScoreInCustomProperties = (int)PhotonNetwork.player.CustomProperties ["hostScore"];
				}
				// With a minimum difference of 5 and 70 published, a new score of 76 advances the
				// timer and 74 resets it. Only a lasting difference triggers a publish.
				if (Mathf.Abs (hostScore - currentScoreInCustomProperties) > minDifferenceInHostScoreBeforeSync) {
					currentTimeAtDifferentHostScore += Time.deltaTime;
					if (currentTimeAtDifferentHostScore > timeAtDifferentHostScoreBeforeSync) {
						Hashtable hash = new Hashtable ();
						hash.Add ("hostScore", hostScore);
						PhotonNetwork.SetPlayerCustomProperties (hash);
						currentTimeAtDifferentHostScore = 0;
					}
				} else {
					currentTimeAtDifferentHostScore = 0;
				}
			}

			// Time alive builds up only on the owning client and only while the player is not
			// dead.
			if (!isDead) {
				totalTimeAlive += Time.deltaTime;
			}

			DebugUpdate ();
		}
	}
	#endregion

	public override void OnDeath () {
		// An invincible player skips the whole death, including the base handling and the death
		// screen.
		if (IsInvincible ()) {
			return;
		}

		base.OnDeath ();

		if (DeathCountUI.instance) {
			DeathCountUI.instance.UpdateDeathCount (deaths);
		}

		HUDManager.instance.ShowDeathScreen (myKiller);
	}
		
	public override void OnKill (Controller a_killedPlayer, Player.DamageTypes a_damageType, byte a_levelAtTimeOfKill) {
		base.OnKill (a_killedPlayer, a_damageType,a_levelAtTimeOfKill);

		// Only the local human player updates the HUD and profile. The tutorial replaces the kill
		// UI with tutorial progress, but medals are counted either way.
		if (isMine && !isBot) {
			if (GameModeManager.instance.inTutorial) {
				TutorialManager.instance.OnKilledBot ();
			} else {
				KillCountUI.instance.UpdateKillCount (kills);
				HUDManager.instance.killStreakPopup.DisplayKillStreakPopup (a_killedPlayer.playerNameString, killsThisLife);
				//если больше мульти килов
				if (killsThisLife > PlayerProfile.GetStat (PlayerProfile.Stats.MultiKills, 0)) {
					// Saves this life's streak as the new best multi-kill count.
					PlayerProfile.SetStat (PlayerProfile.Stats.MultiKills, killsThisLife);
				}
			}
			MedalsManager.instance.OnOwnPlayerKill (a_damageType, a_killedPlayer, a_levelAtTimeOfKill);
		}
	}

	public override void ResetState () {
		base.ResetState ();

		// Releases the virtual stick so a finger held during the previous life does not keep
		// steering.
		VirtualStick.controlInstance.FingerReleased ();

		myKiller = null;
	}

	/// <summary>
	/// Clears this match's rewards, killer and kill/death counters before play starts again.
	/// </summary>
	public override void ResetFromPregameFinishedAll () {
		base.ResetFromPregameFinishedAll ();

		gemsGained = 0;
		profileXPGained = 0;
		coinsGained = 0;

		myKiller = null;

		if (DeathCountUI.instance) {
			DeathCountUI.instance.UpdateDeathCount (0);
		}

		if (KillCountUI.instance) {
			KillCountUI.instance.UpdateKillCount (0);
		}
	}

    #region RPC CALLS

	[PunRPC]
	public override void AddScore (byte a_scoreToAdd) {
		base.AddScore (a_scoreToAdd);
	}
    #endregion

    #region CONTROLS

	public override Player SpawnPlayer (Vector3 a_position) {
		Player newlySpawned = base.SpawnPlayer (a_position);

		// The camera snap and shake reset only happen when a player now exists. The spawn sound
		// plays only for the local human's own player.
		if (controlledPlayer != null) {
			CameraLerp.instance.SnapToPosition ();
			CameraShake.instance.Reset ();

			if (newlySpawned.isMine && !newlySpawned.controller.isBot) {
				AudioController.Play ("Player_Spawn");
			}
		}

		// In free-for-all, a player spawned during the start countdown begins with movement
		// locked.
		if (PhotonGameController.instance.isInGameStartCountdown && !GameModeManager.instance.teamsEnabled) {
			SetMovementLocked (true);
		}

		return newlySpawned;
	}

	/// <summary>
	/// When Player.Attack returns false, both charge timers are set to -1, the value every reset
	/// here uses. With no live player, only the overall timer is reset.
	/// </summary>
	public void Attack () {
		if (controlledPlayer != null && !controlledPlayer.isDead) {
			if (!controlledPlayer.Attack ()) {
				timeChargingAttack = -1;
				timeChargingCurrentLevelOfAttack = -1;
			}
		} else {
			timeChargingAttack = -1;
		}
	}

	public void ReleasedAttack () {
		timeChargingAttack = -1;
		timeChargingCurrentLevelOfAttack = -1;
		shouldFaceChargingAttackDirection = false;
		isChargingAttack = false;
		isPreChargingAttack = false;

		if (controlledPlayer != null && !controlledPlayer.isDead) {
			controlledPlayer.ReleaseAttack ();
		}
	}

	/// <summary>
	/// If a dash is running while a skill is charging, the charge release is put off until that
	/// dash's OnAbilityEnded fires.
	/// </summary>
	public void ReleasedAttackWhileButtonsAreDisabled () {
		timeChargingAttack = -1;
		timeChargingCurrentLevelOfAttack = -1;

		if (controlledPlayer && mySkillTree.GetIsChargingSkill () && abilityComponent.currentAbility != null && abilityComponent.currentAbility.abilityType == EAbilityType.Dash) {
			abilityComponent.currentAbility.OnAbilityEnded += delegate (Ability ability) {
				mySkillTree.ChargingAttackRelease ();
			};
		}
	}
		
	/// <summary>
	/// Clears the local charge state and the player's charge, then tells all clients through
	/// RpcChargeRelease with the value 100.
	/// </summary>
	public void CancelledChargedAttack () {
		timeChargingAttack = -1;
		timeChargingCurrentLevelOfAttack = -1;

		if (isChargingAttack) {
			shouldFaceChargingAttackDirection = false;
			isChargingAttack = false;
		}
		isPreChargingAttack = false;

		if (controlledPlayer != null && !controlledPlayer.isDead) {
			controlledPlayer.CancelChargedAttack ();
		}

		pv.RPC ("RpcChargeRelease", PhotonTargets.All, (byte)100);
	}
	#endregion

	#region RPC CALLBACKS

	[PunRPC]
	void RpcSendElo (int a_elo) {
		eloRating = a_elo;
	}

	[PunRPC]
	void RpcCheckForBombKillMedal (byte a_bombKills) {
		MedalsManager.instance.OnBombKills (a_bombKills);
	}

	[PunRPC]
	public override void RpcAddEmote (byte a_emoteIndex) {
		base.RpcAddEmote (a_emoteIndex);
	}

	[PunRPC]
	protected override void RpcSetPreCharging () {
		base.RpcSetPreCharging ();
	}

	[PunRPC]
	protected override void SetAbilitiesAndSkillsAndRunes (
		byte a_ability1, byte a_ability2, byte a_metaLevel1, byte a_metaLevel2,
		byte a_healthMeta, byte a_speedMeta, byte a_damageMeta, byte a_spikeMeta, byte a_reachMeta, byte a_spinMeta,
		float a_runeDamageMult, float a_runeHealthMult, float a_runeMoveSpeedMult, float a_runeAttackSpeedMult, float a_runeMagnetMult)
	{
		base.SetAbilitiesAndSkillsAndRunes (a_ability1, a_ability2, a_metaLevel1, a_metaLevel2, a_healthMeta, a_speedMeta, a_damageMeta, a_spikeMeta, a_reachMeta, a_spinMeta,
			a_runeDamageMult, a_runeHealthMult, a_runeMoveSpeedMult, a_runeAttackSpeedMult, a_runeMagnetMult);
	}

	[PunRPC]
	void RpcDisconnectPlayers () {
		PhotonNetworkManager.instance.Disconnect ();
	}

	[PunRPC]
	protected override void RpcOnDeath () {
		base.RpcOnDeath ();
	}

	[PunRPC]
	protected override void RpcSetEquip (short a_colour, short a_weapon, short a_hat, short a_face, short a_tail, short a_boost, bool a_team, int a_profileLevel) {
		base.RpcSetEquip (a_colour, a_weapon, a_hat, a_face, a_tail, a_boost, a_team, a_profileLevel);
	}

	[PunRPC]
	protected override void RpcSendStateToNewController (int a_xp, byte a_level, float a_timeAlive, float a_pickupSpeedMult, 
		int a_score, byte[] a_skills) {
		base.RpcSendStateToNewController (a_xp, a_level, a_timeAlive, a_pickupSpeedMult, a_score, a_skills);
	}

	[PunRPC]
	protected override void RpcAddSkill (byte a_type) {
		base.RpcAddSkill (a_type);
	}

	[PunRPC]
	protected override void RpcResetSkills () {
		base.RpcResetSkills ();
	}

	[PunRPC]
	protected override void RpcChargeRelease (byte a_charge) {
		base.RpcChargeRelease (a_charge);
	}

	[PunRPC]
	protected override void RpcSetSkillCharge (byte a_chargeAmount) {
		base.RpcSetSkillCharge (a_chargeAmount);
	}

	[PunRPC]
	protected override void RpcResyncScore (int a_score) {
		base.RpcResyncScore (a_score);
	}
	#endregion

	/// <summary>
	/// When this client becomes master, it reruns each bot's master-change handling and the NPC
	/// spawner's setup.
	/// </summary>
	public void ChangedToMasterClient () {
		for (int i = 0; i < instances.Count; i++) {
			if (instances [i] != null) {
				if (instances [i].isBot) {
                    BotController bot = instances [i] as BotController;
					bot.OnMasterClientChanged ();
				}
			}
		}

		if (NPCSpawner.instance != null) {
			NPCSpawner.instance.SetUpSpawning ();
		}
	}

	public override void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info) {
		base.OnPhotonSerializeView (stream, info);
	}

	public override void UpdateNewlyConnectedPlayer (PhotonPlayer a_newPlayer) {
		base.UpdateNewlyConnectedPlayer (a_newPlayer);
	}

	/// <summary>
	/// Non-master clients keep looping too, so they start broadcasting if they become master. The
	/// loop stops once the game has ended.
	/// </summary>
	private IEnumerator ResyncPlayerScores () {
		while (true) {
			yield return new WaitForSeconds (SYNC_PLAYER_SCORE_FREQUENCY);
			if (PhotonGameController.instance.isGameEnded) {
				yield break;
			}
			if (PhotonNetwork.isMasterClient) {
				for (int i = 0; i < instances.Count; i++) {
					// Each score is sent through that controller's own view, so RpcResyncScore
					// runs on the matching controller on every client.
					instances [i].pv.RPC ("RpcResyncScore", PhotonTargets.All, instances [i].score);
				}
			}
		}
	}

	/// <summary>
	/// Keyboard axes feed the virtual stick as a normalized direction, and five touches at once
	/// hide the HUD.
	/// </summary>
	private void DebugUpdate () {
		//debug mobility controls
		float horizontal = Input.GetAxis ("Horizontal");
		float vertical = Input.GetAxis ("Vertical");
		if (Mathf.Abs (horizontal) > Mathf.Epsilon || Mathf.Abs (vertical) > Mathf.Epsilon) {
			usingDebugControls = true;
			VirtualStick.controlInstance.SetDirection (new Vector2 (horizontal, vertical).normalized);
		} else if (usingDebugControls) {
			VirtualStick.controlInstance.SetDirection (new Vector2 (0, 0));
			usingDebugControls = false;
		}

		//debug HUD
		if (Input.touchCount == 5) {
			HUDManager.instance.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Bots act one after another, with 0.3 seconds between bots that get to use their abilities.
	/// </summary>
	private IEnumerator DelayedDebugBotsUseStunAbility () {
		for (int i = 0; i < instances.Count; i++) {
			if (instances [i].isBot) {
                BotController bot = instances [i] as BotController;
				bot.UseAbilityIfOwned (EAbilityType.Slam);
				bot.UseAbilityIfOwned (EAbilityType.Shield);
				yield return new WaitForSeconds (0.3F);
			}
		}
	}

	/// <summary>
	/// After 0.1 s, moves the bot 3 units along x from the local player. With autoFireHook set, it
	/// also turns the bot to face the player, fires its hook and locks its movement.
	/// </summary>
	private IEnumerator DelayedDebugSetBotPosition (Controller a_bot, bool a_autoFireHook = false) {
	    yield return new WaitForSeconds(0.1f);

		if (a_bot && a_bot.controlledPlayer && controlledPlayer) {
			a_bot.controlledPlayer.transform.position = controlledPlayer.position + new Vector3 (3, 0, 0);
		}

		if (a_autoFireHook) {
			a_bot.controlledPlayer.transform.rotation = Quaternion.LookRotation (controlledPlayer.position - a_bot.controlledPlayer.position);
            BotController bot = a_bot as BotController;
			bot.UseAbilityIfOwned (EAbilityType.Hook);
			a_bot.SetMovementLocked (true);
		}
	}
}
