/*
 * Hides the sibling Image whenever its color alpha is 0.003 or less and shows it again above that;
 * without an Image the component disables itself in Awake, so Update never runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageCulling : MonoBehaviour
{
    private Image img;

    void Awake()
    {
        img = GetComponent<Image>();
        if (img == null)
            enabled = false;
    }

    void Update()
    {
        img.enabled = img.color.a > 0.003f;
    }
}
