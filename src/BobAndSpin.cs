/*
 * Moves a target transform up and down on a sine wave around its starting height plus an offset,
 * while turning its Y Euler angle at a fixed rate in degrees per second.
 */
using UnityEngine;

public class BobAndSpin : MonoBehaviour
{
    [SerializeField]
    private float spinRate = 30f;
    [SerializeField]
    private float bobRate = 1f;
    [SerializeField]
    private float bobHeight = 0.5f;
    [SerializeField]
    private float heightOffset = 1.0f;

    [SerializeField]
    private Transform targetTransform = null;

    // These will set on start to match the target
    private Vector3 origPos;
    private Vector3 pos;
    private Vector3 rot;

    [SerializeField]
    private float randomSpinOffsetRange;

    void Start()
    {
        origPos = pos = targetTransform.position;
        rot = targetTransform.eulerAngles;

        // A random start angle between 0 and randomSpinOffsetRange degrees keeps several copies
        // from spinning in step.
        rot.y += Random.Range(0f, randomSpinOffsetRange);
    }

    void Update()
    {
        // Height swings between heightOffset - bobHeight and heightOffset + bobHeight above the
        // start. With the defaults that is 0.5 to 1.5 units, with one cycle every 2π / bobRate
        // seconds.
        pos.y = origPos.y + heightOffset + Mathf.Sin(Time.time * bobRate) * bobHeight;
        targetTransform.position = pos;

        rot.y += spinRate * Time.deltaTime;
        targetTransform.eulerAngles = rot;
    }

    void OnDrawGizmosSelected() {
        // Drawn only in edit mode, where the target is still at its start. The box is 2 ×
        // bobHeight tall and centred at the offset height.
        if (Application.isPlaying)
            return;

        Vector3 size = Vector3.one;
        size.y *= bobHeight * 2f;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(targetTransform.position + Vector3.up * heightOffset, size);
    }
}
