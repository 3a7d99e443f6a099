namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the player's wallet.
    /// </summary>
    public enum WalletEvents
    {
        HardCurrencyChanged
    }
}
