/*
 * Fills a rank and level badge from the values passed in, skipping any display field that is not
 * assigned. It also sets an XP bar and a rank progress bar from the elo bounds in LevelIconsStats.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelIcon : MonoBehaviour {
	[SerializeField]
	private Text levelNumber;
	[SerializeField]
	private Text rankNumber;
	[SerializeField]
	private Text[] additionalRankNumbers;
	public Text nameText;
	[SerializeField]
	private GameObject levelHierarchy;

	[Header("XP Fill")]
	[SerializeField]
	private Image xpBar;
	[SerializeField]
	private Text currentXP;
	[SerializeField]
	private Text maxXP;

	[Header("Rank Fill")]
	[SerializeField]
	private Image rankBar;
	[SerializeField]
	private float rankFillMaxAmount = 0.5f;

	public void Populate(string a_rank, int a_level = 0, string a_name = "", int a_xp = 0, int a_maxXP = 0, int a_elo = 0){
		if (nameText != null) {
			nameText.text = a_name;
		}
		if (levelNumber != null) {
            // A level of 0, the default, hides the level part of the badge instead of showing the
            // number 0.
            if (a_level == 0)
            {
                if (levelHierarchy != null)
                {
                    levelHierarchy.SetActive(false);
                }

            }
            else
            {
                if (levelHierarchy != null)
                {
                    levelHierarchy.SetActive(true);
                }

                levelNumber.text = a_level.ToString();
            }
		}
		if (rankNumber != null) {
			rankNumber.text = a_rank;
		}
		for (int i = 0; i < additionalRankNumbers.Length; ++i) {
			additionalRankNumbers [i].text = a_rank;
		}
		if (xpBar != null) {
			// The bar is filled by the ratio of XP to max XP; for example 30 of 120 gives 0.25.
			xpBar.fillAmount = (float)a_xp / (float)a_maxXP;
		}
		if (currentXP != null) {
			currentXP.text = a_xp.ToString ();
		}
		if (maxXP != null) {
			maxXP.text = a_maxXP.ToString ();
		}

        // Rank fill
        int rankIndex;
        // Finds the tier for this elo and its index; the bar then fills over the range from this
        // tier's elo to the next tier's elo.
        int currentLevelElo = LevelIconsStats.GetLevelIconStatsForElo(a_elo, out rankIndex).elo;
        int nextLevelElo = 0;
        if (rankIndex + 1 < LevelIconsStats.levelIcons.Count)
            nextLevelElo = LevelIconsStats.levelIcons[rankIndex + 1].elo;
        else
        {
            currentLevelElo = LevelIconsStats.levelIcons[rankIndex - 1].elo;
            nextLevelElo = currentLevelElo;
        }

        if (rankBar != null)
        {
            // The fill is the share of the tier range already covered, scaled by
            // rankFillMaxAmount; for example elo 1100 between tiers 1000 and 1200 with a max of
            // 0.5 gives 0.25.
            rankBar.fillAmount = (float)(a_elo - currentLevelElo) / (float)(nextLevelElo - currentLevelElo) * rankFillMaxAmount;
        }
    }
}
