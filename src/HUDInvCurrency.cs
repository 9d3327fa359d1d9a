/*
 * Keeps a Text label in sync with one inventory currency balance, which each subclass picks
 * through currencyType. Awake builds a composite format string from labelFormat and subscribes to
 * the inventory's change event. OnEnable writes the current balance. Each later change either
 * rewrites the label at once or starts a coroutine that counts the shown number toward the new
 * amount over tickDuration seconds, optionally playing an animation. The label text is shared
 * state, because the counting coroutine reads its start value back out of it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;

public abstract class HUDInvCurrency : UILabelBase
{
	[SerializeField] protected string labelFormat = "00000";
	[SerializeField] float tickDuration = 1f;
	[SerializeField] bool tickTextUp;
	[SerializeField] string onTickAnimationName;
	[SerializeField] Animator onTickAnimator;
	[SerializeField] bool playAnimationOnlyOnce;

	string strFormat;
	Coroutine tickTextCoroutine;
	
	protected abstract Inventory.CurrencyTypes currencyType { get; }

	protected override void Awake()
	{
		base.Awake();

		// For example, labelFormat "00000" gives "{0:00000}", so a balance of 42 shows as "00042".
		StringBuilder sb = new StringBuilder("{0:");
		sb.Append(labelFormat);
		sb.Append("}");
		strFormat = sb.ToString();

		//In case HUD stops being destroyed in between levels
		Inventory.currencies.amountChangedEvent -= InventoryChangeCallback;
		Inventory.currencies.amountChangedEvent += InventoryChangeCallback;
	}

	void OnEnable()
	{
		// Shows the balance at once in the padded format, with no counting.
		labelText.text = string.Format(strFormat, Inventory.currencies.Get(currencyType));
	}

	void OnDestroy()
	{
		Inventory.currencies.amountChangedEvent -= InventoryChangeCallback;
	}

	protected virtual void InventoryChangeCallback( Inventory.CurrencyTypes type, int newAmount )
	{
		if(type == currencyType)
		{
			if(tickTextUp)
			{
				// Stopping the running count first keeps two coroutines from writing the label,
				// and the new count starts from whatever number is currently shown.
				if(tickTextCoroutine != null)
					StopCoroutine(tickTextCoroutine);
				
				tickTextCoroutine = StartCoroutine( DelayedUpdateText( newAmount ) );
			}
			else
			{
				labelText.text = string.Format(strFormat, newAmount);
			}
		}
	}

	IEnumerator DelayedUpdateText( int a_newAmount )
	{
		// The start value is parsed back from the label text; for example, "00042" gives 42.
		int startAmount = int.Parse(labelText.text);

		if(a_newAmount == startAmount)
			yield break;

		if(playAnimationOnlyOnce && onTickAnimator)
		{
			onTickAnimator.Play(onTickAnimationName);
		}

		//Lerping ints unfortunately can sometimes never reach its target, so increment it by 1 sometimes if it's in the right area
		for(float t = 0; t < tickDuration; t += Time.deltaTime)
		{
			// Lerping toward target+1 and truncating lets an upward count reach the target before
			// t ends. For example, counting 10 to 20 over 1s, at t=0.95 the lerp gives 20.45,
			// which truncates to 20.
			int lerpedAmount = (int)Mathf.Lerp(startAmount, a_newAmount + 1, t / tickDuration);

			if(a_newAmount > startAmount && lerpedAmount > a_newAmount) //don't pass the target number, but also take this time to not increment when lerping down below
				lerpedAmount = a_newAmount;
			else if(a_newAmount < startAmount && lerpedAmount < a_newAmount)
				lerpedAmount = a_newAmount;

			string newString = lerpedAmount.ToString();
			// The per-tick animation plays only when the shown digits change, not on every frame.
			if(newString != labelText.text)
			{
				labelText.text = newString;
			
				if(!playAnimationOnlyOnce && onTickAnimator)
				{
					onTickAnimator.Play(onTickAnimationName);
				}
			}

			yield return null;
		}

		// The loop can stop short, for example when counting down it never gets below target+1, so
		// the exact target is set here without the padded format.
		labelText.text = a_newAmount.ToString();
	}
}
