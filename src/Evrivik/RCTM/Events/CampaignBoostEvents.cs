namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the marketing campaigns and of the train station campaign.
    /// </summary>
    public enum CampaignBoostEvents
    {
        OnMarketingCampaignStateChanged,
        OnCloseMarketingCampaignFeedBack,
        OnBonusLerpingFinished,
        OnTrainStationCampaignStarted,
        OnTrainStationCampaignStopped,
        OnTrainShouldPause,
        OnTrainShouldResume
    }
}
