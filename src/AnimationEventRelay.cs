/*
 * Lets animation events fired on one object reach another. Each relay passes the event's function
 * name to its receiver with SendMessage, and LinkChildAnimRelays fills in receivers that are still
 * unset.
 */
using UnityEngine;

public class AnimationEventRelay : MonoBehaviour {
    public GameObject reciever;

    public void AnimationEvent(string function) {
        reciever.SendMessage(function);
    }

    public static void LinkChildAnimRelays(GameObject receiverGameObj) {
        // Inactive children are included. Relays that already have a receiver keep it.
        AnimationEventRelay[] childRelays = receiverGameObj.GetComponentsInChildren<AnimationEventRelay>(true);

        for (int i = 0; i < childRelays.Length; ++i)
        {
            if (childRelays[i].reciever == null)
            {
                childRelays[i].reciever = receiverGameObj;
            }
        }
    }
}
