/*
 * Main-menu hub reached through the static instance: it holds references to the menu screens,
 * popups and 3D preview camera. On Start it shows release notes if needed and starts the tutorial
 * game for players who have not played it. It then gathers the ArtContainer of each player
 * preview. On destroy it saves the notification items not yet selected.
 */
using UnityEngine;
using UnityEngine.UI;


public class MenuManager : MonoBehaviour
{
	[Header("Hierarchy")]
	public ReleaseNotesHandler releaseNotesHandler;
	[SerializeField] private Camera camera3D;
	public SelectionMenuEquipment equipMenu;
	public SelectionMenuAbility abilityMenu;
	public AbilitySelection abilitySelection;
	public RuneSelection runeSelection;
	public PopupWindowUI popupController;
	public MainMenuScrollNav scrollNav;
	public SearchForGameScreen searchForGameScreen;
	public UIUpgradesScreen upgradesScreen;
	public GameObject fullScreenBlocker;
	public DialoguePopup dialoguePopup;
	
	[SerializeField]
	Button Btn_5v5;

	[Header("3D objects")]
	[SerializeField]
	public SpawnObjectOnCreate[] playerPreviews;
	PanelSwitchNotifier panelSwitchNotifier;

	internal ArtContainer[] playerArt;

	public static MenuManager instance;
	void Awake()
	{
		// A second MenuManager throws here instead of replacing the first.
		if(instance != null) throw new UnityException("Singleton instance already exists");
		instance = this;
	}

	void Start()
	{
		releaseNotesHandler.ShowReleaseNotesIfNecessary();
		if(!TutorialManager.HasPlayedTutorial()) PhotonNetworkManager.instance.StartTutorialGame(false, false);
		
		playerArt = new ArtContainer[playerPreviews.Length];
		// playerArt[i] matches playerPreviews[i], and a preview that has not spawned yet is
		// spawned here.
		for(int i =0; i < playerPreviews.Length;i++) playerArt[i] = playerPreviews[i].GetSpawnedObjectOrSpawnIfNotYetSpawned().GetComponent<ArtContainer>();


		
		// Cached only in Start, so Click_5v5 depends on Start having run first.
		panelSwitchNotifier = Btn_5v5.gameObject.GetComponent<PanelSwitchNotifier>();

	}

	public void Set3DCameraEnabled(bool a_enable)
	{
		camera3D.enabled = a_enable;
	}

	void OnDestroy()
	{
		NotiIcon.SerializeItemsNotYetSelected();
	}
	
	public void Click_5v5()
	{
		panelSwitchNotifier.Switch();
	}
}
