/*
 * Calls the art container's eye-expression update at the frame rate of the clip playing on layer
 * 0, not once per rendered frame, by adding up elapsed time.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimateAtImportedFramerate : MonoBehaviour
{
    [SerializeField]
    private ArtContainer artContainer;

    Animator animator;
    /// <summary>
    /// Starting at -1 holds off the first step until about one second plus one clip frame has
    /// passed.
    /// </summary>
    float updateTime = -1;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        float secondsPerFrame = 1f / animator.GetCurrentAnimatorClipInfo(0)[0].clip.frameRate;
        updateTime += Time.deltaTime;
        // Catches up on every whole clip frame that has passed. At 24 fps (about 0.0417 s per
        // frame), a 0.1 s gap fires two updates and carries about 0.0167 s over.
        while(updateTime > secondsPerFrame)
        {
            updateTime -= secondsPerFrame;
            artContainer.UpdateEyeExpressions();
        }
    }
}
