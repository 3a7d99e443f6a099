/*
 * Confirm, cancel, rotate and delete bar shown while placing or editing a park entity or coaster.
 * UpdateView takes a ParkEditorViewCommandObject that decides whether the delete group shows,
 * whether confirm is enabled and which error key the confirm button holds. When the object carries
 * a named entity, it also sets the header title, the rarity colours and the refund amount. The
 * buttons only dispatch ParkEditorEvent events and, except rotate, remove the view. Deleting with
 * a positive refund first asks for confirmation in a game dialog. Opening takes focus from the
 * main HUD and removes the egg roll popup; closing restores focus and adds that popup again.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ParkEditorView : BaseView
    {
        /// <summary>
        /// Tells UpdateView which case it is handling. The create and edit commands set the delete
        /// group's visibility, while UpdatePlacementValidity only refreshes the confirm state.
        /// </summary>
        public enum ParkEditorViewCommand
        {
            CreatingNewParkEntity,
            EditingExistingParkEntity,
            EditingExistingCoaster,
            UpdatePlacementValidity
        }

        [SerializeField] private Button confirmButton;
        [SerializeField] private GameObject deleteButtonGroup;
        [SerializeField] private Text headerText;
        [SerializeField] private Image headerBackground;
        [SerializeField] protected Color lightBlueHeaderTextColor;
        [SerializeField] protected Sprite lightBlueHeaderImage;
        [SerializeField] protected Sprite royalBlueHeaderImage;
        [SerializeField] protected Sprite orangeHeaderImage;
        [SerializeField] protected Sprite purpleHeaderImage;

        private ParkEditorViewCommandObject dataObj;
        /// <summary>
        /// ShowTextOnButtonClick component of confirmButton, fetched in OnEnable. UpdateView sets
        /// its message and its button effect.
        /// </summary>
        private ShowTextOnButtonClick confirmButtonDisabler;
        /// <summary>
        /// Taken from the last named entity passed to UpdateView and read by UI_DeleteButton. It
        /// keeps its old value when later updates carry no named entity.
        /// </summary>
        private int refundAmount;

        /// <summary>
        /// Confirm is enabled only when placementValidity and placementSafety are both true.
        /// </summary>
        public class ParkEditorViewCommandObject
        {
            public ParkEditorViewCommand type;
            public bool placementValidity;
            public bool placementSafety;

            public ParkEntity parkEntity;
        }

        /// <summary>
        /// Both fields hold localization keys, which are handed unchanged to the confirm button's
        /// message.
        /// </summary>
        string invalidPlacementMessage = "park_editor__error__cant_place";
        string unsafePlacementMessage = "view__coaster_builder__error__station_safe_zone";

        void OnEnable()
        {
            confirmButtonDisabler = confirmButton.GetComponent<ShowTextOnButtonClick>();
        }

        public override void UpdateView(object data)
        {
            // The cast throws for any other non-null type. A null value returns before anything
            // changes.
            dataObj = (ParkEditorViewCommandObject)data;

            if (dataObj == null)
                return;

            // Validity takes precedence when both checks fail. When both pass, the message is left
            // as it was rather than cleared.
            if (!dataObj.placementValidity)
                confirmButtonDisabler.Message = invalidPlacementMessage;
            else if (!dataObj.placementSafety)
                confirmButtonDisabler.Message = unsafePlacementMessage;

            switch (dataObj.type)
            {
                case ParkEditorViewCommand.CreatingNewParkEntity:
                    deleteButtonGroup.SetActive(false);
                    confirmButtonDisabler.SwitchButtonEffect(dataObj.placementValidity && dataObj.placementSafety);
                    break;
                case ParkEditorViewCommand.EditingExistingParkEntity:
                    deleteButtonGroup.SetActive(true);
                    confirmButtonDisabler.SwitchButtonEffect(dataObj.placementValidity && dataObj.placementSafety);
                    break;
                case ParkEditorViewCommand.EditingExistingCoaster:
                    deleteButtonGroup.SetActive(true);
                    confirmButtonDisabler.SwitchButtonEffect(dataObj.placementValidity && dataObj.placementSafety);
                    break;
                // Leaves the delete group as the last create or edit command set it.
                case ParkEditorViewCommand.UpdatePlacementValidity:
                    confirmButtonDisabler.SwitchButtonEffect(dataObj.placementValidity && dataObj.placementSafety);
                    break;
            }

            // The header, colours and refund change only for an entity with a non-empty name, so
            // updates without one keep the previous values.
            if (dataObj.parkEntity != null && dataObj.parkEntity.ParkEntityName != null && dataObj.parkEntity.ParkEntityName.Length > 0)
            {
                headerText.text = dataObj.parkEntity.ParkEntityName;
                SetHeaderBackgroundColor(dataObj.parkEntity.parkEntityData.cardRarity);
                refundAmount = dataObj.parkEntity.GetRefundAmount();
            }
        }

        /// <summary>
        /// Overridable by subclasses. Common gets royal blue and Rare gets orange, while Epic and
        /// Legendary share purple; all three use white outlined text. None and any unlisted rarity
        /// get the light blue sprite and the serialized text colour with the outline turned off.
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
        #region BUTTON CALLBACKS

        public void UI_CancelButton()
        {
            EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
            CloseView();
        }

        /// <summary>
        /// The event is dispatched before the view is removed.
        /// </summary>
        public void UI_ConfirmButton()
        {
            EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
            CloseView();
        }

        public void UI_RotateButton()
        {
            // Rotate only dispatches its event and leaves the view open.
            EventSystem.Dispatch(ParkEditorEvent.RotateButtonPressed);
        }

        public void UI_DeleteButton()
        {
            // With a refund of 0 or less, the delete goes through at once. Otherwise a dialog
            // shows the amount, for example 120, and deletion waits for its accept button.
            if (refundAmount > 0)
            {
                Localization localization = Localization.Instance;
                GameDialog dialog = new GameDialog(string.Format(localization.GetLocalizedString("park_editor__dialog__confirm_to_sell_text"), refundAmount));
                dialog.title = localization.GetLocalizedString("park_editor__dialog__confirm_to_sell_title");
                dialog.acceptButtonString = localization.GetLocalizedString("generic__yes");
                dialog.acceptButtonCallback = DispatchDeleteParkEntityEvent;

                ViewManager.Instance.AddView(ViewID.GameDialogView, dialog);
            }
            else
            {
                DispatchDeleteParkEntityEvent();
            }
        }

        /// <summary>
        /// The optional parameter lets this method act both as the dialog's accept callback and as
        /// a direct call.
        /// </summary>
        private void DispatchDeleteParkEntityEvent(object data = null)
        {
            EventSystem.Dispatch(ParkEditorEvent.DeleteButtonPressed);
            CloseView();
        }

        #endregion

        private void CloseView()
        {
            // Removes the view by this instance's viewID rather than by a fixed ID.
            ViewManager.Instance.RemoveView(viewID);
        }

        #region INHERITANCE

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            ViewManager viewManager = ViewManager.Instance;

            viewManager.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewLostFocus();

            if (viewManager.IsActiveView(ViewID.EggRollPopup))
                viewManager.RemoveView(ViewID.EggRollPopup);

            // The back button acts as cancel. The handler is added with +=, so repeated openings
            // add it again.
            OnBackButtonPressed += UI_CancelButton;
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            MemoryCleaner.CleanMemory();

            ViewManager viewManager = ViewManager.Instance;
            viewManager.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewGainedFocus();

            // The egg roll popup is added on every close, whether or not TransitionIn removed one.
            viewManager.AddView(ViewID.EggRollPopup);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            base.TransitionOut(onOutComplete);
        }

        #endregion
    }
}
