/*
 * Destroys objects after a delay, either across the Photon network or only locally, using
 * coroutines on one shared instance.
 */
using UnityEngine;
using System.Collections;

public class DelayedDestroyManager : MonoBehaviour
{
    public static DelayedDestroyManager instance = null;

    private void Awake()
    {
        // Whichever instance wakes last becomes the shared one.
        instance = this;
    }

    public void NetworkDestroyAfterDelay(GameObject a_object, float a_delay)
    {
        StartCoroutine(NetworkDestroyAfterDelayCoroutine(a_object, a_delay));
    }

    private IEnumerator NetworkDestroyAfterDelayCoroutine(GameObject a_object, float a_delay)
    {
        // The coroutines run on this component, so disabling or destroying its object cancels any
        // pending destroys.
        yield return new WaitForSeconds(a_delay);

        // PhotonNetwork.Destroy removes the object on every client, unlike the local Destroy
        // below.
        PhotonNetwork.Destroy(a_object);
    }

    public void LocalDestroyAfterDelay(GameObject a_object, float a_delay)
    {
        StartCoroutine(LocalDestroyAfterDelayCoroutine(a_object, a_delay));
    }

    private IEnumerator LocalDestroyAfterDelayCoroutine(GameObject a_object, float a_delay)
    {
        yield return new WaitForSeconds(a_delay);

        Destroy(a_object);
    }
}
