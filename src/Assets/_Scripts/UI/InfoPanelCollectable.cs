/*
 * Extends the info panel with a price-tuning panel and a money bar for entities that earn cash.
 * RefreshInfoPanel calls SetMaxPricingAllowed before the price panel and money bar are refreshed,
 * so maxPricingAllowed is set before the slider math uses it. The user edits temporaryPrice
 * through the slider or the plus and minus buttons. The edit is applied only through
 * ConfirmNewPricing when the price panel closes. The money bar and the message text take turns
 * showing in the same place.
 */
using UnityEngine;
using UnityEngine.UI;


using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;

public abstract class InfoPanelCollectable : InfoPanel {

	[SerializeField]
	protected Image detailedStatsPanel;
	[SerializeField]
	protected Image priceTuningPanel;

	[SerializeField]
	protected Text messageText;

	[SerializeField]
	protected GameObject moneyBarGroup;
	[SerializeField]
	protected Text moneyBarStorageText;
	[SerializeField]
	protected Text moneyBarCurrentCashText;
	[SerializeField]
	protected Slider moneyBarSlider;

	[SerializeField]
	protected Text currentPriceText;
	[SerializeField]
	protected Slider priceSlider;
	[SerializeField]	
	protected Text priceQualityInSliderText;

	// Price tuning 
	protected int temporaryPrice;

	// Money bar
	protected int cashAmountToShow;
	protected int maxPricingAllowed;
	protected const float CURRENT_CASH_UPDATE_FREQUENCY = 2; // Seconds
	protected float timeToUpdate = 0;

	// Update
	protected void Update() {
		timeToUpdate += Time.deltaTime;
		// With no money bar group assigned, the refresh still runs every two seconds. The timer
		// keeps counting while the group is hidden, so showing the group again refreshes on the
		// next frame once two seconds have passed.
		if(moneyBarGroup==null || moneyBarGroup.activeSelf){
			if(timeToUpdate >= CURRENT_CASH_UPDATE_FREQUENCY) {
				RefreshMoneyBar();

				timeToUpdate = 0;
			}
		}
	}

	public abstract void RefreshDetailedStatsValues();
	
	public virtual void RefreshMoneyBar() {
		// The base version only switches the shared slot from the message back to the money bar;
		// overrides fill in the values.
		if (moneyBarGroup != null && messageText != null ) {
			messageText.gameObject.SetActive(false);
			moneyBarGroup.gameObject.SetActive(true);
		}
	}

	public override void RefreshInfoPanel() {
		// Reset the panel values, so they always draw from the latest simulation values.
		SetLevelText();
		SetHeaderText();
		SetMaxPricingAllowed();
		SetStatBarsVisibility();

		// Update info panel
		RefreshDetailedStatsValues();
		
		// Update price panel
		RefreshPricePanel();

		// Update the money bar
		RefreshMoneyBar();
	}

	public abstract void RefreshPricePanel();
	public abstract void SetCurrentPriceText();

	public void ClosePricePanel() {
		// Confirmation happens only while the panel is open, so closing it again does not apply
		// the price a second time.
		if(priceTuningPanel.IsActive()){
			ConfirmNewPricing();

			priceTuningPanel.gameObject.SetActive(false);
		}
	}

	protected void ConfirmNewPricing() {
		//Confirm the new prices, and reset the ride park attributes to reflect the new changes
		if(ApplyNewPricing()) {
			EventSystem.Dispatch<Evrivik.RCTM.ParkEditor.ParkEditorEvent>(Evrivik.RCTM.ParkEditor.ParkEditorEvent.ParkChanged, false);
		}

		// Reset the info panel
		UpdateCurrentCashText();
		RefreshDetailedStatsValues();
	}

	/// <summary>
	/// This method should set only the text to modify. The slider position changes
	/// on the two virtual methods that handles the price modify: UI_PriceTuningMinusButtonPressed()
	/// and UI_PriceTuningPlusButtonPressed()
	/// </summary>
	protected void UpdatePriceText() {
		currentPriceText.text = Mathf.FloorToInt(temporaryPrice).ToString ();
		// Every displayed price change also notifies the tutorial.
		EventSystem.Dispatch(TutorialEvent.Tutorial,"PriceChanged");
	}

	protected void UpdateSliderPosition() {
		// For example, a price of 15 with a cap of 60 puts the slider at 0.25.
		priceSlider.normalizedValue = (float)temporaryPrice/(float)maxPricingAllowed;
	}

	public void UI_OnPriceSliderValueChanged () {
		// Maps the slider position back to a whole price: 0.26 × 60 = 15.6 rounds to 16.
		temporaryPrice = Mathf.RoundToInt(priceSlider.normalizedValue * maxPricingAllowed);

		UpdatePriceText();

		UpdatePriceQualityTextInPricePanel();
	}
	
	public void UI_PriceTuningButtonPressed() {
		// The price and detail panels exclude each other: opening one hides the other, and leaving
		// the price panel by either button confirms the price.
		if(detailedStatsPanel.IsActive()){
			detailedStatsPanel.gameObject.SetActive(false);
		}

		if (!priceTuningPanel.IsActive() ) {
			// The subclass refreshes the price panel before it is shown.
			RefreshPricePanel ();

			priceTuningPanel.gameObject.SetActive(true);
		} else {
			ClosePricePanel();
		}
	}

	public void UI_InfoButtonPressed () {		
		if(priceTuningPanel.IsActive()){
			ClosePricePanel ();
		}

		bool detailedPanelIsActive = detailedStatsPanel.IsActive ();

		detailedStatsPanel.gameObject.SetActive (!detailedPanelIsActive);
	}
	
	public void UI_PriceTuningMinusButtonPressed() {
		// On these integer values Approximately acts as equality, so the buttons step one unit at
		// a time and stop at 0 and at maxPricingAllowed.
		if (!Mathf.Approximately(temporaryPrice,0)) {
			temporaryPrice -= 1;
			UpdatePriceText();
			UpdateSliderPosition();
		}
	}

	public void UI_PriceTuningPlusButtonPressed() {
		if (!Mathf.Approximately(temporaryPrice,maxPricingAllowed)) {
			temporaryPrice += 1;
			UpdatePriceText();
			UpdateSliderPosition();
		}
	}

	public abstract void UI_MoneyBarPressed();

	protected void UpdateCurrentCashText() {
		moneyBarCurrentCashText.text = Localization.Instance.StringFormatGameCurrency(cashAmountToShow);
	}
	
	protected abstract bool ApplyNewPricing();
	protected abstract void SetMaxPricingAllowed();
	protected abstract string GetPriceQualityText();
	protected abstract void UpdatePriceQualityTextInPricePanel();
	
	public override void CloseInfoPanel() {
		// Hides the detail panel, confirms any open price edit, then hides the whole panel.
		detailedStatsPanel.gameObject.SetActive(false);

		ClosePricePanel();
		gameObject.SetActive(false);
	}

	public void SetMessageToShow(string message) {
		// Both references must be set; otherwise the message is not shown and the money bar stays
		// as it is.
		if (moneyBarGroup != null && messageText != null ) {
			messageText.text = message;

			messageText.gameObject.SetActive(true);
			moneyBarGroup.gameObject.SetActive(false);
		}
	}
}
