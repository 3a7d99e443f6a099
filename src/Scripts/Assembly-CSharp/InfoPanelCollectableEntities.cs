/*
 * Fills the info panel for a park entity that earns cash, such as a ride, restaurant or shop. It
 * shows the header, the stat rows for the entity's card type, a price tuning slider and a cash
 * collection bar. SetParkEntity caches the entity's CollectableBrick, seeds temporaryPrice from
 * that brick's price, toggles the coaster edit, recolor and level icon controls, and then
 * refreshes the panel. SetStatBarsVisibility hides every bar, then enables the rows for the card
 * type, and RefreshDetailedStatsValues fills the same rows. A price edit stays in temporaryPrice
 * until ApplyNewPricing writes it to the brick.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Views;

/// <summary>
/// Fields used here but not declared here, such as currentParkEntity, temporaryPrice,
/// maxPricingAllowed and the price and money bar widgets, come from the base classes.
/// </summary>
public class InfoPanelCollectableEntities : InfoPanelCollectable
{
    /// <summary>
    /// Active only when the entity's construction has a CoasterBrick.
    /// </summary>
    [SerializeField]
    Button coasterEditButton;

    /// <summary>
    /// Active only when the entity data's recolor flag is set.
    /// </summary>
    [SerializeField]
    Button colorSelectionButton;

    /// <summary>
    /// Hidden for coasters, so it is always the inverse of the coaster edit button.
    /// </summary>
    [SerializeField]
    RectTransform levelIconRectTransform;
    
    /// Stat Bar UI Objects
    [SerializeField]
    GameObject funStatBar;
    [SerializeField]
    GameObject satisfactionStatBar;
    [SerializeField]
    GameObject foodStatBar;
    [SerializeField]
    GameObject hygieneStatBar;
    [SerializeField]
    GameObject excitementStatBar;
    [SerializeField]
    GameObject qualityPriceStatBar;
    [SerializeField]
    GameObject loadStatBar;
    [SerializeField]
    GameObject hourlyRevenueStatBar;
    [SerializeField]
    GameObject intensityStatBar;
    [SerializeField]
    GameObject nauseaStatBar;
    [SerializeField]
    GameObject decorationStatBar;
    [SerializeField]
    GameObject durabilityStatBar;
    /// <summary>
    /// Enabled only for BYO cards, inside the ride branch of SetStatBarsVisibility.
    /// </summary>
    [SerializeField]
    GameObject maxLengthStatBar;
    
    /// Stat Bar UI Texts Values
    [SerializeField]
    Text funValueText;
    [SerializeField]
	Text satisfactionValueText;
    [SerializeField]
    Text foodValueText;
    [SerializeField]
    Text hygieneValueText;
    [SerializeField]
    Text excitementValueText;
    [SerializeField]
    Text qualityPriceValueText;
    [SerializeField]
    Text loadValueText;
    [SerializeField]
    Text hourlyRevenueValueText;
    [SerializeField]
    Text intensityValueText;
    [SerializeField]
    Text nauseaValueText;
    [SerializeField]
	Text decorationValueText;
    [SerializeField]
    Text durabilityValueText;
    [SerializeField]
    Text maxLengthValueText;

    /// <summary>
    /// Cached by SetParkEntity and may be null; the price, money bar and hourly revenue displays
    /// then fall back to empty text, and ApplyNewPricing writes nothing.
    /// </summary>
    CollectableBrick collectableBrick;

    #region Public Methods

    /// <summary>
    /// Runs the base setup first, then looks up the brick and sets the price under edit.
    /// RefreshInfoPanel is called last, so it reads the new brick and price.
    /// </summary>
    public override void SetParkEntity(ParkEntity parkEntity)
    {
        base.SetParkEntity(parkEntity);
        collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
        // Starting the edit from the live price means ApplyNewPricing reports no change until the
        // price is moved.
        temporaryPrice = collectableBrick.CurrentPrice;

        // A CoasterBrick marks the entity as a coaster, which turns the edit button on and the
        // level icon off.
        bool coaster = parkEntity.construction.GetBrick<CoasterBrick>() != null;
        coasterEditButton.gameObject.SetActive(coaster);
        colorSelectionButton.gameObject.SetActive(parkEntity.parkEntityData.recolor);
        levelIconRectTransform.gameObject.SetActive(!coaster);

        RefreshInfoPanel();
    }
	/// <summary>
	/// After the base refresh it shows the upgrade button and the rarity header color, then sets a
	/// status message. The unfinished message is used when the entity is not open, and the
	/// not-connected message when it is open but not connected to the entrance. When the entity is
	/// open and connected, no message is set here.
	/// </summary>
	public override void RefreshInfoPanel()
	{
        base.RefreshInfoPanel();

        SetUpgradeButtonVisiblity();
        SetHeaderBackgroundColor(currentParkEntity.parkEntityData.cardRarity);

        if (!currentParkEntity.IsOpen)
        {
            SetMessageToShow(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("view__park_entity_info__unfinished_coaster"));
        }
        else
        {
            if (!currentParkEntity.ConnectedToEntrance)
            {
                SetMessageToShow(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("view__park_entity_info__not_connected"));
            }
        }
	}

    protected override void SetHeaderText()
    {
        headerText.text = currentParkEntity.ParkEntityName;
    }
    
    /// <summary>
    /// The slider shows the live price as a fraction of maxPricingAllowed; for example, a price of
    /// 30 with a maximum of 90 puts the handle at about 0.33. The quality text is then rated from
    /// temporaryPrice through GetPriceQualityText.
    /// </summary>
    public override void RefreshPricePanel()
    {
        if (collectableBrick != null)
        {
            currentPriceText.text = collectableBrick.CurrentPrice.ToString();
            priceSlider.normalizedValue = (float)collectableBrick.CurrentPrice /
                                          (float)maxPricingAllowed;
            UpdatePriceQualityTextInPricePanel();
        }
        else
        {
            currentPriceText.text = string.Empty;
            priceQualityInSliderText.text = string.Empty;
            priceSlider.normalizedValue = 0f;
        }
    }

    public override void RefreshMoneyBar()
    {
        base.RefreshMoneyBar();

        if (collectableBrick != null)
        {
            // The previously shown amount is kept so that a rise in cash can trigger the progress
            // sound below.
            int prevValue = cashAmountToShow;

            // Cash is floored for display, so 12.9 shows as 12.
            cashAmountToShow = Mathf.FloorToInt(collectableBrick.Cash);
            UpdateCurrentCashText();

            // The sound plays only when the cash went up and no other sound effect is playing, so
            // repeated refreshes do not stack it.
            if (prevValue < cashAmountToShow && !Evrivik.RCTM.Sound.SoundManager.Instance.IsSoundFXPlaying())
            {
                Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.ProgressBar);
            }

            int storage;
            // The storage at the entity's current level is the bar's full value; for example, 40
            // cash with 200 storage fills the bar to 0.2.
            currentParkEntity.Storage(currentParkEntity.Level, out storage);
            moneyBarStorageText.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrency(storage);
            moneyBarSlider.normalizedValue = (float)cashAmountToShow / (float)storage;
        }
        else
        {
            moneyBarStorageText.text = string.Empty;
            moneyBarSlider.normalizedValue = 0f;
        }
    }
    public override void SetCurrentPriceText()
    {
        if (collectableBrick != null)
        {
            currentPriceText.text = collectableBrick.CurrentPrice.ToString() ;
        }
        else
        {
            currentPriceText.text = string.Empty;
        }
    }
    /// <summary>
    /// With no card the upgrade button hides; otherwise the card's IsUpgradable result decides.
    /// </summary>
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
    /// Hiding every bar first means only the rows listed for the current card type stay visible,
    /// and a card type not listed here shows no rows. Blueprint, BYO, FlatRide and Station get the
    /// shared rows plus excitement, intensity, nausea, decoration and durability. Resto adds food
    /// and hygiene, and Shop adds fun.
    /// </summary>
    protected override void SetStatBarsVisibility() 
	{
        ResetStatBarsVisibility();
        
        switch (currentParkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.Blueprint:
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
                //Shared
                satisfactionStatBar.gameObject.SetActive(true);
                qualityPriceStatBar.gameObject.SetActive(true);
                loadStatBar.gameObject.SetActive(true);
                hourlyRevenueStatBar.gameObject.SetActive(true);
                //Coaster Only
                excitementStatBar.gameObject.SetActive(true);
                intensityStatBar.gameObject.SetActive(true);
                nauseaStatBar.gameObject.SetActive(true);
                decorationStatBar.gameObject.SetActive(true); 
                durabilityStatBar.gameObject.SetActive(true);
                //coaster Only By Ride
                if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                    maxLengthStatBar.gameObject.SetActive(true);
                break;
            case CardTypeEnum.Resto:
                //Shared
                satisfactionStatBar.gameObject.SetActive(true);
                qualityPriceStatBar.gameObject.SetActive(true);
                loadStatBar.gameObject.SetActive(true);
                hourlyRevenueStatBar.gameObject.SetActive(true);
                //Only Resto
                foodStatBar.gameObject.SetActive(true);
                hygieneStatBar.gameObject.SetActive(true);
                break;
            case CardTypeEnum.Shop:
                //Shared
                satisfactionStatBar.gameObject.SetActive(true);
                qualityPriceStatBar.gameObject.SetActive(true);
                loadStatBar.gameObject.SetActive(true);
                hourlyRevenueStatBar.gameObject.SetActive(true);
                //Only Shop
                funStatBar.gameObject.SetActive(true);
                break;
        }
	}
	
    /// <summary>
    /// Fills the same rows that SetStatBarsVisibility enables for each card type. The two switches
    /// must list the same cases, or visible rows keep stale text.
    /// </summary>
    public override void RefreshDetailedStatsValues()
    {
        switch (currentParkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.Blueprint:
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
                //Shared
                SetSatisfactionStatBarValue();
                SetQualityPriceStatBarValue();
                SetLoadStatBarValue();
                SetHourlyRevenueStatBarValue();
                SetExcitementStatBarValue();
                SetIntensityStatBarValue();
                SetNauseaStatBarValue();
                SetDecorationStatBarValue();
                SetDurabilityStarBarValue();
                //coaster Only By Ride
                if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                    SetMaxLengthStatBarValue();
                break;
            case CardTypeEnum.Resto:
                SetSatisfactionStatBarValue();
                SetFoodStatBarValue();
                SetHygieneStatBarValue();
                SetQualityPriceStatBarValue();
                SetLoadStatBarValue();
                SetHourlyRevenueStatBarValue();
                break;
            case CardTypeEnum.Shop:
                SetFunStatBarValue();
                SetSatisfactionStatBarValue();
                SetQualityPriceStatBarValue();
                SetLoadStatBarValue();
                SetHourlyRevenueStatBarValue();
                break;
        }
    }

    #endregion

    protected override void ResetStatBarsVisibility() {
        funStatBar.gameObject.SetActive(false);
        satisfactionStatBar.gameObject.SetActive(false);
        foodStatBar.gameObject.SetActive(false);
        hygieneStatBar.gameObject.SetActive(false);
        qualityPriceStatBar.gameObject.SetActive(false);
        loadStatBar.gameObject.SetActive(false);
        hourlyRevenueStatBar.gameObject.SetActive(false);
        //Coaster Only
        excitementStatBar.gameObject.SetActive(false);
        intensityStatBar.gameObject.SetActive(false);
        nauseaStatBar.gameObject.SetActive(false);
        decorationStatBar.gameObject.SetActive(false);
        durabilityStatBar.gameObject.SetActive(false);
        //coaster Only By Ride
        maxLengthStatBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true only after writing an edited price that differs from the live one on an
    /// existing brick; false means nothing was written.
    /// </summary>
    protected override bool ApplyNewPricing()
    {
        if (collectableBrick == null || temporaryPrice == collectableBrick.CurrentPrice)
        {
            return false;
        }

        collectableBrick.CurrentPrice = temporaryPrice;
        return true;
    }
   
	#region StatBar Setters
    /// <summary>
    /// Reads fun at the current level by casting the entity data to ShopData. It is called only
    /// from the Shop branch of RefreshDetailedStatsValues.
    /// </summary>
    protected void SetFunStatBarValue()
    {
        int fun = 0;
        ((ShopData)currentParkEntity.parkEntityData).Fun(currentParkEntity.Level, out fun);
        funValueText.text = fun.ToString();
    }
    protected override void SetLevelText()
    {
        levelText.text = currentParkEntity.Level.ToString();
    }

    /// <summary>
    /// The price ceiling is three times the brick's default price, or 0 when there is no brick; for
    /// example, a default of 25 allows prices up to 75. The brick is fetched from the construction
    /// here rather than from the cached field.
    /// </summary>
    protected override void SetMaxPricingAllowed()
    {
        int maxPrice = 0;
        var collBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
        if (collBrick != null)
        {
            maxPrice = collBrick.GetDefaultPrice();
        }

        maxPricingAllowed = maxPrice * 3;

    }

    /// <summary>
    /// AvgSatisfaction passes through PercentageFormatting and is shown as a whole percentage
    /// prefixed with a plus; the text is empty when there is no BasicBrick.
    /// </summary>
    void SetSatisfactionStatBarValue()
    {
        BasicBrick basicBrick = currentParkEntity.construction.GetBrick<BasicBrick>();
        if (basicBrick != null)
        {
            satisfactionValueText.text = "+ " + Evrivik.RCTM.L10N.Localization.Instance.StringFormatIntPercentage(PercentageFormatting(basicBrick.AvgSatisfaction));
        }
        else
        {
            satisfactionValueText.text = string.Empty;
        }
    }
    /// <summary>
    /// Stays 0 when the entity data is not RestoData.
    /// </summary>
    void SetFoodStatBarValue()
    {
        int food = 0;
		if (currentParkEntity.parkEntityData is RestoData)
        {
            ((RestoData)currentParkEntity.parkEntityData).Food(currentParkEntity.Level, out food);
        }
        foodValueText.text = food.ToString(); 
    }
    /// <summary>
    /// Hygiene comes from RestoData or BathroomData; any other data shows 0.
    /// </summary>
    void SetHygieneStatBarValue()
    {
        int hygiene = 0;
        if (currentParkEntity.parkEntityData is RestoData)
        {
            ((RestoData)currentParkEntity.parkEntityData).Hygiene(currentParkEntity.Level, out hygiene);
        }
        else if (currentParkEntity.parkEntityData is BathroomData)
        {
            ((BathroomData)currentParkEntity.parkEntityData).Hygiene(currentParkEntity.Level, out hygiene);
        }
        hygieneValueText.text = hygiene.ToString();
    }
    void SetQualityPriceStatBarValue()
    {
		qualityPriceValueText.text = GetPriceQualityText() ;
    }
    /// <summary>
    /// Shows the people currently inside against the capacity at the current level, for example "12
    /// / 40", or empty text when there is no BasicBrick.
    /// </summary>
    void SetLoadStatBarValue()
    {
        BasicBrick basicBrick = currentParkEntity.construction.GetBrick<BasicBrick>();
        int maxLoad;
        currentParkEntity.MaxCapacity(currentParkEntity.Level, out maxLoad);

        if (basicBrick != null)
        {
            loadValueText.text = string.Format("{0} / {1}", basicBrick.PeepsInEntity, maxLoad);
        }
        else
        {
            loadValueText.text = string.Empty;
        }
    }
    /// <summary>
    /// The revenue is formatted as game currency with a sign.
    /// </summary>
    void SetHourlyRevenueStatBarValue()
    {
        if (collectableBrick != null)
        {
            hourlyRevenueValueText.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrencyWithSign(collectableBrick.GetHourlyRevenue());
        }
        else
        {
            hourlyRevenueValueText.text = string.Empty;
        }
    }
    void SetExcitementStatBarValue()
    {
        int excitement;
        currentParkEntity.Excitement(currentParkEntity.Level, out excitement);
        excitementValueText.text = excitement.ToString();
    }
    void SetIntensityStatBarValue()
    {
        int intensity;
        currentParkEntity.Intensity(currentParkEntity.Level, out intensity);
        intensityValueText.text = intensity.ToString();
    }
    void SetNauseaStatBarValue()
    {
        int nausea;
        currentParkEntity.Nausea(currentParkEntity.Level, out nausea);
        nauseaValueText.text = nausea.ToString();
    }
    /// <summary>
    /// DecoValue from a DecoratedBrick is shown as a percentage; the text is empty when the
    /// construction has none.
    /// </summary>
    void SetDecorationStatBarValue()
    {
        DecoratedBrick decoBrick = currentParkEntity.construction.GetBrick<DecoratedBrick>();
        if (decoBrick != null)
        {
            decorationValueText.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatIntPercentage(decoBrick.DecoValue);
        }
        else
        {
            decorationValueText.text = string.Empty;
        }
    }
    /// <summary>
    /// The durability at the current level is passed through InfoPanel.MinutesToDaysAndHours. A
    /// positive bonus from a BreakableBrick is formatted the same way and appended after " + "; a
    /// zero or absent bonus adds nothing.
    /// </summary>
    void SetDurabilityStarBarValue()
    {
        int durability;
        currentParkEntity.Durability(currentParkEntity.Level, out durability);
        durabilityValueText.text = InfoPanel.MinutesToDaysAndHours(durability);
        BreakableBrick breakBrick = currentParkEntity.construction.GetBrick<BreakableBrick>();
        if(breakBrick != null && breakBrick.DurabilityBonusValue > 0)
            durabilityValueText.text += string.Format(" + {0}", InfoPanel.MinutesToDaysAndHours(breakBrick.DurabilityBonusValue));
    }

    /// <summary>
    /// The localized meter unit follows the number after a space.
    /// </summary>
    void SetMaxLengthStatBarValue()
    {
        int maxLength;
        currentParkEntity.MaxLength(currentParkEntity.Level, out maxLength);
        maxLengthValueText.text = maxLength.ToString() + " " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("generic__meter");
    }
	#endregion StatBar Setters

	#region UI Events
	/// <summary>
	/// Closes an open price panel and, when the detailed stats panel is active, runs the info
	/// button handler. Both steps happen before the base upgrade handler.
	/// </summary>
	public override void UI_UpgradeButtonPressed()
	{
        if (priceTuningPanel.IsActive())
		{
			ClosePricePanel();
		}

		if (detailedStatsPanel.IsActive())
		{
			UI_InfoButtonPressed();
		}

		base.UI_UpgradeButtonPressed();
	}

    /// <summary>
    /// Clears every view, adds the main HUD back in its level-and-money-only mode, and only then
    /// dispatches the coaster builder enter event.
    /// </summary>
    public void UI_CoasterBuilderButton()
    {
        ViewManager.Instance.RemoveAllViews();
        ViewManager.Instance.AddView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyLevelAndMoneyView);

        EventSystem.Dispatch(ParkEditorEvent.CoasterBuilderEnter);
    }

    /// <summary>
    /// Switches to the color variation game state, opens the color view for this entity, then
    /// removes the clock, decoration value, game mode selector and money views.
    /// </summary>
    public void UI_ColorSelectionButton()
    {
		var viewManager = ViewManager.Instance;

		var entity = currentParkEntity; // Reference before ChangeGameState
		EventSystem.Dispatch(GameStateEvent.ColorVariationState);
		viewManager.AddView(ViewID.ChangeColorView, entity);
		viewManager.RemoveView(ViewID.ClockView);
		viewManager.RemoveView(ViewID.DecorationValueView);
		viewManager.RemoveView(ViewID.GameModeSelectorView);
		viewManager.RemoveView(ViewID.MoneyDisplayView);
    }
	#endregion UI Events
    
	/// <summary>
	/// Rates temporaryPrice, not the live price, by passing the brick's price difference to the
	/// simulation's ride price bonus lookup. It returns "N/A" when there is no brick or no bonus
	/// matches; otherwise it returns the converter's string for the bonus status.
	/// </summary>
	protected override string GetPriceQualityText()
    {
		SimulationParameters.RidePriceRatioBonusInfo ridePriceRatioBonus = null;
		if (collectableBrick != null)
		{
			ridePriceRatioBonus = SimulationParameters.GetRidePriceBonus(collectableBrick.GetPriceDifference(temporaryPrice));
		}

		if (ridePriceRatioBonus == null)
		{
			return "N/A";
		}

		return EnumToStringConverter.GetStringForEntrancePriceBonusType(ridePriceRatioBonus.status);
    }

    protected override void UpdatePriceQualityTextInPricePanel()
    {
		priceQualityInSliderText.text = GetPriceQualityText();
    }

    /// <summary>
    /// Fetches the brick from the construction again and, if one exists, collects its cash, updates
    /// the cash text and refreshes the entity's marker.
    /// </summary>
    public override void UI_MoneyBarPressed()
    {
        if (currentParkEntity != null)
        {
            CollectableBrick entityCollectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();

            if (entityCollectableBrick != null)
            {
                entityCollectableBrick.CollectCash();
                UpdateCurrentCashText(); 
                currentParkEntity.RefreshMarker();
            }
        }
    }
}
