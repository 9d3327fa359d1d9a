using UnityEngine;

public class TutorialWall : MonoBehaviour
{
	public static TutorialWall instance;

	[SerializeField]
	private GameObject pfx;
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private Collider[] colliders;
    // Use this for initialization
	private void Awake()
	{
		// The last TutorialWall to wake wins; a second instance silently replaces the first.
		instance = this;
	}

    /// <summary>
    /// Drops the walls.
    /// </summary>
	public void DropWalls()
	{
		pfx.SetActive(true);
		// The string must match the Animator's trigger parameter name exactly.
		animator.SetTrigger("Drop");
	}

    /// <summary>
    /// Wall drop animation complete.
    /// </summary>
	private void WallDropComplete()
	{
		for (int a = 0; a < colliders.Length; a++) {
			colliders[a].enabled = false;
		}
	}
}
