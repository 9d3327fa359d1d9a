/*
 * Holds a score popup's Animator at speed 0 for a set time and then lets it play out, destroying
 * the object when AnimationFinished runs. Freeze arms a countdown of freezeDuration seconds,
 * FreezePoint stops the animator if that countdown is still running, and Update counts down and
 * restores speed 1 when it runs out. State moves from PRE_FREEZE to FROZEN to POST_FREEZE.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ScoreText : MonoBehaviour 
{
    private enum States
    {
        PRE_FREEZE,
        FROZEN,
        POST_FREEZE
    }

    private States state = States.PRE_FREEZE;

    public static ScoreText instance;
    private float timeUntilUnfreeze = 0.0f;
    [SerializeField] private float freezeDuration = 1.0f;
    
    Animator animator;

    void Awake()
    {
        instance = this;
        animator = GetComponent<Animator>();
    }

	private void FreezePoint()
    {
        // If no countdown is armed when this point is reached, the popup skips the freeze and goes
        // straight to POST_FREEZE.
        if (timeUntilUnfreeze > 0)
        {
            animator.speed = 0.0f;
            state = States.FROZEN;
        }
        else
        {
            state = States.POST_FREEZE;
        }
    }

    private void AnimationFinished()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Returns false once POST_FREEZE is reached; a call while frozen restarts the full duration.
    /// </summary>
    public bool Freeze()
    {
        if (state == States.POST_FREEZE)
            return false;
        else
            timeUntilUnfreeze = freezeDuration;

        return true;
    }

    public void Update()
    {
        if (timeUntilUnfreeze > 0)
        {
            timeUntilUnfreeze -= Time.deltaTime;

            if (timeUntilUnfreeze < 0.0f)
            {
                animator.speed = 1.0f;
                if (state == States.FROZEN)
                {
                    state = States.POST_FREEZE;
                }
            }
        }
    }
}
