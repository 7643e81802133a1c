/// <summary>
/// What clicking a FriendLink does with its username in the share list.
/// </summary>
public enum FriendAction
{
    Add,
    Remove
}
