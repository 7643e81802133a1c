/// <summary>
/// How a username relates to the signed-in user; GetColor picks a colour from it.
/// </summary>
public enum UserStatus
{
    Yourself,
    Friend,
    Unknown
}
