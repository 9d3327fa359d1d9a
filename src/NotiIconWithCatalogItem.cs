/// <summary>
/// A badge tied to one catalogue item id. It is visible while that id is still in the shared
/// not-yet-selected list. A press removes the id and hides the badge, but the change is saved only
/// when serialization runs.
/// </summary>
public class NotiIconWithCatalogItem : NotiIcon
{
    private string catalogItemId;

    public override bool ShouldBeVisible()
    {
        if (!string.IsNullOrEmpty(catalogItemId))
        {
            return catalogueItemsNotYetSelected.Contains(catalogItemId);
        }
        return false;
    }

    public void Init(NotiIconWithChildren a_parentNotificationIcon, string a_itemId)
    {
        catalogItemId = a_itemId;
        Init(a_parentNotificationIcon);
    }

    public override void ButtonPressed()
    {
        catalogueItemsNotYetSelected.Remove(catalogItemId);
        RefreshState();
    }
}
