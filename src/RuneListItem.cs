/*
 * Shows one slot in the rune picker. Positions below the owned-rune count get the rune's 3D art,
 * rarity colours, equipped marker and notification icon, while later positions become disabled
 * empty slots. Selection follows RuneSelection's selected index, and tapping a slot reports its
 * index there.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuneListItem : EquipListItem {
    [SerializeField] Button selectButton = null;
    public GameObject equippedHierarchy;
    [SerializeField] GameObject filledHierarchy = null;
    [SerializeField] GameObject emptyHeirarchy = null;
    [SerializeField] CanvasGroup canvasGroup = null;
    [SerializeField] Animator animator = null;
    [SerializeField] MaskableGraphic[] rarityColours = null;
    public Transform rune3DUIParent; // is the parent of the art for each rune
    [SerializeField] float filledAlpha = default(float);
    [SerializeField] float emptyAlpha = default(float);

    public override void Populate(int a_index, NotiIconWithChildren a_parentNotiIcon) {
        base.Populate(a_index, a_parentNotiIcon);
        if (a_index < RuneManager.ownedRunes.Count) {
            Rune rune = RuneManager.ownedRunes[a_index].rune;

            // Old art is removed first because the same item is repopulated on every refresh.
            Helpers.RemoveAllChildren(rune3DUIParent);
            GameObject runePrefab = Instantiate(Global.settings.runePrefab, rune3DUIParent);
            // Moves the art one unit along negative world Z from its parent's position.
            runePrefab.transform.position -= Vector3.forward;
            runePrefab.GetComponent<RuneArt>().UpdateArt(rune.rarity, rune.colourType, rune.runeListIndex);
            // make filled/hide empty
            selectButton.enabled = true;
            equippedHierarchy.SetActive(RuneManager.IsOwnedRuneAtIndexEquipped(a_index));
            filledHierarchy.SetActive(true);
            emptyHeirarchy.SetActive(false);
            canvasGroup.alpha = filledAlpha;
            animator.enabled = true;
            for (int i = 0; i < rarityColours.Length; ++i) {
                // Every listed graphic gets the same rarity colour from the rune selection.
                rarityColours[i].color = RuneSelection.instance.GetRarityColour(rune.rarity);
            }
            notiIcon.Init(a_parentNotiIcon, rune.itemId);
        }
        else {
            Helpers.RemoveAllChildren(rune3DUIParent);
            // make empty/hide filled
            selectButton.enabled = false;
            equippedHierarchy.SetActive(false);
            filledHierarchy.SetActive(false);
            emptyHeirarchy.SetActive(true);
            canvasGroup.alpha = emptyAlpha;
            animator.enabled = false;
        }
    }

    public override void IconSelected() {
        RuneSelection.instance.RuneSelected(index);
        AudioController.Play("UI_SelectItem");
    }

    protected override bool ShouldBeSelected() {
        return index == RuneSelection.instance.selectedRuneIndex;
    }

    public override void RefreshSelected() {
        // After the base marker update, the art parent is switched back on, and the equipped
        // marker is refreshed for filled slots only.
        base.RefreshSelected();
        // ensure rune art is showing, hides it in shop
        rune3DUIParent.gameObject.SetActive(true);
        // update equipped
        if (index < RuneManager.ownedRunes.Count) {
            equippedHierarchy.SetActive(RuneManager.IsOwnedRuneAtIndexEquipped(index));
        }
    }
}
