using UnityEngine;

/// <summary>
/// Reads the first touch (or the mouse) each frame and classifies it for the screen scroller:
/// a hold that moves sideways is Dragging, and a release that has moved far enough sideways is a
/// swipe. While dragging, the scroller's offset follows the finger in screen widths.
/// </summary>
public class TouchGestures : MonoBehaviour
{
	public enum GestureTypes
	{
		None,
		SwipeLeft,
		SwipeRight,
		Dragging
	}

	/// <summary>
	/// Sideways travel, in screen widths, after which a hold becomes a drag.
	/// </summary>
	[SerializeField] float dragThreshold = 0.02f;
	/// <summary>
	/// Sideways travel, in screen widths, a release needs to count as a swipe.
	/// </summary>
	[SerializeField] float swipeThreshold = 0.1f;

	/// <summary>
	/// Time of the last press, and of the last release; the release time equals the press time
	/// while the finger is still down.
	/// </summary>
	public float touchDownTime;
	public float touchUpTime;

	bool touching;
	bool dragging;
	Vector2 startPosition;

	public GestureTypes UpdateGestures()
	{
		bool pressed;
		bool released;
		bool held;
		Vector2 position;
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			position = touch.position;
			pressed = touch.phase == TouchPhase.Began;
			released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			held = !released;
		}
		else
		{
			position = Input.mousePosition;
			pressed = Input.GetMouseButtonDown(0);
			released = Input.GetMouseButtonUp(0);
			held = Input.GetMouseButton(0);
		}

		if (pressed)
		{
			touching = true;
			dragging = false;
			startPosition = position;
			touchDownTime = Time.time;
			touchUpTime = touchDownTime;
		}
		if (!touching)
		{
			return GestureTypes.None;
		}

		float screenWidth = Mathf.Max(1f, Screen.width);
		float moveX = (position.x - startPosition.x) / screenWidth;
		float moveY = (position.y - startPosition.y) / screenWidth;
		bool sideways = Mathf.Abs(moveX) > Mathf.Abs(moveY);

		if (released)
		{
			touching = false;
			dragging = false;
			touchUpTime = Time.time;
			if (sideways && Mathf.Abs(moveX) >= swipeThreshold)
			{
				return moveX < 0f ? GestureTypes.SwipeLeft : GestureTypes.SwipeRight;
			}
			return GestureTypes.None;
		}
		if (!held)
		{
			touching = false;
			dragging = false;
			return GestureTypes.None;
		}

		if (!dragging && sideways && Mathf.Abs(moveX) >= dragThreshold)
		{
			dragging = true;
		}
		if (!dragging)
		{
			return GestureTypes.None;
		}

		ScreenScroller scroller = ScreenScroller.Instance;
		if (scroller != null && scroller.scrollEnabled)
		{
			scroller.offset = moveX;
		}
		return GestureTypes.Dragging;
	}
}
