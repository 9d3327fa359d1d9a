/*
 * Holds the references a UI arrow marker needs: its image, its level and name labels, and separate
 * transforms for position and rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIArrow : MonoBehaviour
{

    public Image arrowImage;
    public Text levelText;
    public Text nameText;
    [Tooltip("The transform used to set the position of the arrow.")]
    public RectTransform posTransform;
    [Tooltip("The transform used to set the rotation of the arrow.")]
    public RectTransform rotTransform;
}
