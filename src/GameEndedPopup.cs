/*
 * Runs the end-of-round popup in two stages, with SetPlayerData needing to fill playerData before
 * Populate reads it. Populate fills the stats and start panels from the local PlayerController and
 * that score-ordered snapshot, declares the winner and records ranking stats. SwitchToSecondPanel
 * spawns one medal per medal type earned and sets start and target values for coins, XP and level.
 * Update then animates them each frame, revealing medals from last to first and adding each one's
 * XP to the target. A level-up pauses the animation for the chest panel until
 * ContinueFromLevelUpChestPanel resumes it, and AdvanceSecondStage skips the rest of the reveal or
 * quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameEndedPopup : HUDManagerWrapper {

	[SerializeField, Header("Stats Panel")]
	private Text npcsEatenAmountText;
	[SerializeField]
	private Text highestLevelAmountText;
	[SerializeField]
	private Text timeAliveAmountText;
	[SerializeField]
	private Text totalDeathsAmountText;
	[SerializeField]
	private Text totalKillsAmountText;

	[Header("Start Panel")]
	public GameObject startPanel;
	[SerializeField]
	private GameObject ffaHierarchy;
	[SerializeField]
	private GameObject teamDrawHierarchy;
	[SerializeField]
	private GameObject ownTeamWonHierarchy;
	[SerializeField]
	private GameObject otherTeamWonHierarchy;
	[SerializeField]
	private Text playerNameText;
	[SerializeField]
	private Text placementNumberText;
	[SerializeField]
	private Image ability1Image;
	[SerializeField]
	private Image ability2Image;
	[SerializeField]
	private Image[] skillsImages;
	[SerializeField]
	private Sprite defaultSkillSprite;
	[SerializeField]
	private Transform playerListParent;
	[SerializeField]
	private GameObject playerListEntryPrefab;
	[SerializeField]
	private Image leaderboardIcon;
	[SerializeField]
	private Image statsIcon;
	[SerializeField]
	private Color selectedTabColour;
	[SerializeField]
	private Color unselectedTabColour;
	[SerializeField]
	private SpawnObjectOnCreate playerSpawner;
	[SerializeField]
	private Text blueTeamScore;
	[SerializeField]
	private Text redTeamScore;
	[SerializeField]
	private GameObject teamContainer;

	[Header("Enemy Info panel")]
	public GameObject enemyInfoPanel;
	[SerializeField]
	private Text enemyNameText;
	[SerializeField]
	private Image enemyAbility1Image;
	[SerializeField]
	private Image enemyAbility2Image;
	[SerializeField]
	private Image[] enemySkillsImages;
	[SerializeField]
	private Text enemyKillsText;
	[SerializeField]
	private Text enemyDeathsText;
	[SerializeField]
	private Text enemyScoreText;
	[SerializeField]
	private SpawnObjectOnCreate enemySpawner;

	[Header("Second Panel")]
	[SerializeField]
	private GameObject secondPanel;
	[SerializeField]
	private Text addedXPText;
	[SerializeField]
	private Text currentXPText;
	[SerializeField]
	private Text totalXPText;
	[SerializeField]
	private Text addedGemsText;
	[SerializeField]
	private Text gemsText;
	[SerializeField]
	private Text addedCoinsText;
	[SerializeField]
	private Text coinsText;
	[SerializeField]
	private Text dialLevelText;
	[SerializeField]
	private Image xpDialFill;
	[SerializeField]
	private Image xpDialDelayedFill;
	/// <summary>
	/// Fraction of the dial image where zero XP sits; RemapFloatToBarValues squeezes a 0..1
	/// progress value into [barStartValue, barEndValue].
	/// </summary>
	[SerializeField, Range(0f, 1f)]
	private float barStartValue;
	[Range(0f, 1f), SerializeField]
	private float barEndValue;
	[SerializeField]
	private GameObject levelUpChestPanel;
	[SerializeField]
	private GameObject onLevelIncreasedPFX;
	[SerializeField]
	private ParticleSystem barIncrementingPFX;
	[SerializeField]
	private GameObject exitButton;
	[SerializeField]
	private GameObject nextButton;
	[SerializeField]
	private GraphicRaycaster panelRaycaster;

	[Header("Medals")]
	[SerializeField]
	private Transform medalParent;
	[SerializeField]
	private ScrollRect medalScroll;
	[SerializeField]
	private GameObject medalPrefab;
	/// <summary>
	/// Multiplied by the number of medals to give the duration of the scroll back in
	/// DelayedLerpToStart.
	/// </summary>
	[SerializeField]
	private float scrollBackToStartTimePerMedal = 1f;
	/// <summary>
	/// Only half of this, by integer division, is used, to pick which medal to centre when
	/// scrolling back.
	/// </summary>
	[SerializeField]
	private int medalsDisplayedAtOnce = 5;
	[SerializeField]
	private ScrollRectEnsureVisible medalScrollCenter;
	[SerializeField]
	private HorizontalLayoutGroup medalLayout;

	/// <summary>
	/// One entry per controller, ordered by HUDScoreboard.ScoreComparison, so an entry's index
	/// equals its placing.
	/// </summary>
	private EORPlayerData[] playerData;
	/// <summary>
	/// Gates the animation in Update; false before the second panel opens and while the level-up
	/// chest panel is shown.
	/// </summary>
	private bool updateSecondPanel;

	/// <summary>
	/// Drives the "+XP" text; climbs from zero to the local player's profileXPGained.
	/// </summary>
	private float lerpXPLeftToAdd = 0f;
	/// <summary>
	/// XP shown inside lerpLevel, wrapping to zero each time it passes lerpMaxXP, the XP needed for
	/// that level.
	/// </summary>
	private float lerpXP = 0f;
	private int lerpMaxXP = 0;
	internal int lerpLevel = 0;

	/// <summary>
	/// Countdown checked in Update; reset to delayAfterShowingMedal after each medal is revealed,
	/// and overwritten in Awake.
	/// </summary>
	private float delayBeforeIncrementingValues = 0.2f;
	private float lerpCoinsLeftToAdd = 0f;
	private float lerpCoins = 0f;
	/// <summary>
	/// Targets the animation moves toward; finalXP and finalLevel start without medal XP and grow
	/// as each medal is revealed.
	/// </summary>
	private int finalCoins = 0;
	private int finalXP = 0;
	private int finalLevel = 0;
	private float delayBeforeShowingChestPanel = 0.5f;
	/// <summary>
	/// Distance from the dial fill to the level text, used as the radius on which the particle
	/// effect travels around the dial.
	/// </summary>
	private float barRadius;
	private float coinIncrementSpeed;
	private float gemIncrementSpeed;
	private float xpIncrementSpeed;
	/// <summary>
	/// -1 until the second panel opens, then set to the medal count and counted down to 0 as medals
	/// are revealed.
	/// </summary>
	private int lastShownMedalIndex = -1;
	/// <summary>
	/// Seconds a single medal's XP takes to fill; Update divides the medal's XP by this to get the
	/// fill speed.
	/// </summary>
	private float medalXPIncrementDuration;
	/// <summary>
	/// While true, every UpdateSecondPanelUI call plays the tick sound.
	/// </summary>
	private bool isLerpingXP;
	/// <summary>
	/// Makes the finishing block in Update run only once.
	/// </summary>
	private bool screenFinished;
	private float delayAfterShowingMedal;
	private ArtContainer displayedPlayer;
	private ArtContainer displayedEnemy;

	internal List<SingleMedalUI> spawnedMedals = new List<SingleMedalUI>();

	public static GameEndedPopup instance;
	/// <summary>
	/// Registers the singleton and keeps the bar particles silent until XP starts moving. The
	/// tuning values read here override the inline defaults.
	/// </summary>
	void Awake () {
		instance = this;
		if(barIncrementingPFX) {
			ParticleSystem.EmissionModule emission = barIncrementingPFX.emission;
			emission.enabled = false;
		}
		delayBeforeIncrementingValues = Variables.GetFloat("GameEndedDelayBeforeIncrementingValues");
		gemIncrementSpeed = Variables.GetFloat("GameEndedGemIncrementSpeed");
		coinIncrementSpeed = Variables.GetFloat("GameEndedCoinIncrementSpeed");
		xpIncrementSpeed = Variables.GetFloat("GameEndedXPIncrementSpeed");
		delayBeforeShowingChestPanel = Variables.GetFloat("GameEndedDelayBeforeShowingChestPanel");
		delayAfterShowingMedal = Variables.GetFloat("GameEndedMedalDelay");
		medalXPIncrementDuration = Variables.GetFloat("GameEndedMedalXPLerpTime");
	}

	/// <summary>
	/// Fills the stats and start panels for the local player and builds the leaderboard from
	/// playerData, so SetPlayerData must run first.
	/// </summary>
	public void Populate(){
		// Both display models are spawned on first use and reused on later calls.
		displayedPlayer = playerSpawner.GetSpawnedObjectOrSpawnIfNotYetSpawned().GetComponent<ArtContainer>();
		displayedEnemy = enemySpawner.GetSpawnedObjectOrSpawnIfNotYetSpawned().GetComponent<ArtContainer>();

		HUDScoreboard.instance.gameObject.SetActive(false);
		EmoteMenuButton.instance.gameObject.SetActive(false);


		PlayerController player = PlayerController.localInstance;
		// Fill in the stats panel //
		npcsEatenAmountText.text = player.npcsEaten.ToString();
		highestLevelAmountText.text = player.highestLevel.ToString();
		totalKillsAmountText.text = player.kills.ToString();
		totalDeathsAmountText.text = player.deaths.ToString();
		TimeSpan timeSpan = TimeSpan.FromSeconds(player.totalTimeAlive);
		// Truncating TotalMinutes lets minutes pass 59: 4505 seconds gives 75.08 minutes and 5
		// seconds, shown as "75:05".
		timeAliveAmountText.text = string.Format("{0:00}:{1:00}", System.Math.Truncate(timeSpan.TotalMinutes), timeSpan.Seconds);

		// Fill in the Start panel //
		timeSpan = TimeSpan.FromSeconds(player.timeInScoreboard);
		// The local player's equip indices select the weapon, hat, face and tail assets from
		// Global.settings.
		displayedPlayer.EquipItems(Global.settings.weaponPrefabSingleHanded, Global.settings.shieldPrefab, Global.settings.hatPrefab, Global.settings.facePrefab, Global.settings.tailPrefab, Global.settings.weaponsSingleHanded[player.equip.weapon], Global.settings.hats[player.equip.hat], Global.settings.faces[player.equip.face], Global.settings.tails[player.equip.tail]);
        // Moves the whole model hierarchy to the UI layer.
        Helpers.SetLayerRecursively(displayedPlayer.gameObject, Global.UI_LAYER_INDEX);
        UnlockableColour playerColour = Global.settings.colours[player.equip.colour];
        displayedPlayer.SwapMaterial(playerColour.innerMaterial, playerColour.outerMaterial);
        // Passing true includes inactive children, so hidden effects are recoloured too.
        ColourBasedOnBlob[] playerPFX = displayedPlayer.GetComponentsInChildren<ColourBasedOnBlob>(true);
        for (int i = 0; i < playerPFX.Length; i++)
        {
            playerPFX[i].Init(playerColour.innerMaterial, playerColour.outerMaterial, playerColour.pfxColourMin, playerColour.pfxColourMax);
        }

        playerNameText.text = player.playerNameString; 
		ability1Image.sprite = MetaAbilitiesStats.sortedStats[player.ability1].iconSprite;
		ability2Image.sprite = MetaAbilitiesStats.sortedStats[player.ability2].iconSprite;
		// Writes one icon per active skill; skillsImages must be at least that long, and slots
		// past the skill count are left untouched.
		for (int i = 0; i < player.mySkillTree.activePlayerSkills.Count; i++) {
			skillsImages[i].sprite = SkillTree.GetIcon(player.mySkillTree.activePlayerSkills[i]);
		}

		bool teamsActive = GameModeManager.instance.teamsEnabled;

		if (blueTeamScore) {
			if(teamsActive) {
				// The shown score is capped at the score to win, so 12 against a target of 10
				// displays "10".
				blueTeamScore.text = HUDScoreboard.instance.ownTeamsScore >= GameModeManager.instance.GetScoreToWin() ? GameModeManager.instance.GetScoreToWin().ToString() : HUDScoreboard.instance.ownTeamsScore.ToString();
			}
			else {
				blueTeamScore.text = string.Empty;
			}
		}

		if (redTeamScore) {
			if (teamsActive) {
				redTeamScore.text = HUDScoreboard.instance.otherTeamsScore >= GameModeManager.instance.GetScoreToWin() ? GameModeManager.instance.GetScoreToWin().ToString() : HUDScoreboard.instance.otherTeamsScore.ToString();
			}

			else {
				redTeamScore.text = string.Empty;
			}
		}

		if (teamContainer) {
			teamContainer.SetActive(GameModeManager.instance.teamsEnabled);
		}

		// Declare the winner ( or winning team) //
		if (GameModeManager.instance.teamsEnabled) {

			ffaHierarchy.SetActive(false);
			// Equal team scores count as a draw but still play the win music.
			if(HUDScoreboard.instance.ownTeamsScore == HUDScoreboard.instance.otherTeamsScore) {
				teamDrawHierarchy.SetActive(true);
				ownTeamWonHierarchy.SetActive(false);
				otherTeamWonHierarchy.SetActive(false);
				MusicManager.instance.MusicWin();
			}
			else if(HUDScoreboard.instance.ownTeamsScore > HUDScoreboard.instance.otherTeamsScore) {
				teamDrawHierarchy.SetActive(false);
				ownTeamWonHierarchy.SetActive(true);
				otherTeamWonHierarchy.SetActive(false);
				MusicManager.instance.MusicWin();
			}
			else {
				teamDrawHierarchy.SetActive(false);
				ownTeamWonHierarchy.SetActive(false);
				otherTeamWonHierarchy.SetActive(true);
				MusicManager.instance.MusicLose();
			}
			// Only the team branch syncs here; in free-for-all the sync happens through
			// RankingSyncToPlayfab for the local entry.
			PlayerProfile.SyncToPlayfab();

		}
		else {
			ffaHierarchy.SetActive(true);
			teamDrawHierarchy.SetActive(false);
			ownTeamWonHierarchy.SetActive(false);
			otherTeamWonHierarchy.SetActive(false);
			MusicManager.instance.MusicWin();
		}

		// Clears entries from an earlier call; Unity's Destroy is deferred to the end of the
		// frame, so childCount stays stable during this loop.
		for (int i = 0; i < playerListParent.childCount; i++) {
			Destroy(playerListParent.GetChild(i).gameObject);
		}

		int placing = 0;
		// Spawn in player list //
		for (int i = 0; i < playerData.Length; i++) {

			// In free-for-all the local player's zero-based placing becomes a one-based rank for
			// the stats.
			if (playerData[i].isMine && GameModeManager.instance.gameMode == GameModeManager.GameMode.FREE_FOR_ALL) {
				int rankingPlacingNumber = playerData[i].placing + 1;

				RankingSyncToPlayfab(rankingPlacingNumber);
			}

			GameObject entry = Instantiate(playerListEntryPrefab, playerListParent);
			EORScoreboardEntry script = entry.GetComponent<EORScoreboardEntry>();
			script.Populate(playerData[i]);
			if (playerData[i].isMine) {
				// The list index is the placing, so the top entry shows "#1"; placing stays 0 if
				// no entry is the local player's.
				placementNumberText.text = "#" + (i + 1).ToString();
				placing = i+1;
			}
		}

		 //we destroy the particle systems
		foreach (SingleMedalUI spawnedMedalUI in MedalsUI.instance.medalsToDisplay)
		{
			// Destroys the particle objects of the medals held by MedalsUI.instance.
			Destroy(spawnedMedalUI.pfx);
		}

		// 0 in free-for-all, 1 when the own team leads, and -1 otherwise, which includes a draw.
		int blueWon = 0;
		if (GameModeManager.instance.teamsEnabled) {
			blueWon = HUDScoreboard.instance.ownTeamsScore > HUDScoreboard.instance.otherTeamsScore ? 1 : -1;
		}

		LogstashLogger.Instance.ReportLog(blueWon, placing, PlayerController.localInstance);
	}

	/// <summary>
	/// Ranks 1 to 10 each add one to their own stat; any other rank adds nothing, but the profile
	/// is synced in every case.
	/// </summary>
	void RankingSyncToPlayfab(int _ranking)
    {
		switch (_ranking)
		{
			case 1:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_1, 1);
				break;
			case 2:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_2, 1);
				break;
			case 3:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_3, 1);
				break;
			case 4:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_4, 1);
				break;
			case 5:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_5, 1);
				break;
			case 6:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_6, 1);
				break;
			case 7:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_7, 1);
				break;
			case 8:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_8, 1);
				break;
			case 9:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_9, 1);
				break;
			case 10:
				PlayerProfile.AddStat(PlayerProfile.Stats.FFARanking_10, 1);
				break;
		}
		PlayerProfile.SyncToPlayfab();

	}

	/// <summary>
	/// Sorts the controllers from Controller.instances by score and snapshots each into
	/// EORPlayerData, using the sorted index as the placing and flagging the local player's entry.
	/// </summary>
	public void SetPlayerData() {		
		List<Controller> controllers = Controller.instances;
		controllers.Sort(HUDScoreboard.ScoreComparison);
		Controller playerController = PlayerController.localInstance;
		playerData = new EORPlayerData[controllers.Count];
		for (int i = 0; i < playerData.Length; i++)
		{
			Controller controller = controllers[i];
			playerData[i] = new EORPlayerData(controller == playerController, i,
				controller.playerNameString,
				controller.ability1,
				controller.ability2,
				controller.mySkillTree.activePlayerSkills,
				controller.kills,
				controller.deaths,
				controller.score,
				controller.equip.colour,
				controller.equip.weapon,
				controller.equip.hat,
				controller.equip.face,
				controller.equip.tail,
				controller.playFabUserID);
		}
	}

	/// <summary>
	/// Both tab methods only swap the icon colours between the selected and unselected colour.
	/// </summary>
	public void SwitchToLeaderboardTab() {
		leaderboardIcon.color = selectedTabColour;
		statsIcon.color = unselectedTabColour;
	}

	public void SwitchToStatsTab() {
		leaderboardIcon.color = unselectedTabColour;
		statsIcon.color = selectedTabColour;
	}

	/// <summary>
	/// Snapshot of one controller at the end of the round; skills holds the controller's own list
	/// object, because List is a reference type.
	/// </summary>
	public class EORPlayerData {
		public bool isMine;
		public int placing;
		public string name;
		public Warrior.Ability.EAbilityType ability1;
		public Warrior.Ability.EAbilityType ability2;
		public List<SkillType> skills;
		public int kills;
		public int deaths;
		public int score;
		public int colour;
		public int weapon;
		public int hat;
		public int face;
		public int tail;

		public string PlayerId;

		public EORPlayerData(bool a_isMine, int a_placing, string a_name, Warrior.Ability.EAbilityType a_ability1, Warrior.Ability.EAbilityType a_ability2, List<SkillType> a_skills, int a_kills, int a_deaths, int a_score, int a_colour, int a_weapon, int a_hat, int a_face, int a_tail, string a_playerId)
        {
			isMine = a_isMine;
			placing = a_placing;
			name = a_name;
			ability1 = a_ability1;
			ability2 = a_ability2;
			skills = a_skills;
			kills = a_kills;
			deaths = a_deaths;
			score = a_score;
			colour = a_colour;
			weapon = a_weapon;
			hat = a_hat;
			face = a_face;
			tail = a_tail;
			PlayerId = a_playerId;
		}
	}

	/// <summary>
	/// Shows a clicked leaderboard entry in place of the local player's model; the local player's
	/// own entry is ignored.
	/// </summary>
	public void SelectEnemy(EORPlayerData a_data) {
		if (a_data.isMine) {
			return;
		}
		displayedPlayer.gameObject.SetActive(false);
		enemyInfoPanel.SetActive(true);
		enemyNameText.text = a_data.name;
		enemyAbility1Image.sprite = MetaAbilitiesStats.sortedStats[a_data.ability1].iconSprite;
		enemyAbility2Image.sprite = MetaAbilitiesStats.sortedStats[a_data.ability2].iconSprite;
		// Unlike the start panel, every slot is written, and slots beyond the enemy's skill count
		// get defaultSkillSprite.
		for (int i = 0; i < enemySkillsImages.Length; i++) {
			if (i < a_data.skills.Count) {
				enemySkillsImages[i].sprite = SkillTree.GetIcon(a_data.skills[i]);
			}
			else {
				enemySkillsImages[i].sprite = defaultSkillSprite;
			}
		}
		enemyKillsText.text = a_data.kills.ToString();
		enemyDeathsText.text = a_data.deaths.ToString();
		enemyScoreText.text = a_data.score.ToString();
		displayedEnemy.EquipItems(Global.settings.weaponPrefabSingleHanded, Global.settings.shieldPrefab, Global.settings.hatPrefab, Global.settings.facePrefab, Global.settings.tailPrefab, Global.settings.weaponsSingleHanded[a_data.weapon], Global.settings.hats[a_data.hat], Global.settings.faces[a_data.face], Global.settings.tails[a_data.tail]);
		UnlockableColour playerColour = Global.settings.colours[a_data.colour];
		displayedEnemy.SwapMaterial(playerColour.innerMaterial, playerColour.outerMaterial);
		Helpers.SetLayerRecursively(displayedEnemy.gameObject, Global.UI_LAYER_INDEX);
		ColourBasedOnBlob[] enemyPFX = displayedEnemy.GetComponentsInChildren<ColourBasedOnBlob>(true);
		for (int i = 0; i < enemyPFX.Length; i++) {
			enemyPFX[i].Init(playerColour.innerMaterial, playerColour.outerMaterial, playerColour.pfxColourMin, playerColour.pfxColourMax);
		}
	}

	/// <summary>
	/// Reverses SelectEnemy by showing the player model again and hiding the enemy panel.
	/// </summary>
	public void CloseSelectedEnemy() {
		displayedPlayer.gameObject.SetActive(true);
		enemyInfoPanel.SetActive(false);
	}

	/// <summary>
	/// Opens the reward stage and sets every start and target value that Update animates toward.
	/// </summary>
	public void SwitchToSecondPanel() {
		exitButton.SetActive(false);
		nextButton.SetActive(true);
		startPanel.SetActive(false);
		secondPanel.SetActive(true);
		// Input on the panel stays off during the animation until the finish block in Update or
		// the chest panel enables it.
		panelRaycaster.enabled = false;
		PlayerController player = PlayerController.localInstance;
		lerpXPLeftToAdd = 0f;

		int totalXPAdded = 0;
		// Each earned medal type spawns one UI item, and its XP is the reward times the number of
		// times it was earned.
		foreach (KeyValuePair<string, int> item in MedalsManager.instance.medalsObtainedThisGame)
		{
            SingleMedalUI medal = Instantiate(medalPrefab, medalParent).GetComponent<SingleMedalUI>();
			spawnedMedals.Add(medal);
            spawnedMedals[spawnedMedals.Count - 1].EORPopulate(item.Key);
			totalXPAdded += MedalTypesStats.statsById[item.Key].XPReward*item.Value;
        }
		// Starting past the last index makes Update reveal medals from the last spawned down to
		// index 0.
		lastShownMedalIndex = spawnedMedals.Count;
		// The targets start from PlayerProfile.GetLevelAtLowerXPAmount given the medal XP total,
		// and Update adds each medal's XP back onto them.
		PlayerProfile.GetLevelAtLowerXPAmount(totalXPAdded, out finalXP, out finalLevel);


		lerpCoinsLeftToAdd = 0f;
		finalCoins = Inventory.currencies.Get(Inventory.CurrencyTypes.Coins);
		barRadius = new Vector2(dialLevelText.transform.position.x - xpDialFill.transform.position.x, dialLevelText.transform.position.y - xpDialFill.transform.position.y).magnitude;
		int remainderXP;
		// The animation starts from the level and remainder that
		// PlayerProfile.GetLevelAtLowerXPAmount returns for the XP gained this round.
		PlayerProfile.GetLevelAtLowerXPAmount(player.profileXPGained, out remainderXP, out lerpLevel);
		lerpXP = remainderXP;
		lerpMaxXP = OutOfGameXPStats.GetXPToLevel(lerpLevel);
		// Coins count up from their pre-round amount: with 500 coins and 40 gained, the display
		// rises from 460 to 500.
		lerpCoins = Inventory.currencies.Get(Inventory.CurrencyTypes.Coins) - player.coinsGained;

		//set up medal scroll to initially be showing the first medal
		medalScroll.movementType = ScrollRect.MovementType.Unrestricted;
		if(spawnedMedals.Count > 0) {
			// The coroutine waits one frame before centring, so the newly spawned medals have had
			// a frame to be positioned.
			StartCoroutine(DelayedCenterOnLastItem());
		}
		UpdateSecondPanelUI();
		updateSecondPanel = true;
	}

	/// <summary>
	/// Snaps instantly to the last medal, which is the first one Update reveals.
	/// </summary>
	IEnumerator DelayedCenterOnLastItem()
	{
		yield return null;
		medalScrollCenter.CenterOnItem(spawnedMedals[spawnedMedals.Count - 1].transform, true, -1f, null);
	}

	/// <summary>
	/// After the reveal, scrolls to the medal medalsDisplayedAtOnce/2 places from the end: with 8
	/// medals and 5 at once it targets index 5, taking 8 times scrollBackToStartTimePerMedal
	/// seconds.
	/// </summary>
	IEnumerator DelayedLerpToStart()
	{
		yield return null;
		if (spawnedMedals.Count > medalsDisplayedAtOnce/2) {
			medalScrollCenter.CenterOnItem(spawnedMedals[spawnedMedals.Count - 1 - medalsDisplayedAtOnce/2].transform, false, scrollBackToStartTimePerMedal * spawnedMedals.Count);
		}
	}
	/// <summary>
	/// Each frame: wait out the delay, count coins up, move the XP dial toward its target, and once
	/// it arrives reveal the next medal or finish the screen.
	/// </summary>
	private void Update() {
		if(!updateSecondPanel) {
			// While the animation is paused, the medal at lastShownMedalIndex, if it is a valid
			// index, is retriggered into its idle state every frame.
			if(spawnedMedals.Count > lastShownMedalIndex && lastShownMedalIndex >= 0) {
				spawnedMedals[lastShownMedalIndex].animator.SetTrigger("EORIdle");
			}
			return;
		}

		delayBeforeIncrementingValues -= Time.deltaTime;
		if(delayBeforeIncrementingValues > 0f) {
			return;
		}

		if(lerpCoins < finalCoins) {
			lerpCoins += coinIncrementSpeed * Time.deltaTime;
			if(lerpCoins > finalCoins) {
				lerpCoins = finalCoins;
			}
		}

		// lerpXP above finalXP means the target is on a later level, so the dial must run past the
		// top and wrap before it can stop.
		if(lerpXP < finalXP || lerpLevel < finalLevel || lerpXP > finalXP) {
			if(barIncrementingPFX) {
				ParticleSystem.EmissionModule emission = barIncrementingPFX.emission;
				emission.enabled = true;
			}
			isLerpingXP = true;
			float lastLerpXP = lerpXP;
			lerpXP += xpIncrementSpeed * Time.deltaTime;
			// Passing the level's maximum wraps the dial to zero, raises the shown level up to the
			// maximum level, and pauses the animation for the chest panel.
			if(lerpXP > lerpMaxXP) {
				lerpXP = 0f;
				if(lerpLevel < OutOfGameXPStats.GetMaxOOGPlayerLevel()) {
					lerpLevel++;
				}
				lerpMaxXP = OutOfGameXPStats.GetXPToLevel(lerpLevel);
				updateSecondPanel = false;
				StartCoroutine(ShowChestScreen());
			}
			// Snaps exactly onto the target when the dial crosses it on the target level.
			if(lastLerpXP < finalXP && lerpXP >= finalXP && lerpLevel == finalLevel) {
				lerpXP = finalXP;
			}
		}
		else if(lastShownMedalIndex > 0){
			lastShownMedalIndex--;
			string medalId = spawnedMedals[lastShownMedalIndex].medalId;
			int xpAdded = MedalsManager.instance.medalsObtainedThisGame[medalId] * MedalTypesStats.statsById[medalId].XPReward;
			finalXP += xpAdded;
			// Carries overflow into later levels, using oogStats[finalLevel-1].xp as the cost of
			// the current level: at level 3 with 80 XP, a 50 XP medal and a cost of 100 gives
			// level 4 with 30 XP.
			while(finalXP >= OutOfGameXPStats.oogStats[finalLevel-1].xp) {
				finalXP -= OutOfGameXPStats.oogStats[finalLevel-1].xp;
				finalLevel++;
			}
			if(lastShownMedalIndex < spawnedMedals.Count-1) {
				//prep next medal to "entry" animation
				spawnedMedals[lastShownMedalIndex+1].animator.SetTrigger("EORIdle");
			}

			spawnedMedals[lastShownMedalIndex].cg.alpha = 1f;
			medalScrollCenter.CenterOnItem(spawnedMedals[lastShownMedalIndex].transform, false, -1f, () => {
				spawnedMedals[lastShownMedalIndex].animator.SetBool("Pop", true);
				
			});
			// Gives each medal the same fill time: 50 XP over 2 seconds gives 25 XP per second.
			xpIncrementSpeed = (float)xpAdded / medalXPIncrementDuration;
			delayBeforeIncrementingValues = delayAfterShowingMedal;
		}
		else if(!screenFinished) {
			screenFinished = true;
			//finish showing the stuff
			if(barIncrementingPFX) {
				ParticleSystem.EmissionModule emission = barIncrementingPFX.emission;
				emission.enabled = false;
				foreach (Transform item in barIncrementingPFX.transform)
				{
					ParticleSystem system = item.GetComponent<ParticleSystem>();
					ParticleSystem.EmissionModule childEmission = system.emission;
					childEmission.enabled = false;
				}
			}

			//show exit button
			exitButton.SetActive(true);
			nextButton.SetActive(false);
			isLerpingXP = false;
			panelRaycaster.enabled = true;
			medalScroll.movementType = ScrollRect.MovementType.Elastic;
			StartCoroutine(DelayedLerpToStart());
			if(spawnedMedals.Count > 0) {
				spawnedMedals[0].animator.SetTrigger("EORIdle");
			}
		}

		// The "+XP" counter uses the current xpIncrementSpeed, so its pace changes with each
		// medal.
		int xpToAdd = PlayerController.localInstance.profileXPGained;
		if(lerpXPLeftToAdd < xpToAdd) {
			lerpXPLeftToAdd += xpIncrementSpeed * Time.deltaTime;
			if(lerpXPLeftToAdd > xpToAdd) {
				lerpXPLeftToAdd = xpToAdd;
			}
		}

		int coinsToAdd = PlayerController.localInstance.coinsGained;
		if(lerpCoinsLeftToAdd < coinsToAdd) {
			lerpCoinsLeftToAdd += coinIncrementSpeed * Time.deltaTime;
			if(lerpCoinsLeftToAdd > coinsToAdd) {
				lerpCoinsLeftToAdd = coinsToAdd;
			}
		}
		UpdateSecondPanelUI();
	}

	/// <summary>
	/// Writes the second panel texts and dial fills from the animated values and moves the particle
	/// effect along the dial.
	/// </summary>
	void UpdateSecondPanelUI() {
		addedXPText.text = "+" + ((int)lerpXPLeftToAdd).ToString() + "XP";
		addedCoinsText.text = ((int)lerpCoinsLeftToAdd).ToString();
		currentXPText.text = ((int)lerpXP).ToString();
		totalXPText.text = lerpMaxXP.ToString();
		dialLevelText.text = lerpLevel.ToString();
		// The solid fill marks the target XP when the dial is on the target level, and shows full
		// otherwise; the delayed fill follows lerpXP.
		if(lerpLevel == finalLevel && !(lerpXP > finalXP)) {
			xpDialFill.fillAmount = RemapFloatToBarValues((float)finalXP/ (float)lerpMaxXP);
		}
		else {
			xpDialFill.fillAmount = RemapFloatToBarValues(1f);
		}
		xpDialDelayedFill.fillAmount = RemapFloatToBarValues(lerpXP / lerpMaxXP);
		if(barIncrementingPFX) {
			// The fill maps to an angle around the dial centre: fill 0 gives -π/2, placing the
			// effect at the top, and fill 0.25 gives 0, placing it to the right, so it moves
			// clockwise.
			float angle = xpDialDelayedFill.fillAmount * Mathf.PI * 2f;
			angle -= Mathf.PI/2f;//rotate by 90 degrees
			Vector3 previousPos = xpDialDelayedFill.transform.position;
			barIncrementingPFX.transform.position = xpDialDelayedFill.transform.position + new Vector3(Mathf.Cos(angle) * barRadius, -Mathf.Sin(angle) * barRadius, 0f);
			Quaternion lookAt = Quaternion.LookRotation(barIncrementingPFX.transform.position - previousPos);
			// Past half fill the facing direction is turned 180 degrees about Z.
			if(xpDialDelayedFill.fillAmount < 0.5f) {
				barIncrementingPFX.transform.rotation = lookAt;
			}
			else {
				Vector3 eulers = lookAt.eulerAngles;
				barIncrementingPFX.transform.rotation = Quaternion.Euler(eulers.x, eulers.y, eulers.z + 180f);
			}
		}

		if(isLerpingXP) {
			AudioController.Play("UI_Tick");
		}
	}

	/// <summary>
	/// Maps 0..1 into the dial's usable range: with a start of 0.1 and an end of 0.9, an input of 0
	/// gives 0.1, 0.5 gives 0.5 and 1 gives 0.9.
	/// </summary>
	float RemapFloatToBarValues(float a_value) {
		
		a_value *= barEndValue - barStartValue;
		a_value += barStartValue;
		return a_value;
	}

	/// <summary>
	/// Started from Update on each level-up. It switches the level-up effect off and on again so it
	/// replays, then after delayBeforeShowingChestPanel swaps the player model for the chest panel
	/// and stops the dial effects.
	/// </summary>
	IEnumerator ShowChestScreen() {
		if(onLevelIncreasedPFX) {
			AudioController.Play("UI_Upgrade");
			AudioController.Play("Music_Reward");
			onLevelIncreasedPFX.SetActive(false);
			onLevelIncreasedPFX.SetActive(true);
		}
		yield return new WaitForSeconds(delayBeforeShowingChestPanel);
		displayedPlayer.gameObject.SetActive(false);
		levelUpChestPanel.SetActive(true);
		panelRaycaster.enabled = true;
		barIncrementingPFX.gameObject.SetActive(false);
		isLerpingXP = false;
		AudioController.Play("UI_Loot_Spawn");
	}

	/// <summary>
	/// Reverses ShowChestScreen and sets updateSecondPanel so Update resumes animating.
	/// </summary>
	public void ContinueFromLevelUpChestPanel() {
		displayedPlayer.gameObject.SetActive(true);
		levelUpChestPanel.SetActive(false);
		panelRaycaster.enabled = false;
		barIncrementingPFX.gameObject.SetActive(true);
		isLerpingXP = true;
		updateSecondPanel = true;
		AudioController.Play("UI_Select");
	}

	/// <summary>
	/// Skips the medal reveal by adding every remaining medal's XP at once and jumping the dial to
	/// the target. Once no medals are left it calls QuitToMenu.
	/// </summary>
	public void AdvanceSecondStage() {
		// If lerpLevel is still below finalLevel, Update keeps stepping through those level-ups,
		// with a chest panel for each.
		lerpXP = finalXP;
		if(lastShownMedalIndex > 0) {
			while(lastShownMedalIndex > 0) {
				lastShownMedalIndex--;
				string medalId = spawnedMedals[lastShownMedalIndex].medalId;
				int xpAdded = MedalsManager.instance.medalsObtainedThisGame[medalId] * MedalTypesStats.statsById[medalId].XPReward;
				finalXP += xpAdded;
				while(finalXP >= OutOfGameXPStats.oogStats[finalLevel-1].xp) {
					finalXP -= OutOfGameXPStats.oogStats[finalLevel-1].xp;
					finalLevel++;
				}
				if(lastShownMedalIndex < spawnedMedals.Count-1) {
					//prep next medal to "entry" animation
					spawnedMedals[lastShownMedalIndex+1].animator.SetTrigger("EORIdle");
				}

				spawnedMedals[lastShownMedalIndex].cg.alpha = 1f;
				// The high speed makes the "+XP" counter in Update reach its total almost at once.
				xpIncrementSpeed = 10000f;
			}
			lerpXP = finalXP;
		}
		else {
			QuitToMenu();
		}

	}
}
