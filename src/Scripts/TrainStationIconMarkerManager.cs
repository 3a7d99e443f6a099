/*
 * A lazily created singleton. Open and Close only add or remove the view through ViewManager, and
 * check IsActiveView so that repeated calls do nothing. The view then calls
 * OnTrainStationIconMarkersViewOpened or OnTrainStationIconMarkersViewClosed, which create the
 * bubble under it or destroy it. AreBubblesOpen therefore follows the bubble object, not the view.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;

/// <summary>
/// The bubble over the train station (where marketing campaigns bring peeps): tapping the station opens the
/// train station icon marker view, which holds the bubble; tapping elsewhere closes it.
/// </summary>
public class TrainStationIconMarkerManager
{
    private const string TRAIN_STATION_MARKER_PATH = "Billboards/TrainStationIconMarkerUI";

    private static TrainStationIconMarkerManager instance;

    public static TrainStationIconMarkerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TrainStationIconMarkerManager();
            }
            return instance;
        }
    }

    private GameObject iconMarker;

    public bool AreBubblesOpen
    {
        get { return iconMarker != null; }
    }

    public void OpenIconMarkerBubbles()
    {
        if (!ViewManager.Instance.IsActiveView(ViewID.TrainStationIconMarkerView))
        {
            ViewManager.Instance.AddView(ViewID.TrainStationIconMarkerView, null);
        }
    }

    public void CloseIconMarkerBubbles()
    {
        if (ViewManager.Instance.IsActiveView(ViewID.TrainStationIconMarkerView))
        {
            ViewManager.Instance.RemoveView(ViewID.TrainStationIconMarkerView);
        }
    }

    public void OnTrainStationIconMarkersViewOpened(GameObject viewGameObject)
    {
        if (iconMarker == null)
        {
            // Loaded from Resources each time a bubble is made; nothing is cached, because the
            // bubble is destroyed on close.
            iconMarker = Object.Instantiate(Resources.Load<GameObject>(TRAIN_STATION_MARKER_PATH));
        }
        iconMarker.transform.SetParent(viewGameObject.transform, false);
        iconMarker.SetActive(true);
    }

    public void OnTrainStationIconMarkersViewClosed()
    {
        if (iconMarker != null)
        {
            Object.Destroy(iconMarker);
            iconMarker = null;
        }
    }

    public void Dispose()
    {
        // Destroys the bubble and clears the singleton, but leaves the view itself in place.
        OnTrainStationIconMarkersViewClosed();
        instance = null;
    }
}
