/*
 * Sets a rune's look from its rarity, colour key and symbol index. It shows one rarity border,
 * applies the colour pair from Global.settings and picks one cell of a square rune sheet by
 * texture offset.
 */
using UnityEngine;

public class RuneArt : MonoBehaviour 
{
    [SerializeField]
    GameObject commonBorder;
    [SerializeField]
    GameObject rareBorder;
    [SerializeField]
    GameObject legendaryBorder;
    [SerializeField]
    GameObject mythicBorder;

    [SerializeField]
    Renderer colourRenderer;
    [SerializeField]
    Renderer runeRenderer;

    [SerializeField]
    int runeSheetDimensions = 8;    

	public void UpdateArt
        ( 
            ItemRarities a_rarity, 
            string a_colour, 
            int a_index
        )
    {
        // commonBorder is optional, but the other three borders must be assigned. All are hidden
        // first so only the matching one shows, and an unlisted rarity shows none.
        if(commonBorder)
        {
            commonBorder.SetActive(false);
        }
        rareBorder.SetActive(false);
        legendaryBorder.SetActive(false);
        mythicBorder.SetActive(false);

        switch(a_rarity)
        {
            case ItemRarities.Common:
                if(commonBorder)
                {
                    commonBorder.SetActive(true);
                }
                break;
            case ItemRarities.Rare:
                rareBorder.SetActive(true);
                break;
            case ItemRarities.Legendary:
                legendaryBorder.SetActive(true);
                break;
            case ItemRarities.Mythic:
                mythicBorder.SetActive(true);
                break;
        }

        // An unknown colour key leaves both materials and the sheet offset as they were.
        if(Global.settings.sortedRuneColours.ContainsKey(a_colour) )
        {
            colourRenderer.material = 
                Global.settings.sortedRuneColours[a_colour].mainColour;
            runeRenderer.material = 
                Global.settings.sortedRuneColours[a_colour].symbolColour;

            int totalRunes = runeSheetDimensions * runeSheetDimensions;

            int index = a_index % totalRunes;
            int line = (index / runeSheetDimensions);
            int row = (index % runeSheetDimensions);
            runeRenderer.material.SetTextureOffset("_Tex",
          	new Vector2((float)line/runeSheetDimensions, -(float)row/runeSheetDimensions));
        }
    }
}
