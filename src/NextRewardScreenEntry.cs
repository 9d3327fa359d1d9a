/*
 * Sets the name text and icon sprite of one row on the reward screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextRewardScreenEntry : MonoBehaviour
{
    [SerializeField]
    private Text entryName;
    [SerializeField]
    private Image entryIcon;

    public void Populate(string a_name, Sprite a_icon)
    {
        entryName.text = a_name;
        entryIcon.sprite = a_icon;
    }
}
