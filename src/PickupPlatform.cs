/*
 * Sets every fill bar to the elapsed fraction of a countdown. For example, 3 of 12 seconds
 * remaining gives 0.75.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickupPlatform : MonoBehaviour
{
    public Image[]      fillBars;

    #region UpdateBar
    public void UpdateBar(double a_timeRemaining, float a_maxTime)
    {
        for (int i = 0; i < fillBars.Length; ++i)
        {
            fillBars[i].fillAmount = 1.0f - (float)(a_timeRemaining / a_maxTime);
        }
    }
    #endregion
}
