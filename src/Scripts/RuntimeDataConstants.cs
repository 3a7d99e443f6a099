/// <summary>
/// Values fixed by the game backend's data.
/// </summary>
public static class RuntimeDataConstants
{
    /// <summary>
    /// The kind of a gift's virtual currency, as SocialInventoryManager.GetItemContent returns it ("TK" tickets, "CO" coins).
    /// </summary>
    public enum PlayfabVirtualCurrencyID
    {
        TICKET = 1,
        COIN = 2
    }
}
