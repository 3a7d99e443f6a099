using System;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Cardulum;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// A card button: shows one card (name, amount) in the build menu, the coaster part selection, the colour popup and
    /// the pack opening; a tap builds the park entity, picks the coaster part or calls the callback it was given,
    /// and a drag from the build menu starts building it under the finger. Also opened alone as a view with
    /// { ViewCommand.InitializePEButtonData, card data }: the upgrade view of the info panel's upgrade button, whose
    /// upgrade button upgrades the owned card.
    /// </summary>
    public class ParkEntityDataButton : BaseView
    {
        public enum ViewCommand
        {
            InitializePEButtonData,
            RefreshCardAmount,
        }

        public delegate void ParkEntityDataButtonCallbackDirectly();

        [SerializeField] Text nameText = null;
        [SerializeField] Text amountText = null;
        [SerializeField] Image iconImage = null;
        [SerializeField] GameObject greenCheckmark = null;

        [NonSerialized] public BaseCardData entity = null;
        [NonSerialized] public bool inBuildMenu = false;
        [NonSerialized] public bool canBeResized = false;
        [NonSerialized] public bool isDraggable = false;
        [NonSerialized] public bool allowBuildCoasterPart = false;

        /// <summary>Called with the card's data instead of building it when set.</summary>
        public Action<BaseCardData> ClickCallback = null;

        private ParkEntityDataButtonCallbackDirectly callbackDirectly = null;
        private Card card = null;
        private int cardAmount = 0;

        public int CardAmount
        {
            get { return cardAmount; }
        }

        public bool IsCheckmarkEnabled
        {
            get { return greenCheckmark != null && greenCheckmark.activeSelf; }
        }

        public override void UpdateView(object data)
        {
            object[] command = data as object[];
            if (command != null && command.Length > 0 && command[0] is ViewCommand)
            {
                switch ((ViewCommand)command[0])
                {
                    case ViewCommand.InitializePEButtonData:
                        if (command.Length > 1 && command[1] is BaseCardData)
                        {
                            InitializePEButtonData((BaseCardData)command[1]);
                        }
                        break;
                    case ViewCommand.RefreshCardAmount:
                        if (command.Length > 1 && command[1] is int)
                        {
                            RefreshCardAmount((int)command[1], false);
                        }
                        break;
                }
            }
            base.UpdateView(data);
        }

        public void InitializePEButtonData(BaseCardData data)
        {
            entity = data;
            if (entity == null)
            {
                return;
            }
            if (nameText != null)
            {
                nameText.text = Localization.Instance.GetLocalizedString(entity.locNameId);
            }
            if (iconImage != null)
            {
                iconImage.sprite = Resources.Load<Sprite>(entity.identificationName);
            }
            if (greenCheckmark != null)
            {
                greenCheckmark.SetActive(false);
            }
            Card ownedCard = CardInventory.Instance.GetOwnedCardById(entity.identificationName);
            RefreshCardAmount(ownedCard != null ? ownedCard.amount : 0, false);
        }

        public void InitializeCardOpeningReward(Card card, ParkEntityDataButtonCallbackDirectly callback)
        {
            this.card = card;
            callbackDirectly = callback;
            inBuildMenu = false;
            isDraggable = false;
            allowBuildCoasterPart = false;
            InitializePEButtonData(card.entityData);
            RefreshCardAmount(card.amount, false);
        }

        public void RefreshCardAmount(float amount, bool animate)
        {
            cardAmount = Mathf.RoundToInt(amount);
            if (amountText != null)
            {
                amountText.text = cardAmount.ToString();
            }
        }

        public void EnableGreenCheckmark()
        {
            if (greenCheckmark != null)
            {
                greenCheckmark.SetActive(true);
            }
        }

        // EVENTS
        public void UI_OnClick()
        {
            if (callbackDirectly != null)
            {
                callbackDirectly();
                return;
            }
            if (entity == null)
            {
                return;
            }
            if (ClickCallback != null)
            {
                ClickCallback(entity);
                return;
            }
            if (allowBuildCoasterPart)
            {
                if ((entity is CoasterTrainModifierData || entity is CoasterStationModifierData) && entity.GetCard() == null)
                {
                    return; // a modifier the player does not own
                }
                if (entity is CoasterSpecialInsertData)
                {
                    EventSystem.Dispatch(CoasterBuildingEvent.AddSpecialInsert, entity);
                }
                else if (entity is CoasterTrainModifierData || entity is CoasterTrainData)
                {
                    EventSystem.Dispatch(CoasterBuildingEvent.ChangeTrainModifier, entity);
                }
                else if (entity is CoasterStationModifierData || entity is CoasterStationData)
                {
                    EventSystem.Dispatch(CoasterBuildingEvent.ChangeStationModifier, entity);
                }
                return;
            }
            if (inBuildMenu)
            {
                int placingCost = entity is BaseCoasterData ? ((BaseCoasterData)entity).placingCost : entity is BaseParkEntityData ? ((BaseParkEntityData)entity).placingCost : 0;
                if (entity.levelUnlock > Account.Instance.PlayerLevel || !Wallet.Instance.HasEnoughSoftCurrency(placingCost, true))
                {
                    return; // a locked card, or one the wallet can't pay
                }
                EventSystem.Dispatch(ParkEditorEvent.BuildingNewParkEntity, entity);
            }
        }

        /// <summary>The upgrade view's upgrade button: the owned card upgraded (coins and duplicates spent, its level raised).</summary>
        public void UI_UpgradeButton()
        {
            Card ownedCard = entity != null ? CardInventory.Instance.GetOwnedCardById(entity.identificationName) : null;
            if (ownedCard != null && ownedCard.UpgradeCard())
            {
                RefreshCardAmount(ownedCard.amount, true);
            }
        }

        /// <summary>The upgrade view's close button: back to the park.</summary>
        public void UI_CloseButton()
        {
            ViewManager.Instance.RemoveView(viewID);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        /// <summary>
        /// Dragging the card out of the build menu starts building it where the finger is.
        /// </summary>
        public void UI_OnDrag(Vector2 screenPosition)
        {
            if (!isDraggable || !inBuildMenu || entity == null)
            {
                return;
            }
            DragBuildingNewParkEntityCommandStruct command = new DragBuildingNewParkEntityCommandStruct();
            command.parkEntityData = entity;
            command.pos = screenPosition;
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, command);
        }
    }
}
