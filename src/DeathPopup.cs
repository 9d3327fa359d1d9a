using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Death screen. HUDManager shows it popupDelay seconds after the local player dies, names the
/// killer and starts the respawn countdown; when the countdown runs out the player respawns.
/// </summary>
public class DeathPopup : MonoBehaviour
{
    /// <summary>
    /// Seconds between the death and the popup appearing.
    /// </summary>
    public float popupDelay = 1f;

    [SerializeField]
    private Text killerNameText;
    /// <summary>
    /// Shown only when someone did the killing.
    /// </summary>
    [SerializeField]
    private GameObject killerHierarchy;
    [SerializeField]
    private Text respawnTimeText;

    private float respawnTimeRemaining;
    private bool countingDown;

    public void Populate(Controller a_killer)
    {
        if (killerHierarchy != null)
        {
            killerHierarchy.SetActive(a_killer != null);
        }
        killerNameText.text = a_killer != null ? a_killer.playerNameString : string.Empty;
    }

    public void SetRespawnTimeRemaining(float a_seconds)
    {
        respawnTimeRemaining = a_seconds;
        countingDown = true;
        UpdateRespawnTimeText();
    }

    private void Update()
    {
        if (!countingDown)
        {
            return;
        }

        respawnTimeRemaining -= Time.deltaTime;
        UpdateRespawnTimeText();

        if (respawnTimeRemaining <= 0f)
        {
            countingDown = false;
            // Respawn hides this popup.
            HUDManager.instance.Respawn();
        }
    }

    /// <summary>
    /// Whole seconds, rounded up, so the text reads 1 until the very end.
    /// </summary>
    private void UpdateRespawnTimeText()
    {
        respawnTimeText.text = Mathf.CeilToInt(Mathf.Max(respawnTimeRemaining, 0f)).ToString();
    }
}
