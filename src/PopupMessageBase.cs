using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one popup at a time. A popup asked for while another is showing replaces it, or waits in
/// the queue when the caller asks to queue. OK runs popupOkay and cancel/close runs
/// onCancelOrClose; then the next queued popup shows, or the window hides.
/// </summary>
public abstract class PopupMessageBase : MonoBehaviour
{
	public class PopupInfo
	{
		public string title;
		public Sprite icon;
		public string message;
		public string buttonOkay;
		public PopupWindowContainer.PopupIDs type;
		public Action popupOkay;
		public Action onCancelOrClose;

		public PopupInfo(string title, Sprite icon, string message, string buttonOkay,
		                 PopupWindowContainer.PopupIDs type = PopupWindowContainer.PopupIDs.Default,
		                 Action popupOkay = null, Action onCancelOrClose = null)
		{
			this.title = title;
			this.icon = icon;
			this.message = message;
			this.buttonOkay = buttonOkay;
			this.type = type;
			this.popupOkay = popupOkay;
			this.onCancelOrClose = onCancelOrClose;
		}
	}

	readonly Queue<PopupInfo> queuedPopups = new Queue<PopupInfo>();
	PopupInfo currentPopup;

	protected abstract PopupWindowContainer ShowContainer(PopupWindowContainer.PopupIDs a_popupId);
	protected abstract void Show();
	protected abstract void Hide();
	protected abstract bool IsShowing();

	public void PopupOrQueue(PopupInfo a_info, bool a_queue = false)
	{
		if (a_queue && currentPopup != null && IsShowing())
		{
			queuedPopups.Enqueue(a_info);
			return;
		}
		Display(a_info);
	}

	/// <summary>
	/// Shows a popup laid out entirely in the inspector; it waits if another popup is showing.
	/// </summary>
	public void PopupOrQueue(PopupWindowContainer.PopupIDs a_popupId)
	{
		PopupOrQueue(new PopupInfo(null, null, null, null, a_popupId), true);
	}

	public void OnOkay()
	{
		Close(currentPopup != null ? currentPopup.popupOkay : null);
	}

	public void OnCancelOrClose()
	{
		Close(currentPopup != null ? currentPopup.onCancelOrClose : null);
	}

	void Display(PopupInfo a_info)
	{
		currentPopup = a_info;
		PopupWindowContainer container = ShowContainer(a_info.type);
		if (container != null)
		{
			container.Populate(a_info, this);
		}
		Show();
	}

	/// <summary>
	/// The callback runs first; if it opened a popup itself, that one stays up.
	/// </summary>
	void Close(Action a_callback)
	{
		PopupInfo closing = currentPopup;
		if (a_callback != null)
		{
			a_callback();
		}
		if (currentPopup != closing)
		{
			return;
		}

		currentPopup = null;
		if (queuedPopups.Count > 0)
		{
			Display(queuedPopups.Dequeue());
		}
		else
		{
			Hide();
		}
	}
}
