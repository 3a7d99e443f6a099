/*
 * Lets the player recolour a park entity by picking colour cards. UpdateView stores the entity in
 * the static parentEntity, fills the list with one button per colour card the player may use, and
 * sets the header texts. The four Select…Ui methods choose which part of a coaster the next pick
 * applies to. ChooseColor then writes the colour either to the coaster's chosen part or to the
 * entity's main colour, and announces the change with a ParkChanged event.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ChangeColorView : BaseView
    {
        #region SerializeFields

        [SerializeField]
        private Transform listContent;

        [SerializeField]
        private Text headerName;

        [SerializeField]
        private Text headerType;

        /// <summary>
        /// Swatch images that show each coaster part's current colour; SelectedImage always points
        /// at one of them, and ChooseColor compares by reference to decide which coaster property
        /// to set.
        /// </summary>
        [SerializeField]
        private Image TrackSpineColor;

        [SerializeField]
        private Image TrackRailColor;

        [SerializeField]
        private Image SupportColor;

        [SerializeField]
        private Image StationColor;

        /// <summary>
        /// Highlight images; each Select…Ui method enables exactly one of them so the highlight
        /// matches the part that SelectedImage targets.
        /// </summary>
        [SerializeField]
        private Image TrackSpineSelector;

        [SerializeField]
        private Image TrackRailSelector;

        [SerializeField]
        private Image SupportSelector;

        [SerializeField]
        private Image StationSelector;

        [SerializeField]
        private GameObject parkEntityDataButtonPrefab;

        #endregion
        #region Fields

        /// <summary>
        /// Static, so it holds the last entity opened even after the view closes; ChooseColor reads
        /// it on every pick.
        /// </summary>
        [NonSerialized]
        public static ParkEntity parentEntity;

        [NonSerialized]
        Image SelectedImage;

        #endregion

        /// <summary>
        /// Data that is null or not a ParkEntity is ignored, leaving the previous entity and
        /// buttons in place.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data != null && data is ParkEntity)
            {
                parentEntity = (ParkEntity)data;
                InitializeButton();

                headerName.text = Localization.Instance.GetLocalizedString(parentEntity.parkEntityData.locNameId);
                // Only coaster stations show a type line; every other entity gets an empty type
                // text.
                if (parentEntity.parkEntityData is CoasterStationData)
                {
                    headerType.text = ((CoasterStationData)parentEntity.parkEntityData).coasterType.ToString();
                }
                else
                {
                    headerType.text = string.Empty;
                }
                // Defaults the target to the track spine, so a colour picked before any Select…Ui
                // call recolours the spine.
                SelectedImage = TrackSpineColor;
            }
        }

        /// <summary>
        /// Spawns one button per colour card under listContent and routes each button's click to
        /// ChooseColor; the loop does nothing when the card database is null.
        /// </summary>
        private void InitializeButton()
        {
            if (CardDatabase.AllCardDatabase != null)
            {
                int count = CardDatabase.AllCardDatabase.Count;
                for (int i = 0; i < count; i++)
                {
                    if (CardDatabase.AllCardDatabase[i].cardType == CardTypeEnum.Color)
                    {
                        BaseCardData entity = CardDatabase.AllCardDatabase[i];

                        // A seasonal card is hidden only if all three hold: it has a season tag,
                        // that tag is not the current season, and the player owns no copy. For
                        // example, a card tagged with a past season still appears if it is in the
                        // inventory.
                        if (entity.seasonal != string.Empty && entity.seasonal != SeasonalManager.Instance.Seasonal && CardInventory.Instance.GetOwnedCardById(entity.identificationName) == null)
                        {
                            continue;
                        }

                        var entityDateButton = Instantiate(this.parkEntityDataButtonPrefab);
                        var scriptDateButton = entityDateButton.GetComponent<ParkEntityDataButton>();

                        scriptDateButton.InitializePEButtonData(entity);
                        scriptDateButton.transform.SetParent(this.listContent.transform, false);

                        scriptDateButton.ClickCallback = ChooseColor;
                    }
                }
            }
        }

        /// <summary>
        /// Cards that are not colour cards are ignored. The swatch is tinted first, so the coaster
        /// branch reads its colour back from SelectedImage.
        /// </summary>
        public void ChooseColor(BaseCardData entity)
        {
            if (entity.cardType == CardTypeEnum.Color)
            {
                ColorData newEntity = entity as ColorData;
                Color color = newEntity.GetCardColor();

                SelectedImage.color = color;

                CoasterBrick coaster = parentEntity.construction.GetBrick<CoasterBrick>();
                ParkChangedEventParameter parkChangedEvent = new ParkChangedEventParameter();
                // A coaster gets the colour on the single part matching SelectedImage, and
                // ApplyColors redraws it. Any other entity gets the colour, its card id and a
                // non-default flag on its Main colour part.
                if (coaster != null)
                {
                    if (this.SelectedImage == TrackSpineColor)
                    {
                        coaster.TrackSpineColor = this.SelectedImage.color;
                    }
                    else if (this.SelectedImage == TrackRailColor)
                    {
                        coaster.TrackRailColor = this.SelectedImage.color;
                    }
                    else if (this.SelectedImage == SupportColor)
                    {
                        coaster.SupportColor = this.SelectedImage.color;
                    }
                    else if (this.SelectedImage == StationColor)
                    {
                        coaster.StationColor = this.SelectedImage.color;
                    }
                    coaster.ApplyColors();
                    parkChangedEvent.parkEntiyChanged = parentEntity; // its colours are kept with its own saved data
                }
                else
                {
                    ParkEntityComponent component = parentEntity.gameObject.GetComponent<ParkEntityComponent>();
                    component.SetCustomColor(EntityColorParts.Main, color);
                    component.SetCustomColorId(EntityColorParts.Main, newEntity.identificationName);
                    component.SetIsDefaultColor(EntityColorParts.Main, false);
                }
                // Sent in both branches; only the coaster branch fills parkEntiyChanged, so for
                // other entities the event carries no entity.
                EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedEvent);
            }
        }

        public void CloseUi()
        {
            CloseView();
        }

        public void SelectTrackSpineUi()
        {
            TrackSpineSelector.enabled = true;
            TrackRailSelector.enabled = false;
            SupportSelector.enabled = false;
            StationSelector.enabled = false;
            this.SelectedImage = TrackSpineColor;
        }

        public void SelectTrackRailUi()
        {
            TrackSpineSelector.enabled = false;
            TrackRailSelector.enabled = true;
            SupportSelector.enabled = false;
            StationSelector.enabled = false;
            this.SelectedImage = TrackRailColor;
        }

        public void SelectSupportUi()
        {
            TrackSpineSelector.enabled = false;
            TrackRailSelector.enabled = false;
            SupportSelector.enabled = true;
            StationSelector.enabled = false;
            this.SelectedImage = SupportColor;
        }

        public void SelectStationUi()
        {
            TrackSpineSelector.enabled = false;
            TrackRailSelector.enabled = false;
            SupportSelector.enabled = false;
            StationSelector.enabled = true;
            this.SelectedImage = StationColor;
        }

        #region Static Methods

        /// <summary>
        /// The entity is handed to the view manager as view data, and UpdateView accepts it only
        /// when it is a ParkEntity.
        /// </summary>
        public static void OpenView(ParkEntity entity)
        {
            ViewManager.Instance.AddView(ViewID.ChangeColorView, entity);
        }

        public static void CloseView()
        {
            ViewManager.Instance.RemoveView(ViewID.ChangeColorView, null);
        }

        #endregion

        #region Transition Events

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
            base.TransitionIn(onInComplete);
        }

        /// <summary>
        /// Leaving the view also signals the game state to quit colour variation, after the close
        /// sound starts.
        /// </summary>
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            EventSystem.Dispatch(GameStateEvent.QuitColorVariationState);
            base.TransitionOut(onOutComplete);
        }

        #endregion
    }
}
