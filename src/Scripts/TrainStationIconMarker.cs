using UnityEngine;

/// <summary>
/// The bubble over the train station (Billboards/TrainStationIconMarkerUI), which the train station icon marker view
/// holds: from the train station's level on, its button sends the peep train, whose boost brings peeps for its time.
/// </summary>
public class TrainStationIconMarker : MonoBehaviour
{
    public void UI_SendTrain()
    {
        if (Evrivik.RCTM.Player.Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockTrainStation
            && MarketingCampaignsManager.Instance.StartTrainStationCampaign())
        {
            TrainStationIconMarkerManager.Instance.CloseIconMarkerBubbles();
        }
    }
}
