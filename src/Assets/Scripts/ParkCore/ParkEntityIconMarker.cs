/*
 * A screen-space UI component that follows one park entity, or the park entrance, and shows either
 * a status icon button or, in heatmap mode, a text label. In LateUpdate it projects its stored
 * world position, raised by a height offset, to the screen through the main camera, but only while
 * the button or label is active. SetMarker picks the sprite and asks the manager's filters whether
 * this kind may show. Tapping the button runs the matching action, such as repair or cash
 * collection, and for those two it then clears the marker. Heatmap mode overrides regular display
 * until SetRegularMode is called.
 */
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

public class ParkEntityIconMarker : MonoBehaviour
{
    public enum Marker
    {
        None,
        Broken,
        Disconnected,
        Collect,
        CollectFull,
        NotOpen,
    }

    /// <summary>
    /// None means no icon; ShowMarker never activates the button for it.
    /// </summary>
    public Marker currentMarker { get; private set; }

    private const int MARKER_POSITION_OFFSET = 5;

    private float markerHeight;
    private Vector3 entityPosition;

    private ParkEntity parkEntity;

    private bool isEntranceMarker;
    /// <summary>
    /// Result of the manager's filter check for currentMarker, recomputed in SetMarker and
    /// OnShowIconFiltersUpdated.
    /// </summary>
    private bool shouldShow;
    private bool inHeatmapMode;

    [SerializeField]
    private Button iconMarkerButton;

    [SerializeField]
    private Sprite brokenIcon;

    [SerializeField]
    private Sprite disconnectedIcon;

    [SerializeField]
    private Sprite collectIcon;

    [SerializeField]
    private Sprite collectFullIcon;

    [SerializeField]
    private Sprite notOpenIcon;

    [SerializeField]
    private GameObject labelBoxGameObject;

    [SerializeField]
    private Text labelText;

    /// <summary>
    /// Shared by all markers, so Camera.main is looked up only until a camera is found.
    /// </summary>
    private static Camera bufferedCamera;

    public ParkEntityIconMarker()
    {
        currentMarker = Marker.None;

        parkEntity = null;

        isEntranceMarker = false;
        shouldShow = true;
        inHeatmapMode = false;
    }

    public void Initialize(ParkEntity parkEntity)
    {
        this.parkEntity = parkEntity;

        // Height is bubbleHeight times 10 world units. Coasters read it from station data and keep
        // the default 0 when that value is 0 or no CoasterBrick exists. Other base data treat 0 as
        // 1, so 0 gives 10 and 2.5 gives 25; any other data gives 10.
        if (parkEntity.parkEntityData is BYOCoasterData)
        {
            var coasterBrick = parkEntity.construction.GetBrick<CoasterBrick>();
            if (coasterBrick != null &&
                coasterBrick.GetCoasterStationData().bubbleHeight > 0)
            {
                markerHeight = coasterBrick.GetCoasterStationData().bubbleHeight * 10;
            }
        }
        else if (parkEntity.parkEntityData is BaseParkEntityData)
        {
            markerHeight =
                (((BaseParkEntityData) parkEntity.parkEntityData).bubbleHeight != 0
                ? ((BaseParkEntityData) parkEntity.parkEntityData).bubbleHeight
                : 1) * 10;
        }
        else
        {
            markerHeight = 10;
        }

        SetEntityPosition();
        HideMarker();
    }

    public void InitializeAsEntranceIconMarker(World world)
    {
        isEntranceMarker = true;
        markerHeight = 30;

        // The entrance sits between the two blocks at the middle of row index 0. For example,
        // WorldSize 10 averages blocks 5 and 4, then shifts 30 units back along z.
        int entranceX = world.WorldSize / 2;
        var blockRotConstraint = world[entranceX, 0];
        var rotationHelperBlock = world[entranceX - 1, 0];

        var entrancePos = (blockRotConstraint.Get3DPosition() + rotationHelperBlock.Get3DPosition()) / 2;
        entrancePos.z = entrancePos.z - 30;

        entityPosition = entrancePos;
        HideMarker();
    }

    /// <summary>
    /// Only meaningful for entity markers; the entrance marker has no parkEntity and sets its
    /// position once in InitializeAsEntranceIconMarker.
    /// </summary>
    public void SetEntityPosition()
    {
        entityPosition = parkEntity.GetPositionForIconMarker();
    }

    public void LateUpdate()
    {
        if (bufferedCamera == null)
        {
            bufferedCamera = Camera.main;
        }

        if (bufferedCamera != null)
        {
            if (iconMarkerButton.gameObject.activeSelf ||
                labelBoxGameObject.activeSelf)
            {
                // Hidden markers are not moved and keep their last screen position.
                gameObject.transform.position = bufferedCamera.WorldToScreenPoint(entityPosition + Vector3.up * markerHeight);
            }
        }
    }

    public void SetMarker(Marker markerToShow)
    {
        switch(markerToShow)
        {
            case Marker.Broken:
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = brokenIcon;
                break;

            case Marker.Disconnected:
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = disconnectedIcon;
                break;

            case Marker.Collect:
                // On entity markers, a pending CollectFull is not downgraded to Collect; the
                // entrance marker accepts either.
                if (currentMarker == Marker.CollectFull &&
                    !isEntranceMarker)
                {
                    // Ignore
                    break;
                }

                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = collectIcon;
                break;

            case Marker.CollectFull:
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = collectFullIcon;
                break;

            case Marker.NotOpen:
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = notOpenIcon;
                break;

            default:
                currentMarker = Marker.None;
                break;
        }

        // Visibility is recomputed even when the Collect case kept the previous marker.
        shouldShow = ParkEntitiesIconMarkerManager.Instance.ShouldShowIconMarkerType(currentMarker);

        // In heatmap mode the new icon is stored but stays hidden behind the label.
        if (!inHeatmapMode)
        {
            ShowMarker();
        }
    }

    /// <summary>
    /// The label follows heatmap mode, so hiding a marker in heatmap mode still leaves the value
    /// text visible.
    /// </summary>
    public void HideMarker()
    {
        if (iconMarkerButton != null)
        {
            iconMarkerButton.gameObject.SetActive(false);
        }
        labelBoxGameObject.SetActive(inHeatmapMode);
    }

    public void ShowMarker()
    {
        if (inHeatmapMode)
        {
            return;
        }

        if (iconMarkerButton != null)
        {
            iconMarkerButton.gameObject.SetActive(
                shouldShow &&
                (currentMarker != Marker.None));
        }
        labelBoxGameObject.SetActive(false);
    }

    /// <summary>
    /// Closes any open park expansion bubble first. Disconnected and NotOpen only dispatch a
    /// selection and keep the marker. Repair and collection clear the marker through
    /// SetMarker(None), which hides the button.
    /// </summary>
    public void UI_IconMarkerButtonPressed()
    {
        ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();

        if (isEntranceMarker)
        {
            ParkManager.currentPark.GetParkEntrance().CollectCash();
            SetMarker(Marker.None);
        }
        else
        {
            switch (currentMarker)
            {
                case Marker.Broken:
                    var breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
                    if (breakableBrick != null)
                    {
                        breakableBrick.Repair();
                    }
                    SetMarker(Marker.None);
                    break;

                case Marker.Disconnected:
                case Marker.NotOpen:
                    EventSystem.Dispatch(ParkEditorEvent.ParkEntitySelected, parkEntity);
                    break;

                case Marker.Collect:
                case Marker.CollectFull:
                    var collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                    if (collectableBrick != null)
                    {
                        collectableBrick.CollectCash();
                    }
                    SetMarker(Marker.None);
                    break;

                case Marker.None:
                    break;
            }
        }
    }

    /// <summary>
    /// The flag is set before HideMarker so the label turns on there; from then on ShowMarker
    /// returns early.
    /// </summary>
    public void SetHeatmapMode(string value)
    {
        inHeatmapMode = true;
        HideMarker();
        labelBoxGameObject.SetActive(true);
        labelText.text = value;
    }

    public void SetRegularMode()
    {
        inHeatmapMode = false;
    }

    public void OnShowIconFiltersUpdated()
    {
        shouldShow = ParkEntitiesIconMarkerManager.Instance.ShouldShowIconMarkerType(currentMarker);
        ShowMarker();

        // Disabling only the Button component keeps the icon visible but unclickable while filters
        // are active.
        iconMarkerButton.enabled = ParkEntitiesIconMarkerManager.Instance.ShouldAllowTapping();
    }
}
