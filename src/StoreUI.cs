/*
 * While the store is active, the currency bar's go-to-store buttons are disabled. They are enabled
 * again when the store closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreUI : MonoBehaviour {
	
    private void OnEnable()
    {
        UICurrencyController.instance.SetButtonsEnabled( false );
    }

    private void OnDisable()
    {
        UICurrencyController.instance.SetButtonsEnabled(true);
    }
}
