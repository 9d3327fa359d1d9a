/*
 * Runs a chest-opening screen: a three-slot 2D carousel of chest tiers the player scrolls through,
 * a spawned 3D loot box, and a step-by-step state machine that opens the selected chest through a
 * server call and then shows the rewards. SetState runs the one-time entry work for each step, and
 * Update polls timers and taps every frame to move on, mostly through AdvanceState, which steps to
 * the next States value. The inventory count of the selected tier drives the sprites, badges,
 * buttons and whether the 3D box shows, and CurrencyAmountChanged refreshes them when that count
 * changes. Carousel scrolling is tracked in scrollState, separately from state, and SetState is
 * ignored while a scroll runs. The server result arrives in OnChestOpenSuccessful or
 * OnChestOpenFailed, which take one chest from the local count, fill the rewards array and move
 * the screen on.
 */
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestRewardScreen : MonoBehaviour
{
	/// <summary>
	/// Number of reward slots. It sizes both the rewards and rewardCards arrays and sets where the
	/// slot index wraps in OnChestOpenSuccessful, so the card layout and this value have to agree.
	/// </summary>
	public const int NUM_REWARDS_FROM_CHEST = 3;
	
	[Header("Chest")]
	[SerializeField] private GameObject chestPrefab;
	[SerializeField] private Transform chestParentContainer;
	/// <summary>
	/// Names of a state and triggers on the loot box's animator, passed to Play and SetTrigger.
	/// They have to match names in that animator controller, or the calls have no visible effect.
	/// </summary>
	[SerializeField] private string animIntroName = "FX_LootBox_Intro";
	[SerializeField] private string animOpenTrigger = "Open";
	[SerializeField] private string animDisappearTrigger = "Disappear";
	[SerializeField] private string anim2DTo3DTrigger = "SwitchTo3D";

	[Header("UI")]
	[SerializeField] private Button backButton;
	/// <summary>
	/// Shown by Update while the selected tier has no chests, and hidden while it has any.
	/// </summary>
	[SerializeField] private GameObject[] noChestsHierarchy;
	[SerializeField] private GameObject preOpenHierarchy;
	[SerializeField] private GameObject postOpenHierarchy;
	[SerializeField] private GameObject preOpenButtonContainer;
	[SerializeField] private GameObject postOpenButtonContainer;
	[SerializeField] private Button openChestButton;
	[SerializeField] private CanvasGroup openChestCanvasGroup;
	[SerializeField] private PurchaseChestButton buyChestButton;
	[SerializeField] private GameObject nextChestButton;
	[SerializeField] private GameObject okayButton;
	[SerializeField] private Animator chestQuantityLayout;
	[SerializeField] private ParticleSystem[] chestGlowPFX;
	[SerializeField] private Image backgroundLinesGlow;
	/// <summary>
	/// Seconds taken by one FadeBackgroundLines run, and the alpha the background lines dim to when
	/// a chest starts opening.
	/// </summary>
	[SerializeField] private float backgroundLinesFadeTime;
	[SerializeField] private float backgroundLinesFadeAmount;
	/// <summary>
	/// Toggled in OnEnable: the first list is active only during the chest tutorial and the second
	/// only outside it.
	/// </summary>
	[SerializeField] private GameObject[] tutorialObjectsToEnable;
	[SerializeField] private GameObject[] tutorialObjectsToDisable;
	/// <summary>
	/// Activated on entering ChestAppear and deactivated on entering Open, so these effects run
	/// only before the chest bursts.
	/// </summary>
	[SerializeField] private GameObject[] pfxToDisableOnChestDisappear;

	/// <summary>
	/// Defaults only. Awake overwrites each of these with a tuning value read from Variables.
	/// </summary>
	private float rewardsShowingDuration = 0.5f;
	private float prizeDisplayDuration = 2f;
	private float disappearAnimDuration = 0.5f;
	private float nextChestFallInDuration = 1f;
	private float zoomedInOrthoSize = 2.5f;
	private float legendaryLockInputDuration = 1f;

	[Header("Carousel")]
	[SerializeField] private Sprite commonNoChestSprite;
	[SerializeField] private Sprite rareNoChestSprite;
	[SerializeField] private Sprite epicNoChestSprite;
	[SerializeField] private Sprite legendaryNoChestSprite;
	[SerializeField] private Sprite commonChestSprite;
	[SerializeField] private Sprite rareChestSprite;
	[SerializeField] private Sprite epicChestSprite;
	[SerializeField] private Sprite legendaryChestSprite;
	/// <summary>
	/// Three visible carousel slots plus a fourth buffer slot. During a scroll the buffer grows in
	/// at the edge the carousel moves away from and takes the place of the tile that shrinks away
	/// at the other edge.
	/// </summary>
	[SerializeField] private Image leftChestImage;
	[SerializeField] private Image centerChestImage;
	[SerializeField] private Image rightChestImage;
	[SerializeField] private Image bufferImage;
	[SerializeField] private RectTransform leftChestTransform;
	[SerializeField] private RectTransform centerChestTransform;
	[SerializeField] private RectTransform rightChestTransform;
	[SerializeField] private RectTransform bufferChestTransform;

	/// <summary>
	/// Curves are sampled with a normalized progress from 0 to 1. transitionDuration is the length
	/// in seconds of one carousel scroll.
	/// </summary>
	[SerializeField] private AnimationCurve disappearChestCurve;
	[SerializeField] private AnimationCurve appearChestCurve;
	[SerializeField] private AnimationCurve moveAnimationCurve;
	[SerializeField] private float transitionDuration;

	/// <summary>
	/// Seconds taken for the side carousel tiles to shrink away when opening starts, and to grow
	/// back when the screen returns to ChestAppear.
	/// </summary>
	[SerializeField] private float removeCarouselChestsOnOpeningChestDuration;
	[SerializeField] private float reAddCarouselChestsAfterChestOpenDuration;

	/// <summary>
	/// Effects that ChestAppear scroll changes switch on when the newly selected tier has chests
	/// and off when it has none.
	/// </summary>
	[SerializeField] private GameObject[] scrollFinishedPFX;

	[SerializeField] private Animator leftChestAnimator;
	[SerializeField] private Animator centerChestAnimator;
	[SerializeField] private Animator rightChestAnimator;
	[SerializeField] private Animator bufferChestAnimator;

	[SerializeField] private Text leftChestAmountText;
	[SerializeField] private Text centerChestAmountText;
	[SerializeField] private Text rightChestAmountText;
	[SerializeField] private Text bufferChestAmountText;

	[SerializeField] private GameObject leftChestNotification;
	[SerializeField] private GameObject centerChestNotification;
	[SerializeField] private GameObject rightChestNotification;
	[SerializeField] private GameObject bufferChestNotification;

	/// <summary>
	/// Faded with the left or right tile as that tile leaves during a scroll, and restored to 1 by
	/// ResetCarouselPositions.
	/// </summary>
	[SerializeField] private CanvasGroup leftCanvasGroup;
	[SerializeField] private CanvasGroup rightCanvasGroup;

	[Header("Rarity")]
	[SerializeField] private GameObject [] commonHierarchy;
	[SerializeField] private GameObject [] commonHierarchyOnlyIfHasChests;
	[SerializeField] private Material commonChestMaterial;
	[SerializeField] private Material commonKeyMaterial;

	[SerializeField] private GameObject [] rareHierarchy;
	[SerializeField] private GameObject [] rareHierarchyOnlyIfHasChests;
	[SerializeField] private Material rareChestMaterial;
	[SerializeField] private Material rareKeyMaterial;

	[SerializeField] private GameObject[] epicHierarchy;
	[SerializeField] private GameObject[] epicHierarchyOnlyIfHasChests;
	[SerializeField] private Material epicChestMaterial;
	[SerializeField] private Material epicKeyMaterial;

	[SerializeField] private GameObject[] legendaryHierarchy;
	[SerializeField] private GameObject[] legendaryHierarchyOnlyIfHasChests;
	[SerializeField] private Material legendaryChestMaterial;
	[SerializeField] private Material legendaryKeyMaterial;

	[Header("Rewards")]
	public Camera camera3D;
	[SerializeField] private Transform rewardCardParentContainer;
	[SerializeField] private GameObject rewardCardPrefab;

	private LootBox lootBoxScript;
	private ChestTypes chestType;
	/// <summary>
	/// Indexed by card slot rather than by arrival order. OnChestOpenSuccessful writes into it and
	/// ShowingPrize hands slot i to card i.
	/// </summary>
	private Reward[] rewards = new Reward[NUM_REWARDS_FROM_CHEST];
	private ChestRewardCard[] rewardCards = new ChestRewardCard[NUM_REWARDS_FROM_CHEST];
	/// <summary>
	/// Current step of the opening flow. It is assigned only in SetState, and AdvanceState relies
	/// on the declared order of States.
	/// </summary>
	private States state;
	internal ScrollStates scrollState;
	/// <summary>
	/// Time.time when SetState last ran. The timed steps in Update compare against it to decide
	/// when to move on.
	/// </summary>
	private float stateStartTime;
	/// <summary>
	/// Progress timers in seconds for the side tiles shrinking and growing. A value of 0.01 starts
	/// one; it runs while it is above zero and below its duration and then stays clamped at the
	/// duration, so a finished timer does not restart until it is set to 0.01 again. The initial -1
	/// leaves the shrink idle.
	/// </summary>
	private float shrinkChestsProgress = -1f;

	private float probMatchRunes;
	private float probMatchSkins;
	private float probMatchItems;
	private float probMatchPowerBlobs;

	/// <summary>
	/// Orthographic size of camera3D as it was in Awake. It is the starting point of the prize zoom
	/// and the value restored after each opening.
	/// </summary>
	private float cameraStartingOrthoSize;

	private Animator buyChestButtonAnimator;
	private Animator openChestButtonAnimator;
	private Animator backButtonAnimator;

	/// <summary>
	/// Handle of the running background fade, kept so CalculateRewards can stop it before starting
	/// the dimming fade and leave only one coroutine writing the alpha.
	/// </summary>
	private Coroutine fadeBackgroundLinesCoroutine;

	/// <summary>
	/// Rest layout of the three carousel slots, captured in Awake. Used as the endpoints of the
	/// scroll interpolation and restored by ResetCarouselPositions. Only the x of localScale is
	/// read, so each slot is treated as uniformly scaled.
	/// </summary>
	private Vector2 leftPosition;
	private Vector2 centerPosition;
	private Vector2 rightPosition;

	private float leftScale;
	private float centerScale;
	private float rightScale;

	private float leftAlpha;
	private float centerAlpha;
	private float rightAlpha;

	/// <summary>
	/// Seconds into the current carousel scroll, clamped to transitionDuration. growChestsProgress
	/// is the regrow timer that pairs with shrinkChestsProgress above.
	/// </summary>
	private float scrollProgress = 0f;
	private float growChestsProgress;

	private DebugLogging logger = new DebugLogging(DebugLogging.DebugTypes.None);

	public static ChestRewardScreen instance;

	/// <summary>
	/// Read through lootBoxScript, so it is only usable after SpawnLootBox has run in Awake.
	/// </summary>
	private Animator chestAnimator
	{
		get { return lootBoxScript.lootBoxAnimator; }
	}

	/// <summary>
	/// Moves to the next declared States value, for example from Idle to Opening. Like every state
	/// change, it does nothing while the carousel is scrolling.
	/// </summary>
	public void AdvanceState()
	{
		SetState (state + 1);
	}

	public void SetFinishState()
	{
		SetState(States.Finished);
	}

	/// <summary>
	/// Returns the screen to the starting state, rerunning ChestAppear's entry work: buttons back
	/// on, rewards hidden and camera reset.
	/// </summary>
	public void ResetState()
	{
		SetState(States.ChestAppear);
	}

	bool InChestTutorial ()
	{
		return PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasPlayedTutorialButNotClaimedChest);
	}

	/// <summary>
	/// Runs before OnEnable, which plays the loot box animator, so the box has to be spawned here
	/// first. The camera size is captured after spawning and used as the rest size for every later
	/// opening.
	/// </summary>
	private void Awake()
	{
		instance = this;
		// Each key is read from the shared tuning table and replaces the field default.
		rewardsShowingDuration = Variables.GetFloat("ChestScreenRewardsShowDuration");
		prizeDisplayDuration = Variables.GetFloat("ChestScreenPrizeDisplayDuration");
		disappearAnimDuration = Variables.GetFloat("ChestScreenDisappearAnimDuration");
		nextChestFallInDuration = Variables.GetFloat("ChestScreenNextChestFallInDuration");
		zoomedInOrthoSize = Variables.GetFloat("ChestScreenZoomedInOrthoSize");
		legendaryLockInputDuration = Variables.GetFloat("ChestScreenLegendaryLockInputDuration");

		SpawnLootBox();
		SpawnRewardCards();
		
		cameraStartingOrthoSize = camera3D.orthographicSize;

		buyChestButtonAnimator = buyChestButton.GetComponent<Animator>();
		openChestButtonAnimator = openChestButton.GetComponent<Animator>();
		backButtonAnimator = backButton.GetComponent<Animator>();

		leftPosition = leftChestTransform.anchoredPosition;
		centerPosition = centerChestTransform.anchoredPosition;
		rightPosition = rightChestTransform.anchoredPosition;

		leftScale = leftChestTransform.localScale.x;
		centerScale = centerChestTransform.localScale.x;
		rightScale = rightChestTransform.localScale.x;

		leftAlpha = leftChestImage.color.a;
		centerAlpha = centerChestImage.color.a;
		rightAlpha = rightChestImage.color.a;

		// The buffer slot starts at zero scale so it stays invisible until a scroll grows it.
		bufferChestTransform.localScale = Helpers.Vec3Zero;
	}

	private void Start()
	{
		// Subscribed for the whole lifetime of the component, including while it is disabled, and
		// removed again in OnDestroy.
		Inventory.currencies.amountChangedEvent += CurrencyAmountChanged;
	}

	private void OnDestroy()
	{
		Inventory.currencies.amountChangedEvent -= CurrencyAmountChanged;
	}

	/// <summary>
	/// Reacts only to changes in the selected tier's own chest currency; other currency types fall
	/// through the type check. An unknown tier throws before that check. When the new count is
	/// exactly 1 during ChestAppear, for example after buying a first chest, the intro animation
	/// replays; going from 1 to 2 does not replay it.
	/// </summary>
	private void CurrencyAmountChanged(Inventory.CurrencyTypes type, int newAmount)
	{
		Inventory.CurrencyTypes currentChestType;
		switch (chestType)
		{
		case ChestTypes.Common:
			currentChestType = Inventory.CurrencyTypes.CommonChests;
			break;
		case ChestTypes.Rare:
			currentChestType = Inventory.CurrencyTypes.RareChests;
			break;
		case ChestTypes.Epic:
			currentChestType = Inventory.CurrencyTypes.EpicChests;
			break;
		case ChestTypes.Legendary:
			currentChestType = Inventory.CurrencyTypes.LegendaryChests;
			break;
		default:
			throw new UnityException("Unhandled chest type!");
		}

		if (type == currentChestType)
		{
			// This call returns at once outside ChestAppear, so tier objects are not changed in
			// the middle of an opening.
			UpdateCurrentOnlyIfHasChestsVisibility();
			
			int chests = 0;
			switch (chestType)
			{
			case ChestTypes.Common:
				chests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests);
				// Swaps the centre sprite between the filled and empty art for the new count, for
				// example 0 gives the NoChest sprite.
				centerChestImage.sprite = (chests != 0) ? commonChestSprite : commonNoChestSprite;
				break;
			case ChestTypes.Rare:
				chests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests);
				centerChestImage.sprite = (chests != 0) ? rareChestSprite : rareNoChestSprite;
				break;
			case ChestTypes.Epic:
				chests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests);
				centerChestImage.sprite = (chests != 0) ? epicChestSprite : epicNoChestSprite;
				break;
			case ChestTypes.Legendary:
				chests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests);
				centerChestImage.sprite = (chests != 0) ? legendaryChestSprite : legendaryNoChestSprite;
				break;
			}
			centerChestAmountText.text = chests.ToString();

			UpdateNotifications();
			UpdateSideChestSprites();

			if (chests == 1 && state == States.ChestAppear)
			{
				// Waits one frame so that Update, which activates chestParentContainer once the
				// count is above zero and no scroll is running, runs before the intro is played on
				// the box's animator.
				StartCoroutine(DelayedPlayIntroAnim());
			}
		}
	}

	private IEnumerator DelayedPlayIntroAnim()
	{
		yield return null;
		chestAnimator.Play(animIntroName);
	}

	/// <summary>
	/// Refreshes only the selected tier's OnlyIfHasChests objects, and only while the chest is on
	/// show. Each one is active when the tier has a chest and no scroll is running.
	/// </summary>
	private void UpdateCurrentOnlyIfHasChestsVisibility()
	{
		if (state != States.ChestAppear)
		{
			return;
		}

		switch (chestType)
		{
		case ChestTypes.Common:
			for (int i = 0; i < commonHierarchyOnlyIfHasChests.Length; i++)
			{
				commonHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Common && scrollState == ScrollStates.NotScrolling && Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0);
			}
			break;
		case ChestTypes.Rare:
			for (int i = 0; i < rareHierarchyOnlyIfHasChests.Length; i++)
			{
				rareHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Rare && scrollState == ScrollStates.NotScrolling && Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0);
			}
			break;
		case ChestTypes.Epic:
			for (int i = 0; i < epicHierarchyOnlyIfHasChests.Length; i++)
			{
				epicHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Epic && scrollState == ScrollStates.NotScrolling && Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0);
			}
			break;
		case ChestTypes.Legendary:
			for (int i = 0; i < legendaryHierarchyOnlyIfHasChests.Length; i++)
			{
				legendaryHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Legendary && scrollState == ScrollStates.NotScrolling && Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0);
			}
			break;
		}
	}

	/// <summary>
	/// Creates the one loot box instance under chestParentContainer and keeps its LootBox
	/// component. A prefab without that component throws at once. Animation relays are linked after
	/// the box exists. In the chest tutorial the intro is also restarted from the start one frame
	/// later.
	/// </summary>
	private void SpawnLootBox()
	{
		GameObject chestGameObject = Instantiate(chestPrefab, chestParentContainer);
		lootBoxScript = chestGameObject.GetComponent<LootBox>();

		if (lootBoxScript == null)
		{
			throw new UnityException("Could not find LootBox component on '" + chestPrefab.name + "'");
		}

		AnimationEventRelay.LinkChildAnimRelays(gameObject);

		if (InChestTutorial ())
		{
			StartCoroutine(DelayedLootBoxRestartAnim());
		}
	}

	private IEnumerator DelayedLootBoxRestartAnim()
	{
		yield return null;
		// Layer 0 and normalized time 0 force the intro to replay from its first frame even if it
		// is already playing.
		chestAnimator.Play(animIntroName,0,0f);
	}

	/// <summary>
	/// Creates one card per reward slot. The cards stay inactive until ShowingPrize populates and
	/// activates them.
	/// </summary>
	private void SpawnRewardCards()
	{
		for (int i = 0; i < rewardCards.Length; i++)
		{
			GameObject rewardCardGameObject = Instantiate(rewardCardPrefab, rewardCardParentContainer);
			rewardCards[i] = rewardCardGameObject.GetComponent<ChestRewardCard>();

			if (rewardCards[i] == null)
			{
				throw new UnityException("Could not find ChestRewardCard component on '" + rewardCardPrefab + "'");
			}

			rewardCards[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The rarity titles are shared static objects, so they are hidden here when the screen closes.
	/// ChangeChestType or entering ChestAppear turns one back on.
	/// </summary>
	private void OnDisable()
	{
		ChestScreenRarityTitle.commonInstance.SetActive(false);
		ChestScreenRarityTitle.rareInstance.SetActive(false);
		ChestScreenRarityTitle.epicInstance.SetActive(false);
		ChestScreenRarityTitle.legendaryInstance.SetActive(false);
	}

	/// <summary>
	/// On every open, tutorial objects are set for the current profile, then the tier with the
	/// largest count is selected. Ties go to Legendary, then Epic, then Common; for example Common
	/// 3, Epic 3, Legendary 1 picks Epic. With every count at zero the first test passes on equal
	/// zeros and Legendary is chosen.
	/// </summary>
	private void OnEnable()
	{
		var inChestTutorial = InChestTutorial();
		for (int i = 0; i < tutorialObjectsToEnable.Length; i++)
		{
			tutorialObjectsToEnable[i].SetActive(inChestTutorial);
		}
		for (int i = 0; i < tutorialObjectsToDisable.Length; i++)
		{
			tutorialObjectsToDisable[i].SetActive(!inChestTutorial);
		}
		var commonChestAmount = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests);
		// Held at zero here, so rare enters this comparison with no chests.
		var rareChestAmount = 0;
		var epicChestAmount = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests);
		var legendaryChestAmount = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests);

		if (legendaryChestAmount >= epicChestAmount && legendaryChestAmount >= rareChestAmount && legendaryChestAmount >= commonChestAmount)
		{
			ChangeChestType(ChestTypes.Legendary);
		}
		else if (epicChestAmount >= legendaryChestAmount && epicChestAmount >= rareChestAmount && epicChestAmount >= commonChestAmount)
		{
			ChangeChestType(ChestTypes.Epic);
		}
		else if (commonChestAmount >= legendaryChestAmount && commonChestAmount >= epicChestAmount && commonChestAmount >= rareChestAmount)
		{
			ChangeChestType(ChestTypes.Common);
		}

		// The box intro plays only if at least one tier has a chest; otherwise the screen opens on
		// the empty state.
		if (legendaryChestAmount != 0 || epicChestAmount != 0 || rareChestAmount != 0 || commonChestAmount != 0)
		{
			lootBoxScript.lootBoxAnimator.Play(animIntroName);
		}

		UpdateNotifications();
		UpdateSideChestSprites();

		for (int i = 0; i < scrollFinishedPFX.Length; i++)
		{
			scrollFinishedPFX[i].SetActive(false);
		}
	}

	/// <summary>
	/// Scrolling Left moves the tiles leftward so the tier on the right comes to the centre. Both
	/// entry points go through SetScrollState and are ignored outside ChestAppear or while a scroll
	/// already runs.
	/// </summary>
	public void NextChestType()
	{
		SetScrollState(ScrollStates.Left);
	}

	public void PreviousChestType()
	{
		SetScrollState(ScrollStates.Right);
	}

	/// <summary>
	/// Makes a tier the selected one: shows its objects and title, hides those of the other tiers,
	/// points the loot box and buy button at it and sets the centre count. During a scroll
	/// scrollState is already non-idle when this runs, so the OnlyIfHasChests objects stay hidden
	/// until the scroll ends and they are refreshed.
	/// </summary>
	private void ChangeChestType(ChestTypes _chestType)
	{
		chestType = _chestType;

		bool commonHasChests = (Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0);
		// Fixed at false, so the rare OnlyIfHasChests objects stay hidden here whatever the rare
		// count.
		bool rareHasChests = false;
		bool epicHasChests = (Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0);
		bool legendaryHasChests = (Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0);

		for (int i = 0; i < commonHierarchy.Length; i++)
		{
			commonHierarchy[i].SetActive(chestType == ChestTypes.Common);
		}
		for (int i = 0; i < commonHierarchyOnlyIfHasChests.Length; i++)
		{
			commonHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Common && commonHasChests && scrollState == ScrollStates.NotScrolling);
		}

		for (int i = 0; i < rareHierarchy.Length; i++)
		{
			rareHierarchy[i].SetActive(chestType == ChestTypes.Rare);
		}
		for (int i = 0; i < rareHierarchyOnlyIfHasChests.Length; i++)
		{
			rareHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Rare && rareHasChests && scrollState == ScrollStates.NotScrolling);
		}

		for (int i = 0; i < epicHierarchy.Length; i++)
		{
			epicHierarchy[i].SetActive(chestType == ChestTypes.Epic);
		}
		for (int i = 0; i < epicHierarchyOnlyIfHasChests.Length; i++)
		{
			epicHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Epic && epicHasChests && scrollState == ScrollStates.NotScrolling);
		}

		for (int i = 0; i < legendaryHierarchy.Length; i++)
		{
			legendaryHierarchy[i].SetActive(chestType == ChestTypes.Legendary);
		}

		ChestScreenRarityTitle.commonInstance.SetActive(chestType == ChestTypes.Common);
		ChestScreenRarityTitle.rareInstance.SetActive(chestType == ChestTypes.Rare);
		ChestScreenRarityTitle.epicInstance.SetActive(chestType == ChestTypes.Epic);
		ChestScreenRarityTitle.legendaryInstance.SetActive(chestType == ChestTypes.Legendary);

		for (int i = 0; i < legendaryHierarchyOnlyIfHasChests.Length; i++)
		{
			legendaryHierarchyOnlyIfHasChests[i].SetActive(chestType == ChestTypes.Legendary && legendaryHasChests && scrollState == ScrollStates.NotScrolling);
		}

		lootBoxScript.SetType(_chestType);
		buyChestButton.chestType = _chestType;
		// The product id key is built from the tier name, for example Epic reads
		// "EpicChestProductId". Common chests are priced in coins and the other tiers in gems.
		buyChestButton.itemId = StringVariables.GetString(_chestType.ToString() + "ChestProductId");
		buyChestButton.currency = chestType == ChestTypes.Common ? Inventory.CurrencyTypes.Coins : Inventory.CurrencyTypes.Gems;
		buyChestButton.UpdateDetails();

		// The carousel treats tiers as positions 0 to 2 that wrap: position 0's left neighbour is
		// 2 and position 2's right neighbour is 0.
		int pos = (int)chestType;
		ChestTypes leftChestType = (ChestTypes)(pos - 1 < 0 ? 2 : pos - 1);
		ChestTypes rightChestType = (ChestTypes)(pos + 1 >= 3 ? 0 : pos + 1);

		switch (_chestType)
		{
		case ChestTypes.Common:
			centerChestAmountText.text = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests).ToString();
			break;
		case ChestTypes.Rare:
			centerChestAmountText.text = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests).ToString();
			break;
		case ChestTypes.Epic:
			centerChestAmountText.text = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests).ToString();
			break;
		case ChestTypes.Legendary:
			centerChestAmountText.text = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests).ToString();
			break;
		}
	}

	/// <summary>
	/// Puts the three slots back at their captured rest position, scale and alpha, with the buffer
	/// hidden and both side canvas groups opaque. It runs when a scroll finishes; the sprites are
	/// repainted afterwards for the newly selected tier.
	/// </summary>
	private void ResetCarouselPositions()
	{
		leftChestTransform.anchoredPosition = leftPosition;
		leftChestTransform.localScale = new Vector3(leftScale, leftScale, leftScale);
		leftChestImage.color = new Color(leftChestImage.color.r, leftChestImage.color.g, leftChestImage.color.b, leftAlpha);

		centerChestTransform.anchoredPosition = centerPosition;
		centerChestTransform.localScale = new Vector3(centerScale, centerScale, centerScale);
		centerChestImage.color = new Color(centerChestImage.color.r, centerChestImage.color.g, centerChestImage.color.b, centerAlpha);

		rightChestTransform.anchoredPosition = rightPosition;
		rightChestTransform.localScale = new Vector3(rightScale, rightScale, rightScale);
		rightChestImage.color = new Color(rightChestImage.color.r, rightChestImage.color.g, rightChestImage.color.b, rightAlpha);

		bufferChestTransform.localScale = Helpers.Vec3Zero;

		leftCanvasGroup.alpha = 1;
		rightCanvasGroup.alpha = 1;
	}

	/// <summary>
	/// Clears the previous opening: hides the post-open UI and the reward cards, replays the box
	/// intro and puts the camera back to its starting size. It is shared by ChestAppear and by the
	/// chest-after-chest path.
	/// </summary>
	private void ResetFromChestAppear()
	{
		postOpenHierarchy.SetActive(false);
		chestAnimator.Play(animIntroName);

		for (int i = 0; i < rewardCards.Length; i++)
		{
			rewardCards[i].gameObject.SetActive(false);
		}
		
		camera3D.orthographicSize = cameraStartingOrthoSize;
	}

	/// <summary>
	/// Moves the lines' alpha from its current value to alphaToFadeTo over backgroundLinesFadeTime.
	/// The Lerp weight (endTime - now) / fadeTime falls from 1 to 0, so the alpha goes from start
	/// to target. For example, from 1 to 0.3 over 0.5 s, at 0.25 s the weight is 0.5 and the alpha
	/// is 0.65. With a fade time of zero the loop never runs. A missing image ends the coroutine at
	/// once.
	/// </summary>
	private IEnumerator FadeBackgroundLines(float alphaToFadeTo)
	{
		if (!backgroundLinesGlow)
		{
			yield break;
		}
		
		float startAlpha = backgroundLinesGlow.color.a;
		float endTime = Time.time + backgroundLinesFadeTime;
		while (Time.time < endTime)
		{
			Color colour = backgroundLinesGlow.color;
			backgroundLinesGlow.color = new Color(colour.r, colour.g, colour.b, Mathf.Lerp(alphaToFadeTo, startAlpha, (endTime - Time.time) / backgroundLinesFadeTime));
			yield return null;
		}
	}

	/// <summary>
	/// The only place state changes. Every call, including those from server callbacks and buttons,
	/// is dropped while a carousel scroll runs. The previous state is kept so CalculateRewards can
	/// tell whether it came from the chest display. Each case below is the entry work for that
	/// state, and the timing checks in Update measure from stateStartTime.
	/// </summary>
	private void SetState(States _state)
	{		
		if (scrollState != ScrollStates.NotScrolling)
		{
			return;
		}
		
		States initialState = state;
		state = _state;
		stateStartTime = Time.time;

		switch (state)
		{
		case States.ChestAppear:
			// The shared currency buttons are enabled only once the tutorial stat has reached 4.
			UICurrencyController.instance.SetButtonsEnabled(PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial, 0) >= 4);
			chestQuantityLayout.Play("On");
			AudioController.Play("UI_Loot_Spawn");
			openChestButtonAnimator.Play("On");
			buyChestButtonAnimator.Play("On");
			backButtonAnimator.Play("On");
			backButton.interactable = true;
			
			preOpenButtonContainer.SetActive(true);
			preOpenHierarchy.SetActive(true);
			
			ResetFromChestAppear();
			
			{
				// The glow is snapped to full alpha first, so the fade to 1 that follows leaves it
				// at full rather than fading in.
				var colour = backgroundLinesGlow.color;
				backgroundLinesGlow.color = new Color(colour.r, colour.g, colour.b, 1);
			}
			for (int i = 0; i < chestGlowPFX.Length; i++)
			{
				var emission = chestGlowPFX[i].emission;
				emission.enabled =  true;
			}
			
			fadeBackgroundLinesCoroutine = StartCoroutine(FadeBackgroundLines(1));
			switch (chestType)
			{
			case ChestTypes.Common:
				if (Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) == 0)
				{
					for (int i = 0; i < commonHierarchyOnlyIfHasChests.Length; i++)
					{
						commonHierarchyOnlyIfHasChests[i].SetActive(false);
					}
				}
				break;
			case ChestTypes.Rare:
				if (Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) == 0)
				{
					for (int i = 0; i < rareHierarchyOnlyIfHasChests.Length; i++)
					{
						rareHierarchyOnlyIfHasChests[i].SetActive(false);
					}
				}
				break;
			case ChestTypes.Epic:
				if (Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) == 0)
				{
					for (int i = 0; i < epicHierarchyOnlyIfHasChests.Length; i++)
					{
						epicHierarchyOnlyIfHasChests[i].SetActive(false);
					}
				}
				break;
			case ChestTypes.Legendary:
				if (Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) == 0)
				{
					for (int i = 0; i < legendaryHierarchyOnlyIfHasChests.Length; i++)
					{
						legendaryHierarchyOnlyIfHasChests[i].SetActive(false);
					}
				}
				break;
			}

			ChestScreenRarityTitle.commonInstance.SetActive(chestType == ChestTypes.Common);
			ChestScreenRarityTitle.rareInstance.SetActive(chestType == ChestTypes.Rare);
			ChestScreenRarityTitle.epicInstance.SetActive(chestType == ChestTypes.Epic);
			ChestScreenRarityTitle.legendaryInstance.SetActive(chestType == ChestTypes.Legendary);
			// Starts the side tiles growing back in Update after they shrank during the previous
			// opening.
			growChestsProgress = 0.01f;
			for (int i = 0; i < pfxToDisableOnChestDisappear.Length; i++)
			{
				pfxToDisableOnChestDisappear[i].SetActive(true);
			}

			UpdateNotifications();
			break;
		case States.CalculateRewards:

			UICurrencyController.instance.SetButtonsEnabled(false);
			// Shrinks the side tiles only when opening from the chest display. Coming from
			// NextChestFallingIn they are still shrunk from the last opening, because only
			// ChestAppear starts the regrow.
			if (initialState == States.ChestAppear)
			{
				shrinkChestsProgress = 0.01f;
			}

			// Asynchronous. The screen stays in this state, with the spinner panel covering it,
			// until one of the two callbacks runs.
			PlayfabManager.instance.UseChest(chestType, OnChestOpenSuccessful, OnChestOpenFailed);

			PanelManager.Instance.EnableScreen(PanelID.SpinningAnimator);

			ChestScreenRarityTitle.commonInstance.SetActive(false);
			ChestScreenRarityTitle.rareInstance.SetActive(false);
			ChestScreenRarityTitle.epicInstance.SetActive(false);
			ChestScreenRarityTitle.legendaryInstance.SetActive(false);
			for (int i = 0; i < scrollFinishedPFX.Length; i++)
			{
				scrollFinishedPFX[i].SetActive(false);
			}


			for (int i = 0; i < chestGlowPFX.Length; i++)
			{
				var emission = chestGlowPFX[i].emission;
				emission.enabled =  false;
			}
			if (fadeBackgroundLinesCoroutine != null)
			{
				StopCoroutine(fadeBackgroundLinesCoroutine);
			}
			fadeBackgroundLinesCoroutine = StartCoroutine(FadeBackgroundLines(backgroundLinesFadeAmount));
				
			UpdateNotifications();
			break;
		// Entry to the wait-for-tap step after the server result. Every button is turned off and
		// hidden so only a tap, handled in Update, or the back button moves things on.
		case States.Idle:
			chestAnimator.SetTrigger("Excited");
			AudioController.Play("UI_Loot_Unlock");
			chestQuantityLayout.Play("Off");
			openChestButtonAnimator.Play("Off");
			buyChestButtonAnimator.Play("Off");
			backButtonAnimator.Play("Off");
			backButton.interactable = false;
			buyChestButton.button.interactable = false;
			openChestButton.interactable = false;
			break;
		case States.Opening:
			preOpenButtonContainer.SetActive(false);
			chestAnimator.SetTrigger(animOpenTrigger);
			break;
		// The burst effect is switched off and then on so that it restarts from the beginning even
		// if it was still active.
		case States.Open:
			AudioController.Play("UI_Loot_Open");
			CameraShake.instance.StartCameraShake("ChestOpen");
			lootBoxScript.openPFX.SetActive(false);
			lootBoxScript.openPFX.SetActive(true);
			for (int i = 0; i < pfxToDisableOnChestDisappear.Length; i++)
			{
				pfxToDisableOnChestDisappear[i].SetActive(false);
			}
			break;
		// Card i gets rewards[i] and the position value cast from i, so ChestRewardCard.Positions
		// must have values for 0 to NUM_REWARDS_FROM_CHEST - 1.
		case States.ShowingPrize:
			for (int i = 0; i < rewardCards.Length; i++)
			{
				rewardCards[i].gameObject.SetActive(true);
				rewardCards[i].Populate(rewards[i], (ChestRewardCard.Positions)i, true);
			}

			preOpenHierarchy.SetActive(false);
			postOpenHierarchy.SetActive(true);
			postOpenButtonContainer.SetActive(false);

			break;
		case States.ChestDisappear:
			chestAnimator.SetTrigger(animDisappearTrigger);
			break;
		// Rewards were added with AddInternalSilent, so the currency displays are refreshed here.
		// The Next button shows if the tier still has a chest after the local decrement; for
		// example, 2 chests before opening leaves 1, so Next appears, while 1 leaves 0, so Okay
		// appears.
		case States.NextChestOrClaimPrompt:
			Inventory.currencies.UpdateUI(Inventory.CurrencyTypes.Gems);
			Inventory.currencies.UpdateUI(Inventory.CurrencyTypes.PowerBlobs);
			Inventory.currencies.UpdateUI(Inventory.CurrencyTypes.Coins);
			postOpenButtonContainer.SetActive (true);
			bool showNextButton = false;
			switch (chestType)
			{
			case ChestTypes.Common:
				showNextButton = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0;
				break;
			case ChestTypes.Rare:
				showNextButton = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0;
				break;
			case ChestTypes.Epic:
				showNextButton = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0;
				break;
			case ChestTypes.Legendary:
				showNextButton = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0;
				break;
			}

			if (showNextButton)
			{
				nextChestButton.SetActive(true);
				okayButton.SetActive(false);
			}
			else
			{
				nextChestButton.SetActive(false);
				okayButton.SetActive(true);
			}

                lootBoxScript.openPFX.SetActive(false);
			break;
		// Clears the last opening and plays the spawn sound. After nextChestFallInDuration, Update
		// goes straight to CalculateRewards, so the next chest opens without passing through
		// ChestAppear.
		case States.NextChestFallingIn:
			ResetFromChestAppear();
			AudioController.Play("UI_Loot_Spawn");
			break;
		// Finished is never a resting state: ResetState moves straight back to ChestAppear.
		// Players with a tutorial stat of 2 or less also get the equip tutorial started on the
		// equip menu.
		case States.Finished:
			ResetState();
			if (PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial, 0) <= 2)
			{
				MenuManager.instance.equipMenu.StartCoroutine(MenuManager.instance.equipMenu.DelayedShowEquipFTUE());
			}
			break;
		default:
			throw new UnityException("Unhandled State " + state);
		}
	}

	/// <summary>
	/// Success callback of UseChest. Items fill reward slots from a random start slot, wrapping at
	/// NUM_REWARDS_FROM_CHEST; for example, a start of 2 with three items fills slots 2, 0, 1.
	/// Currency rewards go straight into the local inventory, new items raise menu badges, and the
	/// screen then moves from CalculateRewards to Idle. _duplicateIds is read with the same index,
	/// so it has to be at least as long as _obtainedItems.
	/// </summary>
	public void OnChestOpenSuccessful(List<ItemInstance> _obtainedItems, string[] _duplicateIds, string freetime)
	{
		// Random.Range with integer bounds excludes the upper bound, so the start slot is 0, 1 or
		// 2.
		int pos = UnityEngine.Random.Range(0, 3);

		Inventory.CurrencyTypes currentChestCurrency;
		switch (chestType)
		{
		case ChestTypes.Common:
			currentChestCurrency = Inventory.CurrencyTypes.CommonChests;
			break;
		case ChestTypes.Rare:
			currentChestCurrency = Inventory.CurrencyTypes.RareChests;
			break;
		case ChestTypes.Epic:
			currentChestCurrency = Inventory.CurrencyTypes.EpicChests;
			break;
		case ChestTypes.Legendary:
			currentChestCurrency = Inventory.CurrencyTypes.LegendaryChests;
			break;
		default:
			throw new UnityException("Unhandled chest type in ChestRewardScreen.OnChestOpenSuccessful");
		}

		// Local count of the opened tier drops by one. NextChestOrClaimPrompt later reads this
		// count to choose between the Next and Okay buttons.
		Inventory.currencies.Subtract(currentChestCurrency, 1);

		for (int i = 0; i < _obtainedItems.Count; i++)
		{
			// With more items than slots, later items overwrite earlier ones; for example, four
			// items from slot 1 write slots 1, 2, 0 and then 1 again.
			rewards[pos] = new Reward(_obtainedItems[i], _duplicateIds[i]);
			//need to figure out what we got to add to our currencies
			bool gems = _obtainedItems[i].ItemId.StartsWith("GemPack");
			bool powerBlobs = _obtainedItems[i].ItemId.StartsWith("PowerGelPack");
			bool newGems = _obtainedItems[i].ItemId.StartsWith("Gem_");
			bool newCoins = _obtainedItems[i].ItemId.StartsWith("Coin_");
			// Both gem prefixes add gems. The amount is the bundle count the Reward constructor
			// read from the catalog.
			if (gems)
			{
				Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.Gems, rewards[pos].itemCount);
			}
			else if (newGems)
			{
				Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.Gems, rewards[pos].itemCount);
			}
			else if (newCoins)
			{
				Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.Coins, rewards[pos].itemCount);
			}
			else if (powerBlobs)
			{
				Inventory.currencies.AddInternalSilent(Inventory.CurrencyTypes.PowerBlobs, rewards[pos].itemCount);
			}
			else if (string.IsNullOrEmpty(_duplicateIds[i])) //an item we didn't have before
			{
				if (rewards[pos].itemType == ChestItemTypes.Rune)
				{
					NotiIcon.SetCatalogueItemNotSelected(_obtainedItems[i].ItemId);
					NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.Upgrades_Runes);
					NotiIcon.SetParentItemNotSelected(NotiIcon.ParentIcons.MainMenu_Upgrades);
				}
				else
				{
					NotiIcon.SetCatalogueItemNotSelected(_obtainedItems[i].ItemId);
					
					var itemType = SelectionMenuEquipment.GetTypeFromPlayFabItemId(_obtainedItems[i].ItemId);
					switch(itemType)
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

			pos++;
			if (pos > NUM_REWARDS_FROM_CHEST - 1)
			{
				pos = 0;
			}
		}
		// Rebuilds the equipment list so the items just granted appear in it.
		MenuManager.instance.equipMenu.PopulateItemsList();

		PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);

		// Finishing the tutorial chest sets the tutorial stat to 2, which is at most 2, so the
		// equip tutorial starts when the flow reaches Finished.
		if (InChestTutorial())
		{
			PlayerProfile.SetStat(PlayerProfile.Stats.HasPlayedTutorial, 2);
			PlayerProfile.SyncToPlayfab();
			PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.tutorialChestOpen);
		}
		
		// Goes from CalculateRewards to Idle. A scroll cannot be running here because scrolling is
		// only allowed during ChestAppear.
		AdvanceState();

		PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.chestOpened, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.chestType, chestType.ToString()));
	}

	/// <summary>
	/// Failure callback of UseChest. It removes the spinner, queues an error popup behind any
	/// others and returns to the chest display. The chest count is untouched because only the
	/// success path subtracts.
	/// </summary>
	public void OnChestOpenFailed()
	{
		PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);

		PopupMessageBase.PopupInfo popupInfo = new PopupMessageBase.PopupInfo(
			"CHEST OPEN FAILED!",
			null,
			"THERE WAS A PROBLEM OPENING YOUR CHEST.",
			"OK",
			PopupWindowContainer.PopupIDs.SingleOption
		);

		MenuManager.instance.popupController.PopupOrQueue(popupInfo, true);		//True to queue any other messages coming through

		SetState (States.ChestAppear);
	}

	/// <summary>
	/// Sets the count badges and texts of the carousel. Outside ChestAppear all four badges are
	/// hidden. During a scroll chestType already names the destination tier, so pos is shifted back
	/// one step to describe the tiles where they started. For example, scrolling Left from 0 makes
	/// chestType 1 and pos 0, giving left 2, right 1 and buffer 2.
	/// </summary>
	private void UpdateNotifications()
	{
		if (state != States.ChestAppear)
		{
			leftChestNotification.SetActive(false);
			centerChestNotification.SetActive(false);
			rightChestNotification.SetActive(false);
			bufferChestNotification.SetActive(false);
			return;
		}

		int pos = (int)chestType;
		if (scrollState == ScrollStates.Left)
		{
			pos--;
		}
		else if (scrollState == ScrollStates.Right)
		{
			pos++;
		}

		// Wraps pos into 0 to 2, for example -1 becomes 2 and 3 becomes 0.
		if (pos < 0)
		{
			pos += 3;
		}
		if (pos >= 3)
		{
			pos -= 3;
		}

		ChestTypes leftChestType = (ChestTypes)(pos - 1 < 0 ? 2 : pos - 1);
		ChestTypes rightChestType = (ChestTypes)(pos + 1 >= 3 ? 0 : pos + 1);

		int commonChests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests);
		int rareChests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests);
		int epicChests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests);
		int legendaryChests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests);

		switch ((ChestTypes)pos)
		{
		case ChestTypes.Common:
			// A badge shows only for a positive count, while the text always shows the number,
			// including 0.
			centerChestNotification.SetActive(commonChests > 0);
			centerChestAmountText.text = commonChests.ToString();
			break;
		case ChestTypes.Rare:
			centerChestNotification.SetActive(rareChests > 0);
			centerChestAmountText.text = rareChests.ToString();
			break;
		case ChestTypes.Epic:
			centerChestNotification.SetActive(epicChests > 0);
			centerChestAmountText.text = epicChests.ToString();
			break;
		case ChestTypes.Legendary:
			centerChestNotification.SetActive(legendaryChests > 0);
			centerChestAmountText.text = legendaryChests.ToString();
			break;
		}
		
		switch (leftChestType)
		{
		case ChestTypes.Common:
			leftChestNotification.SetActive(commonChests > 0);
			leftChestAmountText.text = commonChests.ToString();
			break;
		case ChestTypes.Rare:
			leftChestNotification.SetActive(rareChests > 0);
			leftChestAmountText.text = rareChests.ToString();
			break;
		case ChestTypes.Epic:
			leftChestNotification.SetActive(epicChests > 0);
			leftChestAmountText.text = epicChests.ToString();
			break;
		case ChestTypes.Legendary:
			leftChestNotification.SetActive(legendaryChests > 0);
			leftChestAmountText.text = legendaryChests.ToString();
			break;
		}

		switch (rightChestType)
		{
		case ChestTypes.Common:
			rightChestNotification.SetActive(commonChests > 0);
			rightChestAmountText.text = commonChests.ToString();
			break;
		case ChestTypes.Rare:
			rightChestNotification.SetActive(rareChests > 0);
			rightChestAmountText.text = rareChests.ToString();
			break;
		case ChestTypes.Epic:
			rightChestNotification.SetActive(epicChests > 0);
			rightChestAmountText.text = epicChests.ToString();
			break;
		case ChestTypes.Legendary:
			rightChestNotification.SetActive(legendaryChests > 0);
			rightChestAmountText.text = legendaryChests.ToString();
			break;
		}



		// The buffer tile enters two steps from pos, on the side the carousel moves away from: pos
		// + 2 for a Left scroll, pos - 2 for a Right scroll, wrapped into 0 to 2. With three
		// positions it is the same tier as the tile leaving on the other side.
		if (scrollState != ScrollStates.NotScrolling)
		{
			int mul;
			if (scrollState == ScrollStates.Left)
			{
				mul = 2;
			}
			else
			{
				mul = -2;
			}
			int bufferPos = pos + mul;

			if (bufferPos < 0)
			{
				bufferPos += 3;
			}
			else if (bufferPos >= 3)
			{
				bufferPos -= 3;
			}
			
			switch ((ChestTypes)bufferPos)
			{
			case ChestTypes.Common:
				bufferChestNotification.SetActive(commonChests > 0);
				bufferChestAmountText.text = commonChests.ToString();
				break;
			case ChestTypes.Rare:
				bufferChestNotification.SetActive(rareChests > 0);
				bufferChestAmountText.text = rareChests.ToString();
				break;
			case ChestTypes.Epic:
				bufferChestNotification.SetActive(epicChests > 0);
				bufferChestAmountText.text = epicChests.ToString();
				break;
			case ChestTypes.Legendary:
				bufferChestNotification.SetActive(legendaryChests > 0);
				bufferChestAmountText.text = legendaryChests.ToString();
				break;
			}
		}
	}

	/// <summary>
	/// Starts or ends a carousel scroll. It does nothing for the current scroll state, outside
	/// ChestAppear, or when switching straight from one direction to the other. Starting places the
	/// buffer at the entry edge, picks its sprite and selects the neighbouring tier at once; Update
	/// then animates the move and calls back with NotScrolling. Ending resets the layout, repaints
	/// the sprites and switches the box back to 3D.
	/// </summary>
	private void SetScrollState(ScrollStates _state)
	{
		if (_state == scrollState)
		{
			return;
		}

		if (state != States.ChestAppear)
		{
			return;
		}
		
		if (_state != ScrollStates.NotScrolling && scrollState != ScrollStates.NotScrolling)
		{
			return;
		}

		// Leaving a scroll snaps the slots back to their rest layout, and any change zeroes the
		// progress so a new scroll starts from 0.
		switch (scrollState)
		{
		case ScrollStates.Left:
			scrollProgress = 0;
			ResetCarouselPositions();
			break;
		case ScrollStates.Right:
			scrollProgress = 0;
			ResetCarouselPositions();
			break;
		case ScrollStates.NotScrolling:
			scrollProgress = 0;
			break;
		}

		scrollState = _state;

		int bufferPos = 0;

		switch (scrollState)
		{
		case ScrollStates.Left:
			bufferChestTransform.anchoredPosition = rightPosition;
			bufferImage.color = new Color(bufferImage.color.r, bufferImage.color.g, bufferImage.color.b, leftAlpha);
			// Buffer tier is computed from the tier before the switch, for example 1 + 2 = 3,
			// which wraps to 0. The new tier is one step to the right, wrapping from 2 to 0.
			bufferPos = (int)chestType + 2;
			if (bufferPos >= 3)
			{
				bufferPos -= 3;
			}
			int newPos = (int)chestType + 1;
			if (newPos >= 3)
			{
				newPos = 0;
			}
			ChangeChestType((ChestTypes)newPos);
			break;
		case ScrollStates.Right:
			bufferChestTransform.anchoredPosition = leftPosition;
			bufferImage.color = new Color(bufferImage.color.r, bufferImage.color.g, bufferImage.color.b, rightAlpha);
			// Mirror of the Left case: the buffer tier is two steps back and the new tier one step
			// back, with -1 wrapping to 2.
			bufferPos = (int)chestType - 2;
			if (bufferPos < 0)
			{
				bufferPos += 3;
			}
			int oldPos = (int)chestType - 1;
			if (oldPos < 0)
			{
				oldPos = 2;
			}
			ChangeChestType((ChestTypes)oldPos);
			break;
		}
		

		if (scrollState != ScrollStates.NotScrolling)
		{
			switch ((ChestTypes)bufferPos)
			{
			case ChestTypes.Common:
				bool commonHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0;
				bufferImage.sprite = commonHasChests ? commonChestSprite : commonNoChestSprite;
				break;
			case ChestTypes.Rare:
				bool rareHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0;
				bufferImage.sprite = rareHasChests ? rareChestSprite : rareNoChestSprite;
				break;
			case ChestTypes.Epic:
				bool epicHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0;
				bufferImage.sprite = epicHasChests ? epicChestSprite : epicNoChestSprite;
				break;
			case ChestTypes.Legendary:
				bool legendaryHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0;
				bufferImage.sprite = legendaryHasChests ? legendaryChestSprite : legendaryNoChestSprite;
				break;
			}
		}
		else
		{
			// The 2D-to-3D trigger is set a frame later, after this frame's Update has had the
			// chance to reactivate the loot box's container.
			StartCoroutine(DelayedPlaySwitchTo3DAnimation());
			UpdateSideChestSprites();
		}


		// The buffer restarts at zero scale on both start and end. During a scroll Update grows
		// it, and at rest it stays hidden.
		bufferChestTransform.localScale = Helpers.Vec3Zero;

		UpdateCurrentOnlyIfHasChestsVisibility();
		UpdateNotifications();
		UpdateChestParentActive();

		// Runs at both the start and the end of a scroll, showing the effects only when the newly
		// selected tier has chests.
		switch (chestType)
		{
		case ChestTypes.Common:
			bool hasCommonChests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0;
			for (int i = 0; i < scrollFinishedPFX.Length; i++)
			{
				scrollFinishedPFX[i].SetActive(hasCommonChests);
			}
			break;
		case ChestTypes.Rare:
			bool hasRareChests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0;
			for (int i = 0; i < scrollFinishedPFX.Length; i++)
			{
				scrollFinishedPFX[i].SetActive(hasRareChests);
			}
			break;
		case ChestTypes.Epic:
			bool hasEpicChests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0;
			for (int i = 0; i < scrollFinishedPFX.Length; i++)
			{
				scrollFinishedPFX[i].SetActive(hasEpicChests);
			}
			break;
		case ChestTypes.Legendary:
			bool hasLegendaryChests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0;
			for (int i = 0; i < scrollFinishedPFX.Length; i++)
			{
				scrollFinishedPFX[i].SetActive(hasLegendaryChests);
			}
			break;
		}
	}

	/// <summary>
	/// Paints the rest layout for the selected tier: the centre tile and the 3D box materials
	/// follow chestType, the side tiles follow its wrapped neighbours, and each slot animator gets
	/// a HasChests flag from the matching count.
	/// </summary>
	private void UpdateSideChestSprites()
	{
		bool commonChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0;
		bool rareChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0;
		bool epicChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0;
		bool legendaryHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0;

		int pos = (int)chestType;
		ChestTypes leftChestType = (ChestTypes)(pos - 1 < 0 ? 2 : pos - 1);
		ChestTypes rightChestType = (ChestTypes)(pos + 1 >= 3 ? 0 : pos + 1);
		
		switch (chestType)
		{
		case ChestTypes.Common:
			lootBoxScript.SwapMaterials(commonChestMaterial, commonKeyMaterial);
			centerChestImage.sprite = commonChestHasChests ? commonChestSprite : commonNoChestSprite;
			centerChestAnimator.SetBool("HasChests", commonChestHasChests);
			break;
		case ChestTypes.Rare:
			lootBoxScript.SwapMaterials(rareChestMaterial, rareKeyMaterial);
			centerChestImage.sprite = rareChestHasChests ? rareChestSprite : rareNoChestSprite;
			centerChestAnimator.SetBool("HasChests", rareChestHasChests);
			break;
		case ChestTypes.Epic:
			lootBoxScript.SwapMaterials(epicChestMaterial, epicKeyMaterial);
			centerChestImage.sprite = epicChestHasChests ? epicChestSprite : epicNoChestSprite;
			centerChestAnimator.SetBool("HasChests", epicChestHasChests);
			break;
		case ChestTypes.Legendary:
			lootBoxScript.SwapMaterials(legendaryChestMaterial, legendaryKeyMaterial);
			centerChestImage.sprite = legendaryHasChests ? legendaryChestSprite : legendaryNoChestSprite;
			centerChestAnimator.SetBool("HasChests", legendaryHasChests);
			break;
		}



		switch (leftChestType)
		{
		case ChestTypes.Common:
			leftChestImage.sprite = commonChestHasChests ? commonChestSprite : commonNoChestSprite;
			leftChestAnimator.SetBool("HasChests", commonChestHasChests);
			break;
		case ChestTypes.Rare:
			leftChestImage.sprite = rareChestHasChests ? rareChestSprite : rareNoChestSprite;
			leftChestAnimator.SetBool("HasChests", rareChestHasChests);
			break;
		case ChestTypes.Epic:
			leftChestImage.sprite = epicChestHasChests ? epicChestSprite : epicNoChestSprite;
			leftChestAnimator.SetBool("HasChests", epicChestHasChests);
			break;
		case ChestTypes.Legendary:
			leftChestImage.sprite = legendaryHasChests ? legendaryChestSprite : legendaryNoChestSprite;
			leftChestAnimator.SetBool("HasChests", legendaryHasChests);
			break;
		}
		
		switch (rightChestType)
		{
		case ChestTypes.Common:
			rightChestImage.sprite = commonChestHasChests ? commonChestSprite : commonNoChestSprite;
			rightChestAnimator.SetBool("HasChests", commonChestHasChests);
			break;
		case ChestTypes.Rare:
			rightChestImage.sprite = rareChestHasChests ? rareChestSprite : rareNoChestSprite;
			rightChestAnimator.SetBool("HasChests", rareChestHasChests);
			break;
		case ChestTypes.Epic:
			rightChestImage.sprite = epicChestHasChests ? epicChestSprite : epicNoChestSprite;
			rightChestAnimator.SetBool("HasChests", epicChestHasChests);
			break;
		case ChestTypes.Legendary:
			rightChestImage.sprite = legendaryHasChests ? legendaryChestSprite : legendaryNoChestSprite;
			rightChestAnimator.SetBool("HasChests", legendaryHasChests);
			break;
		}
	}

	/// <summary>
	/// Waits one frame before switching the box back to 3D when a scroll ends.
	/// </summary>
	private IEnumerator DelayedPlaySwitchTo3DAnimation()
	{
		yield return null;
		chestAnimator.SetTrigger(anim2DTo3DTrigger);
	}

	/// <summary>
	/// During ChestAppear the 3D box shows only when the selected tier has chests and no scroll is
	/// running. In every other state it is forced on so the opening animation is visible.
	/// </summary>
	private void UpdateChestParentActive()
	{
		if (state == States.ChestAppear)
		{
			bool hasChests = false;
			switch (chestType)
			{
			case ChestTypes.Common:
				hasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0;
				break;
			case ChestTypes.Rare:
				hasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0;
				break;
			case ChestTypes.Epic:
				hasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0;
				break;
			case ChestTypes.Legendary:
				hasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0;
				break;
			}
			chestParentContainer.gameObject.SetActive(hasChests && scrollState == ScrollStates.NotScrolling);
		}
		else
		{
			chestParentContainer.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Per-frame driver. It runs the side-tile shrink or regrow, with the shrink taking priority,
	/// then does the work of the current state: enabling buttons and animating the carousel in
	/// ChestAppear, and checking timeouts and taps in the later steps.
	/// </summary>
	private void Update()
	{
		bool currentChestHasChests = false;
		switch (chestType)
		{
		case ChestTypes.Common:
			currentChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.CommonChests) > 0;
			break;
		case ChestTypes.Rare:
			currentChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.RareChests) > 0;
			break;
		case ChestTypes.Epic:
			currentChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.EpicChests) > 0;
			break;
		case ChestTypes.Legendary:
			currentChestHasChests = Inventory.currencies.Get(Inventory.CurrencyTypes.LegendaryChests) > 0;
			break;
		}

		// Example: with a duration of 0.4 s the shrink starts at 0.01, reaches 0.4 after some
		// frames and is clamped there, so the last frame samples the curve at exactly 1 and the
		// timer then stops.
		if (shrinkChestsProgress > 0f && shrinkChestsProgress < removeCarouselChestsOnOpeningChestDuration)
		{
			shrinkChestsProgress += Time.deltaTime;
			if (shrinkChestsProgress > removeCarouselChestsOnOpeningChestDuration)
			{
				shrinkChestsProgress = removeCarouselChestsOnOpeningChestDuration;
			}
			float t = disappearChestCurve.Evaluate(shrinkChestsProgress / removeCarouselChestsOnOpeningChestDuration);
			leftChestTransform.localScale = new Vector3(t * leftScale, t * leftScale, t * leftScale);
			rightChestTransform.localScale = new Vector3(t * rightScale, t * rightScale, t * rightScale);
		}
		else if (growChestsProgress > 0f && growChestsProgress < reAddCarouselChestsAfterChestOpenDuration)
		{
			growChestsProgress += Time.deltaTime;
			if (growChestsProgress > reAddCarouselChestsAfterChestOpenDuration)
			{
				growChestsProgress = reAddCarouselChestsAfterChestOpenDuration;
			}
			float t = appearChestCurve.Evaluate(growChestsProgress / reAddCarouselChestsAfterChestOpenDuration);
			leftChestTransform.localScale = new Vector3(t * leftScale, t * leftScale, t * leftScale);
			rightChestTransform.localScale = new Vector3(t * rightScale, t * rightScale, t * rightScale);
		}

		switch (state)
		{
		case States.ChestAppear:
			// With chests, the 3D box replaces the centre sprite at rest, while during a scroll
			// the 2D centre sprite shows instead. Without chests, the open button is dimmed and
			// frozen at unit scale, and the empty-state objects show.
			if (currentChestHasChests)
			{
				openChestButtonAnimator.enabled = true;
				openChestButton.interactable = true;
				openChestCanvasGroup.alpha = 1;

				for (int i = 0; i < noChestsHierarchy.Length; i++)
				{
					noChestsHierarchy[i].SetActive(false);
				}

				chestParentContainer.gameObject.SetActive(scrollState == ScrollStates.NotScrolling);
				centerChestImage.gameObject.SetActive(!(scrollState == ScrollStates.NotScrolling));

				for (int i = 0; i < chestGlowPFX.Length; i++)
				{
					chestGlowPFX[i].gameObject.SetActive(true);
				}
			}
			else
			{
				openChestButtonAnimator.enabled = false;
				openChestButton.transform.GetChild(0).localScale = Helpers.Vec3One;
				openChestButton.interactable = false;
				openChestCanvasGroup.alpha = Global.settings.disabledButtonAlpha;

				for (int i = 0; i < noChestsHierarchy.Length; i++)
				{
					noChestsHierarchy[i].SetActive(true);
				}

				chestParentContainer.gameObject.SetActive(false);
				centerChestImage.gameObject.SetActive(true);

				for (int i = 0; i < chestGlowPFX.Length; i++)
				{
					chestGlowPFX[i].gameObject.SetActive(false);
				}
			}

			buyChestButton.button.interactable = true;

			// Advances even when no scroll is running. At rest it stays clamped at
			// transitionDuration, and the NotScrolling call below returns at its first check. A
			// new scroll starts it from 0 again.
			scrollProgress += Time.deltaTime;
			if (scrollProgress > transitionDuration)
			{
				scrollProgress = transitionDuration;
			}

			// Example: with transitionDuration 0.3 and scrollProgress 0.15, normProgress is 0.5,
			// and each curve is sampled at 0.5 to get that frame's scale, move and fade weights.
			float normProgress = scrollProgress / transitionDuration;
			float tDisappear = disappearChestCurve.Evaluate(normProgress);
			float tAppear = appearChestCurve.Evaluate(normProgress);
			float tMove = moveAnimationCurve.Evaluate(normProgress);

			switch (scrollState)
			{
			// Left scroll: the left tile shrinks and fades out with its canvas group, the centre
			// tile moves into the left spot and takes its scale and alpha, the right tile moves to
			// the centre, and the buffer grows in at the right spot up to the right slot's scale.
			case ScrollStates.Left:
				leftChestTransform.localScale = new Vector3(tDisappear * leftScale, tDisappear * leftScale, tDisappear * leftScale);
				
				centerChestTransform.anchoredPosition = Vector2.Lerp(centerPosition, leftPosition, tMove);
				rightChestTransform.anchoredPosition = Vector2.Lerp(rightPosition, centerPosition, tMove);

				float newScale = Mathf.Lerp(centerScale, leftScale, tMove);
				centerChestTransform.localScale = new Vector3(newScale, newScale, newScale);
				float otherScale = Mathf.Lerp(rightScale, centerScale, tMove);
				rightChestTransform.localScale = new Vector3(otherScale, otherScale, otherScale);

				float newAlpha = Mathf.Lerp(centerAlpha, leftAlpha, tMove);
				centerChestImage.color = new Color(centerChestImage.color.r, centerChestImage.color.g, centerChestImage.color.b, newAlpha);
				float otherAlpha = Mathf.Lerp(rightAlpha, centerAlpha, tMove);
				rightChestImage.color = new Color(rightChestImage.color.r, rightChestImage.color.g, rightChestImage.color.b, otherAlpha);
				float transitioningAlpha = Mathf.Lerp(leftAlpha, 0, tMove);
				leftChestImage.color = new Color(leftChestImage.color.r, leftChestImage.color.g, leftChestImage.color.b, transitioningAlpha);
				leftCanvasGroup.alpha = transitioningAlpha;

				bufferChestTransform.localScale = new Vector3(tAppear * rightScale, tAppear * rightScale, tAppear * rightScale);
				break;
			// Mirror of the Left case: the right tile leaves, centre and left each move one spot
			// right, and the buffer grows in at the left spot.
			case ScrollStates.Right:
				rightChestTransform.localScale = new Vector3(tDisappear * rightScale, tDisappear * rightScale, tDisappear * rightScale);

				centerChestTransform.anchoredPosition = Vector2.Lerp(centerPosition, rightPosition, tMove);
				leftChestTransform.anchoredPosition = Vector2.Lerp(leftPosition, centerPosition, tMove);

				float newScale2 = Mathf.Lerp(centerScale, rightScale, tMove);
				centerChestTransform.localScale = new Vector3(newScale2, newScale2, newScale2);
				float otherScale2 = Mathf.Lerp(leftScale, centerScale, tMove);
				leftChestTransform.localScale = new Vector3(otherScale2, otherScale2, otherScale2);

				float newAlpha2 = Mathf.Lerp(centerAlpha, rightAlpha, tMove);
				centerChestImage.color = new Color(centerChestImage.color.r, centerChestImage.color.g, centerChestImage.color.b, newAlpha2);
				float otherAlpha2 = Mathf.Lerp(leftAlpha, centerAlpha, tMove);
				leftChestImage.color = new Color(leftChestImage.color.r, leftChestImage.color.g, leftChestImage.color.b, otherAlpha2);
				float transitioningAlpha2 = Mathf.Lerp(rightAlpha, 0, tMove);
				rightChestImage.color = new Color(rightChestImage.color.r, rightChestImage.color.g, rightChestImage.color.b, transitioningAlpha2);
				rightCanvasGroup.alpha = transitioningAlpha2;

				bufferChestTransform.localScale = new Vector3(tAppear * leftScale, tAppear * leftScale, tAppear * leftScale);
				break;
			}

			// Exact equality works because scrollProgress is set to transitionDuration when
			// clamped, and reaching it ends the scroll.
			if (scrollProgress == transitionDuration)
			{
				SetScrollState(ScrollStates.NotScrolling);
			}
			break;
		case States.CalculateRewards:
			break;
		case States.Idle:
			// Any tap or left click in this state moves on to Opening.
			if (Input.GetMouseButtonDown(0))
			{
				AdvanceState();
			}
			break;
		case States.Opening:
			//chest opening anim play and wait for script to call AdvanceState
			break;
		case States.Open:
			if (Time.time > stateStartTime + rewardsShowingDuration)
			{
				AdvanceState();
			}
			break;
		// The zoom weight runs from 0 to 1 over prizeDisplayDuration. For example, with a start
		// size of 5 and a zoomed size of 2.5, halfway through the size is 3.75.
		case States.ShowingPrize:
			if (Time.time > stateStartTime + prizeDisplayDuration)
			{
				AdvanceState();
			}
			else
			{
				camera3D.orthographicSize = Mathf.LerpUnclamped(cameraStartingOrthoSize, zoomedInOrthoSize, (Time.time - stateStartTime) / prizeDisplayDuration);
			}
			break;
		case States.ChestDisappear:
			if (Time.time > stateStartTime + disappearAnimDuration)
			{
				AdvanceState();
			}
			break;
		case States.NextChestOrClaimPrompt:
			//tapping on one of two buttons
			break;
		// Goes straight to CalculateRewards rather than advancing, so the next chest is opened
		// automatically.
		case States.NextChestFallingIn:
			if (Time.time > stateStartTime + nextChestFallInDuration)
			{
				SetState(States.CalculateRewards);
			}
			break;
		case States.Finished:
			break;
		default:
			throw new UnityException("Unhandled State " + state);
		}
	}

	/// <summary>
	/// The platform back action has an effect in only three states: from the chest display it fades
	/// out to the main menu, in Idle it acts like a tap, and at the next-or-claim prompt it
	/// finishes. During a pending server call or an animation it is ignored.
	/// </summary>
	public void OnAndroidBackButtonPushed()
	{
		switch (state)
		{
		case States.ChestAppear:
			ChestFadeOut.instance.FadeOutChest(PanelID.MainMenu);
			break;
		case States.CalculateRewards:
			break;
		case States.Idle:
			AdvanceState();
			break;
		case States.Opening:
			//chest opening anim play and wait for script to call AdvanceState
			break;
		case States.Open:
			break;
		case States.ShowingPrize:
			break;
		case States.ChestDisappear:
			break;
		case States.NextChestOrClaimPrompt:
			SetFinishState();
			//tapping on one of two buttons
			break;
		case States.NextChestFallingIn:
			break;
		case States.Finished:
			break;
		}
	}

	/// <summary>
	/// Display data for one reward, built from a granted item and its duplicate id. A non-empty
	/// duplicate id shows that catalog item instead and marks the reward as a duplicate. The count
	/// is filled only for the four currency-pack prefixes, from the bundle currency under a
	/// two-letter code, and stays 0 for other items. The type comes from the shown item's id
	/// prefix, and the rarity from its item class.
	/// </summary>
	public class Reward
	{
		public CatalogItem playFabItem;
		public int itemCount;
		public bool isDuplicate;
		public ItemRarities rarity;
		public ChestItemTypes itemType;

		public Reward(ItemInstance _item, string _duplicateId)
		{
			if (string.IsNullOrEmpty(_duplicateId))
			{
				playFabItem = PlayfabManager.instance.GetCatalogItem(_item.ItemId);
				isDuplicate = false;
			}
			else
			{
				playFabItem = PlayfabManager.instance.GetCatalogItem(_duplicateId);
				isDuplicate = true;
			}	

			if (_item.ItemId.StartsWith("GemPack"))
			{
				itemCount = (int)PlayfabManager.instance.GetCatalogItem(_item.ItemId).Bundle.BundledVirtualCurrencies["GE"];
			}
			else if (_item.ItemId.StartsWith("PowerGelPack"))
			{
				itemCount = (int)PlayfabManager.instance.GetCatalogItem(_item.ItemId).Bundle.BundledVirtualCurrencies["PO"];
			}
			else if (_item.ItemId.StartsWith("Gem_"))
			{
				itemCount = (int)PlayfabManager.instance.GetCatalogItem(_item.ItemId).Bundle.BundledVirtualCurrencies["GE"];
			}
			else if (_item.ItemId.StartsWith("Coin_"))
			{
				itemCount = (int)PlayfabManager.instance.GetCatalogItem(_item.ItemId).Bundle.BundledVirtualCurrencies["CO"];
			}


			if (playFabItem.ItemId.StartsWith("GemPack"))
			{
				itemType = ChestItemTypes.Gems;
			}
			else if (playFabItem.ItemId.StartsWith("Gem_"))
			{
				itemType = ChestItemTypes.Gems;
			}
			else if (playFabItem.ItemId.StartsWith("Coin_"))
			{
				itemType = ChestItemTypes.Coins;
			}
			else if (playFabItem.ItemId.StartsWith("PowerGelPack"))
			{
				itemType = ChestItemTypes.PowerGel;
			}
			else if (playFabItem.ItemId.StartsWith("RUNE"))
			{
				itemType = ChestItemTypes.Rune;
			}
			else
			{
				itemType = ChestItemTypes.Equipment;
			}

			// The class is compared in lower case. A null class counts as Common, and a class
			// string not listed below leaves rarity at its default value.
			if (playFabItem.ItemClass != null)
			{
				switch (playFabItem.ItemClass.ToLower())
				{
				case "common":
					rarity = ItemRarities.Common;
					break;
				case "rare":
					rarity = ItemRarities.Rare;
					break;
				case "legendary":
					rarity = ItemRarities.Legendary;
					break;
				case "mythic":
					rarity = ItemRarities.Mythic;
					break;
				}
			}
			else
			{
				rarity = ItemRarities.Common;
			}
		}
	}
	
	/// <summary>
	/// Left is set by NextChestType and Right by PreviousChestType. NotScrolling is the only value
	/// in which SetState acts.
	/// </summary>
	public enum ScrollStates
	{
		NotScrolling,
		Left,
		Right,
	}
	
	/// <summary>
	/// AdvanceState steps through these in declared order, so inserting or reordering values
	/// changes the flow.
	/// </summary>
	private enum States
	{
		ChestAppear,
		CalculateRewards,
		Idle,
		Opening,
		Open,
		ShowingPrize,
		ChestDisappear,
		NextChestOrClaimPrompt,
		NextChestFallingIn,
		Finished,
	}
}
