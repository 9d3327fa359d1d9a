/*
 * Spawns the player's rank icon from the Elo rating, using startingElo when no rating is stored
 * yet. It fills the icon with level, name, sub-level progress and Elo, and puts it on this
 * object's layer. The useLevel and useName flags blank those values to 0 or empty.
 */
using UnityEngine;

public class OwnPlayerLevelIcon : MonoBehaviour
{
    [SerializeField]
    private LevelIconsStats.LevelIconTypes iconType;
    
    [SerializeField]
    private bool useName = true;

    [SerializeField]
    private bool useLevel = true;

    void Start()
    {
        var elo = PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));

        var levelIconStats = LevelIconsStats.GetLevelIconStatsForElo(elo);
        var newProfileIcon = Instantiate(levelIconStats.GetPrefabFromIconType(iconType), transform);
        newProfileIcon.GetComponent<LevelIcon>().Populate(
            levelIconStats.level,
            useLevel ? PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0) : 0,
            useName ? PlayerPrefs.GetString("name") : string.Empty,
            PlayerProfile.GetStat(PlayerProfile.Stats.SubLevelProgress, 0),
            PlayerProfile.levelMax,
            elo
        );
        Helpers.SetLayerRecursively(newProfileIcon, gameObject.layer);
    }
}
