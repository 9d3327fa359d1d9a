/*
 * Displays one medal entry in a row of medals, for the in-game list through Populate or the
 * end-of-round list through EORPopulate. Both look up the medal's icon and name in
 * MedalTypesStats.statsById. SetPosition places the entry horizontally using the spacing from
 * MedalsUI.instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleMedalUI : MonoBehaviour
{
    public Image image = null;
    public Text name = null;
    public GameObject root = null;
    public Animator animator = null;
    public CanvasGroup cg = null;
    public Text amount = null;
    public CanvasGroup textCG = null;
    public GameObject pfx = null;

    internal string medalId;

    /// <summary>
    /// Hides the inherited transform and holds root's RectTransform, which Awake sets and
    /// SetPosition moves.
    /// </summary>
    internal RectTransform transform;

    void Awake()
    {
        transform = root.GetComponent<RectTransform>();
    }

    public void Populate(string a_medalId, bool a_addedToWaitList, int a_positionInList)
    {
        // The icon and name are looked up again only when the id changes, so repeated calls for
        // the same medal skip the lookup.
        if(medalId != a_medalId)
        {
            medalId = a_medalId;

            MedalTypesStats.MedalTypesStat stats = MedalTypesStats.statsById[medalId];
            image.sprite = stats.Icon;
            name.text = stats.MedalId;
        }
        
        // Entries that are still waiting keep their root hidden.
        root.SetActive(!a_addedToWaitList);

        if(a_positionInList >= MedalsUI.instance.maxMedals)
        {
            cg.alpha = 0;
            // make it transparent, not destroy...
        }
        else
        {
            cg.alpha = 1;
        }

        SetPosition(a_positionInList, 0);

        name.gameObject.SetActive(false);
        animator.SetBool("Pop", false);
        amount.text = string.Empty;
    }

    public void EORPopulate(string a_medalId)
    {
        medalId = a_medalId;

        MedalTypesStats.MedalTypesStat stats = MedalTypesStats.statsById[medalId];
        image.sprite = stats.Icon;
        name.text = stats.MedalId;

        root.SetActive(true);

        // Shows the count with an x prefix, e.g. "x3" when medalsObtainedThisGame holds 3 for this
        // id.
        amount.text = "x" + MedalsManager.instance.medalsObtainedThisGame[a_medalId].ToString();
        cg.alpha = 0;

        // no need for the text CG
        Destroy(textCG);
    }

    public void SetPosition(int a_positionInList, float progressToNextPosition)
    {
        // The progress value slides the entry toward the next slot. Slot 2 with progress 0.25
        // gives 1.75, so x = -1.75 × positionOffsetPerMedal.
        float posInList = a_positionInList - progressToNextPosition;
        transform.anchoredPosition = new Vector2(-MedalsUI.instance.positionOffsetPerMedal * posInList, 0);
    }
}
