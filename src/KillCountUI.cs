/*
 * Shows the kill count in this object's Text, starting at zero, and exposes itself through a
 * static instance.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class KillCountUI : MonoBehaviour
{
    Text text;
	public static KillCountUI instance;

    void Awake ()
    {
		instance = this;
        text = GetComponent<Text>();
        text.text = "0";
    }

    public void UpdateKillCount(int a_newKills)
    {
        text.text = a_newKills.ToString();
    }
}
