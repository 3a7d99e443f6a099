/// <summary>
/// The marketing campaign that runs: none, the free one (after a reward video) or the paid one (for tickets).
/// </summary>
public enum MarketingCampaignState
{
    None,
    Free,
    Paid
}
