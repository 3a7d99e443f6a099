/*
 * Drives the info panel for the park entrance instead of a selected park entity. Start looks up
 * the current park's entrance, seeds temporaryPrice from its price and refreshes the panel. Price,
 * load, revenue, storage and cash all come from that entrance. The entity-specific overrides at
 * the end are empty, so header, upgrade, move and stat bar behavior do nothing here.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;

public class InfoPanelParkEntrance : InfoPanelCollectable
{
    private ParkEntrance parkEntrance;
	
	[SerializeField]
	private Text priceQualityValueText;
    [SerializeField]
    Text loadValueText;
    [SerializeField]
    Text hourlyRevenueValueText;

	protected void Start() 
	{		
		parkEntrance = ParkManager.currentPark.GetParkEntrance();
		temporaryPrice = parkEntrance.CurrentPrice;
		RefreshInfoPanel();
	}

	/// <summary>
	/// The level shown is the player's account level, not an entity level.
	/// </summary>
	protected override void SetLevelText() 
	{
        levelText.text = Evrivik.RCTM.Player.Account.Instance.PlayerLevel.ToString();
	}

	public override void SetCurrentPriceText() 
	{
		currentPriceText.text = parkEntrance.CurrentPrice.ToString();
	}
	
	public override void RefreshDetailedStatsValues() 
	{
        loadValueText.text = string.Format("{0} / {1}", parkEntrance.GetCurrentLoad(), parkEntrance.GetMaxCapacity());
        hourlyRevenueValueText.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrencyWithSign(parkEntrance.GetHourlyRevenue());
		priceQualityValueText.text = GetPriceQualityText();
	}

	public override void RefreshPricePanel() 
	{
		currentPriceText.text = parkEntrance.CurrentPrice.ToString();
		priceSlider.normalizedValue = (float)parkEntrance.CurrentPrice / (float)maxPricingAllowed;
		UpdatePriceQualityTextInPricePanel();
	}
	/// <summary>
	/// Uses the same floored cash and progress sound logic as the collectable panel, with the
	/// entrance's storage amount as the bar's full value.
	/// </summary>
	public override void RefreshMoneyBar() 
	{
		int prevValue = cashAmountToShow;

		cashAmountToShow = Mathf.FloorToInt(parkEntrance.Cash);
		UpdateCurrentCashText();

        if (prevValue < cashAmountToShow && !Evrivik.RCTM.Sound.SoundManager.Instance.IsSoundFXPlaying())
        {
            Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.ProgressBar);
        }

		moneyBarStorageText.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrency(parkEntrance.GetStorageAmount());
		moneyBarSlider.normalizedValue = (float)cashAmountToShow / (float)parkEntrance.GetStorageAmount();
	}
	
	protected override bool ApplyNewPricing() 
	{
		if (temporaryPrice == parkEntrance.CurrentPrice)
		{
			return false;
		}
		
		parkEntrance.CurrentPrice = temporaryPrice;
		return true;
	}

    /// <summary>
    /// The ceiling is the larger of the floored default entrance price times three and the current
    /// price, so a current price above that keeps its place on the slider. For example, a default
    /// of 10.5 gives 31, and a current price of 40 raises the ceiling to 40. Nothing is set until
    /// Start has found the entrance.
    /// </summary>
    protected override void SetMaxPricingAllowed()
    {
        if (parkEntrance != null)
        {
            maxPricingAllowed = Mathf.Max(Mathf.FloorToInt(Evrivik.RCTM.AI.SimulationManager.Instance.ParkEntranceDefaultPrice * 3),
                                          parkEntrance.CurrentPrice);
        }
    }

    protected override void SetHeaderBackgroundColor(CardRarityEnum cardRarity)
    {
    }

    /// <summary>
    /// Rates the price under edit, temporaryPrice, rather than the live price.
    /// </summary>
    protected override string GetPriceQualityText()
    {
        return EnumToStringConverter.GetStringForEntrancePriceBonusType(parkEntrance.GetPriceBonusRatioStatus(temporaryPrice));
    }

    protected override void UpdatePriceQualityTextInPricePanel()
    {
        priceQualityInSliderText.text = GetPriceQualityText();
    }

    public override void UI_MoneyBarPressed()
    {
        parkEntrance.CollectCash();
        UpdateCurrentCashText();
    }

    public override void SetParkEntity(ParkEntity parkEntity) 
    { }
    protected override void SetHeaderText() 
    { }
    protected override void SetUpgradeButtonVisiblity() 
    { }
    protected override void ResetStatBarsVisibility() 
    { }
    protected override void SetStatBarsVisibility() 
    { }
    public override void MoveEntityButtonPressed() 
    { }
    public override void UI_UpgradeButtonPressed()
    { }
}
