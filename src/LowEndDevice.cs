/*
 * Scales the screen resolution by androidResScale in fullscreen at 60 Hz. A static flag makes
 * every later Awake skip the change.
 */
using UnityEngine;

public class LowEndDevice : MonoBehaviour
{
	public IosDeviceGroup[] iosDeviceGroups;
	
	public float androidResScale;
	
	public GameObject[] objectsToDisable;

	public static bool isLowTier = false;
	
	public static bool alreadyReducedQuality = false;
	void Awake()
	{
		if(alreadyReducedQuality)
			return;

		alreadyReducedQuality = true;

		Screen.SetResolution((int)(Screen.currentResolution.width * androidResScale), (int)(Screen.currentResolution.height * androidResScale), true, 60);
	}
}
