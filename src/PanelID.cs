/// <summary>
/// Lists panel identifiers whose underlying int values count up from zero in declaration order, so
/// inserting or reordering members shifts every later value.
/// </summary>
public enum PanelID 
{
	HUD,
	EOR,
	MainMenu,
	Pause,
	Revive,
	Loading,
	Splash,
	Settings,
	Profile,
	Achievements,
	Equipment,
	Menu,
	OptionButtons,
	Currency,
	Upgrades,
	SearchingForGame,
	ReleaseNotes,
	AccountLogin,
	ScrollNav,
	DialoguePopup,
	IAP,
	___UNUSED___,
	Popups,
	SpinningAnimator,
	Chest,
	RuneSelect,
	AbilitySelect,
    KT,
    FreeChestScreen,
    SetNickName,
    Friends,
    InviteRoom,
    NextReward
}
