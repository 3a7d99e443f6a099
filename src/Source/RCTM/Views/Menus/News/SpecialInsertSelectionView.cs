/*
 * Fills a horizontally scrolling list with draggable card buttons for one coaster: its special
 * inserts, or its train or station choices, depending on the requested card type. Callers use the
 * static OpenView, which hands an INITIALIZE command to the view manager. UpdateView then stores
 * the coaster and card type, and the matching Initialize method lists the CardDatabase cards whose
 * coaster type matches. Each list method first counts the cards it will show, widens the content
 * rect by 310 per card and turns off the automatic grid layout, then places the buttons by hand.
 * RefreshView later re-binds the existing buttons, and CloseView removes the view and restores the
 * coaster building widgets.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class SpecialInsertSelectionView : BaseView
    {
        /// <summary>
        /// Commands carried in CoasterCardSelectionViewCommandStruct. INITIALIZE builds the list
        /// from the struct's data, while REFRESH_VIEW only re-binds buttons already in the list.
        /// </summary>
        public enum ViewCommand
        {
            INITIALIZE,
            REFRESH_VIEW
        }

        /// <summary>
        /// Chooses which card database InitializeCards reads. Only TRAIN_MODIFIERS and
        /// STATION_MODIFIERS add a leading regular-option button.
        /// </summary>
        public enum ViewCardType
        {
            SPECIAL_INSERTS,
            TRAIN_MODIFIERS,
            STATION_MODIFIERS
        }

        /// <summary>
        /// Payload that reaches UpdateView as data. For REFRESH_VIEW only viewCommand is read, so
        /// coasterBrick may stay null.
        /// </summary>
        public struct CoasterCardSelectionViewCommandStruct
        {
            public CoasterBrick coasterBrick;
            public ViewCommand viewCommand;
            public ViewCardType viewCardType;
        }

        #region ATTRIBUTES
        /// <summary>
        /// Parent of the created buttons. The list methods look on it for a RectTransform,
        /// GridLayoutGroup and ContentSizeFitter, and in its parents for a ScrollRect; they size
        /// and position by hand only when all four are found.
        /// </summary>
        [SerializeField]
        private Transform listContent;

        /// <summary>
        /// Instantiated once per listed card. It needs a ParkEntityDataButton component, since the
        /// GetComponent result is used without a check.
        /// </summary>
        [SerializeField]
        private GameObject parkEntityDataButtonPrefab;

        /// <summary>
        /// Its coaster type filters the cards and its current modifiers decide the checkmark; only
        /// InitializeView sets it.
        /// </summary>
        private CoasterBrick coasterBrick;
        private ViewCardType currentViewCardType;
        #endregion

        #region OVERRIDE METHODS
        /// <summary>
        /// Null data and any payload that is not a CoasterCardSelectionViewCommandStruct are
        /// ignored, so the list stays untouched.
        /// </summary>
        public override void UpdateView(System.Object data)
        {
            if(data != null)
            {
                if(data is CoasterCardSelectionViewCommandStruct)
                {
                    CoasterCardSelectionViewCommandStruct cardSelectionData = (CoasterCardSelectionViewCommandStruct)data;

                    switch (cardSelectionData.viewCommand)
                    {
                        case ViewCommand.INITIALIZE:
                            InitializeView(cardSelectionData);
                            break;

                        case ViewCommand.REFRESH_VIEW:
                            RefreshCards();
                            break;
                    }
                }
            }
        }
        #endregion

        #region CUSTOM METHODS
        private void InitializeView(CoasterCardSelectionViewCommandStruct commandStruct)
        {
            // With no coaster there is nothing to filter by, so the view closes at once, which
            // also restores the building panels through CloseView.
            if(commandStruct.coasterBrick == null)
            {
                CloseView();
                return;
            }

            this.coasterBrick = commandStruct.coasterBrick;
            this.currentViewCardType = commandStruct.viewCardType;

            // The fields are stored first because InitializeCards and the list methods read them
            // instead of taking parameters.
            InitializeCards();
        }

        /// <summary>
        /// Dispatches on the card type saved by InitializeView; a value outside the three cases
        /// builds nothing.
        /// </summary>
        private void InitializeCards()
        {
            switch (currentViewCardType)
            {
                case ViewCardType.SPECIAL_INSERTS:
                    InitializeSpecialInsertsCards();
                    break;

                case ViewCardType.TRAIN_MODIFIERS:
                    InitializeTrainModifierCards();
                    break;

                case ViewCardType.STATION_MODIFIERS:
                    InitializeStationModifierCards();
                    break;
            }
        }

        /// <summary>
        /// Lists the special inserts for the coaster's type in database order, with no regular
        /// option and no checkmark.
        /// </summary>
        private void InitializeSpecialInsertsCards()
        {
            if (CardDatabase.CoasterSpecialInsertDatabase != null)
            {
                int si_count = CardDatabase.CoasterSpecialInsertDatabase.Count;

                CoasterSpecialInsertData coasterSpecialInsertData;
                GameObject parkEntityDataButtonGO;
                ParkEntityDataButton parkEntityDataButton;

                // Stays false when any layout component is missing; the buttons then keep whatever
                // position the grid layout gives them.
                bool setAnchorPosition = false;
                Vector3 anchoredPosition = -120.0f * Vector3.right - 195.0f * Vector3.up;  // Works perfect with (310, 310) cell Size and (0, 10) spacing between cells.

                ScrollRect scrollRect = listContent.GetComponentInParent<ScrollRect>();
                if(scrollRect)
                {
                    GridLayoutGroup gridLayoutGroup = listContent.GetComponent<GridLayoutGroup>();
                    if(gridLayoutGroup)
                    {
                        ContentSizeFitter contentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                        if(contentSizeFitter)
                        {
                            RectTransform listContentRectTransform = listContent.GetComponent<RectTransform>();
                            if(listContentRectTransform)
                            {
                                // Scrolls back to the left edge so the new list starts at its
                                // first card.
                                scrollRect.horizontalNormalizedPosition = 0.0f;

                                // This first pass only counts, using the same filter as the
                                // creation loop below, so the content width is known before any
                                // button exists.
                                int si_qttCards = 0;

                                for (int si_index = 0; si_index < si_count; si_index++)
                                {
                                    coasterSpecialInsertData = CardDatabase.CoasterSpecialInsertDatabase[si_index];

                                    if (coasterSpecialInsertData.coasterType == coasterBrick.baseCoasterData.coasterType)
                                    {
                                        // A card with a non-empty seasonal tag is skipped when the
                                        // tag differs from SeasonalManager's current one and the
                                        // player does not own the card. Cards with no tag always
                                        // pass, and owned seasonal cards pass out of season.
                                        if(!string.Equals(coasterSpecialInsertData.seasonal, string.Empty) && !string.Equals(coasterSpecialInsertData.seasonal, SeasonalManager.Instance.Seasonal)
                                           && CardInventory.Instance.GetOwnedCardById(coasterSpecialInsertData.identificationName) == null)
                                            continue;

                                        ++si_qttCards;
                                    }
                                }

                                // The grid and size fitter are switched off so they cannot
                                // override the width and positions set by hand below.
                                gridLayoutGroup.enabled = false;
                                contentSizeFitter.enabled = false;

                                // The right offset starts at -1970 and grows 310 per card; for 3
                                // cards offsetMax.x becomes -1970 + 930 = -1040. Assigning the
                                // whole Vector2 also sets offsetMax.y to 0.
                                listContentRectTransform.offsetMax = -1970.0f * Vector2.right;
                                listContentRectTransform.offsetMax += 310.0f * si_qttCards * Vector2.right;

                                setAnchorPosition = true;
                            }
                        }
                    }
                }

                for (int si_index = 0; si_index < si_count; si_index++)
                {
                    coasterSpecialInsertData = CardDatabase.CoasterSpecialInsertDatabase[si_index];

                    if (coasterSpecialInsertData.coasterType == coasterBrick.baseCoasterData.coasterType)
                    {
                        if (!string.Equals(coasterSpecialInsertData.seasonal, string.Empty) && !string.Equals(coasterSpecialInsertData.seasonal, SeasonalManager.Instance.Seasonal)
                            && CardInventory.Instance.GetOwnedCardById(coasterSpecialInsertData.identificationName) == null)
                            continue;

                        // The second pass creates a button for each card that passes the same
                        // filter as the count above.
                        parkEntityDataButtonGO = GameObject.Instantiate(parkEntityDataButtonPrefab);
                        parkEntityDataButton = parkEntityDataButtonGO.GetComponent<ParkEntityDataButton>();

                        parkEntityDataButton.isDraggable = true;
                        parkEntityDataButton.allowBuildCoasterPart = true;

                        parkEntityDataButton.InitializePEButtonData(coasterSpecialInsertData);

                        // With worldPositionStays false, the button keeps the prefab's local
                        // values instead of its world position.
                        parkEntityDataButton.transform.SetParent(listContent, false);

                        // The offset is added before it is assigned, so the first card lands at x
                        // = -120 + 310 = 190, the next at 500, and so on, with y fixed at -195.
                        if (setAnchorPosition)
                        {
                            anchoredPosition += 310.0f * Vector3.right;
                            parkEntityDataButton.transform.localPosition = anchoredPosition;
                        }

                        // During a tutorial step only the first matching card is created, while
                        // the content width set above still counts every match.
                        if (TutorialManager.Instance.IsInStep)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the train list: a regular-train button first, then each train modifier card for
        /// the coaster's type, with a checkmark on whichever is currently applied.
        /// </summary>
        private void InitializeTrainModifierCards()
        {
            if (coasterBrick == null)
                return;

            bool setAnchorPosition = false;
            Vector3 anchoredPosition = -120.0f * Vector3.right - 195.0f * Vector3.up;  // Works perfect with (310, 310) cell Size and (0, 10) spacing between cells.

            ScrollRect scrollRect = listContent.GetComponentInParent<ScrollRect>();
            if (scrollRect)
            {
                GridLayoutGroup gridLayoutGroup = listContent.GetComponent<GridLayoutGroup>();
                if (gridLayoutGroup)
                {
                    ContentSizeFitter contentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                    if (contentSizeFitter)
                    {
                        RectTransform listContentRectTransform = listContent.GetComponent<RectTransform>();
                        if (listContentRectTransform)
                        {
                            scrollRect.horizontalNormalizedPosition = 0.0f;

                            // Starts at 1 so the width also covers the regular option button
                            // created before the modifier cards.
                            int si_qttCards = 1;
                            int si_count = CardDatabase.CoasterTrainModifierDatabase.Count;
                            for (int si_index = 0; si_index < si_count; si_index++)
                            {
                                CoasterTrainModifierData tempCoasterTrainModifierData = CardDatabase.CoasterTrainModifierDatabase[si_index];

                                if (tempCoasterTrainModifierData.coasterType == coasterBrick.baseCoasterData.coasterType)
                                {
                                    if (!string.Equals(tempCoasterTrainModifierData.seasonal, string.Empty) && !string.Equals(tempCoasterTrainModifierData.seasonal, SeasonalManager.Instance.Seasonal)
                                       && CardInventory.Instance.GetOwnedCardById(tempCoasterTrainModifierData.identificationName) == null)
                                        continue;

                                    ++si_qttCards;
                                }
                            }

                            gridLayoutGroup.enabled = false;
                            contentSizeFitter.enabled = false;

                            listContentRectTransform.offsetMax = -1970.0f * Vector2.right;
                            listContentRectTransform.offsetMax += 310.0f * si_qttCards * Vector2.right;

                            setAnchorPosition = true;
                        }
                    }
                }
            }

            // Regular Option:
            CoasterTrainData coasterTrainData = coasterBrick.baseCoasterData.GetCoasterTrainData();
            // The regular train button always takes the first slot (x = 190 when placed by hand),
            // so the modifier cards start at 500.
            GameObject parkEntityDataButton0GO = GameObject.Instantiate(parkEntityDataButtonPrefab);
            ParkEntityDataButton parkEntityDataButton0 = parkEntityDataButton0GO.GetComponent<ParkEntityDataButton>();

            parkEntityDataButton0.isDraggable = true;
            parkEntityDataButton0.allowBuildCoasterPart = true;

            parkEntityDataButton0.InitializePEButtonData(coasterTrainData);

            parkEntityDataButton0.transform.SetParent(listContent, false);

            if (setAnchorPosition)
            {
                anchoredPosition += 310.0f * Vector3.right;
                parkEntityDataButton0.transform.localPosition = anchoredPosition;
            }

            // Owned Cards:
            CoasterTrainModifierData coasterTrainModifierData = coasterBrick.GetCoasterTrainModifierData();
            // A coaster without a train modifier uses the regular train. The regular button then
            // gets the checkmark and no modifier button can.
            bool enableRegularCheckmark = (coasterTrainModifierData == null);
            if (enableRegularCheckmark)
                parkEntityDataButton0.EnableGreenCheckmark();

            if (CardDatabase.CoasterTrainModifierDatabase != null)
            {
                CoasterTrainModifierData tempCoasterTrainModifierData;

                int si_count = CardDatabase.CoasterTrainModifierDatabase.Count;
                for (int si_index = 0; si_index < si_count; si_index++)
                {
                    tempCoasterTrainModifierData = CardDatabase.CoasterTrainModifierDatabase[si_index];

                    if (tempCoasterTrainModifierData.coasterType == coasterBrick.baseCoasterData.coasterType)
                    {
                        if (!string.Equals(tempCoasterTrainModifierData.seasonal, string.Empty) && !string.Equals(tempCoasterTrainModifierData.seasonal, SeasonalManager.Instance.Seasonal)
                            && CardInventory.Instance.GetOwnedCardById(tempCoasterTrainModifierData.identificationName) == null)
                            continue;

                        GameObject parkEntityDataButtonGO = GameObject.Instantiate(parkEntityDataButtonPrefab);
                        ParkEntityDataButton parkEntityDataButton = parkEntityDataButtonGO.GetComponent<ParkEntityDataButton>();

                        parkEntityDataButton.isDraggable = true;
                        parkEntityDataButton.allowBuildCoasterPart = true;

                        parkEntityDataButton.InitializePEButtonData(tempCoasterTrainModifierData);

                        parkEntityDataButton.transform.SetParent(listContent, false);

                        if (setAnchorPosition)
                        {
                            anchoredPosition += 310.0f * Vector3.right;
                            parkEntityDataButton.transform.localPosition = anchoredPosition;
                        }

                        // Matches by identificationName. Since enableRegularCheckmark is false
                        // here, coasterTrainModifierData is not null.
                        if (!enableRegularCheckmark && (string.Equals(tempCoasterTrainModifierData.identificationName, coasterTrainModifierData.identificationName)))
                            parkEntityDataButton.EnableGreenCheckmark();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same layout and checkmark logic as InitializeTrainModifierCards, applied to
        /// station data and the station modifier database.
        /// </summary>
        private void InitializeStationModifierCards()
        {
            if (coasterBrick == null)
                return;

            bool setAnchorPosition = false;
            Vector3 anchoredPosition = -120.0f * Vector3.right - 195.0f * Vector3.up;  // Works perfect with (310, 310) cell Size and (0, 10) spacing between cells.

            ScrollRect scrollRect = listContent.GetComponentInParent<ScrollRect>();
            if (scrollRect)
            {
                GridLayoutGroup gridLayoutGroup = listContent.GetComponent<GridLayoutGroup>();
                if (gridLayoutGroup)
                {
                    ContentSizeFitter contentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                    if (contentSizeFitter)
                    {
                        RectTransform listContentRectTransform = listContent.GetComponent<RectTransform>();
                        if (listContentRectTransform)
                        {
                            scrollRect.horizontalNormalizedPosition = 0.0f;

                            // Starts at 1 to leave room for the regular station button.
                            int si_qttCards = 1;
                            int si_count = CardDatabase.CoasterStationModifierDatabase.Count;
                            for (int si_index = 0; si_index < si_count; si_index++)
                            {
                                CoasterStationModifierData tempCoasterStationModifierData = CardDatabase.CoasterStationModifierDatabase[si_index];

                                if (tempCoasterStationModifierData.coasterType == coasterBrick.baseCoasterData.coasterType)
                                {
                                    if (!string.Equals(tempCoasterStationModifierData.seasonal, string.Empty) && !string.Equals(tempCoasterStationModifierData.seasonal, SeasonalManager.Instance.Seasonal)
                                       && CardInventory.Instance.GetOwnedCardById(tempCoasterStationModifierData.identificationName) == null)
                                        continue;

                                    ++si_qttCards;
                                }
                            }

                            gridLayoutGroup.enabled = false;
                            contentSizeFitter.enabled = false;

                            listContentRectTransform.offsetMax = -1970.0f * Vector2.right;
                            listContentRectTransform.offsetMax += 310.0f * si_qttCards * Vector2.right;

                            setAnchorPosition = true;
                        }
                    }
                }
            }

            // Regular Option:
            CoasterStationData coasterStationData = coasterBrick.baseCoasterData.GetCoasterStationData();
            GameObject parkEntityDataButton0GO = GameObject.Instantiate(parkEntityDataButtonPrefab);
            ParkEntityDataButton parkEntityDataButton0 = parkEntityDataButton0GO.GetComponent<ParkEntityDataButton>();

            parkEntityDataButton0.isDraggable = true;
            parkEntityDataButton0.allowBuildCoasterPart = true;

            parkEntityDataButton0.InitializePEButtonData(coasterStationData);

            parkEntityDataButton0.transform.SetParent(listContent, false);

            if (setAnchorPosition)
            {
                anchoredPosition += 310.0f * Vector3.right;
                parkEntityDataButton0.transform.localPosition = anchoredPosition;
            }

            // Owned Cards:
            CoasterStationModifierData coasterStationModifierData = coasterBrick.GetCoasterStationModifierData();
            // When the coaster has no station modifier, the regular station button is marked as
            // the current choice.
            bool enableRegularCheckmark = (coasterStationModifierData == null);
            if (enableRegularCheckmark)
                parkEntityDataButton0.EnableGreenCheckmark();

            if (CardDatabase.CoasterStationModifierDatabase != null)
            {
                CoasterStationModifierData tempCoasterStationModifierData;

                int si_count = CardDatabase.CoasterStationModifierDatabase.Count;
                for (int si_index = 0; si_index < si_count; si_index++)
                {
                    tempCoasterStationModifierData = CardDatabase.CoasterStationModifierDatabase[si_index];

                    if (tempCoasterStationModifierData.coasterType == coasterBrick.baseCoasterData.coasterType)
                    {
                        if (!string.Equals(tempCoasterStationModifierData.seasonal, string.Empty) && !string.Equals(tempCoasterStationModifierData.seasonal, SeasonalManager.Instance.Seasonal)
                            && CardInventory.Instance.GetOwnedCardById(tempCoasterStationModifierData.identificationName) == null)
                            continue;

                        GameObject parkEntityDataButtonGO = GameObject.Instantiate(parkEntityDataButtonPrefab);
                        ParkEntityDataButton parkEntityDataButton = parkEntityDataButtonGO.GetComponent<ParkEntityDataButton>();

                        parkEntityDataButton.isDraggable = true;
                        parkEntityDataButton.allowBuildCoasterPart = true;

                        parkEntityDataButton.InitializePEButtonData(tempCoasterStationModifierData);

                        parkEntityDataButton.transform.SetParent(listContent, false);

                        if (setAnchorPosition)
                        {
                            anchoredPosition += 310.0f * Vector3.right;
                            parkEntityDataButton.transform.localPosition = anchoredPosition;
                        }

                        // Only the modifier whose identificationName equals the coaster's current
                        // one gets the checkmark.
                        if (!enableRegularCheckmark && (string.Equals(tempCoasterStationModifierData.identificationName, coasterStationModifierData.identificationName)))
                            parkEntityDataButton.EnableGreenCheckmark();
                    }
                }
            }
        }

        /// <summary>
        /// Re-binds each existing button to its own entity rather than rebuilding, so the children
        /// and their positions stay as they were. Every child of listContent must carry a
        /// ParkEntityDataButton.
        /// </summary>
        private void RefreshCards()
        {
            if (listContent.childCount > 0)
            {
                int listChilds_qtt = listContent.childCount;
                for (int index = 0; index < listChilds_qtt; index++)
                {
                    ParkEntityDataButton parkEntityDataButton = listContent.GetChild(index).GetComponent<ParkEntityDataButton>();
                    parkEntityDataButton.InitializePEButtonData(parkEntityDataButton.entity);
                }
            }
        }

        /// <summary>
        /// Hook for the close button; TransitionIn also binds it to the back button.
        /// </summary>
        public void UI_CloseView()
        {
            CloseView();
        }

        #region STATIC METHODS
        /// <summary>
        /// The brick and card type travel in the command struct, handed to the view manager with
        /// this view's id. UpdateView acts on them when they arrive as data.
        /// </summary>
        public static void OpenView(CoasterBrick coasterBrick, ViewCardType viewCardType)
        {
            CoasterCardSelectionViewCommandStruct commandStruct = new CoasterCardSelectionViewCommandStruct();
            commandStruct.viewCommand = ViewCommand.INITIALIZE;
            commandStruct.viewCardType = viewCardType;
            commandStruct.coasterBrick = coasterBrick;

            ViewManager.Instance.AddView((int)ViewID.SpecialInsertSelectionView, commandStruct);
        }

        /// <summary>
        /// Does nothing unless the view is active, so callers can call it at any time. Only
        /// viewCommand is set.
        /// </summary>
        public static void RefreshView()
        {
            if (ViewManager.Instance.IsActiveView((int)ViewID.SpecialInsertSelectionView))
            {
                CoasterCardSelectionViewCommandStruct commandStruct = new CoasterCardSelectionViewCommandStruct();
                commandStruct.viewCommand = ViewCommand.REFRESH_VIEW;

                ViewManager.Instance.UpdateView((int)ViewID.SpecialInsertSelectionView, commandStruct);
            }
        }

        /// <summary>
        /// The building panels, suggested action text and node widgets are restored even when the
        /// view was not active.
        /// </summary>
        public static void CloseView()
        {
            if (ViewManager.Instance.IsActiveView((int)ViewID.SpecialInsertSelectionView))
                ViewManager.Instance.RemoveView((int)ViewID.SpecialInsertSelectionView);

            CoasterBuildingView.OpenButtonsPanel();
            CoasterBuildingView.OpenSuggestedActionText();

            CoasterNodeEditorView.TurnOnNodeWidgets();
        }
        #endregion

        #region TRANSITIONS
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // Routes the back button to the same close path as the close button.
            OnBackButtonPressed = UI_CloseView;
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // Memory cleanup and the close sound both run before the base transition out.
            MemoryCleaner.CleanMemory();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

            base.TransitionOut(onOutComplete);
        }
        #endregion
        #endregion
    }
}
