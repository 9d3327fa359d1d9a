/*
 * Points an arrow toward a leader's transform when that leader is off to the side.
 * SetLeadersTransform picks the target and can tint images by team. Each Update measures the
 * target's offset from parentRectTransform. Inside a cut-off box it hides the indicator. Outside
 * it, it anchors the indicator on an ellipse around the canvas centre and rotates the arrow toward
 * the target. isVisible mirrors the indicator's active state, so SetActive is called only when
 * visibility changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderIndicator : MonoBehaviour
{
    public static LeaderIndicator instance;

	[Header("Hierarchy")]
    [SerializeField] RectTransform parentRectTransform;
    [SerializeField] RectTransform mainCanvasTransform;
    [SerializeField] RectTransform arrowTransform;
    [SerializeField] GameObject enableInTeamMode;
    RectTransform leadersTransform;
	Vector3 leaderDirection;
    Vector2 anchoredPosition = new Vector2();

	[SerializeField] Color alliedFlagColour;
	[SerializeField] Color enemyFlagColour;
    [SerializeField] Image[] teamTintImages;

	[Header("Tuning")]
    [SerializeField] float cutOffWidth = 9f;
	[SerializeField] float cutOffHeight = 5f;
    [SerializeField] [Range(0, 1)] float radius;
	Vector3 arrowEulerAngles = Vector3.zero;

	bool isVisible;

	/// <summary>
	/// Passing null for a_friendly keeps the current tint; true gives every tint image the allied
	/// colour and false the enemy colour.
	/// </summary>
	public void SetLeadersTransform(RectTransform a_leadersTransform, bool? a_friendly = null)
    {
		leadersTransform = a_leadersTransform;
		if (a_friendly.HasValue)
		{
			for (int i = 0; i < teamTintImages.Length; i++)
			{
				teamTintImages[i].color = a_friendly.Value ? alliedFlagColour : enemyFlagColour;
			}
		}
    }

	void Awake()
	{
		// A second instance throws, so only one may exist at a time.
		if (instance != null)
		{
			throw new UnityException("Singleton instance already exists");
		}
        instance = this;
		isVisible = false;
		mainCanvasTransform.gameObject.SetActive(false);

        enableInTeamMode.SetActive(GameModeManager.instance.teamsEnabled);
	}

	void Update()
	{
		if (leadersTransform != null)
		{
			leaderDirection = leadersTransform.position - parentRectTransform.position;
            var xDist = Mathf.Abs(leaderDirection.x);
            var yDist = Mathf.Abs(leaderDirection.y);

			// The box is checked per axis: an offset of 4 by 3 with the defaults 9 and 5 hides the
			// indicator, while 10 by 0 shows it.
			if (xDist < cutOffWidth && yDist < cutOffHeight)
			{
				if (isVisible)
				{
					isVisible = false;
					mainCanvasTransform.gameObject.SetActive(false);
				}
			}
			else
			{
				leaderDirection.Normalize();
				// Anchors run from 0 to 1 across the canvas, so a target straight to the right
				// with radius 0.4 gives anchor (0.9, 0.5).
				anchoredPosition.x = 0.5f + leaderDirection.x * radius;
				anchoredPosition.y = 0.5f + leaderDirection.y * radius;
				mainCanvasTransform.anchorMin = mainCanvasTransform.anchorMax = anchoredPosition;
				// A target straight to the right gives Atan2(-1, 0), a z rotation of -90 degrees.
				arrowEulerAngles.z = Mathf.Atan2(-leaderDirection.x, leaderDirection.y) * 57.2957795f; //use euler angles to set arrow direction here
				arrowTransform.localEulerAngles = arrowEulerAngles;

				if (!isVisible)
				{
					isVisible = true;
					mainCanvasTransform.gameObject.SetActive(true);
				}
			}
		}
		else if (isVisible)
		{
			isVisible = false;
			mainCanvasTransform.gameObject.SetActive(false);
		}
	}
}
