/*
 * Shows a park-wide heatmap. It tints every park entity and the park entrance with a red-to-green
 * colour, and puts a value label on each marker, for one of five metrics: satisfaction, revenue,
 * load, total value or decoration value. Opening the view sets up the park, builds four gradient
 * bands and draws them as a legend bar, then selects the satisfaction map. Picking a metric starts
 * a coroutine that works out one colour and label per entity over several frames. It caches the
 * results per metric, then applies them while the view has no focus and an empty overlay covers
 * the screen. An optional debug simulation mode reads stats from copied entities filled by virtual
 * peeps instead of the live park.
 */
using UnityEngine;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Copper.Utils;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GameState;

public class HeatmapsView : BaseView, IEventObserver {

    #region Data Structures

    /// <summary>
    /// None is a "nothing selected" marker: setting currentHeatmap to it lets the next
    /// UI_*HeatmapSelected call pass its same-type guard.
    /// </summary>
    public enum HeatmapType {
        Satisfaction, Revenue, Load, Value, DecorationValue, None
    }

    /// <summary>
    /// One computed result per park entity. A null or empty entityText makes the apply loop hide
    /// that entity's icon marker instead of showing a label.
    /// </summary>
    private struct HeatmapInfo {
        public Color entityColor;
        public string entityText;
    }

    #endregion

    #region Serialized Fields

    [SerializeField]
    private GameObject gradientImageGameObject;

    [SerializeField]
    private Text heatmapTitleText;

    [SerializeField]
    private GameObject heatmapTypeSelectionBack;

    [SerializeField]
    private GameObject satisfactionToggleGameObject;

    [SerializeField]
    private GameObject revenueToggleGameObject;

    [SerializeField]
    private GameObject loadToggleGameObject;

    [SerializeField]
    private GameObject parkValueToggleGameObject;

    [SerializeField]
    private GameObject parkDecorationToggleGameObject;

    /// <summary>
    /// Shown only in debug simulation mode. UpdateView forwards partial presimulation results to
    /// it, and UI_CloseButton tells it to finish.
    /// </summary>
    [SerializeField]
    private HeatmapsDebugSim debugSim;

    #endregion

    #region Constants

    // Colors for the gradient bar and the park entities heatmap
    private static readonly Color RED               = new Color(0.85f, 0.0f, 0.0f);
    /// <summary>
    /// RED, RED_TO_YELLOW, YELLOW, YELLOW_TO_GREEN and GREEN are used in this order as the end keys
    /// of the four gradient bands that GetGradients builds, so each colour ends one band and starts
    /// the next.
    /// </summary>
    private static readonly Color RED_TO_YELLOW     = new Color(0.8f, 0.45f, 0.0f);
    private static readonly Color YELLOW            = new Color(0.82f, 0.85f, 0.0f);
    private static readonly Color YELLOW_TO_GREEN   = new Color(0.53f, 0.85f, 0.0f);
    private static readonly Color GREEN             = new Color(0f, 0.85f, 0.03f);
    /// <summary>
    /// Neutral tint for entities with no value for the current metric. It is also the "no band
    /// matched" marker that the colour lookups test against before they fall back to the last
    /// gradient's end colour.
    /// </summary>
    private static readonly Color GRAY              = new Color(0.56f, 0.56f, 0.56f);

    #endregion

    #region Member Fields

    /// <summary>
    /// When true, TintParkEntitiesAndEntrance reads bricks from copied entities and virtual peep
    /// counts rather than the live park.
    /// </summary>
    private bool inDebugSimMode = false;

    // Metadata for view-toggle-bar scaling animation
    private IEnumerator typeSelectionBackCoroutine = null;
    /// <summary>
    /// Captured once in TransitionIn. The slide animation keeps this x position and only takes its
    /// y from the selected toggle.
    /// </summary>
    private float selectionBackWidth;
    private float selectionBackXPosition;

    /// <summary>
    /// The single in-flight heatmap computation. UpdateHeatmap and ResetParkEntitiesTint stop it
    /// before replacing or clearing it, so two runs never tint the park at the same time.
    /// </summary>
    private IEnumerator heatmapLoadingCoroutine;

    private HeatmapType currentHeatmap = HeatmapType.None;
    /// <summary>
    /// Null while the view is closed. TransitionIn must fill it before the first selection, because
    /// the colour lookups index into it directly.
    /// </summary>
    private Gradient[] gradients = null;

    // Subscribed events
    private readonly Type[] eventsToListen = new Type[] { typeof(UIEvent) };

    #endregion

    #region View Methods

    /// <summary>
    /// Sets up the park for heatmap display, starts the simulation watcher and selects the first
    /// map. The order matters: the buffer and gradients must exist before
    /// UI_SatisfactionHeatmapSelected starts the tint coroutine that reads them.
    /// </summary>
    public override void TransitionIn(ViewTransitionComplete onInComplete) {
        OnBackButtonPressed = UI_CloseButton;

        ViewManager.Instance.RemoveView((int)ViewID.MainMenu, null, false);

        EventSystem.Register(this, eventsToListen);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1.0f);

        // Stops any slide left over from a previous opening, then records the selection back's
        // resting x and width, which every later slide uses.
        StopTypeSelectionBackCoroutine();
        SaveSelectionAnimationParameters();
        ParkSettingsManager.Instance.DisableShadows();
        ParkManager.currentPark.PeepSpawner.PeepsActivate(false);
        ParkManager.currentParkManager.GetWorld().SetPropsVisibility(false);

        // HeatMap
        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.HeatmapsState);
        EventSystem.Dispatch<CampaignBoostEvents>(CampaignBoostEvents.OnTrainShouldPause);
        // Tints every entity GRAY at once, so the park looks neutral until the first coroutine
        // replaces the colours.
        InitializeEntityLooks();

        // Load colors and prepare for later
        bufferedHeatmapInfo = new Dictionary<HeatmapType, List<HeatmapInfo>>();
        // The heatmap cache is rebuilt for each opening. If a simulation is running now, a watcher
        // coroutine polls for it to finish and then forces later computations to drop the cache.
        // Otherwise hasFinishedSimulation stays false and cached maps are reused for the rest of
        // the session.
        isWaitingForSimulationResult = SimulationManager.Instance.IsSimulationProcessCurrentlyRunning();
        hasFinishedSimulation = false;
        if (isWaitingForSimulationResult) {
            waitingForSimulationResultCoroutine = WaitForSimulationResults();
            CoroutineRunner.RunCoroutine(waitingForSimulationResultCoroutine);
        } else {
            waitingForSimulationResultCoroutine = null;
        }

        // Gradient bar
        gradients = GetGradients();
        DrawGradientBar();

        // Selection bar
        currentHeatmap = HeatmapType.None;
        // Resetting currentHeatmap to None first makes sure the satisfaction selection is not
        // skipped by its "already selected" guard after a reopening.
        UI_SatisfactionHeatmapSelected(true);

        // Debug simulation
        debugSim.gameObject.SetActive(false);
        inDebugSimMode = false;

        base.TransitionIn(onInComplete);

        // Called again after the base transition. Focus comes back only when the loading coroutine
        // finishes and calls ViewGainedFocus.
        ViewLostFocus();
        MemoryCleaner.CleanMemory();

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "OpenHeatMap");
    }

    /// <summary>
    /// Undoes what TransitionIn changed: event registration, shadows, peeps, props, game state,
    /// entity tints and markers, and the simulation watcher. It then clears gradients and the
    /// selection so the next opening starts fresh.
    /// </summary>
    public override void TransitionOut(ViewTransitionComplete onOutComplete) {
        EventSystem.Unregister(this, eventsToListen);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1.0f);

        StopTypeSelectionBackCoroutine();
        // Also stops any heatmap coroutine still running, so it cannot tint entities after they
        // are reset.
        ResetParkEntitiesTint();

        ParkManager.currentPark.GetParkEntrance().RemoveParkEntranceBuildingTint();
        ParkSettingsManager.Instance.EnableShadows();
        ParkManager.currentPark.PeepSpawner.PeepsActivate(true);
        ParkManager.currentParkManager.GetWorld().SetPropsVisibility(true);
        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.QuitHeatmapsState);
        EventSystem.Dispatch<CampaignBoostEvents>(CampaignBoostEvents.OnTrainShouldResume);
        ParkEntitiesIconMarkerManager.Instance.ShowEntranceIconMarker();

        // The watcher only exists if a simulation was running at opening; stopping it keeps it
        // from setting hasFinishedSimulation after the view closes.
        if (waitingForSimulationResultCoroutine != null) {
            CoroutineRunner.StopCoroutine(waitingForSimulationResultCoroutine);
            waitingForSimulationResultCoroutine = null;
        }

        gradients = null;
        currentHeatmap = HeatmapType.None;

        MemoryCleaner.CleanMemory();
        EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.EnableSeasonal);

        base.TransitionOut(onOutComplete);
    }

    /// <summary>
    /// A bool switches debug simulation mode. true shows the debug panel, hides the revenue, value
    /// and decoration toggles and selects the load map; false restores them and selects
    /// satisfaction. Any other payload of type PresimPartialResults goes to the debug panel.
    /// </summary>
    public override void UpdateView(System.Object data) {
        if (data is bool) {
            bool boolValue = (bool)data;
            if (boolValue) {
                // Debug
                debugSim.gameObject.SetActive(true);
                inDebugSimMode = true;

                // If the load map is already selected, UI_LoadHeatmapSelected returns at once, so
                // turning on debug mode then does not recompute the map.
                revenueToggleGameObject.SetActive(false);
                parkValueToggleGameObject.SetActive(false);
                parkDecorationToggleGameObject.SetActive(false);
                UI_LoadHeatmapSelected(true);
            } else {
                debugSim.gameObject.SetActive(false);
                inDebugSimMode = false;

                revenueToggleGameObject.SetActive(true);
                parkValueToggleGameObject.SetActive(true);
                parkDecorationToggleGameObject.SetActive(true);
                UI_SatisfactionHeatmapSelected(true);
            }
        } else if (data is SimulationManager.PresimPartialResults) {
            debugSim.SetPresimPartialResults((SimulationManager.PresimPartialResults)data);
        }
    }

    #endregion

    #region Selection bar methods

    /// <summary>
    /// Uses the world position x and the RectTransform width. Both feed the start and end points of
    /// ShowTypeSelectionBack.
    /// </summary>
    private void SaveSelectionAnimationParameters() {
        selectionBackXPosition = heatmapTypeSelectionBack.transform.position.x;
        selectionBackWidth = heatmapTypeSelectionBack.GetComponent<RectTransform>().GetWidth();
    }

    private void StopTypeSelectionBackCoroutine() {
        if (typeSelectionBackCoroutine != null) {
            CoroutineRunner.StopCoroutine(typeSelectionBackCoroutine);
            typeSelectionBackCoroutine = null;
        }
    }

    /// <summary>
    /// Stops the previous slide first so two coroutines never move the selection back at the same
    /// time; the newest selection wins.
    /// </summary>
    private void StartTypeSelectionBackCoroutine(float finalYPosition) {
        StopTypeSelectionBackCoroutine();
        typeSelectionBackCoroutine = ShowTypeSelectionBack(finalYPosition);
        CoroutineRunner.RunCoroutine(typeSelectionBackCoroutine);
    }

    /// <summary>
    /// Slides the selection back to the chosen toggle's height over 0.2 seconds of frame time.
    /// </summary>
    private IEnumerator ShowTypeSelectionBack(float finalYPosition) {
        Vector3 endPosition = new Vector3(selectionBackXPosition, finalYPosition, 0f);
        // Subtracting Vector3.left moves the start point to the right, so the back slides in
        // leftwards by its own width, ending at the saved x and the target y.
        Vector3 startPosition = endPosition - (Vector3.left * selectionBackWidth);
        float totalTime = 0.2f;
        float timeElapsed = 0f;

        // The last frame can push timeElapsed past totalTime; Vector3.Lerp clamps t to 1, so the
        // final position is exactly endPosition.
        while (timeElapsed < totalTime) {
            timeElapsed += Time.deltaTime;
            heatmapTypeSelectionBack.transform.position = Vector3.Lerp(startPosition, endPosition, timeElapsed / totalTime);
            yield return null;
        }

        // Clears the handle so StopTypeSelectionBackCoroutine will not try to stop a finished
        // slide.
        typeSelectionBackCoroutine = null;
        yield return null;
    }

    #endregion

    #region UI Methods

    /// <summary>
    /// Toggle callbacks get selected=false when a toggle turns off, and these are ignored. Picking
    /// the metric already shown is also ignored, so no recomputation and no overlay happen for
    /// repeated clicks.
    /// </summary>
    public void UI_SatisfactionHeatmapSelected(bool selected) {
        if (!selected || currentHeatmap == HeatmapType.Satisfaction) {
            return;
        }

        // Skips the tab click sound when another effect is already playing, so it does not stack
        // on the menu-open sound during TransitionIn.
        if (!SoundManager.Instance.IsSoundFXPlaying()) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1.0f);
        }

        currentHeatmap = HeatmapType.Satisfaction;
        if (heatmapTitleText != null) {
            heatmapTitleText.text = Localization.Instance.GetLocalizedString("view__heatmaps__title__satisfaction");
        }

        StartTypeSelectionBackCoroutine(satisfactionToggleGameObject.transform.position.y);
        UpdateHeatmap();
    }

    /// <summary>
    /// Same flow as the satisfaction handler: guard, click sound, title, slide to this toggle's
    /// height, then recompute.
    /// </summary>
    public void UI_RevenueHeatmapSelected(bool selected) {
        if (!selected || currentHeatmap == HeatmapType.Revenue) {
            return;
        }

        if (!SoundManager.Instance.IsSoundFXPlaying()) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1.0f);
        }

        currentHeatmap = HeatmapType.Revenue;
        if (heatmapTitleText != null) {
            heatmapTitleText.text = Localization.Instance.GetLocalizedString("view__heatmaps__title__revenue");
        }

        StartTypeSelectionBackCoroutine(revenueToggleGameObject.transform.position.y);
        UpdateHeatmap();
    }

    /// <summary>
    /// Same flow as the satisfaction handler. UpdateView(true) also calls it to enter debug
    /// simulation mode.
    /// </summary>
    public void UI_LoadHeatmapSelected(bool selected) {
        if (!selected || currentHeatmap == HeatmapType.Load) {
            return;
        }

        if (!SoundManager.Instance.IsSoundFXPlaying()) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1.0f);
        }

        currentHeatmap = HeatmapType.Load;
        if (heatmapTitleText != null) {
            heatmapTitleText.text = Localization.Instance.GetLocalizedString("view__heatmaps__title__load");
        }

        StartTypeSelectionBackCoroutine(loadToggleGameObject.transform.position.y);
        UpdateHeatmap();
    }

    /// <summary>
    /// Same flow as the satisfaction handler, for the total-value map.
    /// </summary>
    public void UI_ParkValueHeatmapSelected(bool selected) {
        if (!selected || currentHeatmap == HeatmapType.Value) {
            return;
        }

        if (!SoundManager.Instance.IsSoundFXPlaying()) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1.0f);
        }

        currentHeatmap = HeatmapType.Value;
        if (heatmapTitleText != null) {
            heatmapTitleText.text = Localization.Instance.GetLocalizedString("view__heatmaps__title__park_value");
        }

        StartTypeSelectionBackCoroutine(parkValueToggleGameObject.transform.position.y);
        UpdateHeatmap();
    }

    /// <summary>
    /// Same flow as the satisfaction handler, for the decoration-value map.
    /// </summary>
    public void UI_ParkDecorationHeatmapSelected(bool selected) {
        if (!selected || currentHeatmap == HeatmapType.DecorationValue) {
            return;
        }

        if (!SoundManager.Instance.IsSoundFXPlaying()) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1.0f);
        }

        currentHeatmap = HeatmapType.DecorationValue;
        if (heatmapTitleText != null) {
            heatmapTitleText.text = Localization.Instance.GetLocalizedString("view__heatmaps__title__decoration_value");
        }

        StartTypeSelectionBackCoroutine(parkDecorationToggleGameObject.transform.position.y);
        UpdateHeatmap();
    }

    /// <summary>
    /// Blocks input, covers the screen with an empty overlay, and restarts the tint computation for
    /// currentHeatmap. The coroutine removes the overlay and gives focus back when it ends.
    /// </summary>
    private void UpdateHeatmap() {
        // Disable the view while the map updates
        ViewLostFocus();

        // Stop the previous loading coroutine and show an empty overlay in case it takes too long to load
        if (heatmapLoadingCoroutine != null) {
            CoroutineRunner.StopCoroutine(heatmapLoadingCoroutine);
            heatmapLoadingCoroutine = null;
        }
        // The overlay is added before the coroutine starts; only the end of
        // TintParkEntitiesAndEntrance removes it.
        ViewManager.Instance.AddView((int)ViewID.EmptyOverlayWindow, null);

        // Begin the effects to add to the park
        heatmapLoadingCoroutine = TintParkEntitiesAndEntrance(currentHeatmap);
        CoroutineRunner.RunCoroutine(heatmapLoadingCoroutine);
    }

    /// <summary>
    /// Returns to the main menu and normal game state. In debug mode it also finishes the debug
    /// simulation and brings back the three toggles that debug mode hid.
    /// </summary>
    public void UI_CloseButton() {
        ViewManager.Instance.RemoveView((int)ViewID.PARK_ENTRANCE_INFO_VIEW_ID);
        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState);
        ViewManager.Instance.AddView((int)ViewID.MainMenu, null);

        if (inDebugSimMode) {
            debugSim.UI_FinishButtonPressed();
            debugSim.gameObject.SetActive(false);
            inDebugSimMode = false;

            revenueToggleGameObject.SetActive(true);
            parkValueToggleGameObject.SetActive(true);
            parkDecorationToggleGameObject.SetActive(true);
        }
    }

    #endregion

    #region Gradient methods

    // Redraws the gradient bar from the current heatmap gradient
    private void DrawGradientBar() {
        // Builds a texture the size of the image's RectTransform and paints each pixel column with
        // one colour. Each row in a column gets the same colour, so the bar varies only
        // horizontally.
        if (gradientImageGameObject != null && gradients != null) {
            float percentageIncrementSize = GetPercentageIncrementSize();
            Image image = gradientImageGameObject.GetComponent<Image>();

            RectTransform imageTransform = image.GetComponent<RectTransform>();
            // The RectTransform size is cast to int to get the texture's pixel size, so fractional
            // widths are truncated.
            int width  = (int)imageTransform.GetWidth();
            int height = (int)imageTransform.GetHeight();
            Texture2D gradientTexture = new Texture2D(width, height);

            for (int i = 0; i < width; i++) {
                // xt runs from 0 at the left column to 1 at the right. For example, with width
                // 201, column 50 gives 0.25.
                float xt = (float)i / (width - 1);

                Color paintingColor = GRAY;
                for (int j = 0; j < gradients.Length; j++) {
                    float percentageStart  = j * percentageIncrementSize;
                    float percentageEnd = percentageStart + percentageIncrementSize;

                    // Finds the first band whose end is past xt and maps xt into that band's 0–1
                    // range. For example, xt 0.25 with four bands of 0.25: band 0 ends at 0.25,
                    // which is not greater, so band 1 is chosen with t 0, giving RED_TO_YELLOW. A
                    // column that no band end exceeds keeps GRAY.
                    if (percentageEnd > xt) {
                        paintingColor = gradients[j].Evaluate((xt - percentageStart) / percentageIncrementSize);
                        break;
                    }
                }

                for (int j = 0; j < height; j++) {
                    gradientTexture.SetPixel(i, j, paintingColor);
                }
            }

            gradientTexture.Apply();
            // A new sprite replaces the old one each time the bar is drawn, with its pivot at the
            // centre.
            image.sprite = Sprite.Create(gradientTexture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        }
    }

    #endregion

    #region Heatmaps methods

    /// <summary>
    /// Works out a colour and label per entity for one metric, yielding two frames per entity, and
    /// caches the list by metric. It then applies all cached results in one pass and tints the
    /// entrance. It always finishes by removing the overlay and restoring focus.
    /// </summary>
    private IEnumerator TintParkEntitiesAndEntrance(HeatmapType heatmapType) {
        ParkEntrance entrance = ParkManager.currentPark.GetParkEntrance();
        float floatPercent = 0;
        SimulationManager simulationManager = SimulationManager.Instance;

        float minValue = 0;
        float maxValueHeatmap = 0;
        // Sets the upper end of the value scale for each metric. Revenue and value use the
        // simulation maxima; the other metrics are already fractions, so their maximum is 1. For
        // revenue, the entrance's hourly revenue is captured here, when the coroutine starts.
        switch (heatmapType) {
            case HeatmapType.Revenue:
                floatPercent = entrance.GetHourlyRevenue();
                maxValueHeatmap = simulationManager.RevenuePerHourMax;
                break;
            case HeatmapType.Load:
                maxValueHeatmap = 1;
                break;
            case HeatmapType.Value:
                maxValueHeatmap = simulationManager.TotalValueMax;
                break;
            case HeatmapType.Satisfaction:
                maxValueHeatmap = 1;
                break;
            case HeatmapType.DecorationValue:
                maxValueHeatmap = 1;
                break;
            default:
                maxValueHeatmap = 1;
                break;
        }
        // With minValue 0 this range equals the maximum, so dividing by it turns raw revenue or
        // value into a fraction of the simulation maximum.
        float maxValuePercent = maxValueHeatmap - minValue;

        // Used for the text shown in the labels
        Localization localization = Localization.Instance;

        ParkEntitiesIconMarkerManager iconMarkerManager = ParkEntitiesIconMarkerManager.Instance;

        // Buffer effects per-entity to avoid repeating calculations, specially when changing the whole park
        List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
        // Once the watched simulation has finished, the flag stays true until the next opening.
        // From then on, every computation drops all cached maps and recomputes them against fresh
        // simulation data.
        if (hasFinishedSimulation)
            bufferedHeatmapInfo.Clear();
        
        // The cache is indexed by position, so reusing it assumes GetParkEntitiesAsList still
        // returns the same entities in the same order and count as when the list was built.
        if (!bufferedHeatmapInfo.ContainsKey(heatmapType)) {
            List<HeatmapInfo> heatmapInfoList = new List<HeatmapInfo>();
            List<ParkEntity> parkEntitiesCopy = null;

            // In debug sim mode the virtual peeps are simulated on a copy of the park entities,
            // so the stats of the actual entities are not affected.
            if (inDebugSimMode) {
                // The copied entities are fetched once per computation and matched to live
                // entities by UniqueId below.
                parkEntitiesCopy = Evrivik.RCTM.AI.SimulationManager.Instance.GetCopyOfEntitiesForPresimulation();
            }

            for (int i = 0; i < parkEntities.Count; i++) {
                ParkEntity parkEntity = parkEntities[i];
                BasicBrick parkEntityBrick = null;

                // In debug sim mode work on the matching copied entity, otherwise on the real park entity.
                if (parkEntitiesCopy != null) {
                    // Linear search over the copies for each live entity. A live entity with no
                    // copy falls back to its own brick.
                    ParkEntity parkEntityCopy = parkEntitiesCopy.Find(entry => entry.UniqueId == parkEntity.UniqueId);
                    if (parkEntityCopy != null) {
                        parkEntityBrick = parkEntityCopy.construction.GetBrick<BasicBrick>();
                    }
                }

                // Fallback: if no copy was found, or not in debug mode, use the real entity.
                if (parkEntityBrick == null) {
                    parkEntityBrick = parkEntity.construction.GetBrick<BasicBrick>();
                }

                // Entities that the metric excludes keep -1, so they stay GRAY and, with no text,
                // lose their marker.
                float floatEntityPercent = -1; // -1 means "none calculated" 
                Color entityColor = GRAY;

                HeatmapInfo info = new HeatmapInfo();

                switch (heatmapType) {
                    case HeatmapType.Revenue:
                        // Revenue skips props and utilities. An entity's cash flow is divided by
                        // the maximum hourly revenue, so half the maximum gives 0.5.
                        if (parkEntity.parkEntityData.cardType != CardTypeEnum.Prop && parkEntity.parkEntityData.cardType != CardTypeEnum.Utilities) {
                            float hourlyRevenue = parkEntityBrick.GetCashFlowWithModifiers();
                            // The cap is maxValueHeatmap, which for revenue is the revenue maximum
                            // itself rather than 1. A ratio above 1 then matches no band and takes
                            // the GRAY fallback to the last gradient colour.
                            floatEntityPercent = Mathf.Min(hourlyRevenue / maxValuePercent, maxValueHeatmap);

                            info.entityText = localization.StringFormatGameCurrencyWithSign(hourlyRevenue);
                        }
                        break;
                    case HeatmapType.Load:
                        // Load leaves out props and maintenance, info booth and janitor booth
                        // entities, which keep the GRAY "no value" look.
                        if (!(parkEntity.parkEntityData is PropData) && !(parkEntity.parkEntityData is MaintenanceData) &&
                                !(parkEntity.parkEntityData is InfoBoothData) && !(parkEntity.parkEntityData is JanitorBoothData)) {
                            float floatEntityLoad = 0;

                            if (inDebugSimMode) {
                                int maxCapacity;
                                // In debug mode, load is virtual peeps over the capacity for the
                                // entity's level. For example, 12 peeps and capacity 40 give 0.3
                                // with the label "12 / 40". If no capacity is reported, the load
                                // stays 0 and the label shows "/ 0".
                                if (parkEntity.MaxCapacity(parkEntity.Level, out maxCapacity)) {
                                    floatEntityLoad = parkEntityBrick.VirtualPeepsInEntity / (float)maxCapacity;
                                } else {
                                    maxCapacity = 0;
                                }
                                floatEntityPercent = Mathf.Min(floatEntityLoad, maxValueHeatmap);

                                info.entityText = parkEntityBrick.VirtualPeepsInEntity.ToString() + " / " + maxCapacity;
                            } else {
                                // Live load comes from the brick. The label rounds up, so 0.301
                                // shows as 31%.
                                floatEntityLoad = parkEntityBrick.GetRideLoad();
                                floatEntityPercent = Mathf.Min(floatEntityLoad, maxValueHeatmap);
                                info.entityText = localization.StringFormatIntPercentage(Mathf.CeilToInt(floatEntityPercent * 100));
                            }
                        }
                        break;
                    case HeatmapType.Value:
                        // Value applies to every entity, props included, as a fraction of the
                        // simulation's maximum total value.
                        float value = parkEntity.TotalInstanceValue;
                        floatEntityPercent = Mathf.Min(value / maxValuePercent, maxValueHeatmap);
                        info.entityText = localization.StringFormatParkValue(value, true);
                        break;
                    case HeatmapType.DecorationValue:
                        // Decoration value also excludes restaurants and shops. An entity with no
                        // DecoratedBrick counts as 0, which falls in band 0 at t 0 and is tinted
                        // RED.
                        if (parkEntity.parkEntityData.cardType != CardTypeEnum.Prop && parkEntity.parkEntityData.cardType != CardTypeEnum.Utilities &&
                                parkEntity.parkEntityData.cardType != CardTypeEnum.Resto && parkEntity.parkEntityData.cardType != CardTypeEnum.Shop) {
                            int decoValue = 0;
                            DecoratedBrick parkDecoratedEntity = parkEntity.construction.GetBrick<DecoratedBrick>();
                            if (parkDecoratedEntity != null) {
                                decoValue = parkDecoratedEntity.DecoValue;
                            }

                            // DecoValue is treated as a percentage: 80 becomes 0.8 and is capped
                            // at 1.
                            float floatEntityPercentRaw = decoValue / 100f;
                            floatEntityPercent = Mathf.Min(floatEntityPercentRaw, maxValueHeatmap);

                            info.entityText = localization.StringFormatIntPercentage(decoValue);
                        }
                        break;
                    case HeatmapType.Satisfaction:
                        if (parkEntity.parkEntityData.cardType != CardTypeEnum.Prop && parkEntity.parkEntityData.cardType != CardTypeEnum.Utilities) {

                            // In debug sim mode, force the average satisfaction to be recalculated from the virtual peeps.
                            if (inDebugSimMode) {
                                parkEntityBrick.CalculateSatisfactionStat();
                            }

                            // AvgSatisfaction is a 0–100 value. For example, 73 becomes 0.73 and
                            // lands in band 2 (0.5–0.75) at t (0.73−0.5)/0.25 = 0.92, close to
                            // YELLOW_TO_GREEN, with the label "+ 73%".
                            float floatEntityPercentRaw = parkEntityBrick.AvgSatisfaction / 100f;
                            floatEntityPercent = Mathf.Min(floatEntityPercentRaw, maxValueHeatmap);

                            info.entityText = "+ " + localization.StringFormatIntPercentage(Mathf.RoundToInt(floatEntityPercent * 100));
                        }
                        break;
                }

                // Yielding here and after each entity spreads the work over two frames per entity,
                // so a large park does not stall a single frame.
                yield return null;

                // Picks the colour with the same band lookup as the legend bar, but with >=, so a
                // value exactly at a band end stays in the lower band. For example, 0.25 maps to
                // the end of band 0, RED_TO_YELLOW.
                if (floatEntityPercent != -1) {
                    float percentageIncrementSize = GetPercentageIncrementSize();
                    for (int j = 0; j < gradients.Length; j++) {
                        float percentageStart = j * percentageIncrementSize;
                        float percentageEnd = percentageStart + percentageIncrementSize;
                        // The bands come from GetPercentageIncrementSize; with four gradients each
                        // covers 0.25.
                        if (percentageEnd >= floatEntityPercent) {
                            entityColor = gradients[j].Evaluate((floatEntityPercent - percentageStart) / percentageIncrementSize);
                            break;
                        }
                    }

                    // Due to rounding issues it might occur the floatPercent doesnt go through an IF in the for loop above and doesnt set a value
                    // in that case color = gray, so we use the last color of the gradient instead.
                    if (entityColor == GRAY) {
                        entityColor = gradients[gradients.Length - 1].Evaluate(1.0f);
                    }
                }

                info.entityColor = entityColor;

                heatmapInfoList.Add(info);

                yield return null;
            }

            // Stored only after every entity is processed. A run that is stopped partway leaves no
            // partial list in the cache.
            bufferedHeatmapInfo[heatmapType] = heatmapInfoList;
        }
        // Apply phase. It runs in a single frame and always tints the live entities' bricks, even
        // when the values came from debug copies.
        for (int i = 0; i < parkEntities.Count; i++) {
            HeatmapInfo info = bufferedHeatmapInfo[heatmapType][i];

            ParkEntity parkEntity = parkEntities[i];
            BasicBrick parkEntityBrick = parkEntity.construction.GetBrick<BasicBrick>();

            parkEntity.SetVisualizingMode(true);
            parkEntityBrick.Tint(info.entityColor);

            // Entities whose metric was not computed have no text, so their marker is hidden; all
            // others switch the marker to heatmap mode with the label.
            if (info.entityText == null || info.entityText.Length == 0) {
                iconMarkerManager.HideParkEntityIconMarker(parkEntity, true);
            }
            else {
                iconMarkerManager.SetParkEntityIconMarkerToHeatmapMode(parkEntity, info.entityText);
            }
        }

        // Tint the entrance and set its marker
        float entrancePercent = -1;
        switch (heatmapType) {
            case HeatmapType.Revenue:
                // The entrance gets a heatmap colour only for revenue and load, using the same
                // maximum and cap as the entities; its revenue was captured at the start of the
                // coroutine.
                entrancePercent = Mathf.Min(floatPercent / maxValuePercent, maxValueHeatmap);
                iconMarkerManager.SetParkEntranceIconMarkerToHeatmapMode(localization.StringFormatGameCurrencyWithSign(floatPercent));
                break;
            case HeatmapType.Load:
                // Entrance load is its current load over its maximum capacity. For example, 150 of
                // 600 gives 0.25 and the label 25%.
                entrancePercent = ((float)entrance.GetCurrentLoad() / (float)entrance.GetMaxCapacity());
                iconMarkerManager.SetParkEntranceIconMarkerToHeatmapMode(localization.StringFormatIntPercentage(Mathf.RoundToInt(entrancePercent * 100)));
                break;
            // For the other metrics the entrance is tinted GRAY and its marker is reset and
            // hidden.
            default:
                ParkManager.currentPark.GetParkEntrance().TintParkEntranceBuilding(GRAY);
                iconMarkerManager.SetParkEntranceIconMarkerToRegularMode();
                iconMarkerManager.HideEntranceIconMarker();
                break;
        }

        // Same band lookup and GRAY fallback as for the entities, applied to the entrance
        // building.
        if (entrancePercent != -1) {
            Color entranceColor = GRAY;
            float percentageIncrementSize = GetPercentageIncrementSize();
            for (int i = 0; i < gradients.Length; i++) {
                float percentageStart = i * percentageIncrementSize;
                float percentageEnd = percentageStart + percentageIncrementSize;
                if (percentageEnd >= entrancePercent) {
                    entranceColor = gradients[i].Evaluate((entrancePercent - percentageStart) / percentageIncrementSize);
                    break;
                }
            }

            // Due to rounding issues it might occur the floatPercent doesnt go through an IF in the for loop above and doesnt set a value
            // in that case color = gray, so we use the last color of the gradient instead.
            if (entranceColor == GRAY) {
                entranceColor = gradients[gradients.Length - 1].Evaluate(1.0f);
            }

            ParkManager.currentPark.GetParkEntrance().TintParkEntranceBuilding(entranceColor);
        }
        
        // Once we finish, hide the empty overlay and re-enable interaction
        ViewManager.Instance.RemoveView((int)ViewID.EmptyOverlayWindow);

        // Clears the handle before giving focus back, so a selection made after this point does
        // not try to stop a finished coroutine.
        heatmapLoadingCoroutine = null;
        ViewGainedFocus();
    }

    /// <summary>
    /// Stops any running computation first so it cannot tint entities again. It then puts every
    /// entity's marker back to regular mode, turns visualising mode off and removes the tint.
    /// </summary>
    private void ResetParkEntitiesTint() {
        if (heatmapLoadingCoroutine != null) {
            CoroutineRunner.StopCoroutine(heatmapLoadingCoroutine);
            heatmapLoadingCoroutine = null;
        }

        ParkEntitiesIconMarkerManager iconMarkerManager = ParkEntitiesIconMarkerManager.Instance;
        iconMarkerManager.SetParkEntranceIconMarkerToRegularMode();

        List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
        for (int i = 0; i < parkEntities.Count; i++) {
            ParkEntity parkEntity = parkEntities[i];
            iconMarkerManager.SetParkEntityIconMarkerToRegularMode(parkEntity);
            parkEntity.SetVisualizingMode(false);
            parkEntity.construction.GetBrick<BasicBrick>().RemoveTint();
        }
    }

    /// <summary>
    /// Hides the entrance marker and turns visualising mode on with a GRAY tint for every entity,
    /// as the neutral base under the first computed map.
    /// </summary>
    private void InitializeEntityLooks() {
        ParkEntitiesIconMarkerManager iconMarkerManager = ParkEntitiesIconMarkerManager.Instance;

        iconMarkerManager.HideEntranceIconMarker();

        List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
        for (int i = 0; i < parkEntities.Count; i++) {
            ParkEntity parkEntity = parkEntities[i];

            parkEntity.SetVisualizingMode(true);
            parkEntity.construction.GetBrick<BasicBrick>().Tint(GRAY);
        }
    }

    #endregion

    #region Utility functions

    /// <summary>
    /// Two fully opaque keys at times 0 and 1, so the gradients only change colour, never
    /// transparency.
    /// </summary>
    private GradientAlphaKey[] GetDefaultGradientAlphaKeys() {
        GradientAlphaKey[] gradientAlphaKeys = new GradientAlphaKey[2];
        gradientAlphaKeys[0].alpha = 1.0f; gradientAlphaKeys[0].time = 0.0f;
        gradientAlphaKeys[1].alpha = 1.0f; gradientAlphaKeys[1].time = 1.0f;
        return gradientAlphaKeys;
    }

    /// <summary>
    /// Builds four two-key gradients that chain red → red-yellow → yellow → yellow-green → green.
    /// Each band's end colour is the next band's start, so the full scale has no jumps.
    /// </summary>
    private Gradient[] GetGradients() {
        GradientAlphaKey[] gradientAlphaKeys = GetDefaultGradientAlphaKeys();

        Gradient gradient1 = new Gradient();
        GradientColorKey[] gradientColorKeys1 = new GradientColorKey[2];
        gradientColorKeys1[0].color = RED; gradientColorKeys1[0].time = 0.0f;
        gradientColorKeys1[1].color = RED_TO_YELLOW; gradientColorKeys1[1].time = 1.0f;
        gradient1.SetKeys(gradientColorKeys1, gradientAlphaKeys);

        Gradient gradient2 = new Gradient();
        GradientColorKey[] gradientColorKeys2 = new GradientColorKey[2];
        gradientColorKeys2[0].color = RED_TO_YELLOW; gradientColorKeys2[0].time = 0.0f;
        gradientColorKeys2[1].color = YELLOW; gradientColorKeys2[1].time = 1.0f;
        gradient2.SetKeys(gradientColorKeys2, gradientAlphaKeys);

        Gradient gradient3 = new Gradient();
        GradientColorKey[] gradientColorKeys3 = new GradientColorKey[2];
        gradientColorKeys3[0].color = YELLOW; gradientColorKeys3[0].time = 0.0f;
        gradientColorKeys3[1].color = YELLOW_TO_GREEN; gradientColorKeys3[1].time = 1.0f;
        gradient3.SetKeys(gradientColorKeys3, GetDefaultGradientAlphaKeys());

        Gradient gradient4 = new Gradient();
        GradientColorKey[] gradientColorKeys4 = new GradientColorKey[2];
        gradientColorKeys4[0].color = YELLOW_TO_GREEN; gradientColorKeys4[0].time = 0.0f;
        gradientColorKeys4[1].color = GREEN; gradientColorKeys4[1].time = 1.0f;
        gradient4.SetKeys(gradientColorKeys4, GetDefaultGradientAlphaKeys());

        return new Gradient[] { gradient1, gradient2, gradient3, gradient4 };
    }

    /// <summary>
    /// Width of one band on the 0–1 scale. Four gradients give 0.25. It returns 0 when there are no
    /// gradients, and the band loops then do not run.
    /// </summary>
    private float GetPercentageIncrementSize() {
        if (gradients == null || gradients.Length == 0) {
            return 0.0f;
        }

        return 1.0f / gradients.Length;
    }

    /// <summary>
    /// Exposes the neutral GRAY that this view uses for uncoloured entities.
    /// </summary>
    public static Color GetViewTintingColor() {
        return GRAY;
    }
    #endregion

    #region IEventObserver implementation

    /// <summary>
    /// The only event handled is the shop button, which closes the heatmap through the same path as
    /// the close button.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data) {
        if (gameEvent is UIEvent) {
            UIEvent uiEvent = (UIEvent)gameEvent;
            switch (uiEvent) {
                case UIEvent.ShopButtonPressed:
                    // Close view when shop button pressed
                    UI_CloseButton();
                    break;
            }
        }
    }

    #endregion

    /// <summary>
    /// Set in TransitionIn when a simulation is running at the time the view opens, and it gates
    /// the polling loop.
    /// </summary>
    private bool isWaitingForSimulationResult = false;
    /// <summary>
    /// Set only by WaitForSimulationResults. While true, each heatmap computation clears the whole
    /// cache first.
    /// </summary>
    private bool hasFinishedSimulation = false;
    private IEnumerator waitingForSimulationResultCoroutine = null;
    /// <summary>
    /// Polls every 0.2 seconds until the simulation reports it is done, then raises
    /// hasFinishedSimulation. One WaitForSeconds instance is reused for all the waits.
    /// </summary>
    private IEnumerator WaitForSimulationResults() {
        if (isWaitingForSimulationResult) {
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.2f);
            while (!Evrivik.RCTM.AI.SimulationManager.Instance.IsSimulationProcessDone()) {
                yield return waitForSecondsInstance;
            }
            hasFinishedSimulation = true;
        }
    }

    // Buffered heatmap info per HeatmapType, so we only need to calculate everything once.
    private Dictionary<HeatmapType, List<HeatmapInfo>> bufferedHeatmapInfo = null;

}
