/*
 * Scales a rectangle preview mesh so that its world size matches a given length and width whatever
 * its parent's scale, and tints it by whether its controller is friendly to the local player.
 */
using UnityEngine;

public class RectangleIndicator : MonoBehaviour {

    [SerializeField]
    float meshWidth;

    [SerializeField]
    float meshLength;

    [SerializeField]
    ColourBasedOnFriendly colorBasedOnFriendly;

    float length = 0;
    float radius = 0;

    public void Initialise(float a_length, float a_attackRadius, Controller a_controller) {
        length = a_length;
        radius = a_attackRadius;
        // Dividing by mesh size times parent scale cancels both: length 9, mesh length 1 and
        // parent scale 1.5 give a local z scale of 6.
        float widthScaleFactor = a_attackRadius / (meshWidth * transform.parent.lossyScale.x);
        float lengthScalefactor = a_length / (meshLength * transform.parent.lossyScale.z);
        transform.localScale = new Vector3(widthScaleFactor, 1, lengthScalefactor);
        colorBasedOnFriendly.Refresh(a_controller.IsFriendlyToLocalPlayer());
    }

    public void OnPlayerLevelUp() {
        float widthScaleFactor = radius / (meshWidth * transform.parent.lossyScale.x);
        float lengthScalefactor = length / (meshLength * transform.parent.lossyScale.z);
        transform.localScale = new Vector3(widthScaleFactor, 1, lengthScalefactor);
    }
}
