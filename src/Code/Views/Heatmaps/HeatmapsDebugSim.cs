/*
 * Debug panel for stepping through a presimulation round by round. SetPresimPartialResults shows
 * the round's figures and enables both buttons; pressing either button writes a flag into the
 * results object it was given and disables both buttons until new results arrive.
 */
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.AI;

public class HeatmapsDebugSim : MonoBehaviour {
    [SerializeField]
    private Text currentSatisfactionValue;
    [SerializeField]
    private Text newPeepsInRoundValue;
    [SerializeField]
    private Text totalPeepsInParkValue;
    [SerializeField]
    private Text totalPeepsThatLeftValue;
    [SerializeField]
    private Text timeElapsedValue;
    [SerializeField]
    private Text roundNumberValue;

    [SerializeField]
    private Button nextRoundButton;
    [SerializeField]
    private Button finishButton;

    /// <summary>
    /// Stays null until the first results arrive; the buttons are non-interactable until then, so
    /// their handlers are not reached with it null.
    /// </summary>
    private SimulationManager.PresimPartialResults partialResults;

    public void Awake() {
        // Both buttons start disabled so neither can act before any results exist.
        nextRoundButton.interactable = false;
        finishButton.interactable = false;
    }

    public void SetPresimPartialResults(SimulationManager.PresimPartialResults partialResults) {
        this.partialResults = partialResults;

        currentSatisfactionValue.text = partialResults.currentSatisfaction.ToString();
        newPeepsInRoundValue.text = partialResults.newPeepsInRoundAmount.ToString();
        totalPeepsInParkValue.text = partialResults.totalPeepsInParkAmount.ToString();
        totalPeepsThatLeftValue.text = partialResults.peepsThatLeftAmount.ToString();
        timeElapsedValue.text = partialResults.elapsedTime.ToString();
        roundNumberValue.text = partialResults.roundNumber.ToString();

        nextRoundButton.interactable = true;
        finishButton.interactable = true;
    }

    public void UI_NextRoundButtonPressed() {
        // Only this flag on the shared results object changes; the figures shown stay until the
        // next SetPresimPartialResults.
        partialResults.isRoundDone = false;

        nextRoundButton.interactable = false;
        finishButton.interactable = false;
    }

    public void UI_FinishButtonPressed() {
        // Turning off stepByStep on the same object; the buttons stay disabled afterwards.
        partialResults.stepByStep = false;

        nextRoundButton.interactable = false;
        finishButton.interactable = false;
    }
}
