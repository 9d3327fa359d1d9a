// Stand-in for the audio toolkit's AudioObject (outside code, not rebuilt): the component of a playing
// sound; nothing plays here, so none is ever created by the stand-in.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
}
