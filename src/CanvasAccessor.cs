using UnityEngine;

/// <summary>
/// Sits on the HUD canvas and publishes it and the camera it is drawn with, for code that maps
/// screen points onto the canvas.
/// </summary>
public class CanvasAccessor : MonoBehaviour
{
	[SerializeField] Camera canvasCamera;

	public static CanvasAccessor instance;
	public static Camera uiCamera;
	public static new RectTransform transform;

	void Awake()
	{
		instance = this;
		uiCamera = canvasCamera;
		transform = GetComponent<RectTransform>();
	}
}
