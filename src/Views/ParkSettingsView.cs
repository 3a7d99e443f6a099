/*
 * Settings view holding inspector-assigned fields for grid, tile and zoom values, a prefab and
 * containers for an object-count list, toggles for shadows, keeping object counts and debug
 * presimulation, and a load-park button. Its public methods are entry points that UI events can
 * bind to.
 */
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class ParkSettingsView : BaseView {
    #region Member Variables

    [SerializeField] InputField totalObjectsText;
    [SerializeField] GameObject objectCountInputPrefab;
    [SerializeField] GameObject listObjectSizeCount;
    [SerializeField] GameObject listObjectViewport;

    [SerializeField] InputField gridSizeInputField;
    [SerializeField] InputField tileSizeInputField;
    [SerializeField] InputField zoomOutInputField;
    [SerializeField] InputField zoomInInputField;

    [SerializeField] Toggle shadowsSetting;
    [SerializeField] Toggle keepObjectCounts;
    [SerializeField] Button loadParkButton;
    [SerializeField] Toggle debugPresimSetting;

    UserSettingsData userSettings;

    #endregion Member Variables

    public void GridSizeInputChange() {
    }

    public override void UpdateView(object data) {
    }

    #region User Input Callbacks

    public void UI_GeneratePark() {
    }

    public void UI_LoadPark() {
    }

    public void UI_LoadCoasterBuilder() {
    }

    public void UI_ChangePlayerLevel() {
    }

    #endregion User Input Callbacks
}
