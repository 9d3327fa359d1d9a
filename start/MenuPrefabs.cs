using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static SceneKit;
using static SplashScene;

/// <summary>
/// The prefabs the menu loads or spawns: the equipment art named in GlobalSettings (the holders and
/// items, shared with the match's players), the emotes (used in matches), the rune art, the "new"
/// badge, the rank icon, the chest, the blob the previews show, the reward card and the list rows.
/// Each is an asset root; Resources.Load(name) and the fields that hold it clone it. The audio mixer
/// is the asset the mute buttons and the saved volume share.
/// </summary>
public static class MenuPrefabs
{
    public static GameObject blob, lootBox, rewardCard, equipmentRow, skillRow, abilityRow, runeRow, friendRow, inviteRow;
    public static GameObject runeStatRow, achievementRow;
    public static AudioMixer mixer;

    public static void Register()
    {
        Holder<WeaponLocator>("WeaponHolder").gameObject.AddComponent<Animator>();
        foreach (var name in new[] { "LeftHandHolder", "HatHolder", "FaceHolder", "TailHolder" }) Holder<ArtLocator>(name);
        foreach (var name in new[] { "Weapon_Sword", "Weapon_Axe", "Weapon_Hammer", "Weapon_Mace" }) Item<WeaponArt>(name);
        foreach (var name in new[] { "Shield_Round", "Hat_Cap", "Hat_Crown", "Hat_Helmet", "Face_Glasses", "Face_Mask",
                                     "Face_Moustache", "Tail_Fox", "Tail_Cat", "Tail_Dragon" }) Item<EquipmentArt>(name);
        foreach (var name in new[] { "Emote_Happy", "Emote_Angry", "Emote_Laugh", "Emote_Sad" })
        {
            var emote = UIPrefab(name);
            var animator = emote.AddComponent<Animator>();
            var e = Add<Emote>(emote);
            e.animator = animator;
            e.displayTime = 2f;
        }

        Add<RuneArt>(EngineHost.CreatePrefab("RuneArt"));
        UIPrefab("UINotification");
        Add<LevelIcon>(UIPrefab("LevelIcon"));

        lootBox = EngineHost.CreatePrefab("LootBox");
        var box = Add<LootBox>(lootBox);
        box.lootBoxAnimator = SceneKit.Make<Animator>("Chest", lootBox);
        // The open clip's event: the chest screen holding the copy is linked as its receiver.
        box.lootBoxAnimator.gameObject.AddComponent<AnimationEventRelay>();
        var rarities = new GameObject[5];
        for (int i = 0; i < rarities.Length; i++) rarities[i] = SceneKit.Node(((ChestTypes)i).ToString(), lootBox);
        SceneKit.Set(box, "rarityHierarchies", rarities);

        blob = Blob();
        rewardCard = EngineHost.CreatePrefab("ChestRewardCard");
        var card = SceneKit.Set(Add<ChestRewardCard>(rewardCard), "blobSpawner", Spawner("BlobSpawner", rewardCard, blob));
        SceneKit.Set(card, "blobPrefab", blob);

        equipmentRow = Row<MenuElementEquipment>("EquipmentRow", e => e.OnSelected);
        skillRow = Row<MenuElementSkill>("SkillRow", e => e.OnSelected);
        abilityRow = Row<AbilityListItem>("AbilityRow", e => e.DisplayInfo);
        SceneKit.Set(abilityRow.GetComponent<AbilityListItem>(), "equippedScale", 1f);
        SceneKit.Set(abilityRow.GetComponent<AbilityListItem>(), "unequippedScale", 0.8f);
        runeRow = Row<RuneListItem>("RuneRow", e => e.IconSelected);
        SceneKit.Set(runeRow.GetComponent<RuneListItem>(), "filledAlpha", 1f);
        SceneKit.Set(runeRow.GetComponent<RuneListItem>(), "emptyAlpha", 0.5f);
        friendRow = FriendRow();
        inviteRow = InviteRow();
        Add<RuneSkillDescription>(runeStatRow = UIPrefab("RuneStatRow"));
        achievementRow = UIPrefab("AchievementRow");
        var achievement = Add<AchievementListItem>(achievementRow);
        ((GameObject)SceneKit.Get(achievement, "claimButton")).AddComponent<Button>().onClick.AddListener(achievement.Claim);
        mixer = new AudioMixer { name = "AudioMixer" };
    }

    /// <summary> A friends-screen row: remove under its friend buttons, accept and reject under its request buttons. </summary>
    static GameObject FriendRow()
    {
        var row = Row<UIFriendInfoListElement>("FriendRow", null);
        var element = row.GetComponent<UIFriendInfoListElement>();
        Button((GameObject)SceneKit.Get(element, "friendButtons"), "Remove", element.RemoveFriend);
        Button((GameObject)SceneKit.Get(element, "requestButtons"), "Accept", element.AcceptFriendRequest);
        Button((GameObject)SceneKit.Get(element, "requestButtons"), "Reject", element.RejectFriendRequest);
        return row;
    }

    /// <summary> A row of the ready room's friend list: the default picture, and the invite button. </summary>
    static GameObject InviteRow()
    {
        var row = UIPrefab("FriendInviteRow");
        var element = Add<FriendListElement>(row);
        element.icon.sprite = Resources.Load<Sprite>("FriendIcon");
        element.invite.AddComponent<Button>().onClick.AddListener(element.Invite);
        return row;
    }

    /// <summary> A holder: the locator whose mesh container takes the item. </summary>
    static T Holder<T>(string a_name) where T : ArtLocator => Add<T>(EngineHost.CreatePrefab(a_name));

    /// <summary> An item with a renderer whose material the menu can silhouette. </summary>
    static void Item<T>(string a_name) where T : EquipmentArt
    {
        var item = EngineHost.CreatePrefab(a_name);
        Add<T>(item);
        SceneKit.Make<MeshRenderer>("Mesh", item).sharedMaterial = Resources.Load<Material>(a_name);
    }

    /// <summary>
    /// The blob the menu previews and reward cards show: ArtContainer over its art object, whose
    /// locators take the equipment holders; the inner and outer renderers take the colour.
    /// </summary>
    static GameObject Blob()
    {
        var root = EngineHost.CreatePrefab("MenuBlob");
        var art = Add<ArtContainer>(root);
        art.artObject = Make<UnitArtObject>("Art", root);
        art.blobInnerRenderer.sharedMaterial = Resources.Load<Material>("Blob_Blue_Inner");
        ((Renderer)SceneKit.Get(art, "blobOuterRenderer")).sharedMaterial = Resources.Load<Material>("Blob_Blue_Outer");
        return root;
    }

    /// <summary> A list row whose root button calls a_onClick of its component. </summary>
    static GameObject Row<T>(string a_name, System.Func<T, UnityEngine.Events.UnityAction> a_onClick) where T : Component
    {
        var row = UIPrefab(a_name);
        var button = row.AddComponent<Button>();
        var element = Add<T>(row);
        if (a_onClick == null) return row;
        button.onClick.AddListener(a_onClick(element));
        SceneKit.Set(element, "notiIcon", Make<NotiIconWithCatalogItem>("NotiIcon", row));
        return row;
    }
}
