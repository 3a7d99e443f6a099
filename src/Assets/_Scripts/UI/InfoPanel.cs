/*
 * Base for panels that describe a selected park entity. Subclasses supply the level, header,
 * upgrade-button and stat-bar handling through the abstract members, while this class holds the
 * current entity and shared helpers. SetHeaderBackgroundColor maps card rarity to a header sprite,
 * text colour and outline. PercentageFormatting and MinutesToDaysAndHours format values for
 * display. The button handlers hand the entity to the park editor or open the upgrade view, and
 * Dispose stops the entity's highlight and drops the reference.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;

public abstract class InfoPanel : MonoBehaviour {
	
	/// <summary>
	/// The park entity this panel is referring to.
	/// </summary>
	protected ParkEntity currentParkEntity;

	[SerializeField]
	protected Text levelText;
	[SerializeField]
	protected Text headerText;

	[SerializeField]
	protected Button upgradeButton;

	[SerializeField]
	protected Image headerBackground;

	[SerializeField]
	protected Sprite lightBlueHeaderImage;
	[SerializeField]
	protected Sprite royalBlueHeaderImage;
	[SerializeField]
	protected Sprite orangeHeaderImage;
	[SerializeField]
	protected Sprite purpleHeaderImage;
	[SerializeField]
	protected Color lightBlueHeaderTextColor;

	protected abstract void SetLevelText();
	public abstract void RefreshInfoPanel();
	protected abstract void SetHeaderText();
	protected abstract void SetUpgradeButtonVisiblity();
	protected abstract void SetStatBarsVisibility();
	protected abstract void ResetStatBarsVisibility();

	public virtual void SetParkEntity(ParkEntity parkEntity) {
		// Re-assigning the same entity returns early and changes nothing.
		if(currentParkEntity == parkEntity) {
			return;
		}

		currentParkEntity = parkEntity;
	}

	public abstract void CloseInfoPanel();

	protected virtual void SetHeaderBackgroundColor(CardRarityEnum cardRarity) {
		switch(cardRarity) {
			case CardRarityEnum.Common:
				headerBackground.sprite = royalBlueHeaderImage;
				headerText.color = Color.white;
				headerText.GetComponent<Outline>().enabled = true;

				break;
			case CardRarityEnum.Rare:
				headerBackground.sprite = orangeHeaderImage;
				headerText.color = Color.white;
				headerText.GetComponent<Outline>().enabled = true;
				
				break;
			// Epic and Legendary share the purple header.
			case CardRarityEnum.Epic:
			case CardRarityEnum.Legendary:
				headerBackground.sprite = purpleHeaderImage;
				headerText.color = Color.white;
				headerText.GetComponent<Outline>().enabled = true;
				
				break;
			// None and any unlisted rarity fall back to the light-blue header, which uses the
			// configured text colour and turns the outline off.
			case CardRarityEnum.None:
			default:
				headerBackground.sprite = lightBlueHeaderImage;
				headerText.color = lightBlueHeaderTextColor;
				headerText.GetComponent<Outline>().enabled = false;
				
				break;
		}
	}
	
	/// <summary>
	/// Rounds to a whole percent, never shows 0 for a non-zero input and caps at 100: 0.3 gives 1,
	/// 42.6 gives 43, and 130 gives 100.
	/// </summary>
	protected int PercentageFormatting(float pFloat) {
		var result = Mathf.RoundToInt (pFloat);
		if (result == 0 && !Mathf.Approximately(pFloat, 0)) {
			result = 1;
		} else if (result > 100) {
			result = 100;
		}
		return result;
	}

	/// <summary>
	/// Days are shown only when non-zero, and leftover minutes are dropped: 1500 gives "1d 1h", 90
	/// gives "1h" and 30 gives "0h".
	/// </summary>
	public static string MinutesToDaysAndHours(int durabilityMinutes) {
		TimeSpan timeSpan = TimeSpan.FromMinutes(durabilityMinutes);

		int days = timeSpan.Days;
		int hours = timeSpan.Hours;

		string formatString = string.Empty;

		if (days > 0) {
			formatString += string.Format("{0}d ", days);
		}
		
		formatString += string.Format("{0}h", hours);

		return formatString;
	}
	
	public virtual void MoveEntityButtonPressed() {
		EventSystem.Dispatch<Evrivik.RCTM.ParkEditor.ParkEditorEvent>(Evrivik.RCTM.ParkEditor.ParkEditorEvent.BeginConstructionOnParkEntity, currentParkEntity);
	}

	/// <summary>
	/// Open the generic upgrades view, with the current pe
	/// </summary>
	public virtual void UI_UpgradeButtonPressed() {
		// Opens the upgrade view with the entity's data and signals the HUD press. It then
		// dispatches BuildButtonPressed with false, forces the HUD into info-only mode, and
		// removes the marker, coaster info and thought-bubble views.
		ViewManager.Instance.AddView(ViewID.ParkEntityDataButton,new object[] {ParkEntityDataButton.ViewCommand.InitializePEButtonData,currentParkEntity.parkEntityData});

		EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
		EventSystem.Dispatch<UIEvent>(UIEvent.BuildButtonPressed, false);
		
		//kind of redundant, just to make sure that the info ui is disabled/enabled after the dispatch to initialize pe button data
		ViewManager.Instance.UpdateView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

		ViewManager.Instance.RemoveView ((int)ViewID.TrainStationIconMarkerView);
		ViewManager.Instance.RemoveView (ViewID.CoasterInfoPanel);
		ViewManager.Instance.RemoveView ((int)ViewID.ThoughtBubblesView);

	}

	public void Dispose(){
		if (currentParkEntity != null) {
			// Expects the entity's construction to hold a BasicBrick. The highlight is stopped
			// before the reference is cleared, because once the reference is null the panel can no
			// longer reach it.
			currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
			currentParkEntity = null;
		}
	}
}
