/*
 * Fills a compact info panel for park entities such as props and utilities. RefreshInfoPanel sets
 * the level, header, upgrade button and header color, then enables and fills stat rows by card
 * type. Props get range and decoration. Utilities are checked in order: BathroomData gets hygiene
 * and load, entities that influence path tiles get range, and MaintenanceData gets range and
 * durability. A not-connected message appears unless the entity is connected to the entrance or is
 * a prop.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelSmall : InfoPanel
{
	/// Stat Bar UI Objects
    [SerializeField]
    GameObject decorationStatBar;
    
	[SerializeField]
	protected Text messageText;
    [SerializeField]
    GameObject durabilityStatBar;
    [SerializeField]
    GameObject rangeStatBar;
    [SerializeField]
    GameObject hygieneStatBar;
    [SerializeField]
    GameObject loadStatBar;

    //StatBar Text values
    [SerializeField]
    Text decorationStatBarValueText;
    [SerializeField]
    Text durabilityStatBarValueText;
    [SerializeField]
    Text rangeStatBarValueText;
    [SerializeField]
    Text hygieneStatBarValueText;
    [SerializeField]
    Text loadStatBarValueText;

	#region Public Methods
	public override void SetParkEntity(ParkEntity parkEntity)
	{
		base.SetParkEntity(parkEntity);

        RefreshInfoPanel();
    }

    public override void RefreshInfoPanel()
	{
		SetLevelText();
		SetHeaderText();
		SetUpgradeButtonVisiblity();
		SetHeaderBackgroundColor(currentParkEntity.parkEntityData.cardRarity);
        //StatBars
        SetStatBarsVisibility();
        RefreshStatBarsValues();
        
        string message = string.Empty;

        // Props never get the connection warning, and the empty default message hides the message
        // text.
        if (!currentParkEntity.ConnectedToEntrance && !ParkEntityIdentityHelper.IsParkEntityProp(currentParkEntity))
        {
            message = Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("view__park_entity_info__not_connected");
        }

        SetMessageToShow(message);
	}
	#endregion Public Methods

	/// <summary>
	/// The level badge's parent is shown only when the entity data has no achievement unlock; null
	/// and empty count the same.
	/// </summary>
	protected override void SetLevelText() 
	{
		levelText.text = currentParkEntity.Level.ToString();

        string achievement = currentParkEntity.parkEntityData.achievementUnlock;

        levelText.transform.parent.gameObject.SetActive(achievement == null || achievement == string.Empty);
	}
	protected override void SetHeaderText() 
	{
        headerText.text = currentParkEntity.ParkEntityName;
	}
	protected override void SetUpgradeButtonVisiblity() 
	{
        Evrivik.RCTM.Cardulum.Card card = currentParkEntity.parkEntityData.GetCard();

        if (card == null)
        {
            upgradeButton.gameObject.SetActive(false);
            return;
        }

        upgradeButton.gameObject.SetActive(card.IsUpgradable());
	}
	/// <summary>
	/// A utility takes only the first matching branch, so bathroom data never also shows range. A
	/// utility matching no branch, like the None type, shows no rows.
	/// </summary>
	protected override void SetStatBarsVisibility() 
	{
        ResetStatBarsVisibility();
        switch (currentParkEntity.parkEntityData.cardType)
        {
            case Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop:
                rangeStatBar.SetActive(true);
                decorationStatBar.SetActive(true);
                break;
            case Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Utilities:
                if (currentParkEntity.parkEntityData is BathroomData)
                {
                    hygieneStatBar.SetActive(true);
                    loadStatBar.SetActive(true);
                }

                else if (ParkEntityIdentityHelper.InfluencesPathTiles(currentParkEntity))
                {
                    rangeStatBar.SetActive(true);
                }

                else if (currentParkEntity.parkEntityData is MaintenanceData)
                {
                    rangeStatBar.SetActive(true);
                    durabilityStatBar.SetActive(true);
                }
                break;
            case Evrivik.RCTM.GeneratedEnums.CardTypeEnum.None:
                break;
        }
	}
	/// <summary>
	/// Mirrors SetStatBarsVisibility case by case, so only the rows that are shown receive values.
	/// </summary>
	public void RefreshStatBarsValues()
	{
        switch (currentParkEntity.parkEntityData.cardType)
        {
            case Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop:
                SetRangeValueText();
                SetDecorationValueText();
                break;
            case Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Utilities:
                if (currentParkEntity.parkEntityData is BathroomData)
                {
                    SetHygieneValueText();
                    SetLoadValueText();
                }
                else if (ParkEntityIdentityHelper.InfluencesPathTiles(currentParkEntity))
                {
                    SetRangeValueText();
                }
                else if (currentParkEntity.parkEntityData is MaintenanceData)
                {
                    SetRangeValueText();
                    SetDurabilityValueText();
                }
                break;
            case Evrivik.RCTM.GeneratedEnums.CardTypeEnum.None:
                break;
        }
	}
    /// <summary>
    /// Decoration at the current level is shown as a percentage prefixed with a plus; data other
    /// than PropData shows +0.
    /// </summary>
    private void SetDecorationValueText()
    {
		int decoration = 0;
        if (currentParkEntity.parkEntityData is PropData)
        {
            ((PropData)currentParkEntity.parkEntityData).Decoration(currentParkEntity.Level, out decoration).ToString();
        }
        decorationStatBarValueText.text = "+" + Evrivik.RCTM.L10N.Localization.Instance.StringFormatIntPercentage(decoration);
    }    
    /// <summary>
    /// Only a maintenance booth supplies a durability bonus; otherwise 0 is passed through
    /// MinutesToDaysAndHours behind the plus sign.
    /// </summary>
    private void SetDurabilityValueText()
    {
        int durability = 0;
        if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(currentParkEntity))
        {
        ((MaintenanceData)currentParkEntity.parkEntityData).DurabilityBonus(currentParkEntity.Level, out durability);
        }

        durabilityStatBarValueText.text = string.Format("+{0}", MinutesToDaysAndHours(durability));
    }
    /// <summary>
    /// Hygiene comes from RestoData or BathroomData; any other data shows 0.
    /// </summary>
    private void SetHygieneValueText()
    {
		int hygiene = 0;
        if (currentParkEntity.parkEntityData is RestoData)
        {
            ((RestoData)currentParkEntity.parkEntityData).Hygiene(currentParkEntity.Level, out hygiene).ToString();
        }
        else if (currentParkEntity.parkEntityData is BathroomData)
        {
            ((BathroomData)currentParkEntity.parkEntityData).Hygiene(currentParkEntity.Level, out hygiene).ToString();
        }
        hygieneStatBarValueText.text = hygiene.ToString();
    }

    /// <summary>
    /// Only InfluenceablePEData supplies a range; any other data shows 0.
    /// </summary>
    private void SetRangeValueText()
    {
		int range = 0;
        if (currentParkEntity.parkEntityData is InfluenceablePEData)
        {
            ((InfluenceablePEData)currentParkEntity.parkEntityData).Range(currentParkEntity.Level, out range).ToString();
        }
        rangeStatBarValueText.text = range.ToString();
    }
    /// <summary>
    /// Shows the people inside against the capacity at the current level, for example "3 / 10", or
    /// empty text when there is no BasicBrick.
    /// </summary>
    private void SetLoadValueText()
    {
        BasicBrick basicBrick = currentParkEntity.construction.GetBrick<BasicBrick>();
        int maxLoad;
        currentParkEntity.MaxCapacity(currentParkEntity.Level, out maxLoad);

        if (basicBrick != null)
        {
            loadStatBarValueText.text = string.Format("{0} / {1}", basicBrick.PeepsInEntity, maxLoad);
        }
        else
        {
            loadStatBarValueText.text = string.Empty;
        }
    }

    protected override void ResetStatBarsVisibility() {
        decorationStatBar.SetActive(false);
        durabilityStatBar.SetActive(false);
        rangeStatBar.SetActive(false);
        hygieneStatBar.SetActive(false);
        loadStatBar.SetActive(false);
    }

	#region UI Events
	/// <summary>
	/// Does nothing when no message text is assigned; otherwise it sets the text and shows the text
	/// only when it is non-empty.
	/// </summary>
	public void SetMessageToShow(string message) 
	{
		if(messageText != null)
		{
			messageText.text = message;
			messageText.gameObject.SetActive(message.Length == 0 ? false : true);
		}
	}
	
	/// <summary>
	/// Closing only deactivates this panel's own object.
	/// </summary>
	public override void CloseInfoPanel() 
	{
		gameObject.SetActive(false);
	}
	#endregion UI Events
}
