/*
 * Drives a Unity UI panel that shows the current coaster challenge from ChallengeManager: its
 * title, icon, time left, goal rows, rewards, and buttons for building, viewing or claiming a
 * coaster. Refresh reads the challenge, its state and the verification flag from the manager
 * singleton, then decides whether the widget counts as active. It then fills each goal row with a
 * target text, which can be prefixed by the current measured value and paired with a valid or
 * invalid icon. While enabled, the widget listens to the manager's OnTrigger event and refreshes
 * on a RefreshUI command, and Update redraws the countdown at most every five seconds. Button
 * handlers toggle the detailed view, open the shop, claim rewards, or run coroutines that drive
 * the build menu and park camera across frames.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;

/// <summary>
/// Works in two modes, chosen by whether coasterBuildingView is assigned. Without it, the widget is
/// active and detailed for any current challenge. With it, the widget activates only for a matching
/// coaster in a live state, and the goal list can be toggled.
/// </summary>
public class ChallengeWidget : MonoBehaviour
{
	/// <summary>
	/// When set, supplies the coaster being edited and switches Refresh and OpenCloseDetail to the
	/// editor-mode behaviour.
	/// </summary>
	[SerializeField] private CoasterBuildingView coasterBuildingView;
	[SerializeField] private CoasterEditEINResultsView coasterEditEINResultsView;
	/// <summary>
	/// panel holds the challenge display and lockedPanel the locked notice; Refresh sets the first
	/// from isActive and the second only while the widget is inactive.
	/// </summary>
	[SerializeField] private GameObject panel;
	[SerializeField] private GameObject lockedPanel;
	[SerializeField] private Text title;
	[SerializeField] private Text description;
	[SerializeField] private Image icon;
	[SerializeField] private Text endsIn;
	[SerializeField] private Text remaining;
	[SerializeField] private GameObject newBadge;
	[SerializeField] private GameObject goals;

	/// <summary>
	/// Each goal below uses the same five references: a row root shown when the challenge sets that
	/// goal, a label for the localized goal name, a value text, and an invalid and a valid icon
	/// driven by SetGoalIcons. Refresh writes to these without null checks once goals is assigned,
	/// so every row must be wired in that case.
	/// </summary>
	[SerializeField] private GameObject typeGoal;
	[SerializeField] private Text typeLabel;
	[SerializeField] private Text typeValue;
	[SerializeField] private Image typeInvalid;
	[SerializeField] private Image typeValid;

	[SerializeField] private GameObject inversionCountGoal;
	[SerializeField] private Text inversionCountLabel;
	[SerializeField] private Text inversionCountValue;
	[SerializeField] private Image inversionCountInvalid;
	[SerializeField] private Image inversionCountValid;

	[SerializeField] private GameObject dropCountGoal;
	[SerializeField] private Text dropCountLabel;
	[SerializeField] private Text dropCountValue;
	[SerializeField] private Image dropCountInvalid;
	[SerializeField] private Image dropCountValid;

	[SerializeField] private GameObject airTimeCountGoal;
	[SerializeField] private Text airTimeCountLabel;
	[SerializeField] private Text airTimeCountValue;
	[SerializeField] private Image airTimeCountInvalid;
	[SerializeField] private Image airTimeCountValid;

	[SerializeField] private GameObject speedGoal;
	[SerializeField] private Text speedLabel;
	[SerializeField] private Text speedValue;
	[SerializeField] private Image speedInvalid;
	[SerializeField] private Image speedValid;

	[SerializeField] private GameObject averageSpeedGoal;
	[SerializeField] private Text averageSpeedLabel;
	[SerializeField] private Text averageSpeedValue;
	[SerializeField] private Image averageSpeedInvalid;
	[SerializeField] private Image averageSpeedValid;

	[SerializeField] private GameObject heightGoal;
	[SerializeField] private Text heightLabel;
	[SerializeField] private Text heightValue;
	[SerializeField] private Image heightInvalid;
	[SerializeField] private Image heightValid;

	[SerializeField] private GameObject averageHeightGoal;
	[SerializeField] private Text averageHeightLabel;
	[SerializeField] private Text averageHeightValue;
	[SerializeField] private Image averageHeightInvalid;
	[SerializeField] private Image averageHeightValid;

	[SerializeField] private GameObject bankGoal;
	[SerializeField] private Text bankLabel;
	[SerializeField] private Text bankValue;
	[SerializeField] private Image bankInvalid;
	[SerializeField] private Image bankValid;

	[SerializeField] private GameObject averageBankGoal;
	[SerializeField] private Text averageBankLabel;
	[SerializeField] private Text averageBankValue;
	[SerializeField] private Image averageBankInvalid;
	[SerializeField] private Image averageBankValid;

	[SerializeField] private GameObject lengthGoal;
	[SerializeField] private Text lengthLabel;
	[SerializeField] private Text lengthValue;
	[SerializeField] private Image lengthInvalid;
	[SerializeField] private Image lengthValid;

	[SerializeField] private GameObject durationGoal;
	[SerializeField] private Text durationLabel;
	[SerializeField] private Text durationValue;
	[SerializeField] private Image durationInvalid;
	[SerializeField] private Image durationValid;

	/// <summary>
	/// Rows labelled in Refresh with the Excitement, Intensity and Nausea keys respectively.
	/// </summary>
	[SerializeField] private GameObject eGoal;
	[SerializeField] private Text eLabel;
	[SerializeField] private Text eValue;
	[SerializeField] private Image eInvalid;
	[SerializeField] private Image eValid;

	[SerializeField] private GameObject iGoal;
	[SerializeField] private Text iLabel;
	[SerializeField] private Text iValue;
	[SerializeField] private Image iInvalid;
	[SerializeField] private Image iValid;

	[SerializeField] private GameObject nGoal;
	[SerializeField] private Text nLabel;
	[SerializeField] private Text nValue;
	[SerializeField] private Image nInvalid;
	[SerializeField] private Image nValid;

	[SerializeField] private GameObject insertCountGoal;
	[SerializeField] private Text insertCountLabel;
	[SerializeField] private Text insertCountValue;
	[SerializeField] private Image insertCountInvalid;
	[SerializeField] private Image insertCountValid;

	[SerializeField] private GameObject stationModifierGoal;
	[SerializeField] private Text stationModifierLabel;
	[SerializeField] private Text stationModifierValue;
	[SerializeField] private Image stationModifierInvalid;
	[SerializeField] private Image stationModifierValid;

	[SerializeField] private GameObject trainModifierGoal;
	[SerializeField] private Text trainModifierLabel;
	[SerializeField] private Text trainModifierValue;
	[SerializeField] private Image trainModifierInvalid;
	[SerializeField] private Image trainModifierValid;

	/// <summary>
	/// Parallel arrays indexed by required special-card slot; Refresh walks indices 0 to 2, so each
	/// array needs at least three entries when goals is assigned.
	/// </summary>
	[SerializeField] private GameObject[] requiredGoal;
	[SerializeField] private Text[] requiredLabel;
	[SerializeField] private Text[] requiredValue;
	[SerializeField] private Image[] requiredInvalid;
	[SerializeField] private Image[] requiredValid;

	/// <summary>
	/// Backgrounds shown only while the challenge is Resolved; whether each is assigned also
	/// decides if the header or reward texts get recoloured at the end of Refresh.
	/// </summary>
	[SerializeField] private GameObject completePanelBack;
	[SerializeField] private GameObject completeBack;
	[SerializeField] private Image xpIcon;
	[SerializeField] private Text xpText;
	[SerializeField] private Image packIcon;
	[SerializeField] private Text packText;
	[SerializeField] private Image coinIcon;
	[SerializeField] private Text coinText;
	[SerializeField] private Image ticketIcon;
	[SerializeField] private Text ticketText;
	[SerializeField] private Image detailBG;
	/// <summary>
	/// The outside footer and claim button belong to the collapsed view and the inside claim button
	/// to the detailed view; all of them require isVerified to show and are interactable only when
	/// Resolved.
	/// </summary>
	[SerializeField] private GameObject footerOutside;
	[SerializeField] private Button claimOutside;
	[SerializeField] private Button claimInside;
	/// <summary>
	/// Filled from the requires_level_x format with manager.GetLevelMin() on every Refresh, whether
	/// or not the widget is locked.
	/// </summary>
	[SerializeField] private Text lvlRequired;

	/// <summary>
	/// Fallback icon used when Resources.Load finds no sprite for the challenge's imageId; if it is
	/// also null the icon is hidden.
	/// </summary>
	public Sprite defaultSprite;

	/// <summary>
	/// Card-pack shop button configured on every Refresh, even while the widget is inactive.
	/// </summary>
	[SerializeField] private ShopButton shopCard;
	[SerializeField] private GameObject shopCardSticker;
	[SerializeField] private Text shopCardStickerLabel;
	[SerializeField] private Button seeCollection;
	[SerializeField] private Text incomplete;
	[SerializeField] private Button buildOne;
	[SerializeField] private Button seeCoaster;
	[SerializeField] private Button claimIt;
	[SerializeField] private GameObject rewardClaimed;
	[SerializeField] private Image rewardClaimedBack;

	/// <summary>
	/// When true, disabling the widget skips the ChallengeManager.SetInProgress call.
	/// </summary>
	public bool isPopup;

	/// <summary>
	/// Recomputed by each Refresh; Update only redraws the countdown while it is true.
	/// </summary>
	private bool isActive;
	/// <summary>
	/// True while the goal list is expanded. It is forced true in the mode without a building view
	/// and otherwise flipped by OpenCloseDetail. Refresh never resets it to false, so the toggle
	/// survives refreshes.
	/// </summary>
	private bool detailed;
	/// <summary>
	/// Marks that Start has run, so OnEnable only refreshes on later enables; on first activation
	/// Unity calls OnEnable before Start, and Start performs that first Refresh.
	/// </summary>
	private bool started;
	/// <summary>
	/// The countdown text's normal colour, saved before ColorSwapper takes over so it can be
	/// restored when the warning ends.
	/// </summary>
	private Color remainingColor;
	/// <summary>
	/// Time.time at which Update next redraws the countdown; zero forces a redraw on the next
	/// frame.
	/// </summary>
	private float nextTime;

	/// <summary>
	/// View ids passed to ViewManager for the main HUD and the park entity selection view.
	/// </summary>
	private const int MainHudViewId = 1092875299;
	private const int ParkEntitySelectionViewId = 313982909;

	/// <summary>
	/// Localization keys resolved through Localize; TITLE is the generic title used when a
	/// challenge's own locId has no translation.
	/// </summary>
	private static readonly string TITLE = "view__coaster_challenge__name";
	private static readonly string DH = "challenge_dh";
	private static readonly string HM = "challenge_hm";
	/// <summary>
	/// Header and reward text colours; Refresh swaps which group gets which depending on whether
	/// the challenge is Resolved.
	/// </summary>
	private static readonly Color LIGHT = new Color(0.93f, 0.95f, 0.95f, 1f);
	private static readonly Color DARK = new Color(0.05f, 0.3f, 0.39f, 1f);
	/// <summary>
	/// PLUS prefixes the XP reward, ONE is the target shown for modifier goals and the pack reward
	/// count, RANGE joins min and max, and SLASH is a grey separator in Unity rich-text markup
	/// placed between current and target.
	/// </summary>
	private static readonly string PLUS = "+";
	private static readonly string ONE = "1";
	private static readonly string RANGE = "-";
	private static readonly string SLASH = " <color=#808080ff>/</color>";
	private static readonly string requires_level_x = "view__coaster_challenge__come_back";
	/// <summary>
	/// Shop pack ids; the promotional one is picked when Shop.Instance.IsCoasterPackAllowed()
	/// returns true.
	/// </summary>
	private static readonly string CardPack_Coasters = "CardPack_Coasters";
	private static readonly string CardPack_Coasters_promo = "CardPack_Coasters_50Off";
	/// <summary>
	/// Filter value sent to the selection view in OpenBuildMenu.
	/// </summary>
	private static readonly string Coaster = "Coaster";
	/// <summary>
	/// Rich-text colour tags: blue marks the measured current value, grey the target.
	/// </summary>
	private static readonly string blue_color = "<color=#045B72ff>";
	private static readonly string gray_color = "<color=#808080ff>";
	private static readonly string end_color = "</color>";
	/// <summary>
	/// Label keys for the goal rows. Each ranged goal has a plain key, used when both bounds are
	/// set, and Min and Max keys, used when only one bound is set.
	/// </summary>
	private static readonly string CoasterType = "view__stats__name__coaster_result__coaster_type";
	private static readonly string InversionCount = "view__stats__name__coaster_result__inversion_count";
	private static readonly string MinInversionCount = "view__stats__name__coaster_result__min_inversion_count";
	private static readonly string MaxInversionCount = "view__stats__name__coaster_result__max_inversion_count";
	private static readonly string DropCount = "view__stats__name__coaster_result__drop_count";
	private static readonly string MinDropCount = "view__stats__name__coaster_result__min_drop_count";
	private static readonly string MaxDropCount = "view__stats__name__coaster_result__max_drop_count";
	private static readonly string AirTimeCount = "view__stats__name__coaster_result__air_time_count";
	private static readonly string MinAirTimeCount = "view__stats__name__coaster_result__min_air_time_count";
	private static readonly string MaxAirTimeCount = "view__stats__name__coaster_result__max_air_time_count";
	private static readonly string Speed = "view__stats__name__coaster_result__speed";
	private static readonly string MinSpeed = "view__stats__name__coaster_result__min_speed";
	private static readonly string MaxSpeed = "view__stats__name__coaster_result__max_speed";
	private static readonly string AverageSpeed = "view__stats__name__coaster_result__average_speed";
	private static readonly string MinAverageSpeed = "view__stats__name__coaster_result__min_average_speed";
	private static readonly string MaxAverageSpeed = "view__stats__name__coaster_result__max_average_speed";
	private static readonly string Height = "view__stats__name__coaster_result__height";
	private static readonly string MinHeight = "view__stats__name__coaster_result__min_height";
	private static readonly string MaxHeight = "view__stats__name__coaster_result__max_height";
	private static readonly string AverageHeight = "view__stats__name__coaster_result__average_height";
	private static readonly string MinAverageHeight = "view__stats__name__coaster_result__min_average_height";
	private static readonly string MaxAverageHeight = "view__stats__name__coaster_result__max_average_height";
	private static readonly string Banking = "view__stats__name__coaster_result__banking";
	private static readonly string MinBanking = "view__stats__name__coaster_result__min_banking";
	private static readonly string MaxBanking = "view__stats__name__coaster_result__max_banking";
	private static readonly string AverageBanking = "view__stats__name__coaster_result__average_banking";
	private static readonly string MinAverageBanking = "view__stats__name__coaster_result__min_average_banking";
	private static readonly string MaxAverageBanking = "view__stats__name__coaster_result__max_average_banking";
	private static readonly string Length = "view__stats__name__coaster_result__length";
	private static readonly string MinLength = "view__stats__name__coaster_result__min_length";
	private static readonly string MaxLength = "view__stats__name__coaster_result__max_length";
	private static readonly string Duration = "view__stats__name__coaster_result__duration";
	private static readonly string MinDuration = "view__stats__name__coaster_result__min_duration";
	private static readonly string MaxDuration = "view__stats__name__coaster_result__max_duration";
	private static readonly string Excitement = "view__stats__name__coaster_result__excitement";
	private static readonly string MinExcitement = "view__stats__name__coaster_result__min_excitement";
	private static readonly string MaxExcitement = "view__stats__name__coaster_result__max_excitement";
	private static readonly string Intensity = "view__stats__name__coaster_result__intensity";
	private static readonly string MinIntensity = "view__stats__name__coaster_result__min_intensity";
	private static readonly string MaxIntensity = "view__stats__name__coaster_result__max_intensity";
	private static readonly string Nausea = "view__stats__name__coaster_result__nausea";
	private static readonly string MinNausea = "view__stats__name__coaster_result__min_nausea";
	private static readonly string MaxNausea = "view__stats__name__coaster_result__max_nausea";
	private static readonly string InsertCount = "view__stats__name__coaster_result__insert_count";
	private static readonly string MinInsertCount = "view__stats__name__coaster_result__min_insert_count";
	private static readonly string MaxInsertCount = "view__stats__name__coaster_result__max_insert_count";
	private static readonly string StationModifier = "view__stats__name__coaster_result__station_modifier";
	private static readonly string TrainModifier = "view__stats__name__coaster_result__train_modifier";

	/// <summary>
	/// Opening the editor-mode widget clears the manager's verified flag, so goal icons, current
	/// values and claim buttons stay hidden until the coaster is verified again. Refresh runs
	/// before started is set, so OnEnable's refresh only applies to later enables.
	/// </summary>
	private void Start() {
		if (coasterBuildingView != null) {
			ChallengeManager.Instance.isVerified = false;
		}
		Refresh();
		started = true;
	}

	/// <summary>
	/// Event handler added in OnEnable and removed in OnDisable; ignores every command except
	/// RefreshUI.
	/// </summary>
	public void OnTrigger(object sender, ChallengeManager.CustomEventArgs args) {
		if (args.command == ChallengeManager.ChallengeViewCommand.RefreshUI) {
			Refresh();
		}
	}

	/// <summary>
	/// Single point for all key lookups against the localization singleton.
	/// </summary>
	private static string Localize(string key) {
		return Localization.Instance.GetLocalizedString(key);
	}

	/// <summary>
	/// Wraps any value in grey rich-text tags through string concatenation, so numbers use their
	/// default ToString; for example, 2.5f becomes the text 2.5 inside the grey tags.
	/// </summary>
	private static string Gray(object value) {
		return gray_color + value + end_color;
	}

	// Writes the goal label and the target value (single value, range, min or max)
	private static void SetRangeText(Text label, Text value, bool hasMin, bool hasMax, object min, object max, bool same, string rangeKey, string minKey, string maxKey) {
		// With both bounds the plain range key is used. Equal bounds show one number: min 3 and
		// max 3 give a grey 3, while min 2 and max 5 give a grey 2-5. With neither bound nothing
		// is written, so callers only call this when at least one bound is positive.
		if (hasMin && hasMax) {
			label.text = Localize(rangeKey);
			value.text = same ? Gray(max) : Gray(min + RANGE + max);
		} else if (hasMin) {
			label.text = Localize(minKey);
			value.text = Gray(min);
		} else if (hasMax) {
			label.text = Localize(maxKey);
			value.text = Gray(max);
		}
	}

	/// <summary>
	/// Formats the measured value for goals with separate min and max measurements, rounding each
	/// to the nearest whole number and following which bounds the challenge sets. Example:
	/// currentMin 12.4 and currentMax 30.6 give 12-31 with both bounds, 12 with only a minimum and
	/// 31 with only a maximum.
	/// </summary>
	private static string CurrentRange(bool hasMin, bool hasMax, float currentMin, float currentMax) {
		if (hasMin && hasMax) {
			return Mathf.RoundToInt(currentMin) + RANGE + Mathf.RoundToInt(currentMax);
		}
		if (hasMin) {
			return Mathf.RoundToInt(currentMin).ToString();
		}
		return Mathf.RoundToInt(currentMax).ToString();
	}

	/// <summary>
	/// Must run after SetRangeText or the Gray assignment because it prefixes the existing target
	/// text: a current 4 over a target 2-5 becomes a blue 4, a grey slash, then a grey 2-5.
	/// </summary>
	private static void PrependCurrent(Text value, object current) {
		value.text = blue_color + current + end_color + SLASH + value.text;
	}

	/// <summary>
	/// Re-enables both Image components, then uses GameObject activity to show exactly one icon
	/// when verified and neither when unverified.
	/// </summary>
	private static void SetGoalIcons(Image invalidIcon, Image validIcon, bool isValid, bool verified) {
		invalidIcon.enabled = true;
		validIcon.enabled = true;
		invalidIcon.gameObject.SetActive(!isValid && verified);
		validIcon.gameObject.SetActive(isValid && verified);
	}

	/// <summary>
	/// Null-tolerant colour setter, since the header and reward texts are optional references.
	/// </summary>
	private static void SetTextColor(Text text, Color color) {
		if (text != null) {
			text.color = color;
		}
	}

	/// <summary>
	/// Uses a days-and-hours format when at least one whole day remains and hours-and-minutes
	/// otherwise, clamping each number at zero. Example: 1 day 5 h 10 min passes 1 and 5 to the DH
	/// format, and 3 h 20 min passes 3 and 20 to HM. A negative delta truncates to zero days and
	/// falls into HM with both values clamped to 0. With no delta the countdown is hidden.
	/// </summary>
	private void RefreshRemaining() {
		TimeSpan? delta = ChallengeManager.Instance.GetDelta();
		if (delta.HasValue) {
			TimeSpan time = delta.Value;
			if ((int)time.TotalDays > 0) {
				remaining.text = string.Format(Localize(DH), Math.Max(0, (int)time.TotalDays), Math.Max(0, time.Hours));
			} else {
				remaining.text = string.Format(Localize(HM), Math.Max(0, (int)time.TotalHours), Math.Max(0, time.Minutes));
			}
			// The colour is saved only while the swapper is off, so the stored value is the text's
			// normal colour and not a swapped one. The swapper runs while fewer hours remain than
			// challengeParameters.redWarning, and switching it off restores the saved colour.
			ColorSwapper swapper = remaining.GetComponent<ColorSwapper>();
			if (swapper != null) {
				if (!swapper.enabled) {
					remainingColor = remaining.color;
				}
				swapper.enabled = time.TotalHours < ChallengeManager.challengeParameters.redWarning;
				if (!swapper.enabled) {
					remaining.color = remainingColor;
				}
			}
			remaining.gameObject.SetActive(true);
		} else {
			remaining.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Rebuilds the whole widget from ChallengeManager state. Visibility of the panel, lock, shop
	/// and action buttons is set first, in every case. After the early return, the code reads
	/// challenge fields freely, which is sound because isActive can only be true with a non-null
	/// challenge.
	/// </summary>
	private void Refresh() {
		ChallengeManager manager = ChallengeManager.Instance;
		ChallengeTable challenge = manager.GetCurrentChallenge();
		ChallengeManager.ChallengeState state = manager.CurrentChallengeState;

		// Prefers the coaster brick of the entity open in the building view and falls back to the
		// manager's coaster, so either source can satisfy the type check below.
		CoasterBrick coaster = null;
		if (coasterBuildingView != null && coasterBuildingView.entity != null && coasterBuildingView.entity.construction != null) {
			coaster = coasterBuildingView.entity.construction.GetBrick<CoasterBrick>();
		}
		if (coaster == null) {
			coaster = manager.GetCoaster();
		}

		CoasterTypeEnum coasterType = CoasterTypeEnum.None;
		isActive = false;
		// No challenge leaves isActive false. Without a building view, any challenge makes the
		// widget active and detailed. With one, && binds tighter than ||, so the type check passes
		// when the challenge has no type or the coaster's data reports that type. The state must
		// also be New, InProgress or Resolved, so a Claimed challenge never activates the
		// editor-mode widget.
		if (challenge != null) {
			coasterType = challenge.coasterType;
			if (coasterBuildingView == null) {
				isActive = true;
				detailed = true;
			} else {
				isActive = (coasterType == CoasterTypeEnum.None || coaster != null && coaster.baseCoasterData != null && coaster.baseCoasterData.GetCoasterType() == coasterType)
					&& (state == ChallengeManager.ChallengeState.New || state == ChallengeManager.ChallengeState.InProgress || state == ChallengeManager.ChallengeState.Resolved);
			}
		}

		if (panel != null) {
			panel.SetActive(isActive);
		}
		// Hidden up front and only shown again at the end of Refresh, which an inactive widget
		// never reaches.
		if (detailBG != null) {
			detailBG.gameObject.SetActive(false);
		}

		// The locked panel can only show while the widget is inactive.
		bool locked = !isActive && manager.IsLocked();
		if (lockedPanel != null) {
			lockedPanel.SetActive(locked);
		}
		if (lvlRequired != null) {
			lvlRequired.text = string.Format(Localize(requires_level_x), manager.GetLevelMin());
		}

		// Incomplete coaster data swaps the build button for the collection button and the
		// incomplete notice.
		BaseCoasterData coasterData = manager.GetCoasterData();
		bool incompleteCoaster = isActive && coasterData != null && coasterData.IsCoasterIncompleted();
		if (seeCollection != null) {
			seeCollection.gameObject.SetActive(incompleteCoaster);
		}
		if (incomplete != null) {
			incomplete.gameObject.SetActive(incompleteCoaster);
		}
		// Build is offered only when no coaster is available and the challenge is not yet claimed.
		if (buildOne != null) {
			buildOne.gameObject.SetActive(isActive && !incompleteCoaster && coaster == null && state != ChallengeManager.ChallengeState.Claimed);
		}
		// By precedence the last clause reads Resolved && !isVerified. Viewing the coaster is
		// offered for New or InProgress, or for a Resolved challenge not yet verified. Claim takes
		// over once a Resolved challenge is verified, so these two buttons never show together.
		if (seeCoaster != null) {
			seeCoaster.gameObject.SetActive(isActive && coaster != null
				&& (state == ChallengeManager.ChallengeState.New || state == ChallengeManager.ChallengeState.InProgress || state == ChallengeManager.ChallengeState.Resolved && !manager.isVerified));
		}
		if (claimIt != null) {
			claimIt.gameObject.SetActive(isActive && coaster != null && state == ChallengeManager.ChallengeState.Resolved && manager.isVerified);
		}

		// Since the editor mode never activates on Claimed, the claimed marker only appears in the
		// mode without a building view.
		bool claimed = isActive && state == ChallengeManager.ChallengeState.Claimed;
		if (rewardClaimed != null) {
			rewardClaimed.SetActive(claimed);
		}
		if (rewardClaimedBack != null) {
			rewardClaimedBack.gameObject.SetActive(claimed);
		}

		// Hidden when Shop has no pack with the chosen id; the sticker is always turned off here.
		if (shopCard != null) {
			ShopPack pack = Shop.GetShopPackOfId(Shop.Instance.IsCoasterPackAllowed() ? CardPack_Coasters_promo : CardPack_Coasters);
			if (pack != null) {
				shopCard.gameObject.SetActive(true);
				shopCard.shopPack = pack;
				shopCard.Refresh();
			} else {
				shopCard.gameObject.SetActive(false);
			}
			if (shopCardSticker != null) {
				shopCardSticker.SetActive(false);
			}
		}

		// Everything below reads challenge fields directly.
		if (!isActive) {
			return;
		}

		// Snapshot of the resolved state and the verification flag, used for every goal row,
		// colour and claim button below.
		bool resolved = state == ChallengeManager.ChallengeState.Resolved;
		bool verified = manager.isVerified;

		if (title != null) {
			// If the lookup returns the key itself, the title is treated as untranslated and the
			// generic title key is used instead; an empty locId hides the title.
			string locId = challenge.locId;
			if (!string.IsNullOrEmpty(locId)) {
				title.text = Localize(locId);
				if (title.text == locId) {
					title.text = Localize(TITLE);
				}
				title.gameObject.SetActive(true);
			} else {
				title.gameObject.SetActive(false);
			}
		}

		if (icon != null) {
			// Sprite loaded by path from a Resources folder using imageId.
			Sprite sprite = Resources.Load<Sprite>(challenge.imageId);
			if (sprite != null) {
				icon.sprite = sprite;
				icon.gameObject.SetActive(true);
			} else if (defaultSprite != null) {
				icon.sprite = defaultSprite;
				icon.gameObject.SetActive(true);
			} else {
				icon.gameObject.SetActive(false);
			}
		}

		if (remaining != null) {
			RefreshRemaining();
		}

		// The new badge tracks the New state only.
		if (newBadge != null) {
			newBadge.SetActive(state == ChallengeManager.ChallengeState.New);
		}

		if (goals != null) {
			// Rows are filled even while goals is hidden, so expanding later through
			// OpenCloseDetail needs no refresh.
			goals.SetActive(detailed);

			// Coaster type
			if (coasterType != CoasterTypeEnum.None) {
				// The type row shows no count. Its name is blue once verified and grey before, and
				// only IsCoasterTypeValid drives its icon.
				typeLabel.text = Localize(CoasterType);
				typeValue.text = (verified ? blue_color : gray_color) + EnumToStringConverter.GetStringValueForCoasterType(coasterType) + end_color;
				SetGoalIcons(typeInvalid, typeValid, manager.IsCoasterTypeValid, verified);
				typeGoal.SetActive(true);
			} else {
				typeGoal.SetActive(false);
			}

			// Inversions
			int minInversions = challenge.minInversionCount;
			// Each ranged goal follows the same pattern: a bound of 0 or less means that side is
			// unset, and the row hides when both sides are unset. The target text is written
			// first, the current value is prefixed only after verification, and the icon uses the
			// min and max validity flags together. Example: min 2 and max 0 show the min label
			// with a grey 2; with 3 measured and verified it becomes a blue 3, a grey slash and a
			// grey 2.
			int maxInversions = challenge.maxInversionCount;
			if (minInversions > 0 || maxInversions > 0) {
				SetRangeText(inversionCountLabel, inversionCountValue, minInversions > 0, maxInversions > 0, minInversions, maxInversions, minInversions == maxInversions, InversionCount, MinInversionCount, MaxInversionCount);
				if (verified) {
					PrependCurrent(inversionCountValue, manager.currentInversionCount);
				}
				SetGoalIcons(inversionCountInvalid, inversionCountValid, manager.IsMinInversionCountValid && manager.IsMaxInversionCountValid, verified);
				inversionCountGoal.SetActive(true);
			} else {
				inversionCountGoal.SetActive(false);
			}

			// Drops
			int minDrops = challenge.minDropCount;
			int maxDrops = challenge.maxDropCount;
			if (minDrops > 0 || maxDrops > 0) {
				SetRangeText(dropCountLabel, dropCountValue, minDrops > 0, maxDrops > 0, minDrops, maxDrops, minDrops == maxDrops, DropCount, MinDropCount, MaxDropCount);
				if (verified) {
					PrependCurrent(dropCountValue, manager.currentDropCount);
				}
				SetGoalIcons(dropCountInvalid, dropCountValid, manager.IsMinDropCountValid && manager.IsMaxDropCountValid, verified);
				dropCountGoal.SetActive(true);
			} else {
				dropCountGoal.SetActive(false);
			}

			// Air time
			float minAirTime = challenge.minAirTimeCount;
			// Air time bounds are floats, so the target prints in float format, while the measured
			// count is rounded before display.
			float maxAirTime = challenge.maxAirTimeCount;
			if (minAirTime > 0f || maxAirTime > 0f) {
				SetRangeText(airTimeCountLabel, airTimeCountValue, minAirTime > 0f, maxAirTime > 0f, minAirTime, maxAirTime, minAirTime == maxAirTime, AirTimeCount, MinAirTimeCount, MaxAirTimeCount);
				if (verified) {
					PrependCurrent(airTimeCountValue, Mathf.RoundToInt(manager.currentAirTimeCount));
				}
				SetGoalIcons(airTimeCountInvalid, airTimeCountValid, manager.IsMinAirTimeCountValid && manager.IsMaxAirTimeCountValid, verified);
				airTimeCountGoal.SetActive(true);
			} else {
				airTimeCountGoal.SetActive(false);
			}

			// Speed
			float minSpeed = challenge.minSpeed;
			// Speed shows the measured min and max through CurrentRange rather than a single
			// current value; height and banking below do the same.
			float maxSpeed = challenge.maxSpeed;
			if (minSpeed > 0f || maxSpeed > 0f) {
				SetRangeText(speedLabel, speedValue, minSpeed > 0f, maxSpeed > 0f, minSpeed, maxSpeed, minSpeed == maxSpeed, Speed, MinSpeed, MaxSpeed);
				if (verified) {
					PrependCurrent(speedValue, CurrentRange(minSpeed > 0f, maxSpeed > 0f, manager.currentMinSpeed, manager.currentMaxSpeed));
				}
				SetGoalIcons(speedInvalid, speedValid, manager.IsMinSpeedValid && manager.IsMaxSpeedValid, verified);
				speedGoal.SetActive(true);
			} else {
				speedGoal.SetActive(false);
			}

			// Average speed
			float minAverageSpeed = challenge.minAverageSpeed;
			// Average goals show a single rounded measurement.
			float maxAverageSpeed = challenge.maxAverageSpeed;
			if (minAverageSpeed > 0f || maxAverageSpeed > 0f) {
				SetRangeText(averageSpeedLabel, averageSpeedValue, minAverageSpeed > 0f, maxAverageSpeed > 0f, minAverageSpeed, maxAverageSpeed, minAverageSpeed == maxAverageSpeed, AverageSpeed, MinAverageSpeed, MaxAverageSpeed);
				if (verified) {
					PrependCurrent(averageSpeedValue, Mathf.RoundToInt(manager.currentAverageSpeed));
				}
				SetGoalIcons(averageSpeedInvalid, averageSpeedValid, manager.IsMinAverageSpeedValid && manager.IsMaxAverageSpeedValid, verified);
				averageSpeedGoal.SetActive(true);
			} else {
				averageSpeedGoal.SetActive(false);
			}

			// Height
			float minHeight = challenge.minHeight;
			float maxHeight = challenge.maxHeight;
			if (minHeight > 0f || maxHeight > 0f) {
				SetRangeText(heightLabel, heightValue, minHeight > 0f, maxHeight > 0f, minHeight, maxHeight, minHeight == maxHeight, Height, MinHeight, MaxHeight);
				if (verified) {
					PrependCurrent(heightValue, CurrentRange(minHeight > 0f, maxHeight > 0f, manager.currentMinHeight, manager.currentMaxHeight));
				}
				SetGoalIcons(heightInvalid, heightValid, manager.IsMinHeightValid && manager.IsMaxHeightValid, verified);
				heightGoal.SetActive(true);
			} else {
				heightGoal.SetActive(false);
			}

			// Average height
			float minAverageHeight = challenge.minAverageHeight;
			float maxAverageHeight = challenge.maxAverageHeight;
			if (minAverageHeight > 0f || maxAverageHeight > 0f) {
				SetRangeText(averageHeightLabel, averageHeightValue, minAverageHeight > 0f, maxAverageHeight > 0f, minAverageHeight, maxAverageHeight, minAverageHeight == maxAverageHeight, AverageHeight, MinAverageHeight, MaxAverageHeight);
				if (verified) {
					PrependCurrent(averageHeightValue, Mathf.RoundToInt(manager.currentAverageHeight));
				}
				SetGoalIcons(averageHeightInvalid, averageHeightValid, manager.IsMinAverageHeightValid && manager.IsMaxAverageHeightValid, verified);
				averageHeightGoal.SetActive(true);
			} else {
				averageHeightGoal.SetActive(false);
			}

			// Banking
			float minBank = challenge.minBank;
			float maxBank = challenge.maxBank;
			if (minBank > 0f || maxBank > 0f) {
				SetRangeText(bankLabel, bankValue, minBank > 0f, maxBank > 0f, minBank, maxBank, minBank == maxBank, Banking, MinBanking, MaxBanking);
				if (verified) {
					PrependCurrent(bankValue, CurrentRange(minBank > 0f, maxBank > 0f, manager.currentMinBank, manager.currentMaxBank));
				}
				SetGoalIcons(bankInvalid, bankValid, manager.IsMinBankValid && manager.IsMaxBankValid, verified);
				bankGoal.SetActive(true);
			} else {
				bankGoal.SetActive(false);
			}

			// Average banking
			float minAverageBank = challenge.minAverageBank;
			float maxAverageBank = challenge.maxAverageBank;
			if (minAverageBank > 0f || maxAverageBank > 0f) {
				SetRangeText(averageBankLabel, averageBankValue, minAverageBank > 0f, maxAverageBank > 0f, minAverageBank, maxAverageBank, minAverageBank == maxAverageBank, AverageBanking, MinAverageBanking, MaxAverageBanking);
				if (verified) {
					PrependCurrent(averageBankValue, Mathf.RoundToInt(manager.currentAverageBank));
				}
				SetGoalIcons(averageBankInvalid, averageBankValid, manager.IsMinAverageBankValid && manager.IsMaxAverageBankValid, verified);
				averageBankGoal.SetActive(true);
			} else {
				averageBankGoal.SetActive(false);
			}

			// Length
			float minLength = challenge.minLength;
			float maxLength = challenge.maxLength;
			if (minLength > 0f || maxLength > 0f) {
				SetRangeText(lengthLabel, lengthValue, minLength > 0f, maxLength > 0f, minLength, maxLength, minLength == maxLength, Length, MinLength, MaxLength);
				if (verified) {
					PrependCurrent(lengthValue, Mathf.RoundToInt(manager.currentLength));
				}
				SetGoalIcons(lengthInvalid, lengthValid, manager.IsMinLengthValid && manager.IsMaxLengthValid, verified);
				lengthGoal.SetActive(true);
			} else {
				lengthGoal.SetActive(false);
			}

			// Duration
			float minDuration = challenge.minDuration;
			float maxDuration = challenge.maxDuration;
			if (minDuration > 0f || maxDuration > 0f) {
				SetRangeText(durationLabel, durationValue, minDuration > 0f, maxDuration > 0f, minDuration, maxDuration, minDuration == maxDuration, Duration, MinDuration, MaxDuration);
				if (verified) {
					PrependCurrent(durationValue, Mathf.RoundToInt(manager.currentDuration));
				}
				SetGoalIcons(durationInvalid, durationValid, manager.IsMinDurationValid && manager.IsMaxDurationValid, verified);
				durationGoal.SetActive(true);
			} else {
				durationGoal.SetActive(false);
			}

			// Excitement
			int minE = challenge.minE;
			// Excitement bounds and the measured value are ints and print without rounding;
			// intensity, nausea and inserts below match.
			int maxE = challenge.maxE;
			if (minE > 0 || maxE > 0) {
				SetRangeText(eLabel, eValue, minE > 0, maxE > 0, minE, maxE, minE == maxE, Excitement, MinExcitement, MaxExcitement);
				if (verified) {
					PrependCurrent(eValue, manager.currentE);
				}
				SetGoalIcons(eInvalid, eValid, manager.IsMinEValid && manager.IsMaxEValid, verified);
				eGoal.SetActive(true);
			} else {
				eGoal.SetActive(false);
			}

			// Intensity
			int minI = challenge.minI;
			int maxI = challenge.maxI;
			if (minI > 0 || maxI > 0) {
				SetRangeText(iLabel, iValue, minI > 0, maxI > 0, minI, maxI, minI == maxI, Intensity, MinIntensity, MaxIntensity);
				if (verified) {
					PrependCurrent(iValue, manager.currentI);
				}
				SetGoalIcons(iInvalid, iValid, manager.IsMinIValid && manager.IsMaxIValid, verified);
				iGoal.SetActive(true);
			} else {
				iGoal.SetActive(false);
			}

			// Nausea
			int minN = challenge.minN;
			int maxN = challenge.maxN;
			if (minN > 0 || maxN > 0) {
				SetRangeText(nLabel, nValue, minN > 0, maxN > 0, minN, maxN, minN == maxN, Nausea, MinNausea, MaxNausea);
				if (verified) {
					PrependCurrent(nValue, manager.currentN);
				}
				SetGoalIcons(nInvalid, nValid, manager.IsMinNValid && manager.IsMaxNValid, verified);
				nGoal.SetActive(true);
			} else {
				nGoal.SetActive(false);
			}

			// Inserts
			int minInserts = challenge.minInsertCount;
			int maxInserts = challenge.maxInsertCount;
			if (minInserts > 0 || maxInserts > 0) {
				SetRangeText(insertCountLabel, insertCountValue, minInserts > 0, maxInserts > 0, minInserts, maxInserts, minInserts == maxInserts, InsertCount, MinInsertCount, MaxInsertCount);
				if (verified) {
					PrependCurrent(insertCountValue, manager.currentInsertCount);
				}
				SetGoalIcons(insertCountInvalid, insertCountValid, manager.IsMinInsertCountValid && manager.IsMaxInsertCountValid, verified);
				insertCountGoal.SetActive(true);
			} else {
				insertCountGoal.SetActive(false);
			}

			// Station modifier
			if (challenge.stationModifier) {
				// A modifier goal is a yes/no requirement shown as a target of 1, with the current
				// value printed as 1 or 0 once verified; the train modifier below works the same
				// way.
				stationModifierLabel.text = Localize(StationModifier);
				stationModifierValue.text = Gray(ONE);
				if (verified) {
					PrependCurrent(stationModifierValue, manager.currentStationModifier ? 1 : 0);
				}
				SetGoalIcons(stationModifierInvalid, stationModifierValid, manager.IsStationModifierValid, verified);
				stationModifierGoal.SetActive(true);
			} else {
				stationModifierGoal.SetActive(false);
			}

			// Train modifier
			if (challenge.trainModifier) {
				trainModifierLabel.text = Localize(TrainModifier);
				trainModifierValue.text = Gray(ONE);
				if (verified) {
					PrependCurrent(trainModifierValue, manager.currentTrainModifier ? 1 : 0);
				}
				SetGoalIcons(trainModifierInvalid, trainModifierValid, manager.IsTrainModifierValid, verified);
				trainModifierGoal.SetActive(true);
			} else {
				trainModifierGoal.SetActive(false);
			}

			// Required special cards
			for (int index = 0; index < 3; index++) {
				// Three fixed special-card slots, each shown only with a non-empty card id and a
				// positive amount. The label is the localized name of that card from
				// CardDatabase.AllCardDictionary, and the icon needs both the id and the amount
				// flag for that slot.
				string specialId = challenge.requiredSpecialId[index];
				int amount = challenge.requiredSpecialAmount[index];
				if (!string.IsNullOrEmpty(specialId) && amount > 0) {
					requiredLabel[index].text = Localize(CardDatabase.AllCardDictionary[specialId].locNameId);
					requiredValue[index].text = Gray(amount);
					if (verified) {
						PrependCurrent(requiredValue[index], manager.currentRequiredSpecialAmount[index]);
					}
					SetGoalIcons(requiredInvalid[index], requiredValid[index], manager.IsRequiredSpecialIdValid[index] && manager.IsRequiredSpecialAmountValid[index], verified);
					requiredGoal[index].SetActive(true);
				} else {
					requiredGoal[index].SetActive(false);
				}
			}
		}

		// Rewards
		if (xpText != null) {
			// Each reward writes its text only when present and toggles the text and its icon
			// together, so each icon must be assigned whenever its text is. XP shows as +N, a card
			// pack always as 1, and coins and tickets as plain numbers.
			int xp = challenge.rewardXp;
			bool hasXp = xp > 0;
			if (hasXp) {
				xpText.text = PLUS + xp;
			}
			xpText.gameObject.SetActive(hasXp);
			xpIcon.gameObject.SetActive(hasXp);
		}

		if (packText != null) {
			bool hasPack = !string.IsNullOrEmpty(challenge.cardPack);
			if (hasPack) {
				packText.text = ONE;
			}
			packText.gameObject.SetActive(hasPack);
			packIcon.gameObject.SetActive(hasPack);
		}

		if (coinText != null) {
			int coins = challenge.coins;
			bool hasCoins = coins > 0;
			if (hasCoins) {
				coinText.text = coins.ToString();
			}
			coinText.gameObject.SetActive(hasCoins);
			coinIcon.gameObject.SetActive(hasCoins);
		}

		if (ticketText != null) {
			int tickets = challenge.tickets;
			bool hasTickets = tickets > 0;
			if (hasTickets) {
				ticketText.text = tickets.ToString();
			}
			ticketText.gameObject.SetActive(hasTickets);
			ticketIcon.gameObject.SetActive(hasTickets);
		}

		// Colours depend on whether the challenge is resolved
		if (completePanelBack != null) {
			// Resolved flips both colour schemes: header texts turn LIGHT over the completion
			// background and reward texts turn DARK, and the reverse applies before resolution.
			completePanelBack.SetActive(resolved);
			Color headerColor = resolved ? LIGHT : DARK;
			SetTextColor(title, headerColor);
			SetTextColor(description, headerColor);
			SetTextColor(endsIn, headerColor);
			SetTextColor(remaining, headerColor);
		}
		if (completeBack != null) {
			completeBack.SetActive(resolved);
			Color rewardColor = resolved ? DARK : LIGHT;
			SetTextColor(xpText, rewardColor);
			SetTextColor(packText, rewardColor);
			SetTextColor(coinText, rewardColor);
			SetTextColor(ticketText, rewardColor);
		}

		// Collapsed view uses the outside footer and claim button, detailed view the inside claim
		// button; claim buttons need verification to appear and Resolved to be pressed.
		if (footerOutside != null) {
			footerOutside.SetActive(verified && !detailed);
		}
		if (claimOutside != null) {
			claimOutside.gameObject.SetActive(verified && !detailed);
			claimOutside.interactable = resolved;
		}
		if (claimInside != null) {
			claimInside.gameObject.SetActive(verified && detailed);
			claimInside.interactable = resolved;
		}
		// Shown whenever goals or the outside footer is visible; this reads both through
		// activeSelf, so goals and footerOutside must be assigned whenever detailBG is.
		if (detailBG != null) {
			detailBG.gameObject.SetActive(goals.activeSelf || footerOutside.activeSelf);
		}
	}

	/// <summary>
	/// Plays the open or close sound for the state after the toggle. In the mode without a building
	/// view, OpenCloseDetail returns at once, so detailed stays true and the open sound plays.
	/// </summary>
	public void UI_OpenCloseDetail() {
		OpenCloseDetail();
		if (detailed) {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
		} else {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
		}
	}

	/// <summary>
	/// Opens the shop on the card pack category.
	/// </summary>
	public void UI_OpenShop() {
		Shop.Instance.OpenShopUi(ShopCategoryEnum.CardsPack);
	}

	/// <summary>
	/// Toggles the goal list in editor mode only, then reapplies the same footer, claim and
	/// background visibility rules as the end of Refresh without a full refresh.
	/// </summary>
	private void OpenCloseDetail() {
		if (coasterBuildingView == null) {
			return;
		}

		bool verified = ChallengeManager.Instance.isVerified;
		detailed = !detailed;
		if (goals != null) {
			goals.SetActive(detailed);
		}
		if (footerOutside != null) {
			footerOutside.SetActive(verified && !detailed);
		}
		if (claimOutside != null) {
			claimOutside.gameObject.SetActive(verified && !detailed);
		}
		if (claimInside != null) {
			claimInside.gameObject.SetActive(verified && detailed);
		}
		if (detailBG != null) {
			detailBG.gameObject.SetActive(goals.activeSelf || footerOutside.activeSelf);
		}
		// When the EIN results view is open and the coaster verified, its more-info panel is
		// closed and its results are shown only while the goal list is collapsed.
		if (coasterEditEINResultsView != null && coasterEditEINResultsView.gameObject.activeSelf && ChallengeManager.Instance.isVerified) {
			coasterEditEINResultsView.UI_CloseEINResultsMoreInfoButton();
		}
		if (coasterEditEINResultsView != null && coasterEditEINResultsView.gameObject.activeSelf && ChallengeManager.Instance.isVerified) {
			coasterEditEINResultsView.ShowEINResults(!detailed);
		}
	}

	/// <summary>
	/// Delegates the claim to ChallengeManager; this handler does not call Refresh itself.
	/// </summary>
	public void UI_ClaimRewards() {
		ChallengeManager.Instance.ClaimRewards();
	}

	/// <summary>
	/// The collection and build buttons both start the same build menu flow.
	/// </summary>
	public void UI_SeeCollection() {
		CoroutineRunner.RunCoroutine(OpenBuildMenu());
	}

	public void UI_BuildOne() {
		CoroutineRunner.RunCoroutine(OpenBuildMenu());
	}

	/// <summary>
	/// Closes the mission bubble and presses the HUD build button. It then waits one frame so the
	/// selection view can appear, and sets that view's filter to Coaster and its sub-filter to the
	/// challenge coaster's filter. Nothing happens without coaster data.
	/// </summary>
	private IEnumerator OpenBuildMenu() {
		BaseCoasterData coasterData = ChallengeManager.Instance.GetCoasterData();
		if (coasterData != null) {
			MissionBubble.CloseMissionBubble();
			MainHUDView hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(MainHudViewId);
			if (hud != null) {
				hud.UI_BuildButton();
			}
			yield return null;

			ParkEntitySelectionView selectionView = FindObjectOfType<ParkEntitySelectionView>();
			if (selectionView != null) {
				ViewManager.Instance.UpdateView(ParkEntitySelectionViewId, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, Coaster });
				ViewManager.Instance.UpdateView(ParkEntitySelectionViewId, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubFilter, coasterData.filter });
			}
		}
		yield return null;
	}

	public void UI_SeeCoaster() {
		CoroutineRunner.RunCoroutine(SeeCoaster());
	}

	/// <summary>
	/// Selects the challenge coaster's park entity and waits a frame. It then replaces all views
	/// with the HUD in its level-and-money mode, enters the coaster builder, and waits another
	/// frame. Last, it centres the park camera on the entity's x and z position with a fixed zoom
	/// and rotation. Camera.main must carry a ParkCamera component.
	/// </summary>
	private IEnumerator SeeCoaster() {
		CoasterBrick coaster = ChallengeManager.Instance.GetCoaster();
		if (coaster != null) {
			MissionBubble.CloseMissionBubble();
			EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkEntitySelected, coaster.entity);
			yield return null;

			ViewManager.Instance.RemoveAllViews(false);
			ViewManager.Instance.AddView(MainHudViewId, MainHUDView.UpdateViewCommand.ChangeToOnlyLevelAndMoneyView);
			EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.CoasterBuilderEnter, null);
			yield return null;

			ParkEntity entity = coaster.entity;
			if (entity != null) {
				ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
				Vector3 position = entity.gameObject.transform.position;
				parkCamera.SetDestPos(new Vector2(position.x, position.z));
				parkCamera.SetZoomDist(13f);
				parkCamera.SetRotationPos(0f);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Subscribes on every enable, paired with the unsubscribe in OnDisable so handlers do not pile
	/// up across enable cycles. After the first Start, it also refreshes the widget, asks the
	/// manager to refresh its challenge, and resets nextTime so Update redraws the countdown on the
	/// next frame.
	/// </summary>
	private void OnEnable() {
		ChallengeManager.Instance.OnTrigger += OnTrigger;
		if (started) {
			Refresh();
			ChallengeManager.Instance.RefreshChallenge();
			nextTime = 0f;
		}
	}

	/// <summary>
	/// Limits countdown redraws to once every five seconds of Time.time while the widget is active.
	/// </summary>
	private void Update() {
		if (isActive && Time.time >= nextTime) {
			if (remaining != null) {
				RefreshRemaining();
			}
			nextTime = Time.time + 5f;
		}
	}

	/// <summary>
	/// Unsubscribes from the manager event; non-popup widgets also call SetInProgress on the
	/// manager when disabled.
	/// </summary>
	private void OnDisable() {
		ChallengeManager.Instance.OnTrigger -= OnTrigger;
		if (!isPopup) {
			ChallengeManager.Instance.SetInProgress();
		}
	}
}
