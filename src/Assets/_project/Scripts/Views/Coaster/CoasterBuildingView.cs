/*
 * Drives the coaster builder's on-screen HUD by handling command structs that static helpers send
 * through the view manager to UpdateView, which switches info panels, visual helpers, header text
 * and the buttons panel. It keeps shared state across commands: the current entity, the last
 * opened info panel, the colour of the height and angle text, two track-length flags and a
 * snapshot of excitement, intensity and nausea. INITIALIZE has to arrive first, because it assigns
 * the entity that almost every other handler reads. The public UI_ methods dispatch
 * CoasterBuildingEvent messages and then hide, show or close parts of the view. Test-run
 * statistics are packed into a results view that replaces the HUD until the player validates or
 * goes back to editing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Dreamteck.Splines;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.MemoryManagement;
using System.Collections;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// Outside code reaches the view only through COASTER_BUILDING_VIEW_ID. Each static helper at
    /// the bottom does nothing when the view manager reports that id inactive, so callers need no
    /// instance reference.
    /// </summary>
    public class CoasterBuildingView : BaseView
    {
        /// <summary>
        /// A single message for UpdateView. Every case reads command, and the other fields matter
        /// only to the commands that use them. The helpers build the struct with new(), so any
        /// field not set stays at its default.
        /// </summary>
        public struct CoasterBuildingViewCommandStruct
        {
            public COASTER_BUILDING_VIEW_COMMAND command;
            public ParkEntity parkEntity;
            /// <summary>
            /// Holds the height for SHOW_HEIGHT_INFO, the angle for SHOW_ANGLE_INFO and the X
            /// coordinate for SHOW_POSITION_INFO. UPDATE_INFO decides which of these it is from
            /// currentCommand, not from the message.
            /// </summary>
            public int value1;
            /// <summary>
            /// The Y coordinate, read only when the position panel is the one being updated.
            /// </summary>
            public int value2;
            /// <summary>
            /// Used as a flag. Any non-zero value turns the height or angle text red through
            /// UpdateTextColor, and 0 turns it back to white.
            /// </summary>
            public int maxReached;
            /// <summary>
            /// Forwarded to the buttons panel for the node-selected and SWITCH_INFLUENCE_TYPE
            /// commands. NODE_UNSELECTED ignores it.
            /// </summary>
            public CoasterSuperNode.InfluenceType influenceType;
            /// <summary>
            /// Read only by SPECIAL_NODE_SELECTED, where it is looked up in CardDatabase to get the
            /// header title.
            /// </summary>
            public string specialtyPieceId;
            /// <summary>
            /// Read only by UPDATE_RUN_TEST_STATS.
            /// </summary>
            public Train.TrackLayoutParameters coasterStats;
            /// <summary>
            /// Read only by SWITCH_NODE_REMOVAL_BUTTONS_EFFECT.
            /// </summary>
            public bool enable;
        }

        /// <summary>
        /// The last SHOW_* command or INITIALIZE, which tells UPDATE_INFO which texts to refresh.
        /// CLOSE_INFO_UI does not overwrite it, so after a close it still names the panel that was
        /// open last.
        /// </summary>
        private COASTER_BUILDING_VIEW_COMMAND currentCommand;
        /// <summary>
        /// The colour last applied to the height and angle texts. It is only ever white or red and
        /// is reset to white in Initialize. UpdateTextColor compares against it so the texts are
        /// repainted only on a change.
        /// </summary>
        private Color currentTextColor;

        /// <summary>
        /// True when the rounded spline length exceeds MAX_COASTER_LENGTH. UI_specialInsert refuses
        /// to open the insert menu while it holds, and it drives the special-insert button state.
        /// </summary>
        private bool trackLengthIsOverHardLimit;
        /// <summary>
        /// True when the rounded length is at most the brick's MaxLength, with equal counting as
        /// under. It starts false, so UpdateCoasterLengthStatus has to run before
        /// UpdateCoasterTrackCompletionUIElements or UI_ExitMode read it.
        /// </summary>
        private bool trackLengthIsUnderLimit;

        /// <summary>
        /// A baseline copy of the brick's intensity, excitement and nausea, taken at INITIALIZE and
        /// again in UI_EINResultsEditButton. The results view receives this baseline next to the
        /// current values.
        /// </summary>
        private int previousIntensityValue;
        private int previousExcitementValue;
        private int previousNauseaValue;

        /// <summary>
        /// UpdateView switches on these values. INITIALIZE, the three SHOW_* values and
        /// CLOSE_INFO_UI also act as panel states in ChangeActivePanel and ShowVisualHelpers.
        /// </summary>
        public enum COASTER_BUILDING_VIEW_COMMAND
        {
            INITIALIZE = 0,
            SHOW_HEIGHT_INFO,
            SHOW_ANGLE_INFO,
            SHOW_POSITION_INFO,
            CLOSE_INFO_UI,
            UPDATE_INFO,
            UPDATE_COASTER_LENGTH_INFO,
            OPEN_BUTTONS_PANEL,
            CLOSE_SUGGESTED_ACTION_TEXT,
            OPEN_SUGGESTED_ACTION_TEXT,
            FIRST_NODE_SELECTED,
            NODE_SELECTED,
            LAST_NODE_SELECTED,
            SPECIAL_NODE_SELECTED,
            NODE_UNSELECTED,
            SWITCH_INFLUENCE_TYPE,
            UPDATE_RUN_TEST_STATS,
            SWITCH_NODE_REMOVAL_BUTTONS_EFFECT,
        }

        /// <summary>
        /// Hidden while run-test results are shown, and shown again by INITIALIZE and by
        /// UI_EINResultsEditButton.
        /// </summary>
        [SerializeField] RectTransform coasterEditHUD = null;
        [SerializeField] CoasterEditEINResultsView coasterEditEINResultsView = null;
        [SerializeField] Text coasterLengthText = null;
        [SerializeField] Text coasterLengthSeparatorText = null;
        [SerializeField] Text maxCoasterLengthText = null;
        [SerializeField] Text coasterLengthUnitsText = null;

        /// <summary>
        /// Container that is active whenever one of the height, angle or position panels is active.
        /// </summary>
        [SerializeField] RectTransform infoUIPanel = null;
        [SerializeField] CoasterEditButtonsPanel coasterEditorButtonsPanel = null;
        /// <summary>
        /// The single line that shows the suggested action. It is hidden by
        /// CLOSE_SUGGESTED_ACTION_TEXT and whenever another selection view opens.
        /// </summary>
        [SerializeField] Text infoText = null;
        [SerializeField] RectTransform heightUIPanel = null;
        [SerializeField] RectTransform angleUIPanel = null;
        [SerializeField] RectTransform positionUIPanel = null;
        [SerializeField] RectTransform positionVisualHelpers = null;
        [SerializeField] RectTransform heightVisualHelpers = null;
        [SerializeField] RectTransform twistRotateVisualHelpers = null;

        [SerializeField] Text heightLabelText = null;
        [SerializeField] Text heightInfoText = null;
        [SerializeField] Text unitsInfoText = null;
        [SerializeField] Text angleInfoText = null;
        [SerializeField] Text degreesLabelText = null;
        [SerializeField] Text xLabelText = null;
        [SerializeField] Text positionXCoordText = null;
        [SerializeField] Text yLabelText = null;
        [SerializeField] Text positionYCoordText = null;
        [SerializeField] Text coasterHeight = null;

        [SerializeField] Image headerBackground = null; 
        [SerializeField] Text headerText = null;

        /// <summary>
        /// Receives only the closed or open state of the spline, through
        /// UpdateCoasterTrackCompletionStatusUI.
        /// </summary>
        [SerializeField] CoasterTrackCompletionStatusUI coasterTrackCompletionStatusUI = null;
        

        /// <summary>
        /// Assigned by INITIALIZE. Handlers dereference it for its CoasterBrick or for the
        /// SplineComputer among its children, so any command that reads it before INITIALIZE would
        /// throw a null reference.
        /// </summary>
        [NonSerialized] public ParkEntity entity = null;
        /// <summary>
        /// Localized display name cached in Initialize and put back into the header on
        /// NODE_UNSELECTED.
        /// </summary>
        string entityName = null;

        /// <summary>
        /// Each suggestion is shown at most once per session by TryToOpenSuggestedActionText. Both
        /// flags are cleared only by INITIALIZE.
        /// </summary>
        bool hasShownIncompleteTrackSuggestedActionText = false;
        bool hasShownCompleteTrackSuggestedActionText = false;

        /// <summary>
        /// Header styling used by SetHeaderBackgroundColor. The light-blue text colour applies only
        /// to the None and default rarity branch.
        /// </summary>
        [SerializeField] protected Color lightBlueHeaderTextColor;
        [SerializeField] protected Sprite lightBlueHeaderImage;
        [SerializeField] protected Sprite royalBlueHeaderImage;
        [SerializeField] protected Sprite orangeHeaderImage;
        [SerializeField] protected Sprite purpleHeaderImage;
        /// <summary>
        /// Flipped locally every time UI_ToggleBlockMeshes dispatches its toggle event.
        /// </summary>
        [SerializeField] protected Image blockMeshImage = null;

        /// <summary>
        /// Returned by GetViewTintingColor.
        /// </summary>
        private static readonly Color BLUE = new Color(0.15f, 0.33f, 0.59f);

        /// <summary>
        /// View ids passed to ViewManager for this view, the main HUD and the dialog.
        /// </summary>
        private const int COASTER_BUILDING_VIEW_ID = 1587015844;
        private const int MAIN_HUD_VIEW_ID = 1092875299;
        private const int DIALOG_VIEW_ID = 759887295;
        /// <summary>
        /// Hard cap on rounded spline length, separate from the brick's own MaxLength. The
        /// comparison is strict, so a length of exactly 2000 is allowed.
        /// </summary>
        private const int MAX_COASTER_LENGTH = 2000;

        /// <summary>
        /// Ignores null and any object that is not a CoasterBuildingViewCommandStruct. The struct
        /// arrives boxed and is unboxed into a local copy.
        /// </summary>
        public override void UpdateView(object data)
        {
            if(data != null && data is CoasterBuildingViewCommandStruct)
            {
                CoasterBuildingViewCommandStruct command = (CoasterBuildingViewCommandStruct)data;

                switch(command.command)
                {
                    case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:

                        // Clearing both flags lets each suggested-action text appear once more in
                        // the new session.
                        hasShownIncompleteTrackSuggestedActionText = false;
                        hasShownCompleteTrackSuggestedActionText = false;

                        // Has to come before Initialize, which reads the entity's data for the
                        // header.
                        this.entity = command.parkEntity;
                        Initialize();
                        currentCommand = command.command;
                        // Sets the two length flags before UpdateCoasterTrackCompletionUIElements
                        // reads them below. Swapping the order would feed it stale values, or the
                        // initial false.
                        UpdateCoasterLengthStatus();
                        InitializeMaxCoasterLengthText();
                        InitializePreviousEINValue();
                        // With currentCommand equal to INITIALIZE, this hides all three visual
                        // helpers.
                        ShowVisualHelpers(currentCommand);
                        UpdateCoasterTrackCompletionUIElements();
                        ChallengeManager.Instance.EditCoaster();
                        this.coasterEditHUD.gameObject.SetActive(true);
                        break;

                    case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
                        // Passing true forces a repaint, so the newly shown panel picks up the
                        // current colour even if it changed while a different panel was active.
                        UpdateHeightText(command.value1, command.maxReached, true);
                        currentCommand = command.command;
                        ChangeActivePanel(currentCommand);
                        ShowVisualHelpers(currentCommand);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
                        UpdateAngleText(command.value1, command.maxReached, true);
                        currentCommand = command.command;
                        ChangeActivePanel(currentCommand);
                        ShowVisualHelpers(currentCommand);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
                        // Position text has no colour handling, so maxReached is not read here.
                        UpdatePositionText(command.value1, command.value2);
                        currentCommand = command.command;
                        ChangeActivePanel(currentCommand);
                        ShowVisualHelpers(currentCommand);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI:
                        // Does not change currentCommand, so a later UPDATE_INFO still targets the
                        // last SHOW_* panel even though it is hidden.
                        ChangeActivePanel(command.command);
                        coasterEditorButtonsPanel.ShowButtonsPanel();
                        ShowVisualHelpers(command.command);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO:
                        // Height and position updates also recompute the track length, while angle
                        // updates only refresh the angle text. If currentCommand is INITIALIZE,
                        // nothing happens.
                        if (currentCommand == COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO)
                        {
                            UpdateHeightText(command.value1, command.maxReached);
                            UpdateCoasterLengthStatus();
                        }
                        else
                        if (currentCommand == COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO)
                        {
                            UpdateAngleText(command.value1, command.maxReached);
                        }
                        else
                        if (currentCommand == COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO)
                        {
                            UpdatePositionText(command.value1, command.value2);
                            UpdateCoasterLengthStatus();
                        }
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO:
                        UpdateCoasterLengthStatus();
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.OPEN_BUTTONS_PANEL:
                        // Focus is regained before the buttons panel is shown again, undoing the
                        // ViewLostFocus calls made when the insert or modifier menus open.
                        this.ViewGainedFocus();
                        coasterEditorButtonsPanel.ShowButtonsPanel();
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.CLOSE_SUGGESTED_ACTION_TEXT:
                        infoText.gameObject.SetActive(false);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.OPEN_SUGGESTED_ACTION_TEXT:
                        // Shows at most one suggestion, chosen by whether the spline is closed
                        // right now.
                        TryToOpenSuggestedActionText();
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.FIRST_NODE_SELECTED:
                        // The three node-selected cases share one header title and differ only in
                        // the buttons-panel mode they pass the influence type to.
                        headerText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__title__node_selected");
                        coasterEditorButtonsPanel.ChangeToSelectedFirstNodeView(command.influenceType);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.NODE_SELECTED:
                        headerText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__title__node_selected");
                        coasterEditorButtonsPanel.ChangeToSelectedNormalNodeView(command.influenceType);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.LAST_NODE_SELECTED:
                        headerText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__title__node_selected");
                        coasterEditorButtonsPanel.ChangeToSelectedLastNodeView(command.influenceType);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.SPECIAL_NODE_SELECTED:
                        // The header becomes the special piece's localized name, or an empty
                        // string if CardDatabase has no data for the id.
                        headerText.text = GetSpecialtyPieceNameFromId(command.specialtyPieceId);
                        coasterEditorButtonsPanel.ChangeToSelectedSpecialNodeView();
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.NODE_UNSELECTED:
                        // Restores the entity name and station mode, then refreshes completion UI
                        // using the length flags as last computed.
                        headerText.text = this.entityName;
                        coasterEditorButtonsPanel.ChangeToStationSelectedMode();
                        UpdateCoasterTrackCompletionUIElements();
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.SWITCH_INFLUENCE_TYPE:
                        coasterEditorButtonsPanel.ShowEffectSizeButton(command.influenceType);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.UPDATE_RUN_TEST_STATS:
                        UpdateAndShowRunTestModeView(command.coasterStats);
                        break;
                    case COASTER_BUILDING_VIEW_COMMAND.SWITCH_NODE_REMOVAL_BUTTONS_EFFECT:
                        SwitchNodeRemovalButtonsEffect(command.enable);
                        break;
                }
            }
        }

        private void Initialize()
        {
            // The entity has to be set already. Resetting currentTextColor to white here means the
            // first red limit after opening always triggers a repaint.
            this.entityName = Localization.Instance.GetLocalizedString(entity.parkEntityData.locNameId);
            headerText.text = this.entityName;
            SetHeaderBackgroundColor(this.entity.parkEntityData.cardRarity);
            currentTextColor = Color.white;
            ChangeActivePanel(COASTER_BUILDING_VIEW_COMMAND.INITIALIZE);
        }

        /// <summary>
        /// Epic and Legendary share the purple header, and None or any unlisted rarity gets light
        /// blue with no outline. In every branch headerText has to carry an Outline component, or
        /// GetComponent returns null and the enable call throws.
        /// </summary>
        protected virtual void SetHeaderBackgroundColor(CardRarityEnum cardRarity)
        {
            switch (cardRarity)
            {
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
                case CardRarityEnum.Epic:
                case CardRarityEnum.Legendary:
                    headerBackground.sprite = purpleHeaderImage;
                    headerText.color = Color.white;
                    headerText.GetComponent<Outline>().enabled = true;
                    break;
                case CardRarityEnum.None:
                default:
                    headerBackground.sprite = lightBlueHeaderImage;
                    headerText.color = lightBlueHeaderTextColor;
                    headerText.GetComponent<Outline>().enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Each SHOW_* command activates exactly one of the three panels plus their container and
        /// hides the buttons. CLOSE_INFO_UI and INITIALIZE hide all four, differing only in the
        /// buttons-panel call. Any other command leaves everything unchanged.
        /// </summary>
        private void ChangeActivePanel(COASTER_BUILDING_VIEW_COMMAND viewCommand)
        {
            switch (viewCommand)
            {
                case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
                    heightUIPanel.gameObject.SetActive(true);
                    angleUIPanel.gameObject.SetActive(false);
                    positionUIPanel.gameObject.SetActive(false);
                    infoUIPanel.gameObject.SetActive(true);
                    coasterEditorButtonsPanel.HideButtonsPanel();
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
                    heightUIPanel.gameObject.SetActive(false);
                    angleUIPanel.gameObject.SetActive(true);
                    positionUIPanel.gameObject.SetActive(false);
                    infoUIPanel.gameObject.SetActive(true);
                    coasterEditorButtonsPanel.HideButtonsPanel();
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
                    heightUIPanel.gameObject.SetActive(false);
                    angleUIPanel.gameObject.SetActive(false);
                    positionUIPanel.gameObject.SetActive(true);
                    infoUIPanel.gameObject.SetActive(true);
                    coasterEditorButtonsPanel.HideButtonsPanel();
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI:
                    heightUIPanel.gameObject.SetActive(false);
                    angleUIPanel.gameObject.SetActive(false);
                    positionUIPanel.gameObject.SetActive(false);
                    infoUIPanel.gameObject.SetActive(false);
                    coasterEditorButtonsPanel.ShowButtonsPanel();
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:
                    heightUIPanel.gameObject.SetActive(false);
                    angleUIPanel.gameObject.SetActive(false);
                    positionUIPanel.gameObject.SetActive(false);
                    infoUIPanel.gameObject.SetActive(false);
                    coasterEditorButtonsPanel.ChangeToStationSelectedMode();
                    break;
            }
        }

        /// <summary>
        /// Each SHOW_* command only turns its own helper on. Helpers are turned off only together,
        /// on INITIALIZE or CLOSE_INFO_UI, so going straight from one SHOW_* command to another
        /// leaves the earlier helper active.
        /// </summary>
        private void ShowVisualHelpers(COASTER_BUILDING_VIEW_COMMAND viewCommand)
        {
            switch (viewCommand)
            {
                case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
                    heightVisualHelpers.gameObject.SetActive(true);
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
                    twistRotateVisualHelpers.gameObject.SetActive(true);
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
                    positionVisualHelpers.gameObject.SetActive(true);
                    break;
                case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:
                case COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI:
                    positionVisualHelpers.gameObject.SetActive(false);
                    heightVisualHelpers.gameObject.SetActive(false);
                    twistRotateVisualHelpers.gameObject.SetActive(false);
                    break;
            }
        }

        // Switches text color if needed
        private bool UpdateTextColor(bool maxReached)
        {
            // white => red
            if (maxReached && currentTextColor == Color.white)
            {
                currentTextColor = Color.red;
                return true;
            }
            // red => white
            else if (!maxReached && currentTextColor == Color.red)
            {
                currentTextColor = Color.white;
                return true;
            }

            // Returns true only on a transition. Example: while white, maxReached true turns it
            // red and returns true, and repeated true calls then return false without a repaint. A
            // later false returns it to white and returns true.
            return false;
        }

        /// <summary>
        /// Example of why forceUpdateColor exists: an angle update turns currentTextColor red, then
        /// SHOW_HEIGHT_INFO arrives with maxReached still non-zero. UpdateTextColor returns false
        /// because the colour is already red, and without the force the height labels would keep
        /// their old colour.
        /// </summary>
        private void UpdateHeightText(int value, int maxReached, bool forceUpdateColor = false)
        {
            // Color was changed
            if (UpdateTextColor(maxReached != 0) || forceUpdateColor)
            {
                heightInfoText.color = currentTextColor;
                heightLabelText.color = currentTextColor;
                unitsInfoText.color = currentTextColor;
            }

            // The value text is rewritten on every call, even when the colour is unchanged.
            heightInfoText.text = value.ToString();
        }
        private void UpdateAngleText(int value, int maxReached, bool forceUpdateColor = false)
        {
            // Color was changed
            if (UpdateTextColor(maxReached != 0) || forceUpdateColor)
            {
                angleInfoText.color = currentTextColor;
                degreesLabelText.color = currentTextColor;
            }

            angleInfoText.text = value.ToString();
        }

        /// <summary>
        /// Writes raw integers with no colour or limit handling.
        /// </summary>
        private void UpdatePositionText(int xValue, int yValue)
        {
            positionXCoordText.text = xValue.ToString();
            positionYCoordText.text = yValue.ToString();
        }

        private void InitializeMaxCoasterLengthText()
        {
            // Formatted with the same localization helper as coasterLengthText, so the current and
            // maximum lengths read alike.
            maxCoasterLengthText.text = Localization.Instance.StringFormatGameCurrency(this.entity.construction.GetBrick<CoasterBrick>().MaxLength);
        }

        private void InitializePreviousEINValue()
        {
            // Overwrites the baseline with the brick's current values, so the next results screen
            // compares against this moment.
            CoasterBrick brick = this.entity.construction.GetBrick<CoasterBrick>();
            previousExcitementValue = brick.Excitement;
            previousIntensityValue = brick.Intensity;
            previousNauseaValue = brick.Nausea;
        }

        private void UpdateCoasterLengthStatus()
        {
            // CALCULATE LENGTH OF SPLINE:
            SplineComputer spline = this.entity.gameObject.GetComponentInChildren<SplineComputer>();
            // Rounded up, so 1999.2 becomes 2000 and 2000.1 becomes 2001. Every limit check below
            // uses this rounded value.
            int length = Mathf.CeilToInt(spline.CalculateLength());

            this.coasterLengthText.text = Localization.Instance.StringFormatGameCurrency(length);

            // Strict comparison: a rounded length of 2000 passes and 2001 sets the flag. The
            // buttons panel is updated right away, independent of the soft limit below.
            trackLengthIsOverHardLimit = length > MAX_COASTER_LENGTH;
            coasterEditorButtonsPanel.UpdateSpecialInsertVisualState(trackLengthIsOverHardLimit);

            // Soft limit from the brick. Example: with MaxLength 1500, a length of 1501 starts all
            // four texts flashing and reports true to the tutorial, while 1500 stops the flashing
            // and reports false. Each of the four texts has to carry a FlashingAnimationUIText
            // component.
            if (length > this.entity.construction.GetBrick<CoasterBrick>().MaxLength)
            {
                trackLengthIsUnderLimit = false;
                coasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
                maxCoasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
                coasterLengthSeparatorText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
                coasterLengthUnitsText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
                EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterTooLongCoaster", true);
            }
            else
            {
                trackLengthIsUnderLimit = true;
                coasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
                maxCoasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
                coasterLengthSeparatorText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
                coasterLengthUnitsText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
                EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterTooLongCoaster", false);
            }
        }

        private void UpdateCoasterTrackCompletionStatusUI(bool trackIsClosed)
        {
            coasterTrackCompletionStatusUI.UpdateStatus(trackIsClosed);
        }

        private void UpdateCoasterTrackCompletionUIElements()
        {
            // Closure is read live from the spline, while the length flags come from the last
            // UpdateCoasterLengthStatus run.
            bool trackIsClosed = this.entity.gameObject.GetComponentInChildren<SplineComputer>().isClosed;
            UpdateCoasterTrackCompletionStatusUI(trackIsClosed);
            coasterEditorButtonsPanel.UpdateValidationButtonsVisibility(trackIsClosed, trackLengthIsUnderLimit);
            coasterEditorButtonsPanel.UpdateSpecialInsertVisualState(trackLengthIsOverHardLimit);
        }

        private void ShowIncompleteTrackSuggestedActionText()
        {
            // Shows the incomplete-track hint only while its flag is clear, then sets the flag.
            if (!hasShownIncompleteTrackSuggestedActionText)
            {
                infoText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__text__incomplete_track");
                infoText.gameObject.SetActive(true);
                hasShownIncompleteTrackSuggestedActionText = true;
            }
        }

        private void ShowCompleteTrackSuggestedActionText()
        {
            if (!hasShownIncompleteTrackSuggestedActionText)
            {
                infoText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__text__complete_track");
                infoText.gameObject.SetActive(true);
                hasShownCompleteTrackSuggestedActionText = true;
            }
        }

        /// <summary>
        /// Only one branch can run per call. A closed track shows the completion hint once and an
        /// open track shows the incomplete hint once, so toggling closure can bring up the other
        /// hint later. The flag is set before the text is shown.
        /// </summary>
        private void TryToOpenSuggestedActionText()
        {
            bool trackIsClosed = this.entity.gameObject.GetComponentInChildren<SplineComputer>().isClosed;

            if (trackIsClosed && !hasShownCompleteTrackSuggestedActionText)
            {
                hasShownCompleteTrackSuggestedActionText = true;
                infoText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__text__complete_track");
                infoText.gameObject.SetActive(true);
            }
            else if (!trackIsClosed && !hasShownIncompleteTrackSuggestedActionText)
            {
                hasShownIncompleteTrackSuggestedActionText = true;
                infoText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__text__incomplete_track");
                infoText.gameObject.SetActive(true);
            }
        }

        private void UpdateAndShowRunTestModeView(Train.TrackLayoutParameters coasterStats)
        {
            // Combines the brick's base data, special-insert bonuses, current scores and inversion
            // count with the test-run statistics and the baseline snapshot into one results
            // record.
            CoasterBrick coasterBrick = this.entity.construction.GetBrick<CoasterBrick>();
            int numberOfInversions = coasterBrick.GetNumberOfInversions();

            CoasterEditEINResultsView.CoasterEditEINResultsInfo einResultsInfo = new CoasterEditEINResultsView.CoasterEditEINResultsInfo(
                coasterBrick.baseCoasterData,
                coasterBrick.ExcitementSpecialInsertBonus,
                coasterBrick.IntensitySpecialInsertBonus,
                coasterBrick.NauseaSpecialInsertBonus,
                Mathf.CeilToInt(coasterStats.length),
                coasterStats.duration,
                coasterStats.averageSpeed,
                coasterStats.averageBanking,
                coasterStats.drops,
                coasterStats.airTime,
                numberOfInversions,
                coasterStats.averageHeight,
                coasterBrick.Excitement,
                coasterBrick.Intensity,
                coasterBrick.Nausea,
                previousExcitementValue,
                previousIntensityValue,
                previousNauseaValue);

            // The HUD is hidden first and comes back only through UI_EINResultsEditButton or a new
            // INITIALIZE.
            coasterEditHUD.gameObject.SetActive(false);
            coasterEditEINResultsView.ShowResults(einResultsInfo);
        }

        // EVENTS
        public void UI_ExitMode()
        {
            // A dialog is needed if the track is open or over the brick's MaxLength. Otherwise the
            // exit runs immediately with no prompt.
            bool trackIsClosed = this.entity.gameObject.GetComponentInChildren<SplineComputer>().isClosed;
            if (!trackIsClosed || !trackLengthIsUnderLimit)
            {
                GameDialog gameDialog;
                // When both problems apply, the incomplete-track message takes precedence over the
                // long-track one.
                if (!trackIsClosed)
                {
                    gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__incomplete_track__body"));
                    gameDialog.title = Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__header__incomplete_track__title");
                }
                else
                {
                    gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__long_track__body"));
                    gameDialog.title = Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__header__long_track__title");
                }
                // Both dialog variants use the incomplete-track confirmation label for the accept
                // button.
                gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__incomplete_track__button_confirmation");
                // Accepting runs the same exit path as an unprompted exit, with null data.
                gameDialog.acceptButtonCallback = ExitBuilderModeButtonPressed;
                gameDialog.acceptButtonCallbackData = null;
                ViewManager.Instance.AddView(DIALOG_VIEW_ID, gameDialog);
            }
            else
            {
                ExitBuilderModeButtonPressed(null);
            }
        }

        public void UI_RunTest()
        {
            // Only dispatches events. The statistics come back later through
            // UpdateCoasterStatsInRunTestView.
            EventSystem.Dispatch(CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode);
            EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterTestCoaster", 1);
        }

        public void UI_ToggleBlockMeshes()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.ToggleBlockMeshes);
            // The image state is flipped locally rather than read back, so it stays in step only
            // if every toggle goes through this method.
            blockMeshImage.enabled = !blockMeshImage.enabled;
        }

        public void UI_EINResultsValidateButton()
        {
            // Passes no argument, so isClaiming is false and the claimable-challenge tutorial
            // event can fire.
            ValidateButtonPressed();
        }
        public void UI_EINResultsEditButton()
        {
            // Restores edit mode in this order: notify the challenge manager, close results,
            // re-snapshot the baseline, show the HUD, then tell the editor to switch modes.
            ChallengeManager.Instance.EditCoaster();
            coasterEditEINResultsView.CloseResultsScreen();
            InitializePreviousEINValue();
            this.coasterEditHUD.gameObject.SetActive(true);
            EventSystem.Dispatch(CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode);
        }

        private void ExitBuilderModeButtonPressed(object data)
        {
            // The exit event is dispatched before the view is removed, and the tutorial event
            // after.
            EventSystem.Dispatch(CoasterBuildingEvent.ExitCoasterBuilder);
            CloseView();
            EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterExitCoaster", 1);
        }

        /// <summary>
        /// Closes the results screen and leaves the builder from run-test mode. isClaiming true
        /// suppresses the claimable-challenge tutorial event even when the challenge is Resolved.
        /// </summary>
        public void ValidateButtonPressed(bool isClaiming = false)
        {
            coasterEditEINResultsView.CloseResultsScreen();
            EventSystem.Dispatch(CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode);
            CloseView();
            EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterValidateCoaster", 1);

            if (!isClaiming && ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "ValidateClaimableChallenge");
            }
        }

        public void UI_removeNode()
        {
            // The length shown is recomputed straight after the removal event is dispatched.
            EventSystem.Dispatch(CoasterBuildingEvent.RemoveNode);
            UpdateCoasterLengthStatus();
        }

        public void UI_specialInsert()
        {
            // Not allow adding more pieces if restrictions are over the limit.
            if (trackLengthIsOverHardLimit)
            {
                // When over the hard cap, only a warning is shown and no focus or panel state
                // changes.
                CoasterEditor.ShowCoasterEditorMaxLengthWarningMessage();
                return;
            }

            // Focus is dropped and the buttons and hint are hidden before the selection view
            // opens. OPEN_BUTTONS_PANEL regains focus and shows the buttons again.
            ViewLostFocus();
            EventSystem.Dispatch(CoasterBuildingEvent.OpenSpecialInsertSelectionView);
            coasterEditorButtonsPanel.HideButtonsPanel();
            infoText.gameObject.SetActive(false);
            CoasterNodeEditorView.TurnOffNodeWidgets();
        }

        public void UI_specialMirror()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.MirrorSpecialPiece);
            //The mirroring event bypasses the track validation, so we need to delay the check one frame to pick up the change
            CoroutineRunner.RunCoroutine(DelayLengthStatusUpdate());
        }

        /// <summary>
        /// yield return null resumes on the next frame, so the length is measured one frame after
        /// the mirror event.
        /// </summary>
        private IEnumerator DelayLengthStatusUpdate()
        {
            yield return null;
            UpdateCoasterLengthStatus();
        }

        public void UI_RemoveSpecialInsert()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.RemoveSpecialInsert);
            // Returns the buttons to station mode and refreshes the length after the insert is
            // removed.
            coasterEditorButtonsPanel.ChangeToStationSelectedMode();
            UpdateCoasterLengthStatus();
        }

        public void UI_ToggleEffectSize()
        {
            // The new influence type comes back through UpdateInfluenceTypeButtons rather than
            // being set here.
            EventSystem.Dispatch(CoasterBuildingEvent.ToggleInfluenceType);
        }

        public void UI_UnselectNode()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.UnselectNode);
        }

        public void UI_TrainModifier()
        {
            ViewLostFocus();
            infoText.gameObject.SetActive(false);
            // Unlike HideButtonsPanel, this deactivates the panel's whole GameObject.
            this.coasterEditorButtonsPanel.gameObject.SetActive(false);
            EventSystem.Dispatch(CoasterBuildingEvent.OpenTrainModifierSelectionSelectionView);
        }

        public void UI_StationModifier()
        {
            ViewLostFocus();
            infoText.gameObject.SetActive(false);
            // Same sequence as the train modifier, differing only in the event dispatched.
            this.coasterEditorButtonsPanel.gameObject.SetActive(false);
            EventSystem.Dispatch(CoasterBuildingEvent.OpenStationModifierSelectionView);
        }

        private void CloseView()
        {
            // viewID comes from BaseView. Removal goes through the view manager, which runs
            // TransitionOut.
            ViewManager.Instance.RemoveView(viewID, null, false);
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The main HUD loses focus while this view is open and gets it back in TransitionOut.
            ViewManager.Instance.GetStayAliveView<MainHUDView>(MAIN_HUD_VIEW_ID).ViewLostFocus();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
            EventSystem.Dispatch(CampaignBoostEvents.OnTrainShouldPause);
            base.TransitionIn(onInComplete);

            // Memory is cleaned after the base transition starts. On the way out, it is cleaned
            // before the base transition.
            MemoryCleaner.CleanMemory();
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            MemoryCleaner.CleanMemory();

            ViewManager.Instance.GetStayAliveView<MainHUDView>(MAIN_HUD_VIEW_ID).ViewGainedFocus();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            // Mirrors TransitionIn: pause on open, resume on close.
            EventSystem.Dispatch(CampaignBoostEvents.OnTrainShouldResume);
            base.TransitionOut(onOutComplete);
        }

        private string GetSpecialtyPieceNameFromId(string specialtyPieceId)
        {
            CoasterSpecialInsertData specialtyPieceData = CardDatabase.GetSpecialtyPieceData(specialtyPieceId);
            if(specialtyPieceData != null)
            {
                // Falls back to an empty string when the database has no entry, which leaves the
                // header blank.
                return Localization.Instance.GetLocalizedString(specialtyPieceData.locNameId);
            }
            return string.Empty;
        }

        public void SwitchNodeRemovalButtonsEffect(bool enable)
        {
            // A public instance entry point that forwards straight to the buttons panel. The
            // static event helper reaches it through UpdateView.
            coasterEditorButtonsPanel.SwitchRemoveNodeButtonsEffect(enable);
        }

        // PUBLIC METHODS
        public static Color GetViewTintingColor()
        {
            // Static, so callers can get the tint without an instance.
            return BLUE;
        }

        /// <summary>
        /// Every static helper below follows this pattern: check that the view is active, fill a
        /// fresh command struct, then pass it to ViewManager.UpdateView under this view's id. When
        /// the view is inactive, the call is dropped with no error.
        /// </summary>
        public static void OpenButtonsPanel()
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.OPEN_BUTTONS_PANEL;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void SwitchNodeRemovalButtonsEffectEvent(bool enable)
        {
            if(ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.SWITCH_NODE_REMOVAL_BUTTONS_EFFECT;
                command.enable = enable;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        /// <summary>
        /// Sends CLOSE_INFO_UI, which hides the panels and helpers but keeps currentCommand for
        /// later UPDATE_INFO messages.
        /// </summary>
        public static void CloseInfoView()
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void CloseSuggestedActionText()
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.CLOSE_SUGGESTED_ACTION_TEXT;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void OpenSuggestedActionText()
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.OPEN_SUGGESTED_ACTION_TEXT;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        /// <summary>
        /// Sends UPDATE_INFO with maxReached left at 0. The values are shown as coordinates only
        /// when the position panel was the last opened. Otherwise value1 is written as a height or
        /// angle.
        /// </summary>
        public static void UpdateInfoUIPositionText(int xPosition, int yPosition)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
                command.value1 = xPosition;
                command.value2 = yPosition;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void UpdateViewFirstNodeSelected(CoasterSuperNode.InfluenceType influenceType)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.FIRST_NODE_SELECTED;
                command.influenceType = influenceType;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void UpdateViewNodeSelected(CoasterSuperNode.InfluenceType influenceType)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.NODE_SELECTED;
                command.influenceType = influenceType;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void UpdateViewLastNodeSelected(CoasterSuperNode.InfluenceType influenceType)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.LAST_NODE_SELECTED;
                command.influenceType = influenceType;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void UpdateViewSpecialNodeSelected(CoasterSuperNode.InfluenceType influenceType, string specialtyPieceId)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.SPECIAL_NODE_SELECTED;
                command.influenceType = influenceType;
                command.specialtyPieceId = specialtyPieceId;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        /// <summary>
        /// influenceType is packed into the struct, but the NODE_UNSELECTED handler does not read
        /// it.
        /// </summary>
        public static void UpdateViewUnselectedNode(CoasterSuperNode.InfluenceType influenceType)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.NODE_UNSELECTED;
                command.influenceType = influenceType;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        /// <summary>
        /// Sends NODE_UNSELECTED, so the header returns to the entity name, the buttons go to
        /// station mode and the completion UI refreshes.
        /// </summary>
        public static void OpenSpecialInsertsMenu()
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.NODE_UNSELECTED;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        public static void UpdateInfluenceTypeButtons(CoasterSuperNode.InfluenceType influenceType)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.SWITCH_INFLUENCE_TYPE;
                command.influenceType = influenceType;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }

        /// <summary>
        /// The run-test results are shown only while this view is still active. Otherwise the
        /// statistics are discarded.
        /// </summary>
        public static void UpdateCoasterStatsInRunTestView(Train.TrackLayoutParameters coasterStats)
        {
            if (ViewManager.Instance.IsActiveView(COASTER_BUILDING_VIEW_ID))
            {
                CoasterBuildingViewCommandStruct command = new CoasterBuildingViewCommandStruct();
                command.command = COASTER_BUILDING_VIEW_COMMAND.UPDATE_RUN_TEST_STATS;
                command.coasterStats = coasterStats;
                ViewManager.Instance.UpdateView(COASTER_BUILDING_VIEW_ID, command);
            }
        }
    }
}
