/*
 * Debug view holding inspector-assigned fields for the player's level, soft, hard and seasonal
 * currency, a date-time input, a quote text and several toggles. UI_ExitButton is the handler here
 * with a body; it removes this view by its ViewID. Start, the text-update helpers and the other UI
 * handlers have no body, so entering values or flipping toggles changes nothing through this
 * class.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.MemoryManagement;

public class DebugPlayerSettingsView : Evrivik.RCTM.Views.BaseView {

    private UserSettingsData userSettings = null;

    /// <summary>
    /// Each current-value Text is paired with an InputField for its new value.
    /// </summary>
    [SerializeField]
    private Text currentLevelText = null;
    [SerializeField]
    private InputField newLevelInputField = null;

    [SerializeField]
    private Text currentSoftCurrencyText = null;
    [SerializeField]
    private InputField newSoftCurrencyInputField = null;

    [SerializeField]
    private Text currentHardCurrencyText = null;
    [SerializeField]
    private InputField newHardCurrencyInputField = null;

    [SerializeField]
    private Text currentSeasonalText = null;
    [SerializeField]
    private InputField newSeasonalInputField = null;

    [SerializeField]
    private Toggle debugPerformanceToggle = null;
    [SerializeField]
    private Toggle debugNamesToggle = null;

    [SerializeField]
    private InputField nextDateTime = null;

    [SerializeField]
    private Text quote = null;

    [SerializeField]
    private Toggle ownAllCardsToggle = null;

    [SerializeField]
    private Toggle localSavesToggle = null;

    [SerializeField]
    private Toggle dbFromServerToggle = null;

    [SerializeField]
    private Toggle saveIconToggle = null;

    private void Start () {
	}
    
    private void UpdatePlayerLevelText() { }

    private void UpdateSoftCurrencyAmountText() { }
    
    private void UpdateHardCurrencyAmountText() { }
    
    private void UpdateSeasonalText() { }

    private void UpdateAllToggles() { }

    public void UI_PlayerLevelInputChange() { }
    
    public void UI_SoftCurrencyInputChange() { }

    public void UI_HardCurrencyInputChange() { }
    
    public void UI_SeasonalInputChange() { }

    public void UI_SeasonalRemoveButton() { }
    
    public void UI_ExitButton() {
        // Removal uses the fixed ViewID, so it closes whichever DebugPlayerSettingsView the
        // ViewManager has registered.
        ViewManager.Instance.RemoveView((int)ViewID.DebugPlayerSettingsView);
    }

    public void UI_ConsoleLogButton() { }
    
    public void UI_NextDateTimeInputChange() { }

    public void UI_NextDateTimeInputChangePlus() { }
}
