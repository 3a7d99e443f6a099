/*
 * Keeps one station model as a child of this object and swaps it by station id.
 * ChangeToBasicStationVisuals finds the id for coasterType, and ChangeStationVisuals loads the
 * prefab from Resources or, failing that, through ResourceLoader. ReplaceStationModel then
 * destroys the old model, instantiates the new one and invokes the success callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// The station of a built coaster: shows the basic station of the coaster's type, or the model of the station
/// modifier put on it, and tells the caller when the new model is in place.
/// </summary>
public class CoasterStationVisuals : MonoBehaviour
{
    /// <summary>
    /// Stays None until InitializeValues is called, and the basic station lookup matches on it.
    /// </summary>
    private CoasterTypeEnum coasterType = CoasterTypeEnum.None;
    private GameObject currentStationModel;
    private string currentStationId;

    public string CurrentStationId
    {
        get { return currentStationId; }
    }

    public CoasterTypeEnum CoasterType
    {
        get { return coasterType; }
    }

    public void InitializeValues(CoasterTypeEnum coasterType)
    {
        this.coasterType = coasterType;
    }

    public void ChangeToBasicStationVisuals(Action<ParkEntity> successCallback, ParkEntity entity)
    {
        string basicStationId = null;
        List<CoasterStationData> stations = CardDatabase.CoasterStationDatabase;
        if (stations != null)
        {
            // Takes the first entry of this type; with none, the id stays null and
            // ChangeStationVisuals only invokes the callback.
            CoasterStationData station = stations.Find(s => s != null && s.coasterType == coasterType);
            if (station != null)
            {
                basicStationId = station.identificationName;
            }
        }
        ChangeStationVisuals(basicStationId, successCallback, entity);
    }

    public void ChangeStationVisuals(string stationId, Action<ParkEntity> successCallback, ParkEntity entity)
    {
        // An empty id or the station already shown skips loading, but the callback still runs so
        // the caller can go on.
        if (string.IsNullOrEmpty(stationId) || stationId == currentStationId)
        {
            if (successCallback != null)
            {
                successCallback(entity);
            }
            return;
        }

        GameObject prefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + stationId);
        if (prefab == null)
        {
            ResourceLoader.GetPrefabFromAsset(stationId, null, (callbackParameter, loadedPrefab) => ReplaceStationModel(stationId, loadedPrefab, successCallback, entity));
            return;
        }
        ReplaceStationModel(stationId, prefab, successCallback, entity);
    }

    private void ReplaceStationModel(string stationId, GameObject prefab, Action<ParkEntity> successCallback, ParkEntity entity)
    {
        // A null prefab from a failed load keeps the old model and id.
        if (prefab != null)
        {
            if (currentStationModel != null)
            {
                Destroy(currentStationModel);
            }
            currentStationModel = Instantiate(prefab);
            currentStationModel.name = stationId;
            // Passing false places the model by its prefab's local transform under this object.
            currentStationModel.transform.SetParent(transform, false);
            // Recorded only after the swap, so the same id can be asked for again after a failed
            // load.
            currentStationId = stationId;
        }
        if (successCallback != null)
        {
            successCallback(entity);
        }
    }
}
