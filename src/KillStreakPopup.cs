/*
 * Shows a kill streak popup: each call reactivates the object, restarts its intro animation from
 * the first frame and spawns one entry showing the given name, which removes itself after
 * popupDuration.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class KillStreakPopup : MonoBehaviour
{
    [SerializeField] private float popupDuration;
    private Animator animator;
    private bool displayed = false;

    [SerializeField] private GameObject entryPrefab;
    [SerializeField] private Transform entryParent;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void DisplayKillStreakPopup(string a_name, int a_kills)
    {
        gameObject.SetActive(true);
        animator.Play("ANM_Killstreak_In", 0, 0f);

        var entry = Instantiate(entryPrefab, entryParent).GetComponent<YouKilledEntry>();
        entry.name.text = a_name;
        entry.RemoveAfterTime(popupDuration);
    }
}
