/*
 * Makes its button non-interactable each time the object is enabled and turns it back on after
 * waitDuration seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class EnableButtonAfterShortDuration : MonoBehaviour {
    Button button;
    [SerializeField] float waitDuration;
    WaitForSeconds waitDelay;

    void OnEnable() {
        if (!button) {
            button = GetComponent<Button>();
        }
        button.interactable = false;
        StartCoroutine(EnableButton());
    }


    IEnumerator EnableButton() {
        if (waitDelay == null) {
            // The delay is cached on the first run, so waitDuration is read only once and later
            // changes to it have no effect.
            waitDelay = new WaitForSeconds(waitDuration);
        }
        yield return waitDelay;
        button.interactable = true;
    }
}
