/*
 * Deactivates its GameObject as soon as it wakes, with no condition.
 */
using UnityEngine;

public class DisableIfFinal : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
