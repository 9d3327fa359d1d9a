/*
 * Shows, hides and scales an item from a scale value supplied by its caller.
 */
using UnityEngine;

public class ScollShrinkItem : MonoBehaviour
{
    [SerializeField]
    bool animateShrink = false;
    public Animator anim;
    public Transform scaleTarget;
    [HideInInspector]
    public Transform itemTransform;
    Vector3 defaultScale;

    [SerializeField]
    bool scaleShrink = true;
    [SerializeField]
    bool disableOffScreen = true;

    void Awake()
    {
        if (!scaleTarget) {
            scaleTarget = transform;
        }
        itemTransform = transform;
        defaultScale = Vector3.one;
    }

    public void SetScale(float scale)
    {
        // Values above -0.5 count as visible; at -0.5 and below the target is hidden when
        // disableOffScreen is set.
        if (scale > -0.5f)
        {
            // With disableOffScreen off, an inactive target stays inactive and no scale is
            // applied.
            if (!scaleTarget.gameObject.activeSelf && disableOffScreen)
            {
                scaleTarget.gameObject.SetActive(true);
            }
            if (scaleTarget.gameObject.activeSelf)
            {
                if (animateShrink)
                {
                    anim.SetFloat("Scale", scale);
                }

                // The scale multiplies Vector3.one, so a value of 0.8 gives a uniform 0.8 local
                // scale.
                if(scaleShrink)
                    scaleTarget.localScale = defaultScale * scale;
            }
        }
        else
        {
            if (scaleTarget.gameObject.activeSelf && disableOffScreen)
            {
                scaleTarget.gameObject.SetActive(false);
            }
        }
    }
}
