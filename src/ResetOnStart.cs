using UnityEngine;

public class ResetOnStart : MonoBehaviour {
	void Start()
	{
		StaticResetter.ResetStaticReferences();
		#if UNITY_EDITOR
		#else

		Application.targetFrameRate = 60;

		#endif
	}
}
