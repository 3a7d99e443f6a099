/*
 * A lazily created singleton that makes one marker per park expansion, keyed by ParkExpansionID.
 * Each marker is cloned from a prefab that is loaded from Resources once. All markers hang under
 * one parent object, so the whole set is shown or hidden together. The view's open and close
 * callbacks move that parent under the view or back out of it. currentlyOpenedIconMarker lets
 * opening one bubble close the previous one. Dispose destroys everything and clears the static
 * instance, so the next Instance access builds a fresh manager.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the icon markers over the park expansions still to buy (one per expansion, shown under the park entities'
/// icon markers view) and which one has its buy-land bubble open.
/// </summary>
public class ParkExpansionIconMarkerManager
{
    private const string PARK_EXPANSION_MARKER_PATH = "Billboards/ParkExpansionIconMarkerUI";

    private static ParkExpansionIconMarkerManager instance;

    public static ParkExpansionIconMarkerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ParkExpansionIconMarkerManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Keyed by ParkExpansionID; Add ignores an id already present, so each id maps to one marker.
    /// </summary>
    private Dictionary<int, ParkExpansionIconMarker> parkExpansionIconMarkers = new Dictionary<int, ParkExpansionIconMarker>();
    /// <summary>
    /// Null when no bubble is open; Remove and Dispose clear it, so it never points at a disposed
    /// marker.
    /// </summary>
    private ParkExpansionIconMarker currentlyOpenedIconMarker;
    private GameObject iconMarkersParent;
    /// <summary>
    /// Filled on the first Add and reused by every later Instantiate, so Resources.Load runs once
    /// per manager.
    /// </summary>
    private GameObject cachedResourceMarker;

    private ParkExpansionIconMarkerManager()
    {
        iconMarkersParent = new GameObject("ParkExpansionIconMarkersParent");
        // Starts inactive, so markers added before the view opens stay hidden until
        // OnParkEntitiesIconMarkersViewOpened.
        iconMarkersParent.SetActive(false);
    }

    public int IconMarkersCount
    {
        get { return parkExpansionIconMarkers.Count; }
    }

    public bool HasIconMarker(int parkExpansionID)
    {
        return parkExpansionIconMarkers.ContainsKey(parkExpansionID);
    }

    public ParkExpansionIconMarker CurrentlyOpenedIconMarker
    {
        get { return currentlyOpenedIconMarker; }
    }

    public void AddParkExpansionIconMarker(ParkExpansion parkExpansion)
    {
        // A null expansion or an id already tracked returns with nothing created.
        if (parkExpansion == null || parkExpansionIconMarkers.ContainsKey(parkExpansion.ParkExpansionID))
        {
            return;
        }
        if (cachedResourceMarker == null)
        {
            cachedResourceMarker = Resources.Load<GameObject>(PARK_EXPANSION_MARKER_PATH);
        }
        GameObject markerObject = Object.Instantiate(cachedResourceMarker);
        markerObject.name = "ParkExpansionIconMarker_" + parkExpansion.ParkExpansionID;
        // With worldPositionStays false, the clone keeps the prefab's local position, rotation and
        // scale relative to the parent.
        markerObject.transform.SetParent(iconMarkersParent.transform, false);

        // The prefab's root must carry ParkExpansionIconMarker for Initialize to be reached.
        ParkExpansionIconMarker iconMarker = markerObject.GetComponent<ParkExpansionIconMarker>();
        iconMarker.Initialize(parkExpansion);
        parkExpansionIconMarkers.Add(parkExpansion.ParkExpansionID, iconMarker);
    }

    public void RemoveParkExpansionIconMarker(ParkExpansion parkExpansion)
    {
        ParkExpansionIconMarker iconMarker;
        if (parkExpansion == null || !parkExpansionIconMarkers.TryGetValue(parkExpansion.ParkExpansionID, out iconMarker))
        {
            return;
        }
        // Cleared before Dispose so that a later CloseCurrentlyOpenedIconMarker does not close the
        // bubble of a disposed marker.
        if (currentlyOpenedIconMarker == iconMarker)
        {
            currentlyOpenedIconMarker = null;
        }
        parkExpansionIconMarkers.Remove(parkExpansion.ParkExpansionID);
        iconMarker.Dispose();
    }

    public void UpdateAllParkExpansionIconMarkerBubbles()
    {
        foreach (ParkExpansionIconMarker iconMarker in parkExpansionIconMarkers.Values)
        {
            // Each marker picks its own bubble in UpdateIconMakerToUse; the manager only passes
            // the call to every tracked marker.
            iconMarker.UpdateIconMakerToUse();
        }
    }

    public void OpenIconMarkerBubbles(int parkExpansionID)
    {
        ParkExpansionIconMarker iconMarker;
        if (!parkExpansionIconMarkers.TryGetValue(parkExpansionID, out iconMarker))
        {
            return;
        }
        // Opening the id that is already open returns early, so its bubble is not closed and shown
        // again.
        if (currentlyOpenedIconMarker == iconMarker)
        {
            return;
        }
        // Closing the previous bubble first keeps at most one bubble open.
        CloseCurrentlyOpenedIconMarker();
        currentlyOpenedIconMarker = iconMarker;
        iconMarker.ShowBuyLandBubble();
    }

    public void CloseCurrentlyOpenedIconMarker()
    {
        if (currentlyOpenedIconMarker == null)
        {
            return;
        }
        ParkExpansionIconMarker iconMarker = currentlyOpenedIconMarker;
        // The field is cleared before CloseBuyLandBubble runs, so a call back into the manager
        // from there finds nothing open and returns.
        currentlyOpenedIconMarker = null;
        iconMarker.CloseBuyLandBubble();
    }

    public void OnParkEntitiesIconMarkersViewOpened(GameObject viewGameObject)
    {
        // Reparenting the parent shows every marker at once; false keeps its local offsets inside
        // the view.
        iconMarkersParent.transform.SetParent(viewGameObject.transform, false);
        iconMarkersParent.SetActive(true);
    }

    public void OnParkEntitiesIconMarkersViewClosed()
    {
        // The bubble is closed first, so no bubble stays marked open while the markers are hidden.
        CloseCurrentlyOpenedIconMarker();
        // Detached to the scene root, so destroying the view object does not also destroy the
        // markers, which are its children while it is open.
        iconMarkersParent.transform.SetParent(null, false);
        iconMarkersParent.SetActive(false);
    }

    public void Dispose()
    {
        foreach (ParkExpansionIconMarker iconMarker in parkExpansionIconMarkers.Values)
        {
            iconMarker.Dispose();
        }
        parkExpansionIconMarkers.Clear();
        currentlyOpenedIconMarker = null;
        Object.Destroy(iconMarkersParent);
        iconMarkersParent = null;
        // With the static cleared, the next Instance access constructs a new manager, with a new
        // parent and an empty dictionary.
        instance = null;
    }
}
