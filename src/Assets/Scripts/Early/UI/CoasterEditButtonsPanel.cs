/*
 * Drives which coaster-builder edit buttons are visible and usable for the current selection: a
 * station, or a first, normal, last or special node. Each ChangeTo... view shows and hides a fixed
 * set of buttons. The add-special button is greyed out through its ShowTextOnButtonClick helper,
 * which also carries the message explaining why insertion is refused. The hard-limit flag set by
 * UpdateSpecialInsertVisualState is shared with the node views, which leave the add-special state
 * alone while the track is over that limit, so the hard-cap message survives selection changes.
 * OnEnable must run before the views, since it caches the helpers they consult.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoasterEditButtonsPanel : MonoBehaviour 
{
	/// <summary>
	/// Tint applied to the add-special button image when the button has no helper and the track is
	/// over the hard limit.
	/// </summary>
	private readonly Color BUTTON_GREY_OUT = Color.grey;
	private readonly Color BUTTON_NORMAL_COLOR = Color.white;

	[SerializeField] private Button runTestButton;
	[SerializeField] private Button exitModeButton;
	[SerializeField] private Button removeLastNodeButton;
	[SerializeField] private Button removeCurrentNodeButton;
	[SerializeField] private Button addSpecialButton;
	[SerializeField] private Button removeSpecialButton;
	[SerializeField] private Button smallEffectSizeButton;
	[SerializeField] private Button wideEffectSizeButton;
	[SerializeField] private Button unselectNodeButton;
	[SerializeField] private Button mirrorSpecialPieceButton;
	[SerializeField] private Button trainModifierButton;
	[SerializeField] private Button stationModiferButton;

	/// <summary>
	/// Localization keys handed to the add-special helper as its message, one for each reason
	/// insertion is refused.
	/// </summary>
	string lastNodeInsertMessage = "view__coaster_builder__error__cant_insert_last";
	string firstNodeInsertMessage = "view__coaster_builder__error__cant_insert_first";
	string hardCapInsertMessage = "view__coaster_builder__error__insert_hard_cap";
	ShowTextOnButtonClick removeLastNodeButtonSwitcher;
	ShowTextOnButtonClick removeCurrentNodeButtonSwitcher;
	ShowTextOnButtonClick addSpecialButtonSwitcher;
	/// <summary>
	/// Last value passed to UpdateSpecialInsertVisualState; while it is true the node views skip
	/// resetting the add-special helper.
	/// </summary>
	bool trackLengthIsOverHardLimit;

	/// <summary>
	/// GetComponent yields null when a button lacks the helper; the methods below then fall back to
	/// setting Button.interactable directly.
	/// </summary>
	public void OnEnable()
	{
		removeLastNodeButtonSwitcher = removeLastNodeButton.GetComponent<ShowTextOnButtonClick>();
		removeCurrentNodeButtonSwitcher = removeCurrentNodeButton.GetComponent<ShowTextOnButtonClick>();
		addSpecialButtonSwitcher = addSpecialButton.GetComponent<ShowTextOnButtonClick>();
	}

	/// <summary>
	/// Station selection shows the remove-last-node and modifier buttons and hides every
	/// node-editing button; the test and exit buttons and all interactable flags are left as they
	/// are.
	/// </summary>
	public void ChangeToStationSelectedMode()
	{
		removeLastNodeButton.gameObject.SetActive(true);
		stationModiferButton.gameObject.SetActive(true);
		trainModifierButton.gameObject.SetActive(true);
		smallEffectSizeButton.gameObject.SetActive(false);
		wideEffectSizeButton.gameObject.SetActive(false);
		unselectNodeButton.gameObject.SetActive(false);
		mirrorSpecialPieceButton.gameObject.SetActive(false);
		removeCurrentNodeButton.gameObject.SetActive(false);
		addSpecialButton.gameObject.SetActive(false);
		removeSpecialButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Inserting before the first node is refused: the helper gets the first-node message and its
	/// effect is switched off, unless the track is over the hard limit and the hard-cap message is
	/// already in place.
	/// </summary>
	public void ChangeToSelectedFirstNodeView(CoasterSuperNode.InfluenceType influenceType)
	{
		smallEffectSizeButton.interactable = true;
		if (addSpecialButtonSwitcher != null)
		{
			if (!trackLengthIsOverHardLimit)
			{
				addSpecialButtonSwitcher.Message = firstNodeInsertMessage;
				addSpecialButtonSwitcher.SwitchButtonEffect(false);
			}
		}
		else
			addSpecialButton.interactable = false;
		unselectNodeButton.gameObject.SetActive(true);
		removeCurrentNodeButton.gameObject.SetActive(true);
		addSpecialButton.gameObject.SetActive(true);
		ShowEffectSizeButton(influenceType);
		// Both validation buttons are hidden while a node is selected; only
		// UpdateValidationButtonsVisibility shows one of them again.
		runTestButton.gameObject.SetActive(false);
		exitModeButton.gameObject.SetActive(false);
		removeLastNodeButton.gameObject.SetActive(false);
		stationModiferButton.gameObject.SetActive(false);
		trainModifierButton.gameObject.SetActive(false);

		mirrorSpecialPieceButton.gameObject.SetActive(false);
		removeSpecialButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Normal nodes allow insertion, so the helper effect is switched on, but again only while the
	/// track is under the hard limit.
	/// </summary>
	public void ChangeToSelectedNormalNodeView(CoasterSuperNode.InfluenceType influenceType)
	{
		smallEffectSizeButton.interactable = true;
		if (addSpecialButtonSwitcher != null)
		{
			if (!trackLengthIsOverHardLimit)
				addSpecialButtonSwitcher.SwitchButtonEffect(true);
		}
		else
			addSpecialButton.interactable = true;

		unselectNodeButton.gameObject.SetActive(true);
		removeCurrentNodeButton.gameObject.SetActive(true);
		addSpecialButton.gameObject.SetActive(true);
		ShowEffectSizeButton(influenceType);
		runTestButton.gameObject.SetActive(false);
		exitModeButton.gameObject.SetActive(false);
		removeLastNodeButton.gameObject.SetActive(false);
		stationModiferButton.gameObject.SetActive(false);
		trainModifierButton.gameObject.SetActive(false);

		mirrorSpecialPieceButton.gameObject.SetActive(false);
		removeSpecialButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Same as the first-node view, but with the last-node message.
	/// </summary>
	public void ChangeToSelectedLastNodeView(CoasterSuperNode.InfluenceType influenceType)
	{
		smallEffectSizeButton.interactable = true;
		if (addSpecialButtonSwitcher != null)
		{
			if (!trackLengthIsOverHardLimit)
			{
				addSpecialButtonSwitcher.Message = lastNodeInsertMessage;
				addSpecialButtonSwitcher.SwitchButtonEffect(false);
			}
		}
		else
			addSpecialButton.interactable = false;

		unselectNodeButton.gameObject.SetActive(true);
		removeCurrentNodeButton.gameObject.SetActive(true);
		addSpecialButton.gameObject.SetActive(true);
		ShowEffectSizeButton(influenceType);
		runTestButton.gameObject.SetActive(false);
		exitModeButton.gameObject.SetActive(false);
		removeLastNodeButton.gameObject.SetActive(false);
		stationModiferButton.gameObject.SetActive(false);
		trainModifierButton.gameObject.SetActive(false);

		mirrorSpecialPieceButton.gameObject.SetActive(false);
		removeSpecialButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Special pieces show no effect-size button and no add-special button, so both size buttons
	/// and add-special are hidden and the mirror button is shown instead.
	/// </summary>
	public void ChangeToSelectedSpecialNodeView()
	{
		smallEffectSizeButton.interactable = false;

		unselectNodeButton.gameObject.SetActive(true);
		removeCurrentNodeButton.gameObject.SetActive(true);
		DisableEffectSizeButtons();
		mirrorSpecialPieceButton.gameObject.SetActive(true);
		runTestButton.gameObject.SetActive(false);
		exitModeButton.gameObject.SetActive(false);
		removeLastNodeButton.gameObject.SetActive(false);
		stationModiferButton.gameObject.SetActive(false);
		trainModifierButton.gameObject.SetActive(false);

		addSpecialButton.gameObject.SetActive(false);
		removeSpecialButton.gameObject.SetActive(false);
	}

	public void UpdateValidationButtonsVisibility(bool trackIsClosed, bool trackLengthIsUnderLimit)
	{
		// Exactly one of the two buttons is visible: test only when the track is closed and under
		// the limit, so a closed but too-long track shows exit.
		bool showTestButton = trackIsClosed && trackLengthIsUnderLimit;
		runTestButton.gameObject.SetActive(showTestButton);
		exitModeButton.gameObject.SetActive(!showTestButton);
	}

	public void ShowEffectSizeButton(CoasterSuperNode.InfluenceType influenceType)
	{
		// InfluenceType.None shows the small-effect button; any other influence type shows the
		// wide one, so exactly one of the pair is visible after this call.
		bool showSmallEffect = (influenceType == CoasterSuperNode.InfluenceType.None);
		smallEffectSizeButton.gameObject.SetActive(showSmallEffect);
		wideEffectSizeButton.gameObject.SetActive(!showSmallEffect);
	}

	public void DisableEffectSizeButtons()
	{
		smallEffectSizeButton.gameObject.SetActive(false);
		wideEffectSizeButton.gameObject.SetActive(false);
	}

	public void ShowButtonsPanel()
	{
		gameObject.SetActive (true);
	}

	public void HideButtonsPanel()
	{
		gameObject.SetActive (false);
	}

	/// <summary>
	/// With a helper, only the change from under to over the limit acts, swapping in the hard-cap
	/// message and disabling the effect; a repeated true call does nothing. Without a helper, the
	/// image is tinted grey or white on every call.
	/// </summary>
	public void UpdateSpecialInsertVisualState(bool trackLengthIsOverHardLimit)
	{
		if (addSpecialButtonSwitcher != null)
		{
			if (trackLengthIsOverHardLimit && !this.trackLengthIsOverHardLimit)
			{
				if (addSpecialButtonSwitcher != null)
				{
					addSpecialButtonSwitcher.Message = hardCapInsertMessage;
					addSpecialButtonSwitcher.SwitchButtonEffect(false);
				}
			}
		}
		else
		{
			if (trackLengthIsOverHardLimit)
				addSpecialButton.image.color = BUTTON_GREY_OUT;
			else
				addSpecialButton.image.color = Color.white;
		}
		// Stored only after the comparison above, which needs the previous value.
		this.trackLengthIsOverHardLimit = trackLengthIsOverHardLimit;
	}

	public bool SwitchRemoveNodeButtonsEffect(bool enable)
	{
		// Returns false and changes neither button if either helper is missing, so callers can
		// tell the effect was not applied.
		if (removeLastNodeButtonSwitcher == null || removeCurrentNodeButtonSwitcher == null)
			return false;
		removeLastNodeButtonSwitcher.SwitchButtonEffect(enable);
		removeCurrentNodeButtonSwitcher.SwitchButtonEffect(enable);
		return true;
	}
}
