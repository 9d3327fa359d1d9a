/*
 * Each frame, sets this CanvasGroup's alpha to one minus the other group's alpha, so 0.25 there
 * gives 0.75 here. Nothing changes while otherCG is unassigned.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class SetAlphaToInverseOfOtherAlpha : MonoBehaviour 
{
    private CanvasGroup cg;

    [SerializeField] private CanvasGroup otherCG;

    private void Awake()
    {
        cg = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        if (otherCG != null)
        {
            cg.alpha = 1.0f - otherCG.alpha;
        }
    }
}
