/*
 * Shows the game mode's score-to-win in the attached Text on Start, or deactivates the whole
 * object when that score is zero or negative.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TotalScoreToWinUI : MonoBehaviour 
{
	void Start () 
    {
        int scoreToWin = GameModeManager.instance.GetScoreToWin();
        if(scoreToWin > 0)
        {
            GetComponent<Text>().text = scoreToWin.ToString();
        }
        else
        {
            gameObject.SetActive(false);
        }
	}
}
