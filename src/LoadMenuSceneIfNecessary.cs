/*
 * Declares an empty component that has no behaviour of its own.
 */
using UnityEngine;

public class LoadMenuSceneIfNecessary : MonoBehaviour
{
}
