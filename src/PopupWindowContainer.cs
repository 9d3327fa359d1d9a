using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One layout of the popup window. Its OK button confirms and its cancel/close button dismisses
/// the popup through the PopupMessageBase that shows it. Fields a layout lacks stay empty.
/// </summary>
public class PopupWindowContainer : MonoBehaviour
{
	public enum PopupIDs
	{
		Default,
		SingleOption,
		SingleOptionWithBuyPFX,
		WithImage
	}

	public PopupIDs popupId;

	[SerializeField] Text titleText;
	[SerializeField] Text messageText;
	[SerializeField] Text buttonOkayText;
	[SerializeField] Image iconImage;
	[SerializeField] Button okayButton;
	[SerializeField] Button cancelButton;

	PopupMessageBase owner;

	/// <summary>
	/// A popup with no text and no icon keeps the content set in the inspector.
	/// </summary>
	public void Populate(PopupMessageBase.PopupInfo a_info, PopupMessageBase a_owner)
	{
		if (owner == null)
		{
			owner = a_owner;
			if (okayButton != null)
			{
				okayButton.onClick.AddListener(owner.OnOkay);
			}
			if (cancelButton != null)
			{
				cancelButton.onClick.AddListener(owner.OnCancelOrClose);
			}
		}

		if (a_info.title == null && a_info.message == null && a_info.buttonOkay == null && a_info.icon == null)
		{
			return;
		}

		SetText(titleText, a_info.title);
		SetText(messageText, a_info.message);
		SetText(buttonOkayText, a_info.buttonOkay);
		if (iconImage != null)
		{
			iconImage.sprite = a_info.icon;
			iconImage.gameObject.SetActive(a_info.icon != null);
		}
	}

	static void SetText(Text a_text, string a_value)
	{
		if (a_text != null)
		{
			a_text.text = a_value ?? string.Empty;
		}
	}
}
