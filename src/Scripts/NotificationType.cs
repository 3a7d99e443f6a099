/// <summary>
/// Ids of the local push notifications that are not tied to a game object; scheduling again under an id replaces it.
/// </summary>
public static class NotificationType
{
    public const int SlimeTime = 1;
}
