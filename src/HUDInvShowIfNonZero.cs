/*
 * Activates a GameObject while any listed currency has a positive balance, and hides it when all
 * of them are zero or the list is empty. It re-checks on enable and whenever the inventory reports
 * a change to one of the listed currencies. It subscribes while enabled and unsubscribes on
 * disable.
 */
using UnityEngine;

public class HUDInvShowIfNonZero : MonoBehaviour
{
	[SerializeField] private Inventory.CurrencyTypes[] currencyType;
    [SerializeField] private GameObject hierarchyToToggle;

    private void OnEnable()
    {
        UpdateHierarchy();

		Inventory.currencies.amountChangedEvent += OnCurrencyChanged;
	}

    void UpdateHierarchy()
    {
        bool toggle = false;
        for (int i = 0; i < currencyType.Length; i++)
        {
            if (Inventory.currencies.Get(currencyType[i]) > 0)
            {
                toggle = true;
                break;
            }
        }

        hierarchyToToggle.SetActive(toggle);
    }

	void OnDisable()
	{
		Inventory.currencies.amountChangedEvent -= OnCurrencyChanged;
	}
	
	void OnDestroy()
	{
		Inventory.currencies.amountChangedEvent -= OnCurrencyChanged;
	}
	
	private void OnCurrencyChanged( Inventory.CurrencyTypes type, int newAmount )
	{
		if(Helpers.ArrayContains(currencyType, type))
        {
            UpdateHierarchy();
        }
    }
}
