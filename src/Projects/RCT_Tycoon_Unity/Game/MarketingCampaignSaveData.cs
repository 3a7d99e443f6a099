/*
 * Records the marketing campaign state, whether the train station campaign was sent, whether the
 * first heart was received, and both campaign start times as strings. ForceSave hands this object
 * to SaveManager.ForceSave, typed on the manager and this class.
 */
using Evrivik.RCTM.SaveManager;

public class MarketingCampaignSaveData : SaveData<MarketingCampaignsManager, MarketingCampaignSaveData>
{
	public override string SAVE_PATH => "Marketing.gd";
	public override bool SaveToPlayfab => true;

	public MarketingCampaignState currentMarketingCampaign;
	public string marketingCampaignStartDateTime;
	public bool isTrainStationCampaignOn;
	public string trainStationStartDateTime;

	public bool hasReceivedFirstHeart;

	public MarketingCampaignSaveData() { }

	protected override MarketingCampaignSaveData CompileSaveData(MarketingCampaignsManager campaignToSave)
	{
		currentMarketingCampaign = campaignToSave.CurrentMarketingState;
		marketingCampaignStartDateTime = JsonUtilityX.DateTime2String(campaignToSave.MarketingCampaignStartDateTime);
		// The saved flag is named isTrainStationCampaignOn but is filled from IsTrainStationSent.
		isTrainStationCampaignOn = campaignToSave.IsTrainStationSent;
		trainStationStartDateTime = JsonUtilityX.DateTime2String(campaignToSave.TrainStationStartDateTime);
		hasReceivedFirstHeart = campaignToSave.HasReceivedFirstHeart;
		return this;
	}

	public void ForceSave()
	{
		SaveManager.ForceSave<MarketingCampaignsManager, MarketingCampaignSaveData>(this);
	}
}
