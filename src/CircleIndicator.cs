/*
 * Scales a circle mesh so its world radius matches a requested radius under any parent scale, and
 * tints it by whether its controller is friendly to the local player.
 */
using UnityEngine;

public class CircleIndicator : MonoBehaviour
{
    [SerializeField]
    private float meshRadius = 0;

    private float radius = 0;

    [SerializeField]
    private ColourBasedOnFriendly colorBasedOnFriendly = null;

    public void Initialise(Controller a_playerController, float a_radius)
    {
        this.radius = a_radius;
        // Example: meshRadius 0.5 under a parent with lossy x scale 2 and a_radius 3 gives 3 /
        // (0.5 × 2) = 3; only the parent's x axis is read, and the result is applied to all three
        // axes.
        float scale = a_radius / (meshRadius * this.transform.parent.lossyScale.x);
        this.transform.localScale = new Vector3(scale, scale, scale);

        colorBasedOnFriendly.Refresh(a_playerController.IsFriendlyToLocalPlayer());
    }

    public void OnPlayerLevelUp()
    {
        // Recomputes from the stored radius, so a change in the parent's scale is taken into
        // account.
        float scale = this.radius / (meshRadius * this.transform.parent.lossyScale.x);
        this.transform.localScale = new Vector3(scale, scale, scale);
    }
}
