/*
 * Drives the coaster test-run results screen. ShowResults stores one CoasterEditEINResultsInfo,
 * fills the detailed and previous-results texts, zeroes the three shown excitement, intensity and
 * nausea numbers, and starts the banner animator. Animator events then advance einResultsStep and
 * start UpdateEINValuesAccordingToStep, which counts the numbers up through base set, special
 * insert, design bonus and total score using LerpValueText. Opening the detailed panel or closing
 * the screen calls StopEINResultsAnimation, which stops running coroutines and writes the final
 * values at once. Coroutine handles and lerp flags are shared fields, so ShowResults must run
 * first to reset them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;

public class CoasterEditEINResultsView : MonoBehaviour
{
    //ENUM FOR THE DIFFERENT STEPS OF THE RESULT SEQUENCE
    public enum EIN_RESULTS_STEP
    {
        /// <summary>
        /// The order of these values matters. The step advances with ++, so each value must stay
        /// one above the one before it, and None follows TotalScoreStep as the state after the last
        /// step.
        /// </summary>
        BaseSetStep = 0,
        SpecialInsertStep = 1,
        DesignBonusStep = 2,
        TotalScoreStep = 3,
        None = 4
    }

    #region Variables
    //CURRENT STEP AND CURRENT DISPLAYED EIN VALUES OF THE SEQUENCE
    private EIN_RESULTS_STEP einResultsStep;
    /// <summary>
    /// These hold the target of the last requested count-up, not the number on screen. The
    /// Update*ValueText methods store the new value here while the lerp is still running, and later
    /// steps add to these or subtract from them.
    /// </summary>
    private int currentExcitementValue;
    private int currentIntensityValue;
    private int currentNauseaValue;
    /// <summary>
    /// Each flag is set while a LerpValueText coroutine for that stat runs. While it is set, a
    /// further update request stores its value but starts no new count-up.
    /// </summary>
    private bool currentlyLerpingExcitementValue;
    private bool currentlyLerpingIntensityValue;
    private bool currentlyLerpingNauseaValue;
    /// <summary>
    /// These handles let StopEINResultsAnimation stop the exact coroutine instances. A non-null
    /// handle also tells it that a sequence step or count-up was cut short.
    /// </summary>
    private IEnumerator updatingEINValuesCoroutine;
    private IEnumerator excitementValueLerpingCoroutine;
    private IEnumerator intensityValueLerpingCoroutine;
    private IEnumerator nauseaValueLerpingCoroutine;

    //STRUCT USED TO CAPTURE ALL THE RESULTS COMING FROM SIMULATION.
    public struct CoasterEditEINResultsInfo
    {
        /// <summary>
        /// Base set values come from baseCoasterData, and the special insert values are added on
        /// top. excitementValue, intensityValue and nauseaValue are the final totals, so the design
        /// bonus shown is the total minus base and special insert.
        /// </summary>
        public BaseCoasterData baseCoasterData;
        public int specialInsertExcitementValue;
        public int specialInsertIntensityValue;
        public int specialInsertNauseaValue;
        public int excitementValue;
        public int intensityValue;
        public int nauseaValue;
        public int coasterLength;
        public float coasterDuration;
        public float averageSpeed;
        public float averageBanking;
        public int dropCount;
        public float airtimeCount;
        public int inversionCount;
        public float averageHigh;
        /// <summary>
        /// If all three previous values are zero, the run counts as having no earlier results, and
        /// the total score step keeps the previous-results panel and its arrow hidden.
        /// </summary>
        public int previousIntensity;
        public int previousExcitement;
        public int previousNausea;

        /// <summary>
        /// The argument order differs from the field order. The three totals come after
        /// averageHigh, and the previous values are taken as excitement, intensity, nausea, so
        /// callers passing arguments by position must follow this parameter list.
        /// </summary>
        public CoasterEditEINResultsInfo(BaseCoasterData baseCoasterData, int specialInsertExcitementValue, int specialInsertIntensityValue, int specialInsertNauseaValue, int coasterLength,
                                         float coasterDuration, float averageSpeed, float averageBanking, int dropCount, float airtimeCount, int inversionCount,
                                         float averageHigh, int excitementValue, int intensityValue, int nauseaValue, int previousExcitement, int previousIntensity, int previousNausea)
        {
            this.baseCoasterData = baseCoasterData;
            this.specialInsertExcitementValue = specialInsertExcitementValue;
            this.specialInsertIntensityValue = specialInsertIntensityValue;
            this.specialInsertNauseaValue = specialInsertNauseaValue;
            this.excitementValue = excitementValue;
            this.intensityValue = intensityValue;
            this.nauseaValue = nauseaValue;
            this.coasterLength = coasterLength;
            this.coasterDuration = coasterDuration;
            this.averageSpeed = averageSpeed;
            this.averageBanking = averageBanking;
            this.dropCount = dropCount;
            this.airtimeCount = airtimeCount;
            this.inversionCount = inversionCount;
            this.averageHigh = averageHigh;
            this.previousIntensity = previousIntensity;
            this.previousExcitement = previousExcitement;
            this.previousNausea = previousNausea;
        }
    }

    //CONSTANTS
    private const float EIN_VALUES_TOTAL_LERP_TIME = 0.3f;
    /// <summary>
    /// Each count-up takes 0.3 seconds however far it moves, so a jump of 5 and a jump of 500
    /// finish together. The pause between lerps separates one stat's count from the next.
    /// </summary>
    private const float EIN_VALUES_TIME_BETWEEN_LERPS = 0.3f;
    /// <summary>
    /// This is the delay between an added-value number popping in and its stat starting to count.
    /// The total score step also waits this long before the previous-results panel appears.
    /// </summary>
    private const float EIN_ADDED_VALUES_ANIMATION_TIME = 0.5f;

    private readonly string EIN_DIFF_PLUS_SIGN = "+";
    private readonly string EIN_RESULTS_EIN_VALUE_ZERO = "0";

    /// <summary>
    /// These names must match the Animator states exactly. StopEINResultsAnimation checks the
    /// banner's current state against these four names to decide whether to jump to the final
    /// values.
    /// </summary>
    private readonly string EIN_RESULTS_BANNER_QUICK_ANIMATION_NAME = "anim_einResultsView_Entry";
    private readonly string EIN_RESULTS_BANNER_START_ANIMATION = "anim_einResultsView_Start";
    private readonly string EIN_RESULTS_BANNER_TRANSITION_ANIMATION = "anim_einResultsView_Transition";
    private readonly string EIN_RESULTS_BANNER_END_ANIMATION = "anim_einResultsView_End";

    private readonly string EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME = "anim_AddedValueNumberEntry";
    private readonly string EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME = "anim_AddedValueNumberExit";

    /// <summary>
    /// These clips are played on the previous-results panel animator. Hidden puts the panel
    /// straight into its closed state when the front panel returns.
    /// </summary>
    private readonly string EIN_RESULTS_PREVIOUS_RESULTS_ENTRY_ANIMATION_NAME = "anim_einPreviousResults_Entry";
    private readonly string EIN_RESULTS_PREVIOUS_RESULTS_EXIT_ANIMATION_NAME = "anim_einPreviousResults_Exit";
    private readonly string EIN_RESULTS_PREVIOUS_RESULTS_HIDDEN_ANIMATION_NAME = "anim_einPreviousResults_Hidden";

    /// <summary>
    /// Differences use green for a gain in excitement or intensity and red for a loss. Nausea uses
    /// the two colors the other way round, as SetEINDifferencesText shows.
    /// </summary>
    private readonly Color EIN_DIFF_NEUTRAL_COLOR = Color.white;
    private readonly Color EIN_DIFF_POSITIVE_COLOR = new Color(0.2f/255f, 210/255f, 0.2f/255f);
    private readonly Color EIN_DIFF_NEGATIVE_COLOR = new Color(235/255f, 40/255f, 29/255f);

    /// <summary>
    /// These waits are cached so the sequence coroutines yield the same objects on each step
    /// instead of allocating new ones.
    /// </summary>
    private WaitForSeconds waitForEINAddedValuesInstance = new WaitForSeconds(EIN_ADDED_VALUES_ANIMATION_TIME);
    private WaitForSeconds waitForEINBetweenLerpsInstance = new WaitForSeconds(EIN_VALUES_TIME_BETWEEN_LERPS);

    //CURRENT RESULTS VALUES
    private CoasterEditEINResultsInfo coasterTestRunResults;
    /// <summary>
    /// Tracks whether the previous-results panel is open. UI_OpenPreviousResultsPanel toggles it,
    /// while the total score step and ShowEINResults set it, and the arrow rotation follows it.
    /// </summary>
    private bool isShowingPreviousResults;
    private bool hasPreviousresults;

    //UI REFERENCES - FRONT PANEL
    [SerializeField] private Text testResultsTitle;
    [SerializeField] private RectTransform testResultsButtonsPanel;
    [SerializeField] private RectTransform testResultsEINStatsPanel;
    [SerializeField] private Text excitementValueText;
    [SerializeField] private Text intensityValueText;
    [SerializeField] private Text nauseaValueText;

    [SerializeField] private RectTransform excitementAddedValueRectTransform;
    [SerializeField] private RectTransform intensityAddedValueRectTransform;
    [SerializeField] private RectTransform nauseaAddedValueRectTransform;
    [SerializeField] private Text excitementAddedValueText;
    [SerializeField] private Text intensityAddedValueText;
    [SerializeField] private Text nauseaAddedValueText;

    [SerializeField] private Animator excitementAddedValueAnimator;
    [SerializeField] private Animator intensityAddedValueAnimator;
    [SerializeField] private Animator nauseaAddedValueAnimator;

    /// <summary>
    /// This is the banner animator whose clips drive the sequence through the AnimEvent_ methods.
    /// StopEINResultsAnimation disables it to freeze the banner when the sequence is cut short.
    /// </summary>
    [SerializeField] private Animator einResultsViewAnimator;

    [SerializeField] private Animator einPreviousResultsPanelAnimator;

    [SerializeField] private Text excitementRatingText;
    [SerializeField] private Text intensityRatingText;
    [SerializeField] private Text nauseaRatingText;

    //UI REFERENCES - BACK PANEL
    [SerializeField] private RectTransform testResultsDetailedStatsPanel;
    [SerializeField] private Text coasterLengthText;
    [SerializeField] private Text durationText;
    [SerializeField] private Text averageSpeedText;
    [SerializeField] private Text averageBankingText;
    [SerializeField] private Text dropCountText;
    [SerializeField] private Text airtimeCountText;
    [SerializeField] private Text inversionCountText;
    [SerializeField] private Text averageHighText;

    [SerializeField] private RectTransform previousResultsTransform;
    [SerializeField] private RectTransform openClosePreviousResultsArrowImage;
    [SerializeField] private RectTransform openClosePreviousResultsArrowObject;
    [SerializeField] private Text previousResultsExcitementText;
    [SerializeField] private Text previousResultsIntensityText;
    [SerializeField] private Text previousResultsNauseaText;
    [SerializeField] private Text previousResultsExcitementRatingText;
    [SerializeField] private Text previousResultsIntensityRatingText;
    [SerializeField] private Text previousResultsNauseaRatingText;
    [SerializeField] private Text previousResultsExcitementDifferenceText;
    [SerializeField] private Text previousResultsIntensityDifferenceText;
    [SerializeField] private Text previousResultsNauseaDifferenceText;
    #endregion

    #region FirstCountSequence

    /// <summary>
    /// Starts a new test run: it resets all sequence state, fills every text that does not animate,
    /// and starts the banner from its first frame. The rating texts are filled now from the final
    /// totals but stay hidden until the total score step.
    /// </summary>
    public void ShowResults(CoasterEditEINResultsInfo coasterEditEINResultsInfo)
    {
        //SET THE SEQUENCE TO WAIT FOR THE FIRST ANIMATION
        einResultsStep = EIN_RESULTS_STEP.BaseSetStep;

        //RESET EIN VALUES
        currentExcitementValue = 0;
        currentIntensityValue = 0;
        currentNauseaValue = 0;
        // The shown numbers start from 0 so the base set step counts up from nothing.
        excitementValueText.text = EIN_RESULTS_EIN_VALUE_ZERO;
        intensityValueText.text = EIN_RESULTS_EIN_VALUE_ZERO;
        nauseaValueText.text = EIN_RESULTS_EIN_VALUE_ZERO;
        currentlyLerpingExcitementValue = false;
        currentlyLerpingIntensityValue = false;
        currentlyLerpingNauseaValue = false;
        // Clearing the handles here means StopEINResultsAnimation will not stop or short-circuit
        // anything left from an earlier run.
        updatingEINValuesCoroutine = null;
        excitementValueLerpingCoroutine = null;
        intensityValueLerpingCoroutine = null;
        nauseaValueLerpingCoroutine = null;

        //SET BANNER RATING VALUES TO THE CORRESPONDING LOCALIZED TEXT
        SetIntensityRatingText(coasterEditEINResultsInfo.intensityValue);
        SetExcitementRatingText(coasterEditEINResultsInfo.excitementValue);
        SetNauseaRatingText(coasterEditEINResultsInfo.nauseaValue);
        // The ratings are hidden so they are not seen while the numbers count. The total score
        // step or StopEINResultsAnimation reveals them.
        excitementRatingText.gameObject.SetActive(false);
        intensityRatingText.gameObject.SetActive(false);
        nauseaRatingText.gameObject.SetActive(false);

        //SET DETAILED RESULTS FROM SIMULATION
        SetCoasterLengthText(coasterEditEINResultsInfo.coasterLength);
        SetCoasterDurationText(coasterEditEINResultsInfo.coasterDuration);
        SetCoasterAverageSpeedText(coasterEditEINResultsInfo.averageSpeed);
        SetAverageBankingText(coasterEditEINResultsInfo.averageBanking);
        SetDropCountText(coasterEditEINResultsInfo.dropCount);
        SetAirtimeCountText(coasterEditEINResultsInfo.airtimeCount);
        SetInversionCountText(coasterEditEINResultsInfo.inversionCount);
        SetAverageHighText(coasterEditEINResultsInfo.averageHigh);

        // The results are stored before the banner texts below read baseCoasterData from them. All
        // later steps and AnimEvent_ methods read this copy.
        coasterTestRunResults = coasterEditEINResultsInfo;

        //SET BANNER VALUES TO BASE SET VALUES
        testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__base_set");
        // The added-value labels first show the base set amounts. Later steps overwrite them with
        // the special insert and design bonus amounts.
        intensityAddedValueText.text = coasterTestRunResults.baseCoasterData.Intensity.ToString();
        excitementAddedValueText.text = coasterTestRunResults.baseCoasterData.Excitement.ToString();
        nauseaAddedValueText.text = coasterTestRunResults.baseCoasterData.Nausea.ToString();

        //SET PREVIOUS RESULTS AND DIFFERENCES TEXT
        SetPreviousIntensityValueAndRatingText(coasterEditEINResultsInfo.previousIntensity);
        SetPreviousExcitementValueAndRatingText(coasterEditEINResultsInfo.previousExcitement);
        SetPreviousNauseaValueAndRatingText(coasterEditEINResultsInfo.previousNausea);

        // Each difference is the final total minus the previous value. For example, excitement 42
        // against a previous 35 gives +7 in the positive color.
        SetEINDifferencesText((coasterEditEINResultsInfo.excitementValue - coasterEditEINResultsInfo.previousExcitement),
            (coasterEditEINResultsInfo.intensityValue - coasterEditEINResultsInfo.previousIntensity),
            (coasterEditEINResultsInfo.nauseaValue - coasterEditEINResultsInfo.previousNausea));

        //SET IF THE RESULTS ARE CONSIDERED FIRST TRY
        hasPreviousresults = (coasterEditEINResultsInfo.previousExcitement != 0 || coasterEditEINResultsInfo.previousIntensity != 0 ||
            coasterEditEINResultsInfo.previousNausea != 0);

        //ENABLE FRONT PANEL UI & DISABLE BACK PANEL UI
        testResultsTitle.gameObject.SetActive(true);
        testResultsDetailedStatsPanel.gameObject.SetActive(false);
        previousResultsTransform.gameObject.SetActive(false);
        // The arrow starts closed and hidden. The total score step shows it only when there are
        // previous results.
        SetArrowRotation(false);
        openClosePreviousResultsArrowObject.gameObject.SetActive(false);
        testResultsEINStatsPanel.gameObject.SetActive(true);
        testResultsButtonsPanel.gameObject.SetActive(true);
        excitementAddedValueRectTransform.gameObject.SetActive(true);
        intensityAddedValueRectTransform.gameObject.SetActive(true);
        nauseaAddedValueRectTransform.gameObject.SetActive(true);

        //ACTIVATE GAMEOBJECT AND START ANIMATOR
        gameObject.SetActive(true);
        einResultsViewAnimator.enabled = true;
        // Layer -1 and normalized time 0 restart the start clip from its first frame, even if it
        // was already playing.
        einResultsViewAnimator.Play(EIN_RESULTS_BANNER_START_ANIMATION, -1, 0);
    }

    #region Support
    //LERPING FUNCTION. TIME DOES NOT UPDATE BASED ON VALUE BUT STATIC
    public void UpdateExcitementValueText(int newValue)
    {
        // Only one count-up per stat runs at a time. If one is still running, no new one starts
        // and only currentExcitementValue changes, so the text stops at the running lerp's target
        // while the stored value moves on.
        if (excitementValueText && !currentlyLerpingExcitementValue)
        {
            currentlyLerpingExcitementValue = true;
            excitementValueLerpingCoroutine = LerpValueText(excitementValueText, currentExcitementValue, newValue);
            StartCoroutine(excitementValueLerpingCoroutine);
        }
        // The value is stored at once, before the lerp finishes, so the next step's sums start
        // from this target.
        currentExcitementValue = newValue;
    }
    /// <summary>
    /// Follows the same rules as UpdateExcitementValueText, for intensity.
    /// </summary>
    public void UpdateIntensityValueText(int newValue)
    {
        if (intensityValueText && !currentlyLerpingIntensityValue)
        {
            currentlyLerpingIntensityValue = true;
            intensityValueLerpingCoroutine = LerpValueText(intensityValueText, currentIntensityValue, newValue);
            StartCoroutine(intensityValueLerpingCoroutine);
        }
        currentIntensityValue = newValue;
    }
    /// <summary>
    /// Follows the same rules as UpdateExcitementValueText, for nausea.
    /// </summary>
    public void UpdateNauseaValueText(int newValue)
    {
        if (nauseaValueText && !currentlyLerpingNauseaValue)
        {
            currentlyLerpingNauseaValue = true;
            nauseaValueLerpingCoroutine = LerpValueText(nauseaValueText, currentNauseaValue, newValue);
            StartCoroutine(nauseaValueLerpingCoroutine);
        }
        currentNauseaValue = newValue;
    }

    //LERPING CORUTINE
    public IEnumerator LerpValueText(Text valueText, int beforeLerpValue, int postLerpValue)
    {
        // Counts the text from beforeLerpValue to postLerpValue over EIN_VALUES_TOTAL_LERP_TIME,
        // one update per frame. The int cast truncates, so counting 0 to 10 shows 5 at 0.15
        // seconds and 4 at 0.149 seconds.
        float startValue = (float)beforeLerpValue;
        float endValue = (float)postLerpValue;
        float timeElapsed = 0f;

        // The looping progress sound starts with each count and is stopped when that count reaches
        // its end.
        SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar, 1f);
        while (timeElapsed < EIN_VALUES_TOTAL_LERP_TIME)
        {
            timeElapsed += Time.deltaTime;
            // Mathf.Lerp clamps t to 1, and the loop runs once more after timeElapsed reaches 0.3.
            // The last frame therefore always writes postLerpValue exactly.
            int value = (int)Mathf.Lerp(startValue, endValue, timeElapsed / EIN_VALUES_TOTAL_LERP_TIME);
            valueText.text = value.ToString();
            yield return null;
        }
        SoundManager.Instance.StopLoopingSoundFX();

        // Matches the Text reference back to its stat to clear that stat's flag and handle. A Text
        // that is none of the three leaves every flag untouched.
        if (valueText == excitementValueText)
        {
            currentlyLerpingExcitementValue = false;
            excitementValueLerpingCoroutine = null;
        }
        else if (valueText == intensityValueText)
        {
            currentlyLerpingIntensityValue = false;
            intensityValueLerpingCoroutine = null;
        }
        else if (valueText == nauseaValueText)
        {
            currentlyLerpingNauseaValue = false;
            nauseaValueLerpingCoroutine = null;
        }
    }
    #endregion
    #endregion

    #region Animation events
    //METHODS BEING CALLED BY THE ANIMATOR EVENTS
    public void AnimEvent_UpdateTitleTextAccordingToStep()
    {
        Debug.Log("Updating title: " + einResultsStep);

        // This reads einResultsStep before AnimEvent_UpdateEINValuesAccordingToStep advances it.
        // The title event must therefore fire earlier in a clip than the values event for the
        // title to match the step being shown.
        switch(einResultsStep)
        {
            case EIN_RESULTS_STEP.BaseSetStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__base_set");
                // Only the base set plays all three added-value entries together. The special
                // insert and design bonus steps play them one at a time inside
                // UpdateEINValuesAccordingToStep.
                intensityAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                excitementAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                nauseaAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                break;
            case EIN_RESULTS_STEP.SpecialInsertStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__special_insert");
                intensityAddedValueText.text = coasterTestRunResults.specialInsertIntensityValue.ToString();
                excitementAddedValueText.text = coasterTestRunResults.specialInsertExcitementValue.ToString();
                nauseaAddedValueText.text = coasterTestRunResults.specialInsertNauseaValue.ToString();
                break;
            case EIN_RESULTS_STEP.DesignBonusStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__design");
                // The design bonus is what remains after base set and special insert. With a final
                // intensity of 50, base 30 and special insert 5, currentIntensityValue is 35 and
                // the label shows 15.
                intensityAddedValueText.text = (coasterTestRunResults.intensityValue - currentIntensityValue).ToString();
                excitementAddedValueText.text = (coasterTestRunResults.excitementValue - currentExcitementValue).ToString();
                nauseaAddedValueText.text = (coasterTestRunResults.nauseaValue - currentNauseaValue).ToString();
                break;
            // The total score step changes only the title, and the added-value labels keep the
            // design bonus amounts.
            case EIN_RESULTS_STEP.TotalScoreStep:
                testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__total_score");
                break;
        }
    }

    public void AnimEvent_UpdateEINValuesAccordingToStep()
    {
        Debug.Log("Updating EIN Values: " + einResultsStep);

        // StartCoroutine runs the coroutine up to its first yield before returning, so the
        // coroutine sees the step before the switch below advances it. The base set branch has no
        // yield and finishes entirely inside this call.
        updatingEINValuesCoroutine = UpdateEINValuesAccordingToStep(einResultsStep);
        StartCoroutine(updatingEINValuesCoroutine);

        switch (einResultsStep)
        {
            // Base set always moves on to the special insert step. It skips straight to design
            // bonus when no special insert value is positive; for example, values 0, -2, 0 skip
            // it.
            case EIN_RESULTS_STEP.BaseSetStep: {
                    einResultsStep++;

                    //IF THERE WERE NO SPECIAL GESTURES SKIP STEPWISE
                    if (coasterTestRunResults.specialInsertExcitementValue <= 0 && coasterTestRunResults.specialInsertIntensityValue <= 0 &&
                        coasterTestRunResults.specialInsertNauseaValue <= 0)
                    {
                        einResultsStep++;
                    }
                }break;

            case EIN_RESULTS_STEP.SpecialInsertStep:
                //INCREMENT STEP
                einResultsStep++;
                break;

            case EIN_RESULTS_STEP.DesignBonusStep:
                //INCREMENT STEP
                einResultsStep++;
                break;
            // After total score the step becomes None, which matches no case here or in the
            // coroutine, so later events leave the display as it is.
            case EIN_RESULTS_STEP.TotalScoreStep:
                //INCREMENT STEP
                einResultsStep++;
                break;
            default:
                break;
        }
    }
    #endregion

    #region EIN_Results_Coroutine
    //EIN RESULTS SEQUENCE COROUTINE
    public IEnumerator UpdateEINValuesAccordingToStep(EIN_RESULTS_STEP einResultStep) {
        // The switch reads the einResultsStep field, not the einResultStep argument. Both hold the
        // same value only because AnimEvent_UpdateEINValuesAccordingToStep starts this coroutine
        // before advancing the field.
        switch (einResultsStep)
        {
            // Base set needs no count-up here because the AnimEvent_BaseSetUpdate* methods already
            // count it. This branch only dismisses the added values and plays the banner
            // transition.
            case EIN_RESULTS_STEP.BaseSetStep:
                intensityAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                excitementAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                nauseaAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                einResultsViewAnimator.Play(EIN_RESULTS_BANNER_TRANSITION_ANIMATION, -1, 0);
                break;

            // Each stat pops in, waits 0.5 seconds, starts its count, then waits 0.3 seconds
            // before the next. The three counts run back to back, and the step lasts about 2.4
            // seconds before the transition.
            case EIN_RESULTS_STEP.SpecialInsertStep:
                //PLAY SPECIAL INSERT INTENSITY
                intensityAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
                yield return waitForEINAddedValuesInstance;
                // Adds the special insert amount to the stored target from the base set; for
                // example, 30 + 5 counts intensity to 35.
                UpdateIntensityValueText(currentIntensityValue + coasterTestRunResults.specialInsertIntensityValue);
                yield return waitForEINBetweenLerpsInstance;

                //PLAY SPECIAL INSERT EXCITEMENT
                excitementAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
                yield return waitForEINAddedValuesInstance;
                UpdateExcitementValueText(currentExcitementValue + coasterTestRunResults.specialInsertExcitementValue);
                yield return waitForEINBetweenLerpsInstance;

                //PLAY SPECIAL INSERT NAUSEA
                nauseaAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
                yield return waitForEINAddedValuesInstance;
                UpdateNauseaValueText(currentNauseaValue + coasterTestRunResults.specialInsertNauseaValue);
                yield return waitForEINBetweenLerpsInstance;

                //EIN RESULTS BANNER PLAY TRANSITION ANIMATION AND ADDED VALUES OUT
                intensityAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                excitementAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                nauseaAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                einResultsViewAnimator.Play(EIN_RESULTS_BANNER_TRANSITION_ANIMATION, -1, 0);
                break;

            // The design bonus counts straight to the final totals instead of adding an amount, so
            // the numbers end on the simulation results whatever the earlier steps added.
            case EIN_RESULTS_STEP.DesignBonusStep:
                //PLAY DESIGN BONUS INTENSITY
                intensityAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
                yield return waitForEINAddedValuesInstance;
                UpdateIntensityValueText(coasterTestRunResults.intensityValue);
                yield return waitForEINBetweenLerpsInstance;

                //PLAY DESIGN BONUS EXCITEMENT
                excitementAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
                yield return waitForEINAddedValuesInstance;
                UpdateExcitementValueText(coasterTestRunResults.excitementValue);
                yield return waitForEINBetweenLerpsInstance;

                //PLAY DESIGN BONUS NAUSEA
                nauseaAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_ENTRY_ANIMATION_NAME, -1, 0);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
                yield return waitForEINAddedValuesInstance;
                UpdateNauseaValueText(coasterTestRunResults.nauseaValue);
                yield return waitForEINBetweenLerpsInstance;

                //EIN RESULTS BANNER PLAY TRANSITION ANIMATION AND ADDED VALUES OUT
                intensityAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                excitementAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                nauseaAddedValueAnimator.Play(EIN_RESULTS_ADDED_VALUE_EXIT_ANIMATION_NAME, -1, 0);
                einResultsViewAnimator.Play(EIN_RESULTS_BANNER_TRANSITION_ANIMATION, -1, 0);
                break;

            // Total score has no count-up. It ends the banner and reveals the ratings, then after
            // 0.5 seconds handles the previous-results panel.
            case EIN_RESULTS_STEP.TotalScoreStep:
                //STOP ANIMATION. ENABLE RATING TEXT.
                einResultsViewAnimator.Play(EIN_RESULTS_BANNER_END_ANIMATION, -1, 0);
                excitementRatingText.gameObject.SetActive(true);
                intensityRatingText.gameObject.SetActive(true);
                nauseaRatingText.gameObject.SetActive(true);

                //WAIT UNTIL COMPLETE ANIMATION
                yield return new WaitForSeconds(EIN_ADDED_VALUES_ANIMATION_TIME);

                //ENABLE THE PREVIOUS PANEL. 
                previousResultsTransform.gameObject.SetActive(hasPreviousresults);
                SetArrowRotation(true);
                openClosePreviousResultsArrowObject.gameObject.SetActive(hasPreviousresults);

                einPreviousResultsPanelAnimator.Play(EIN_RESULTS_PREVIOUS_RESULTS_ENTRY_ANIMATION_NAME);
                isShowingPreviousResults = true;
                SetArrowRotation(true);
                break;
        }
        yield return null;
    }

    #endregion

    #region Event_Triggers
    //METHODS CALLED BY THE ANIMATION EVENTS. DEFINE EIN VALUE UPDATES
    public void AnimEvent_BaseSetUpdateIntensityValue()
    {
        // Base set counts start from the current value, which ShowResults set to 0, so each one
        // adds the base amount on top of zero.
        UpdateIntensityValueText(currentIntensityValue + coasterTestRunResults.baseCoasterData.Intensity);
    }

    public void AnimEvent_BaseSetUpdateExcitementValue()
    {
        UpdateExcitementValueText(currentExcitementValue + coasterTestRunResults.baseCoasterData.Excitement);
    }

    public void AnimEvent_BaseSetUpdateNauseaValue()
    {
        UpdateNauseaValueText(currentNauseaValue + coasterTestRunResults.baseCoasterData.Nausea);
    }

    public void AnimEvent_PlayTitlePoppingSound()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
    }

    public void AnimEvent_PlayElementPoppingSound()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
    }

    /// <summary>
    /// Finishes any running sequence first so the final values are written, then hides all four
    /// panels. The view's own GameObject stays active.
    /// </summary>
    public void CloseResultsScreen()
    {
        StopEINResultsAnimation();
        testResultsDetailedStatsPanel.gameObject.SetActive(false);
        testResultsEINStatsPanel.gameObject.SetActive(false);
        testResultsButtonsPanel.gameObject.SetActive(false);
        testResultsTitle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Brings the display to the total score state at once. shortCircuitAnimation records whether
    /// any sequence or count coroutine was stopped.
    /// </summary>
    private void StopEINResultsAnimation()
    {
        //CHECKS TO DETERMINE IF COMPLETE VALUES HAVE TO BE UPDATED
        bool shortCircuitAnimation = false;
        // updatingEINValuesCoroutine is cleared only here and in ShowResults. Once any step has
        // started, it stays set after that coroutine ends, so this branch runs on every later call
        // until the next ShowResults.
        if (updatingEINValuesCoroutine != null)
        {
            StopCoroutine(updatingEINValuesCoroutine);
            updatingEINValuesCoroutine = null;
            shortCircuitAnimation = true;
        }
        if (excitementValueLerpingCoroutine != null)
        {
            StopCoroutine(excitementValueLerpingCoroutine);
            excitementValueLerpingCoroutine = null;
            shortCircuitAnimation = true;
            // A stopped count never reaches its own StopLoopingSoundFX, so the sound is stopped
            // here instead.
            SoundManager.Instance.StopLoopingSoundFX();
        }
        if (intensityValueLerpingCoroutine != null)
        {
            StopCoroutine(intensityValueLerpingCoroutine);
            intensityValueLerpingCoroutine = null;
            shortCircuitAnimation = true;
            SoundManager.Instance.StopLoopingSoundFX();
        }
        if (nauseaValueLerpingCoroutine != null)
        {
            StopCoroutine(nauseaValueLerpingCoroutine);
            nauseaValueLerpingCoroutine = null;
            shortCircuitAnimation = true;
            SoundManager.Instance.StopLoopingSoundFX();
        }

        // Jumps to the final state if the banner is in any of its four named clips or a coroutine
        // was stopped. Otherwise the display is left as it is.
        if (einResultsViewAnimator.GetCurrentAnimatorStateInfo(0).IsName(EIN_RESULTS_BANNER_START_ANIMATION) ||
            einResultsViewAnimator.GetCurrentAnimatorStateInfo(0).IsName(EIN_RESULTS_BANNER_TRANSITION_ANIMATION) ||
            einResultsViewAnimator.GetCurrentAnimatorStateInfo(0).IsName(EIN_RESULTS_BANNER_END_ANIMATION) ||
            einResultsViewAnimator.GetCurrentAnimatorStateInfo(0).IsName(EIN_RESULTS_BANNER_QUICK_ANIMATION_NAME) ||
            shortCircuitAnimation)
        {
            //DISABLE ANIMATOR TO PREVENT WAIT FOR CURRENT ANIMATION CLIP TO COMPLETE
            einResultsViewAnimator.enabled = false;
            //MANUALLY UPDATE ALL VALUES
            testResultsTitle.text = Localization.Instance.GetLocalizedString("view__coaster_result__total_score");
            SetIntensityValueText(coasterTestRunResults.intensityValue);
            SetExcitementValueText(coasterTestRunResults.excitementValue);
            SetNauseaValueText(coasterTestRunResults.nauseaValue);
            //ENABLE RATING TEXTS
            excitementRatingText.gameObject.SetActive(true);
            intensityRatingText.gameObject.SetActive(true);
            nauseaRatingText.gameObject.SetActive(true);

            // The added-value labels are hidden here, and ShowResults turns them back on for the
            // next run.
            excitementAddedValueRectTransform.gameObject.SetActive(false);
            intensityAddedValueRectTransform.gameObject.SetActive(false);
            nauseaAddedValueRectTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rotates the arrow about z: 90 degrees when the previous-results panel is visible and -90
    /// degrees when it is hidden.
    /// </summary>
    private void SetArrowRotation(bool previousResultsPanelVisible)
    {
        if (previousResultsPanelVisible)
        {
            openClosePreviousResultsArrowImage.gameObject.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        }
        else
        {
            openClosePreviousResultsArrowImage.gameObject.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
        }
    }

    //UI EVENT TO SHOW/HIDE BACK PANEL
    public void UI_EINResultsMoreInfoButton()
    {
        // Toggles the detailed panel and passes its old state on. The front panel is shown when
        // the detailed panel closes, and hidden, with the sequence finished, when it opens.
        bool moreInfoVisibility = testResultsDetailedStatsPanel.gameObject.activeSelf;
        testResultsDetailedStatsPanel.gameObject.SetActive(!moreInfoVisibility);

        ShowEINResults(moreInfoVisibility);
    }

    /// <summary>
    /// Acts only when the detailed panel is open, so a close request with it already shut does
    /// nothing. With it open, it behaves like UI_EINResultsMoreInfoButton.
    /// </summary>
    public void UI_CloseEINResultsMoreInfoButton()
    {
        bool moreInfoVisibility = testResultsDetailedStatsPanel.gameObject.activeSelf;
        if (moreInfoVisibility)
        {
            testResultsDetailedStatsPanel.gameObject.SetActive(!moreInfoVisibility);

            ShowEINResults(moreInfoVisibility);
        }
    }

    /// <summary>
    /// Showing replays the quick entry clip and resets the previous-results panel to hidden with
    /// its arrow closed. Hiding calls StopEINResultsAnimation, so a running sequence ends on the
    /// final values first.
    /// </summary>
    public void ShowEINResults(bool show)
    {
        //ENABLE/DISABLE THE RESULTS PANEL DEPENDING ON BACK PANEL VISIBILITY
        testResultsEINStatsPanel.gameObject.SetActive(show);
        testResultsTitle.gameObject.SetActive(show);

        if(show)
        {
            // StopEINResultsAnimation may have disabled the animator, so it is re-enabled before
            // playing. The quick entry clip is one of the names that method checks, so hiding
            // again during it jumps to the final values.
            einResultsViewAnimator.enabled = true;
            einResultsViewAnimator.Play(EIN_RESULTS_BANNER_QUICK_ANIMATION_NAME, -1, 0);
            einPreviousResultsPanelAnimator.Play(EIN_RESULTS_PREVIOUS_RESULTS_HIDDEN_ANIMATION_NAME);
            isShowingPreviousResults = false;
            SetArrowRotation(false);
        } else
        {
            StopEINResultsAnimation();
        }
    }

    //UI EVENT TO SHOW/HIDE THE PREVIOUS PANEL
    public void UI_OpenPreviousResultsPanel()
    {
        // Toggles the previous-results panel with a matching clip and sound. The flag flips before
        // SetArrowRotation, so the arrow follows the new state.
        if (isShowingPreviousResults)
        {
            einPreviousResultsPanelAnimator.Play(EIN_RESULTS_PREVIOUS_RESULTS_EXIT_ANIMATION_NAME);
            isShowingPreviousResults = false;
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
        }
        else
        {
            einPreviousResultsPanelAnimator.Play(EIN_RESULTS_PREVIOUS_RESULTS_ENTRY_ANIMATION_NAME);
            isShowingPreviousResults = true;
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
        }
        SetArrowRotation(isShowingPreviousResults);
    }
    #endregion

    #region Setters
    //SETTERS FOR THE RESULTS VALUES OF THE SIMULATION
    private void SetCoasterLengthText(float coasterLength)
    {
        // Rounds to a whole number and appends the localized unit; for example, 123.6 becomes 124
        // followed by the localized meter label.
        coasterLengthText.text =
            string.Format("{0} {1}", Mathf.RoundToInt(coasterLength), Localization.Instance.GetLocalizedString("generic__meter"));
    }

    private void SetCoasterDurationText(float coasterDuration)
    {
        durationText.text = coasterDuration.ToString();
        // The duration is shown in whole seconds with the localized label; for example, 45.7 shows
        // as 46.
        durationText.text =
            string.Format("{0} {1}", Mathf.RoundToInt(coasterDuration), Localization.Instance.GetLocalizedString("generic__second"));
    }

    private void SetCoasterAverageSpeedText(float averageSpeed)
    {
        averageSpeedText.text = averageSpeed.ToString();
        averageSpeedText.text =
            string.Format("{0} {1}", Mathf.RoundToInt(averageSpeed), Localization.Instance.GetLocalizedString("coaster_editor_view__km_speed_label"));
    }

    private void SetAverageBankingText(float averageBanking)
    {
        averageBankingText.text = averageBanking.ToString();
        averageBankingText.text =
            string.Format("{0} {1}", Mathf.RoundToInt(averageBanking), Localization.Instance.GetLocalizedString("coaster_editor_view__degrees_label"));
    }

    private void SetDropCountText(int dropCount)
    {
        dropCountText.text = dropCount.ToString();
    }

    private void SetAirtimeCountText(float airtimeCount)
    {
        // Airtime is rounded to a whole number and has no unit label.
        airtimeCountText.text = Mathf.RoundToInt(airtimeCount).ToString();
    }

    private void SetInversionCountText(int inversionCount)
    {
        inversionCountText.text = inversionCount.ToString();
    }

    private void SetAverageHighText(float averageHigh)
    {
        averageHighText.text = averageHigh.ToString();
        averageHighText.text =
            string.Format("{0} {1}", Mathf.RoundToInt(averageHigh), Localization.Instance.GetLocalizedString("coaster_editor_view__units_label"));
    }

    private void SetExcitementValueText(int excitementValue)
    {
        excitementValueText.text = excitementValue.ToString();
    }

    private void SetIntensityValueText(int intensityValue)
    {
        intensityValueText.text = intensityValue.ToString();
    }

    private void SetNauseaValueText(int nauseaValue)
    {
        nauseaValueText.text = nauseaValue.ToString();
    }

    private void SetExcitementRatingText(int excitementValue)
    {
        // The rating text comes from mapping the value to a ride intensity type and then to its
        // display string. The same mapping is used for all three stats and for the previous
        // values.
        excitementRatingText.text =
            EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(excitementValue));
    }
    private void SetIntensityRatingText(int intensityValue)
    {
        intensityRatingText.text =
            EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(intensityValue));
    }

    private void SetNauseaRatingText(int nauseaValue)
    {
        nauseaRatingText.text =
            EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(nauseaValue));
    }
    #endregion

    #region PreviousPanelSetters
    private void SetPreviousExcitementValueAndRatingText(int previousExcitementValue)
    {
        // The previous value and its rating are always written, even when all three are zero and
        // the panel stays hidden.
        previousResultsExcitementText.text = (previousExcitementValue).ToString();
        previousResultsExcitementRatingText.text =
            EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(previousExcitementValue));
    }
    private void SetPreviousIntensityValueAndRatingText(int previousIntensityValue)
    {
        previousResultsIntensityText.text = (previousIntensityValue).ToString();
        previousResultsIntensityRatingText.text =
            EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(previousIntensityValue));
    }
    private void SetPreviousNauseaValueAndRatingText(int previousNauseaValue)
    {
        previousResultsNauseaText.text = (previousNauseaValue).ToString();
        previousResultsNauseaRatingText.text =
            EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(previousNauseaValue));
    }

    /// <summary>
    /// A zero difference hides its label. Positive differences get a plus sign, and negative ones
    /// keep the minus sign from ToString.
    /// </summary>
    private void SetEINDifferencesText(int diffInExcitement, int diffInIntensity, int diffInNausea)
    {
        //SET VALUE AND CORRESPONDING COLOR OF DIFFERENCE FOR EXCITEMENT
        if (diffInExcitement > 0)
        {
            // string.Format gets an already joined string with no placeholders, so it returns it
            // unchanged, for example +7.
            previousResultsExcitementDifferenceText.text = string.Format(EIN_DIFF_PLUS_SIGN + diffInExcitement.ToString());
            previousResultsExcitementDifferenceText.color = EIN_DIFF_POSITIVE_COLOR;
            previousResultsExcitementDifferenceText.gameObject.SetActive(true);
        }
        else if (diffInExcitement == 0)
        {
            previousResultsExcitementDifferenceText.gameObject.SetActive(false);
        }
        else
        {
            previousResultsExcitementDifferenceText.text = diffInExcitement.ToString();
            previousResultsExcitementDifferenceText.color = EIN_DIFF_NEGATIVE_COLOR;
            previousResultsExcitementDifferenceText.gameObject.SetActive(true);
        }

        //SET VALUE AND CORRESPONDING COLOR OF DIFFERENCE FOR INTENSITY
        if (diffInIntensity > 0)
        {
            previousResultsIntensityDifferenceText.text = string.Format(EIN_DIFF_PLUS_SIGN + diffInIntensity.ToString());
            previousResultsIntensityDifferenceText.color = EIN_DIFF_POSITIVE_COLOR;
            previousResultsIntensityDifferenceText.gameObject.SetActive(true);
        }
        else if (diffInIntensity == 0)
        {
            previousResultsIntensityDifferenceText.gameObject.SetActive(false);
        }
        else
        {
            previousResultsIntensityDifferenceText.text = diffInIntensity.ToString();
            previousResultsIntensityDifferenceText.color = EIN_DIFF_NEGATIVE_COLOR;
            previousResultsIntensityDifferenceText.gameObject.SetActive(true);
        }

        //SET VALUE AND CORRESPONDING COLOR OF DIFFERENCE FOR NAUSEA
        if (diffInNausea > 0)
        {
            // For nausea the colors are swapped: a rise is shown in EIN_DIFF_NEGATIVE_COLOR and a
            // drop in EIN_DIFF_POSITIVE_COLOR.
            previousResultsNauseaDifferenceText.text = string.Format(EIN_DIFF_PLUS_SIGN + diffInNausea.ToString());
            previousResultsNauseaDifferenceText.color = EIN_DIFF_NEGATIVE_COLOR;
            previousResultsNauseaDifferenceText.gameObject.SetActive(true);
        }
        else if (diffInNausea == 0)
        {
            previousResultsNauseaDifferenceText.gameObject.SetActive(false);
        }
        else
        {
            previousResultsNauseaDifferenceText.text = diffInNausea.ToString();
            previousResultsNauseaDifferenceText.color = EIN_DIFF_POSITIVE_COLOR;
            previousResultsNauseaDifferenceText.gameObject.SetActive(true);
        }
    }
    #endregion
}
