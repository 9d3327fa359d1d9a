using System.Collections;
using UnityEngine;

/// <summary>
/// Scene object that hosts coroutines which must outlive the object that starts them (e.g. an NPC
/// that is about to be destroyed).
/// </summary>
public class CoroutineManager : MonoBehaviour
{
    public static CoroutineManager instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Waits until the NPC's art object exists, then hides it. Stops if the NPC goes away first.
    /// </summary>
    public IEnumerator DelayedSetNPCArtObjectDisabled(NPC a_npc)
    {
        while (a_npc != null && (a_npc.artContainer == null || a_npc.artContainer.artObject == null))
        {
            yield return null;
        }

        if (a_npc != null)
        {
            a_npc.artContainer.artObject.gameObject.SetActive(false);
        }
    }
}
