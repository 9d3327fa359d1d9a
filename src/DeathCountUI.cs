/*
 * Shows the death count as text, starting at "0"; other code updates it through the static
 * instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class DeathCountUI : MonoBehaviour
{
    //------------------------------------------
    // Members

    private Text text;

    public static DeathCountUI instance;

    //------------------------------------------
    // My Functions

    void Awake()
    {
        instance = this;
        this.text = this.GetComponent<Text>();
        this.text.text = "0";
    }

    public void UpdateDeathCount(int a_newDeaths)
    {
        text.text = a_newDeaths.ToString();
    }
}
