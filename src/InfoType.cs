/// <summary>
/// What a friends screen row shows: a friend, or a request from someone who wants to be one.
/// </summary>
public enum InfoType
{
	FriendList,
	FriendRequest
}
