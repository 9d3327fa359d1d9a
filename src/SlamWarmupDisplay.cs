/*
 * Draws a slam warm-up indicator. ResetCircle sizes the outer circle to the slam radius and
 * shrinks the inner one to zero. Update then grows the inner circle linearly so it reaches the
 * outer size at the end of the duration, then hides the object.
 */
using UnityEngine;

public class SlamWarmupDisplay : MonoBehaviour
{
    private float m_totalDuration;
    private float m_currentDuration;
    private Vector3 m_parentScale;
    [SerializeField] private GameObject InnerCircle;
    [SerializeField] private GameObject OuterCircle;
    [SerializeField] private float meshRadius = 1.4f; // don't change this
    /// <summary>
    /// Set this before ResetCircle, which reads it through scaledRadius to size the outer circle.
    /// </summary>
    internal float radius = 1f;

    /// <summary>
    /// The circle mesh has radius meshRadius at scale 1, so radius / meshRadius gives the scale for
    /// the wanted radius. A radius of 2.8 with the default 1.4 gives scale 2.
    /// </summary>
    private float scaledRadius {get {return radius / meshRadius;}}

    void Update()
    {
        m_currentDuration += Time.deltaTime;
        // Halfway through, with a scaled radius of 2, the inner scale is 1.
        float currentSize = m_currentDuration / m_totalDuration * scaledRadius;
        if (m_currentDuration > m_totalDuration)
        {
            gameObject.SetActive(false);
            return;
        }
        // Dividing by the parent's world scale cancels it out, so the circle keeps its intended
        // world size under a scaled parent.
        InnerCircle.gameObject.transform.localScale = new Vector3(currentSize / m_parentScale.x, currentSize / m_parentScale.y, currentSize / m_parentScale.z);
    }

    public void ResetCircle(float a_totalDuration)
    {
        m_parentScale = OuterCircle.transform.parent.lossyScale;
        OuterCircle.gameObject.transform.localScale = new Vector3(scaledRadius / m_parentScale.x, scaledRadius / m_parentScale.y, scaledRadius / m_parentScale.z);
        InnerCircle.gameObject.transform.localScale = Helpers.Vec3Zero;

        m_totalDuration = a_totalDuration;
        m_currentDuration = 0;
    }
}
