// Stand-in for the DynamicBone asset's DynamicBone component (outside code, not rebuilt): holds its
// update rate; no bone is simulated.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public float m_UpdateRate = 60f;
}
