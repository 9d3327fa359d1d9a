/*
 * Holds a target Transform, pointToDirectTo, for other code to read from this area.
 */
using UnityEngine;

public class BotRedirectArea : MonoBehaviour {
    public Transform pointToDirectTo;
}
