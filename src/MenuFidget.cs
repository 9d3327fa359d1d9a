/*
 * Plays random fidget animations on the attached Animator: Update counts down a timer drawn
 * between the min and max times, and when it runs out it draws a new timer, writes a fidget number
 * into the float parameter and sets the trigger.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MenuFidget : MonoBehaviour
{
    public float minRandTimeBetweenFidgets;
    public float maxRandTimeBetweenFidgets;

    private float timeUntilPlayFidget;

    private Animator animator;

    public string fidgetParamName = "Fidgets";
    public string fidgetTriggerName = "FidgetTrigger";
    public int numberOfFidgets = 4;

    private void Awake()
    {
        timeUntilPlayFidget = Random.Range( minRandTimeBetweenFidgets, maxRandTimeBetweenFidgets );
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        timeUntilPlayFidget -= Time.deltaTime;
        if (timeUntilPlayFidget <= 0f)
        {
            timeUntilPlayFidget = Random.Range( minRandTimeBetweenFidgets, maxRandTimeBetweenFidgets );
            // The integer Range excludes its upper bound, so the +1 makes numberOfFidgets
            // reachable: a value of 4 gives 1 to 4.
            int random = Random.Range( 1, numberOfFidgets + 1 );
            animator.SetFloat( fidgetParamName, random );
            animator.SetTrigger( fidgetTriggerName );
        }
    }
}
