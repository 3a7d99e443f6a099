/*
 * Builds a scrollable list of achievement cards, one per first-tier achievement, and shows only
 * the cards of the selected category tab. Awake loads the card prefab; Start then wires the tab
 * buttons, creates the cards from the achievement database and positions the visible ones. A medal
 * card moves forward to a later tier while its shown tier is Closed, so it shows the next tier not
 * yet finished. Progress that arrives later through UpdateView is routed to the card with the
 * matching asset name.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Events;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views
{
    public class AchievementsView: BaseView
    {
        /// <summary>
        /// Tab buttons. InitFilters gives button i the entry filters[i], so there can be no more
        /// buttons than entries in filters.
        /// </summary>
        [SerializeField]
        private CategoryButton[] categoryButtons;

        /// <summary>
        /// Parent of every card. SetItemsVisibility looks on this object for the grid layout, size
        /// fitter and RectTransform, and looks above it for the ScrollRect.
        /// </summary>
        [SerializeField]
        private Transform containerViewport;
 
        private const string prefabFilePath = "Achievements/AchievementInfoData";

        private GameObject achievementInfoPrefab;

        /// <summary>
        /// Cards are kept in database order, and that order sets their left-to-right slots in
        /// SetItemsVisibility.
        /// </summary>
        private List<AchievementInfoData> achievementItems = new List<AchievementInfoData>();

        private string[] filters = { "Park", "Coaster" };

        private const string DefaultFilter = "Park";

        private string currentFilter;

        /// <summary>
        /// Awake runs before Start, so the prefab is loaded before AchievementsInit instantiates
        /// it.
        /// </summary>
        void Awake()
        {
            if (achievementInfoPrefab == null)
            {
                achievementInfoPrefab = Resources.Load<GameObject>(prefabFilePath);
            }
        }

        void Start()
        {
            // SetItemsVisibility compares each card with currentFilter, so it must be set before
            // the first layout pass.
            currentFilter = DefaultFilter;

            InitFilters();
            SetSelectedFilterUI(currentFilter);

            // The cards must exist before SetItemsVisibility counts and places them.
            AchievementsInit();
            SetItemsVisibility(currentFilter);
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // Assigning through the property swaps in this handler. The base call then finds it
            // already registered and does not add it a second time.
            OnBackButtonPressed = UI_CloseView;
            base.TransitionIn(onInComplete);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1.0f);

            ViewManager viewManagerInstance = ViewManager.Instance;

			// Hides the rest of the game UI while this view is open. The HUD drops to info-only,
			// the plaque is removed only if it is shown, the environment is removed, and then the
			// game state changes and memory is cleaned. UI_CloseView restores these.
			viewManagerInstance.UpdateView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
			if(viewManagerInstance.IsActiveView(ViewID.InfoPlaqueView))
			{
				viewManagerInstance.RemoveView(ViewID.InfoPlaqueView);				
			}         
            
			viewManagerInstance.RemoveView(ViewID.EnvironmentView);

            EventSystem.Dispatch(GameStateEvent.CleanUIGameState);

			MemoryCleaner.CleanMemory();
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1.0f);

            base.TransitionOut(onOutComplete);
        }

        public void UI_CloseView()
        {
            // Reverses TransitionIn: it re-adds the camera list, environment and HUD and returns
            // the game to its normal state.
            ViewManager.Instance.RemoveView(ViewID.AchievementsView);

            ViewManager viewManagerInstance = ViewManager.Instance;
            viewManagerInstance.AddView(ViewID.CameraListView);
            viewManagerInstance.AddView(ViewID.EnvironmentView);
            viewManagerInstance.AddView(ViewID.MainHUDView);

			EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        /// <summary>
        /// Every card whose AssetName equals assetName gets the new progress, not only the first
        /// one. If the database knows the asset, the card may then advance to a later medal tier.
        /// </summary>
        public void SetSpecificAchievementProgress(AchievementProgress progress, string assetName)
        {
            int count = achievementItems.Count;

            for (int i = 0; i < count; i++)
            {
                if (achievementItems[i].AssetName == assetName)
                {
                    AchievementInfoData materialInfoData = achievementItems[i];

                    AchievementData achievementData = AchievementDatabase.GetAchievementData(assetName);
                    achievementItems[i].SetProgress(progress);
                    if(achievementData != null)
                    {
                        SetNextMedalAchievement(materialInfoData, progress, achievementData);
                    }
                }
            }
        }

        private void AchievementsInit()
        {
            int count = AchievementDatabase.Achievements.Count;
            for (int i = 0; i < count; i++)
            {
                AchievementData data = AchievementDatabase.AchievementsDatabase[i];
                AchievementProgress progress = AchievementManager.Instance.GetAchievementProgress(data.assetName);

                // Only entries with tierNumber 1 or below get a card. Higher tiers are reached
                // through SetNextMedalAchievement.
                if(data.tierNumber > 1)
                {
                    continue;
                }

                // A hidden achievement is listed only once its progress exists and is not Locked.
                // For example, visible false with no progress is skipped, while visible false with
                // InProgress progress is shown.
                if (!data.visible && ( progress == null || progress.State == AchievementState.Locked)  )
                {
                    continue;
                }

                AchievementInfoData infoData =
                Instantiate(achievementInfoPrefab).GetComponent<AchievementInfoData>();
                infoData.SetAchievementInfo(data);

                if (progress != null)
                {
                    infoData.SetProgress(progress);
                    SetNextMedalAchievement(infoData, progress, data);
                }
                else
                {
                    // With no stored progress the card shows InProgress at value 0 and stays on
                    // its first tier.
                    infoData.SetProgressState(AchievementState.InProgress, 0);
                }

                achievementItems.Add(infoData);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position under the new parent.
                infoData.transform.SetParent(containerViewport, false);
            }
        }

        /// <summary>
        /// Advances a medal card by at most two tiers, and each step happens only while the tier
        /// being shown has stored progress that is Closed. For example, if tiers 1 and 2 are Closed
        /// and tier 3 exists, the card shows tier 3. When a next tier has no stored progress, a new
        /// one is made carrying the Value of the progress passed in, so the card keeps the count
        /// already reached.
        /// </summary>
        private void SetNextMedalAchievement(AchievementInfoData infoData, AchievementProgress progress, AchievementData achievement)
        {
            List<AchievementData> achievements = new List<AchievementData>(AchievementDatabase.AchievementsDatabase);
            AchievementData nextAchievementData;

            if (infoData.IsMedalAchievement && TryGetNextMedalAchievement(achievement, achievements, out nextAchievementData))
            {
                infoData.SetAchievementInfo(nextAchievementData);
                AchievementProgress nextAchievementProgress =
                    AchievementManager.Instance.GetAchievementProgress(nextAchievementData.assetName);

                if (nextAchievementProgress != null)
                {
                    infoData.SetProgress(nextAchievementProgress);
                }
                else
                {
                    nextAchievementProgress = new AchievementProgress(nextAchievementData.assetName);
                    nextAchievementProgress.Value = progress.Value;
                    infoData.SetProgress(nextAchievementProgress);
                }
                
                // The second step starts from the tier just shown and is taken only if that tier
                // is also Closed.
                if (TryGetNextMedalAchievement(nextAchievementData, achievements, out nextAchievementData))
                {
                    infoData.SetAchievementInfo(nextAchievementData);
                    nextAchievementProgress = AchievementManager.Instance.GetAchievementProgress(nextAchievementData.assetName);

                    if (nextAchievementProgress != null)
                    {
                        infoData.SetProgress(nextAchievementProgress);
                    }
                    else
                    {
                        nextAchievementProgress = new AchievementProgress(nextAchievementData.assetName);
                        nextAchievementProgress.Value = progress.Value;
                        infoData.SetProgress(nextAchievementProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the next tier's name by replacing the last character of the asset name with
        /// tierNumber + 1; for example, "ab1" at tier 1 gives "ab2". It returns the first entry
        /// whose name contains that text. It returns false with an empty AchievementData when the
        /// current tier has no progress, is not Closed, or no name matches.
        /// </summary>
        private bool TryGetNextMedalAchievement(AchievementData currentData, List<AchievementData> achievements, out AchievementData data)
        {
            AchievementProgress currentAchievementProgress = AchievementManager.Instance.GetAchievementProgress(currentData.assetName);

            if(currentAchievementProgress != null && currentAchievementProgress.State == AchievementState.Closed)
            {
                string achievementAssetName = currentData.assetName.Remove(currentData.assetName.Length - 1) + (currentData.tierNumber + 1).ToString();

                int count = achievements.Count;
                for (int i = 0; i < count; i++)
                {
                    if (achievements[i].assetName.Contains(achievementAssetName))
                    {
                        data = achievements[i];
                        return true;
                    }
                }
            }

            data = new AchievementData();
            return false;
        }

        /// <summary>
        /// Called by a tab with its filter. The tab sound is skipped while any sound effect is
        /// still playing.
        /// </summary>
        public void OnFilterSelected(string filter)
        {
            currentFilter = filter;
            if (!SoundManager.Instance.IsSoundFXPlaying())
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
            }

            SetSelectedFilterUI(currentFilter);
            SetItemsVisibility(currentFilter);
        }

        private void InitFilters()
        {
            int count = categoryButtons.Length;
            for (int i = 0; i < count; i++)
            {
                categoryButtons[i].buildMenuCategory = new BuildMenuFilter();
                categoryButtons[i].buildMenuCategory.filter = filters[i];
            }
        }

        private void SetSelectedFilterUI(string filter)
        {
            int count = categoryButtons.Length;
            for (int i = 0; i < count; i++)
            {
                // Each button is told whether its filter is the selected one, so only matching
                // buttons show as selected.
                categoryButtons[i].Refresh(categoryButtons[i].buildMenuCategory.filter == filter);
            }
        }

        /// <summary>
        /// Shows the cards of one filter and lays them out in one row. The layout part runs only
        /// when a parent ScrollRect and a GridLayoutGroup, ContentSizeFitter and RectTransform on
        /// the container all exist; otherwise cards are only shown or hidden in place. Both callers
        /// pass currentFilter, so the count below and the visibility pass agree.
        /// </summary>
        private void SetItemsVisibility(string filter)
        {
            bool containerUpdated = false;
            Vector3 itemStartPos = -225 * Vector3.right - 480 * Vector3.up;

            ScrollRect scrollView = containerViewport.GetComponentInParent<ScrollRect>();

            if (scrollView)
            {
                GridLayoutGroup gridLayoutGroup = containerViewport.GetComponent<GridLayoutGroup>();

                if (gridLayoutGroup)
                {
                    ContentSizeFitter contentResizer = containerViewport.GetComponent<ContentSizeFitter>();

                    if (contentResizer)
                    {
                        RectTransform containerRectTransform = containerViewport.GetComponent<RectTransform>();

                        if (containerRectTransform)
                        {
                            // Reset scrollview to first element
                            scrollView.horizontalNormalizedPosition = 0;

                            int itemsCount = 0;

                            int count = achievementItems.Count;
                            for (int j = 0; j < count; j++)
                            {
                                if (achievementItems[j].Filter == filter.ToString())
                                {
                                    itemsCount++;
                                }
                            }

                            // Automatic layout is turned off so the manual width and positions set
                            // below are not overridden. The width comes from offsetMax.x = -2016 +
                            // 480 * count; for example, 3 matching cards give -576.
                            gridLayoutGroup.enabled = false;
                            contentResizer.enabled = false;
                            containerRectTransform.offsetMax = -2016 * Vector2.right;
                            containerRectTransform.offsetMax += 480 * itemsCount * Vector2.right;
                            containerUpdated = true;
                        }
                    }
                }
            }

            int achievementItemCount = achievementItems.Count;
            for (int i = 0; i < achievementItemCount; i++)
            {
                if (achievementItems[i].Filter == currentFilter)
                {
                    if (containerUpdated)
                    {
                        // Each shown card sits 480 units right of the previous one. Starting from
                        // x = -225, the first card lands at 255 and the second at 735, and hidden
                        // cards take no slot.
                        itemStartPos += 480 * Vector3.right;
                        achievementItems[i].transform.localPosition = itemStartPos;
                    }

                    achievementItems[i].gameObject.SetActive(true);
                }
                else
                {
                    achievementItems[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Expects an object[] holding { AchievementProgress, asset name string }; any other data
        /// is ignored.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data is object[])
            {
                AchievementProgress achievementProgress =
                    (AchievementProgress)((object[])data)[0];

                string achievementId = (string)((object[])data)[1];

                SetSpecificAchievementProgress(achievementProgress, achievementId);

            }

        }
    }
}
