/*
 * Notification icon that stays visible while its id is in the shared not-yet-selected set or while
 * any registered child icon is visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotiIconWithChildren : NotiIcon 
{
	[SerializeField]
	ParentIcons iconId;

	protected List<NotiIcon> childIcons = new List<NotiIcon>();
	
	public override bool ShouldBeVisible()
	{ 
		if(parentItemsNotYetSelected.Contains(iconId))
		{
			return true;
		}
		else
		{
			return ShouldAnyChildSpawnersBeVisible();
		}
	}

	bool ShouldAnyChildSpawnersBeVisible()
	{
		for(int i = 0; i < childIcons.Count; i++)
		{
			if(childIcons[i].ShouldBeVisible())
			{
				return true;
			}
		}
		return false;
	}

	public override void ButtonPressed()
	{
		RefreshState();
	}

	public void AddChild(NotiIcon a_childIcon)
	{
		childIcons.Add(a_childIcon);
		RefreshState();
	}

	public void ChildIconRemoved()
	{
		// The id leaves the shared set only once no child is visible; otherwise the parent stays
		// marked.
		if(!ShouldAnyChildSpawnersBeVisible())
		{
			parentItemsNotYetSelected.Remove(iconId);
		}
		RefreshState();
	}
}
