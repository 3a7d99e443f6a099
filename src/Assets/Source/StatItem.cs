/*
 * Shows one building stat row: a label, an icon, tooltip text, the current value and an optional
 * difference to a next value. Callers set statName, fvalue, fnextValue and isDayHour, then call
 * Refresh. Refresh chooses localization keys and a sprite by statName, formats the values, and
 * starts a coroutine that re-lays out the difference label once any parent animation ends. Stat
 * names it does not recognise show the raw name, with no icon and the tooltip hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;

using Evrivik.RCTM.L10N;

public class StatItem : MonoBehaviour {
	
	[SerializeField]
	private Image addBack;
	[SerializeField]
	private Image back;
	[SerializeField]
	private Image icon;
	[SerializeField]
	private Text label;
	[System.NonSerialized]
	public string statName;
	/// <summary>
	/// The current value is truncated to int before display, so 12.9 shows as 12.
	/// </summary>
	[System.NonSerialized]
	public float fvalue;
	/// <summary>
	/// The value after a change. Only its truncated difference from fvalue is shown, in the add
	/// label.
	/// </summary>
	[System.NonSerialized]
	public float fnextValue;
	[System.NonSerialized]
	public int level;
	[SerializeField]
	public Text stat;
	[SerializeField]
	public Text add;
	/// <summary>
	/// When set, values are minutes and are formatted by InfoPanel.MinutesToDaysAndHours instead of
	/// as game currency.
	/// </summary>
	[System.NonSerialized]
	public bool isDayHour;
	
	[SerializeField]
	private Sprite ExcitementSprite;
	
	[SerializeField]
	private Sprite IntensitySprite;
	
	[SerializeField]
	private Sprite NauseaSprite;
	
	[SerializeField]
	private Sprite FunSprite;
	
	[SerializeField]
	private Sprite FoodSprite;
	
	[SerializeField]
	private Sprite HygieneSprite;
	
	[SerializeField]
	private Sprite StorageSprite;
	
	[SerializeField]
	private Sprite DurabilitySprite;
	
	[SerializeField]
	private Sprite MaxCapacitySprite;
	
	[SerializeField]
	private Sprite DecorationSprite;
	
	[SerializeField]
	private Sprite RangeSprite;
	
	[SerializeField]
	private Sprite LengthSprite;
	
	[SerializeField]
	private StatTooltip statTooltip;
	
	/// <summary>
	/// Passing withAdd as false skips the difference label entirely, leaving add and addBack as
	/// they were.
	/// </summary>
	public void Refresh(bool withAdd = true) {
		// Re-enabled on every call because the HourlyRevenue, QualityPrice and default branches
		// turn the icon off, and the same row may later show another stat.
		icon.enabled = true;
		switch (statName) {
			case "Excitement": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__excitement");
				icon.sprite = ExcitementSprite;
				statTooltip.SetString("view__stats__name__building__excitement", "view__stats__desc__building__excitement");
				break;
			}
			case "Intensity": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__intensity");
				icon.sprite = IntensitySprite;
				statTooltip.SetString("view__stats__name__building__intensity", "view__stats__desc__building__intensity");
				break;
			}
			case "Nausea": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__nausea");
				icon.sprite = NauseaSprite;
				statTooltip.SetString("view__stats__name__building__nausea", "view__stats__desc__building__nausea");
				break;
			}
			case "Fun": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__fun");
				icon.sprite = FunSprite;
				statTooltip.SetString("view__stats__name__building__fun", "view__stats__desc__building__fun");
				break;
			}
			case "Food": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__food");
				icon.sprite = FoodSprite;
				statTooltip.SetString("view__stats__name__building__food", "view__stats__desc__building__food");
				break;
			}
			case "Hygiene": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__hygiene");
				icon.sprite = HygieneSprite;
				statTooltip.SetString("view__stats__name__building__hygiene", "view__stats__desc__building__hygiene");
				break;
			}
			case "MaxStorage": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__max_storage");
				icon.sprite = StorageSprite;
				statTooltip.SetString("view__stats__name__building__max_storage", "view__stats__desc__building__max_storage");
				break;
			}
			// Durability and DurabilityBonus share one sprite. So do MaxLoad and Load, MaxStorage
			// and Storage, Decoration and DecorationBonus, and LengthBonus and MaxLength; only the
			// keys differ.
			case "Durability": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__durability");
				icon.sprite = DurabilitySprite;
				statTooltip.SetString("view__stats__name__building__durability", "view__stats__desc__building__durability");
				break;
			}
			case "DurabilityBonus": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__durability_bonus");
				icon.sprite = DurabilitySprite;
				statTooltip.SetString("view__stats__name__building__durability_bonus", "view__stats__desc__building__durability_bonus");
				break;
			}
			case "MaxLoad": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__max_load");
				icon.sprite = MaxCapacitySprite;
				statTooltip.SetString("view__stats__name__building__max_load", "view__stats__desc__building__max_load");
				break;
			}
			case "DecorationBonus": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__decoration_bonus");
				icon.sprite = DecorationSprite;
				statTooltip.SetString("view__stats__name__building__decoration_bonus", "view__stats__desc__building__decoration_bonus");
				break;
			}
			case "Range": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__range");
				icon.sprite = RangeSprite;
				statTooltip.SetString("view__stats__name__building__range", "view__stats__desc__building__range");
				break;
			}
			case "LengthBonus": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__length_bonus");
				icon.sprite = LengthSprite;
				statTooltip.SetString("view__stats__name__building__length_bonus", "view__stats__desc__building__length_bonus");
				break;
			}
			case "MaxLength": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__max_length");
				icon.sprite = LengthSprite;
				statTooltip.SetString("view__stats__name__building__max_length", "view__stats__desc__building__max_length");
				break;
			}
			case "Load": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__load");
				icon.sprite = MaxCapacitySprite;
				statTooltip.SetString("view__stats__name__building__load", "view__stats__desc__building__load");
				break;
			}
			case "Storage": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__storage");
				icon.sprite = StorageSprite;
				statTooltip.SetString("view__stats__name__building__storage", "view__stats__desc__building__storage");
				break;
			}
			case "Decoration": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__decoration");
				icon.sprite = DecorationSprite;
				statTooltip.SetString("view__stats__name__building__decoration", "view__stats__desc__building__decoration");
				break;
			}
			// Revenue and quality-price rows are text only, with the icon hidden.
			case "HourlyRevenue": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__hourly_revenue");
				icon.enabled = false;
				statTooltip.SetString("view__stats__name__building__hourly_revenue", "view__stats__desc__building__hourly_revenue");
				break;
			}
			case "QualityPrice": {
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__quality_price");
				icon.enabled = false;
				statTooltip.SetString("view__stats__name__building__quality_price", "view__stats__desc__building__quality_price");
				break;
			}
			default: {
				label.text = statName;
				icon.enabled = false;
				statTooltip.gameObject.SetActive(false);
				break;
			}
		}
		//L10N
		if (isDayHour) {
			// Day/hour stats show the minute count converted by InfoPanel; all other stats go
			// through the game-currency formatter.
			stat.text = String.Format("{0}", InfoPanel.MinutesToDaysAndHours((int)fvalue));
		} else {
			stat.text = Localization.Instance.StringFormatGameCurrency((int)fvalue);
		}
		// Length stats get the localized meter unit added after the value.
		if (statName == "LengthBonus" || statName == "MaxLength") {
			stat.text = stat.text + " " + Localization.Instance.GetLocalizedString("generic__meter");
		}
		
		// Because add is a Unity object, this also skips when the label is unassigned or
		// destroyed. The label is cleared and its background hidden first, so an unchanged value
		// leaves it blank.
		if (withAdd && add) { //we have a second stat meaning we need an add label
			add.text = string.Empty;
			addBack.enabled = false;
			// Values are compared after truncation, so 10.2 and 10.8 count as unchanged.
			if ((int)fnextValue != (int)fvalue) {
				if (isDayHour) {
					// Day/hour stats show only an increase; a zero or negative minute difference
					// leaves the label blank. For example, going from 90 to 150 minutes gives 60
					// minutes, TotalHours 1, and the label shows "+" followed by the InfoPanel
					// text for 60.
					TimeSpan addTime = TimeSpan.FromMinutes((int)fnextValue - (int)fvalue) ;
					if (addTime.TotalHours > 0) {
						add.text = String.Format("+{0}", InfoPanel.MinutesToDaysAndHours((int)fnextValue - (int)fvalue));
						addBack.enabled = true;
					}
				} else {
					// Currency stats show changes in both directions. For example, fvalue 120 and
					// fnextValue 150 give diff 30, shown as "+30". A drop to 100 gives -20, which
					// gets no "+" prefix.
					int diff = (int)fnextValue - (int)fvalue;
					string prefix = string.Empty;
					if (diff > 0) { //Formatting stuff
						prefix = "+";
					}
					add.text = String.Format("{0}{1}", prefix, Localization.Instance.StringFormatGameCurrency(diff));
					if (statName == "LengthBonus" || statName == "MaxLength") {
						add.text = add.text + " " + Localization.Instance.GetLocalizedString("generic__meter");
					}
					addBack.enabled = true;
				}
				// This runs only when the values differ. It also replaces the space added before
				// the meter unit.
				add.text = add.text.Replace(" ", "<color=#00000000>-</color>"); //Replace automatic spaces by "-" with transparent alpha
			}
			
			// Started on this component, so the coroutine ends if the row is deactivated or
			// destroyed.
			StartCoroutine(DelayResizeAfterAnim()); //if the stats are animating, resize when they're done
		}
	}
	
	/// <summary>
	/// Acts only when an Animator exists on this object or a parent. It waits one frame, then keeps
	/// yielding while layer 0 is in transition with a normalized time of 1 or less. Finally it
	/// turns LayoutMaxSize off and on, so its enable handling runs again against the settled
	/// layout.
	/// </summary>
	private IEnumerator DelayResizeAfterAnim() {
		Animator animator = GetComponentInParent<Animator>();
		if (animator) {
			//this code is used to resize the "add" text component so it respects a background image resize
			yield return null;
			// The animator is checked again each frame because it may be destroyed while this
			// waits.
			while (animator && animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1 && animator.IsInTransition(0)) { // done when anim reached the end OR is not in transition
				yield return null;
			}
			if (add) {
				LayoutMaxSize layoutMaxSize = add.GetComponent<LayoutMaxSize>();
				if (layoutMaxSize) {
					layoutMaxSize.enabled = false;
					layoutMaxSize.enabled = true;
				}
			}
		}
	}
	
}
