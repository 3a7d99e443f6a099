/*
 * Keeps one lazily created manager that owns the screen-space icon markers for park entities and
 * for the park entrance. Markers are instantiated from one prefab loaded through Resources and
 * stored by the entity's UniqueId string. They are parented under a single IconMarkersParent
 * object, which is attached to the markers view when it opens and detached when it closes. While
 * the view is open, the manager listens to game-state and UI events and toggles that parent, so
 * all markers appear or vanish together. A shared list of type filters decides which marker kinds
 * may show and whether tapping is allowed, and markers query it back through Instance whenever
 * they change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Copper.Utils;
using Evrivik.RCTM.Events;
using UnityEngine;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using IconMarkerTypeFilter = Evrivik.RCTM.Views.ParkEntitiesIconMarkersView.IconMarkerTypeFilter;


public class ParkEntitiesIconMarkerManager : IEventObserver
{
    /// <summary>
    /// The first access builds the manager, and its constructor also creates the IconMarkersParent
    /// scene object.
    /// </summary>
    public static ParkEntitiesIconMarkerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ParkEntitiesIconMarkerManager();
            }

            return instance;
        }
    }

    /// <summary>
    /// Reads the static field directly, so checking does not create the manager the way Instance
    /// would.
    /// </summary>
    public static bool IsActive() {
        return !(instance == null);
    }

    /// <summary>
    /// Loads the marker prefab once and reuses it for every marker. If the load returns null, the
    /// field stays null and the next access tries again.
    /// </summary>
    public GameObject CachedResourceMarker
    {
        get
        {
            if (cachedResourceMarker == null)
            {
                cachedResourceMarker = Resources.Load<GameObject>(PARK_ENTITY_MARKER_PATH);
            }

            return cachedResourceMarker;
        }
    }

    private const string PARK_ENTITY_MARKER_PATH = "Billboards/ParkEntityIconMarkerUI";

    private static ParkEntitiesIconMarkerManager instance;

    /// <summary>
    /// The same array is passed to Register and Unregister, so the observer leaves exactly the
    /// channels it joined.
    /// </summary>
    private readonly Type[] eventsToListen = new []
    {
        typeof(GameStateEvent),
        typeof(UIEvent),
    };

    private ParkEntityIconMarker entranceIconMarker;
    /// <summary>
    /// Remembers whether the entrance marker should be visible, so UpdateAndShowEntranceIconMarker
    /// can choose between Show and Hide after changing the icon.
    /// </summary>
    private bool entranceIconMarkerEnabled;

    /// <summary>
    /// Keyed by ParkEntity.UniqueId.ToString(). AddParkEntityIconMarker keeps it to at most one
    /// marker per entity.
    /// </summary>
    private Dictionary<string, ParkEntityIconMarker> parkEntitiesIconMarkers;
    /// <summary>
    /// An empty list means no filtering: every marker type may show and tapping is allowed.
    /// </summary>
    private List<IconMarkerTypeFilter> iconMarkerFilters;

    private GameObject cachedResourceMarker;
    private GameObject iconMarkersParent;

    /// <summary>
    /// Only reachable through Instance.
    /// </summary>
    private ParkEntitiesIconMarkerManager()
    {
        parkEntitiesIconMarkers = new Dictionary<string, ParkEntityIconMarker>();

        entranceIconMarker = null;
        entranceIconMarkerEnabled = false;

        iconMarkerFilters = new List<IconMarkerTypeFilter>();

        iconMarkersParent = new GameObject("IconMarkersParent");
    }

    /// <summary>
    /// Destroying the parent also destroys every marker parented under it. Clearing instance makes
    /// the next Instance access build a fresh manager with a new parent.
    /// </summary>
    public void Dispose()
    {
        parkEntitiesIconMarkers = null;
        entranceIconMarker = null;
        UnityEngine.Object.Destroy(iconMarkersParent);
        iconMarkersParent = null;

        instance = null;
    }

    public void OnParkEntitiesIconMarkersViewOpened(GameObject viewGameObject)
    {
        // Passing false keeps the parent's local transform values instead of preserving its
        // previous world position.
        iconMarkersParent.transform.SetParent(viewGameObject.transform, false);

        iconMarkersParent.SetActive(true);

        // Events are handled only while the view is open; OnParkEntitiesIconMarkersViewClosed
        // undoes this.
        EventSystem.Register(this, eventsToListen);
    }

    public void OnParkEntitiesIconMarkersViewClosed()
    {
        iconMarkersParent.transform.SetParent(null, false);

        iconMarkersParent.SetActive(false);

        EventSystem.Unregister(this, eventsToListen);
    }

    /// <summary>
    /// Entering the listed HUD-less states (clean UI, park editor, coaster building) turns the
    /// whole marker layer off, and returning to normal or heatmap states turns it back on.
    /// OpenPackPressed hides the markers until OpenPackEnded. Event values not listed leave
    /// visibility unchanged.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                case GameStateEvent.NormalGameState:
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                case GameStateEvent.QuitHeatmapsState:
                    iconMarkersParent.SetActive(true);
                    break;

                case GameStateEvent.CleanUIGameState:
                case GameStateEvent.ParkEditorState:
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.OpenParkEditorHUDView:
                    iconMarkersParent.SetActive(false);
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            switch ((UIEvent)gameEvent)
            {
                case UIEvent.OpenPackPressed:
                    iconMarkersParent.SetActive(false);
                    break;

                case UIEvent.OpenPackEnded:
                    iconMarkersParent.SetActive(true);
                    break;
            }
        }
    }

    public void AddParkEntranceIconMarker()
    {
        // Removes any previous entrance marker first, so repeated calls do not leave two on
        // screen.
        RemoveParkEntranceIconMarker();

        GameObject go = UnityEngine.Object.Instantiate(CachedResourceMarker);
        entranceIconMarker = go.GetComponent<ParkEntityIconMarker>();
        // The entrance position is taken from the current park's world rather than from a
        // ParkEntity.
        entranceIconMarker.InitializeAsEntranceIconMarker(ParkManager.currentParkManager.GetWorld());

        entranceIconMarker.transform.SetParent(iconMarkersParent.transform, false);

        // The flag starts enabled even though initialization has just hidden the marker; it
        // appears once a marker is set and shown.
        entranceIconMarkerEnabled = true;
    }

    public void RemoveParkEntranceIconMarker()
    {
        // The reference is not cleared here. After Unity completes the deferred Destroy, the
        // component compares equal to null, so the guarded methods below skip it.
        if (entranceIconMarker != null)
        {
            UnityEngine.Object.Destroy(entranceIconMarker.gameObject);
            entranceIconMarkerEnabled = false;
        }
    }

    /// <summary>
    /// SetMarker already calls ShowMarker outside heatmap mode, so the HideMarker branch is what
    /// keeps a disabled entrance icon hidden after its icon changes.
    /// </summary>
    public void UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker marker)
    {
        if (entranceIconMarker != null)
        {
            entranceIconMarker.SetMarker(marker);
            if (entranceIconMarkerEnabled)
            {
                entranceIconMarker.ShowMarker();
            }
            else
            {
                entranceIconMarker.HideMarker();
            }
        }
    }

    public void ShowEntranceIconMarker()
    {
        if (entranceIconMarker != null)
        {
            entranceIconMarkerEnabled = true;
            entranceIconMarker.ShowMarker();
        }
    }

    public void HideEntranceIconMarker()
    {
        if (entranceIconMarker != null)
        {
            entranceIconMarkerEnabled = false;
            entranceIconMarker.HideMarker();
        }
    }

    /// <summary>
    /// Also clears the enabled flag, so a later UpdateAndShowEntranceIconMarker hides the icon
    /// until ShowEntranceIconMarker is called.
    /// </summary>
    public void SetParkEntranceIconMarkerToHeatmapMode(string value)
    {
        if (entranceIconMarker != null)
        {
            entranceIconMarkerEnabled = false;
            entranceIconMarker.SetHeatmapMode(value);
        }
    }

    /// <summary>
    /// Only clears heatmap mode on the marker. It neither hides the label nor restores the icon;
    /// those wait for the next HideMarker, ShowMarker or SetMarker.
    /// </summary>
    public void SetParkEntranceIconMarkerToRegularMode()
    {
        if (entranceIconMarker != null)
        {
            entranceIconMarker.SetRegularMode();
        }
    }

    /// <summary>
    /// Entities without a UniqueId get no marker, and a second Add for the same id is ignored.
    /// </summary>
    public void AddParkEntityIconMarker(ParkEntity parkEntity)
    {
        if (parkEntity.UniqueId == null)
        {
            return;
        }

        string parkEntityIdString = parkEntity.UniqueId.ToString();
        if (parkEntitiesIconMarkers.ContainsKey(parkEntityIdString))
        {
            return;
        }

        GameObject go = UnityEngine.Object.Instantiate(CachedResourceMarker);
        ParkEntityIconMarker parkEntityIconMarker = go.GetComponent<ParkEntityIconMarker>();
        // Initialize computes the marker height and position and leaves the marker hidden.
        parkEntityIconMarker.Initialize(parkEntity);
        parkEntitiesIconMarkers[parkEntityIdString] = parkEntityIconMarker;

        // Always parent to parent manager
        go.transform.SetParent(iconMarkersParent.transform, false);
    }

    /// <summary>
    /// Refreshes the cached world position first, since the entity may have moved since its marker
    /// was created.
    /// </summary>
    public void UpdateAndShowParkEntityIconMarker(ParkEntity parkEntity, ParkEntityIconMarker.Marker marker)
    {
        ParkEntityIconMarker parkEntityIconMarker = GetIconMarker(parkEntity);

        if (parkEntityIconMarker != null)
        {
            parkEntityIconMarker.SetEntityPosition();
            parkEntityIconMarker.SetMarker(marker);
            parkEntityIconMarker.ShowMarker();
        }
    }

    /// <summary>
    /// With hideHeatmapMarker set, heatmap mode is cleared before hiding, so HideMarker also turns
    /// the heatmap label off; otherwise the label stays up.
    /// </summary>
    public void HideParkEntityIconMarker(ParkEntity parkEntity, bool hideHeatmapMarker)
    {
        ParkEntityIconMarker parkEntityIconMarker = GetIconMarker(parkEntity);

        if (parkEntityIconMarker != null)
        {
            if (hideHeatmapMarker)
            {
                parkEntityIconMarker.SetRegularMode();
            }

            parkEntityIconMarker.HideMarker();
        }
    }

    public void SetParkEntityIconMarkerToHeatmapMode(ParkEntity parkEntity, string value)
    {
        ParkEntityIconMarker parkEntityIconMarker = GetIconMarker(parkEntity);

        if (parkEntityIconMarker != null)
        {
            parkEntityIconMarker.SetHeatmapMode(value);
        }
    }

    public void SetParkEntityIconMarkerToRegularMode(ParkEntity parkEntity)
    {
        ParkEntityIconMarker parkEntityIconMarker = GetIconMarker(parkEntity);

        if (parkEntityIconMarker != null)
        {
            parkEntityIconMarker.SetRegularMode();
        }
    }

    /// <summary>
    /// Returns null for entities without an id or without a marker, and every caller treats that as
    /// nothing to do.
    /// </summary>
    private ParkEntityIconMarker GetIconMarker(ParkEntity parkEntity)
    {
        if (parkEntity.UniqueId == null)
        {
            return null;
        }

        string parkEntityIdString = parkEntity.UniqueId.ToString();

        if (!parkEntitiesIconMarkers.ContainsKey(parkEntityIdString))
        {
            return null;
        }

        return parkEntitiesIconMarkers[parkEntityIdString];
    }

    public void RemoveParkEntityIconMarker(ParkEntity parkEntity)
    {
        if (parkEntity.UniqueId == null)
        {
            return;
        }

        string parkEntityIdString = parkEntity.UniqueId.ToString();
        if (!parkEntitiesIconMarkers.ContainsKey(parkEntityIdString))
        {
            return;
        }

        ParkEntityIconMarker parkEntityIconMarker = parkEntitiesIconMarkers[parkEntityIdString];
        if (parkEntityIconMarker != null)
        {
            // Detaching takes the marker out of the parent's hierarchy at once, before the
            // deferred Destroy runs.
            parkEntityIconMarker.gameObject.transform.SetParent(null);

            UnityEngine.Object.Destroy(parkEntityIconMarker.gameObject);

            parkEntitiesIconMarkers.Remove(parkEntityIdString);
        }
    }

    /// <summary>
    /// Replaces the filter list, where null or empty clears all filters. It then asks every entity
    /// marker, and the entrance marker, to recompute visibility and tap state.
    /// </summary>
    public void UpdateShowIconFilters(IconMarkerTypeFilter[] filters = null)
    {
        iconMarkerFilters.Clear();
        if (filters != null && filters.Length > 0)
        {
            for (int i = 0; i < filters.Length; ++i)
            {
                iconMarkerFilters.Add(filters[i]);
            }
        }

        for (int i = 0; i < parkEntitiesIconMarkers.Count; ++i)
        {
            parkEntitiesIconMarkers.ElementAt(i).Value.OnShowIconFiltersUpdated();
        }

        entranceIconMarker.OnShowIconFiltersUpdated();
    }

    /// <summary>
    /// Each filter admits its own marker kind, and ShowCollect admits both Collect and CollectFull.
    /// Example: with filters {ShowBroken}, Broken returns true while Disconnected and None return
    /// false.
    /// </summary>
    public bool ShouldShowIconMarkerType(ParkEntityIconMarker.Marker marker)
    {
        if (iconMarkerFilters.Count == 0)
        {
            return true;
        }

        switch (marker)
        {
            case ParkEntityIconMarker.Marker.Broken:
                if (iconMarkerFilters.Contains(IconMarkerTypeFilter.ShowBroken))
                {
                    return true;
                }
                break;

            case ParkEntityIconMarker.Marker.Disconnected:
                if (iconMarkerFilters.Contains(IconMarkerTypeFilter.ShowDisconnected))
                {
                    return true;
                }
                break;

            case ParkEntityIconMarker.Marker.Collect:
            case ParkEntityIconMarker.Marker.CollectFull:
                if (iconMarkerFilters.Contains(IconMarkerTypeFilter.ShowCollect))
                {
                    return true;
                }
                break;

            case ParkEntityIconMarker.Marker.NotOpen:
                if (iconMarkerFilters.Contains(IconMarkerTypeFilter.ShowNotOpen))
                {
                    return true;
                }
                break;

            default:
                return false;
        }
        return false;
    }

    /// <summary>
    /// Markers are tappable only when no filter is active.
    /// </summary>
    public bool ShouldAllowTapping()
    {
        return (iconMarkerFilters.Count == 0);
    }
}
