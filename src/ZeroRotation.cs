using UnityEngine;

public class ZeroRotation : MonoBehaviour 
{
    // Update is called once per frame
    void Update () 
    {
        // Reset every frame so the object keeps world alignment whatever its parent rotates.
        transform.rotation = Quaternion.identity;
	}
}
