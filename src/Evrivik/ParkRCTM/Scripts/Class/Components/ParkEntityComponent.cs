/*
 * Builds and drives the scene object for one placed park entity. A static loader creates an empty
 * GameObject, attaches this component, and loads the entity's model prefab from Resources or
 * through ResourceLoader. It then reports back to the owning ParkEntity through a stored callback.
 * Once InitializeParkEntity has linked the component and the ParkEntity, the other methods
 * decorate that object: editing arrows and tile grids, an area-of-influence overlay, tag-driven
 * particle effects with timed cleanup, highlight and tint, night lights, periodic cash collection
 * and peep sounds. The colour methods read and write three shader channels, and keep the captured
 * defaults and the chosen colour-card ids in per-instance fields.
 */
using UnityEngine;

using DG.Tweening;

using System.Collections;
using System;

using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Copper.Utils;

/// <summary>
/// Most effect methods find their targets by walking the child hierarchy for a given tag, so the
/// model prefab must carry marker children tagged with the names below. A tagged child is handled,
/// and its own children are not searched further.
/// </summary>
public class ParkEntityComponent : MonoBehaviour
{
	#region SerializedVariables
	/// <summary>
	/// Root of the area-of-influence overlay built by CreateRadiusOfInfluenceTiles. It is shown and
	/// hidden by toggling its active state, and it is replaced whenever the overlay is rebuilt.
	/// </summary>
	public GameObject areaOfInfluenceTiles;
	#endregion SerializedVariables

    #region Constants
    private const string AOI_GAMEOBJECT_NAME = "AreaOfInfluenceTiles";
    /// <summary>
    /// Seconds the upgrade fireworks run before StopUpgradeVFX stops their sound and particles. The
    /// instance is removed three seconds after that.
    /// </summary>
    private const float VFX_UPGRADE_LENGHT_IN_SECONDS = 4.5f;
    /// <summary>
    /// Texture property whose tiling is set on the influence tile, so the texture repeats once per
    /// covered cell.
    /// </summary>
    private static readonly string MAIN_TEXTURE_PROPERTY_NAME = "_MainTex";
    /// <summary>
    /// Shader colour property set to the default tint and later faded on the broken-effect
    /// renderers.
    /// </summary>
    private static readonly string BROKEN_VFX_MATERIAL_COLOR_PROPERTY_NAME = "_TintColor";
	/// <summary>
	/// Model prefabs load from this Resources folder plus the card's identification name; effect
	/// prefabs load from the VFX folder plus one of the names below.
	/// </summary>
	private static readonly string RESOURCE_ASSET_PATH = "Items/";
	private static readonly string RESOURCE_VFX_PATH = "ParkEntityVFX/";
	/// <summary>
	/// Each of these strings is both the prefab file name inside the effect folder and the tag of
	/// the marker child where that effect is spawned.
	/// </summary>
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_BROKEN_VFX = "BrokenVFX";
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_COLLECT_VFX = "SoftCollectVFX";
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_UPGRADE_VFX = "CardUpgradeVFX";
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX = "EntityPlacedVFX";
	private static readonly string PREFAB_AND_TAG_PARK_COASTER_CLOSE_TRACK_VFX = "CloseTrackVFX";
	/// <summary>
	/// Tag of optional ride extras that SetExtrasInRideEnabled switches on and off.
	/// </summary>
	private static readonly string TAG_PARK_ENTITY_EXTRA = "ParkEntityExtra";
	/// <summary>
	/// Tag of light objects that are active only at night.
	/// </summary>
	private static readonly string TAG_PROP_LIGHT_VFX = "PropLightVFX";
	/// <summary>
	/// Animator bool where true means paused, so enabling animation writes false.
	/// </summary>
	private static readonly string ANIMATION_PARAMETER_PAUSED = "Paused";
    /// <summary>
    /// Only renderers whose shader name contains this text take part in recolouring; all other
    /// renderers are skipped by the colour methods.
    /// </summary>
    private static readonly string CustomColorShaderName = "ColorZone";
    /// <summary>
    /// Lower-case substrings matched against lower-cased material names on BYO entities to decide
    /// which part a renderer belongs to. "support" is grouped with "rail".
    /// </summary>
    private static readonly string StationPartName = "station";
    private static readonly string TrainPartName = "train";
    private static readonly string SupportPartName = "support";
    private static readonly string RailPartName = "rail";
    /// <summary>
    /// Shader colour channels: R holds the Main colour, G the Secondary colour and B the Detail
    /// colour.
    /// </summary>
    private static readonly string ChannelR = "_ChannelR";
    private static readonly string ChannelG = "_ChannelG";
    private static readonly string ChannelB = "_ChannelB";
    #endregion Constants
    
    #region PrivateVariables
    /// <summary>
    /// Effect prefabs are static, so every instance shares them. The loader fills all five
    /// together, and its null test on brokenVFXPrefab alone decides whether loading happens.
    /// </summary>
    private static GameObject brokenVFXPrefab = null;
	private static GameObject collectVFXPrefab = null;
	private static GameObject cardUpgradeVFXPrefab = null;
	private static GameObject entityPlacedVFXPrefab = null;
	private static GameObject coasterCloseTrackVFXPrefab = null;
    /// <summary>
    /// At most one broken-effect instance and one upgrade-effect instance exist per component.
    /// These fields keep them until the matching removal coroutines destroy them.
    /// </summary>
    private GameObject brokenVFXPrefabInstance = null;
	private GameObject cardUpgradeVFXPrefabInstance = null;
	/// <summary>
	/// Broken smoke tint at half alpha. The fade colour has the same RGB and zero alpha, so fading
	/// changes only transparency.
	/// </summary>
	private readonly Color BROKEN_VFX_DEFAULT_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	private readonly Color BROKEN_VFX_FADE_COLOR = new Color(0.5f, 0.5f, 0.5f, 0f);
    /// <summary>
    /// Becomes true once defaults have been captured from a recolourable renderer. Until then
    /// GetDefaultColor returns null, and ApplyLoadedColors and ApplyCurrentColors do nothing.
    /// </summary>
    private bool defaultColorsInitialized = false;
    /// <summary>
    /// Read from the model's own material channels at initialisation. The rail and train sets are
    /// filled only for BYO entities, and only by their own initialisers.
    /// </summary>
    private Color defaultEntityMainColor;
    private Color defaultEntitySecondaryColor;
    private Color defaultEntityDetailColor;
    private Color defaultRailMainColor;
    private Color defaultRailSecondaryColor;
    private Color defaultRailDetailColor;
    private Color defaultTrainMainColor;
    private Color defaultTrainSecondaryColor;
    private Color defaultTrainDetailColor;
    /// <summary>
    /// True while a part still uses its prefab colour. ApplyLoadedColors clears a flag for each
    /// saved colour choice, and ApplyCurrentColors writes only the parts whose flag is false.
    /// </summary>
    private bool isMainColorDefault = true;
    private bool isSecondaryColorDefault = true;
    private bool isDetailColorDefault = true;
    /// <summary>
    /// Identification names of the colour cards currently chosen for each part. ApplyCurrentColors
    /// uses them to look the colours up again in CardDatabase.
    /// </summary>
    private string currentCustomMainColor;
    private string currentCustomSecondaryColor;
    private string currentCustomDetailColor;
	/// <summary>
	/// Cached delay shared by every removal coroutine of this component. Each spawned effect is
	/// destroyed three seconds after its coroutine starts.
	/// </summary>
	private WaitForSeconds waitForSecondsVFXStopCoroutine = new WaitForSeconds(3f);
    /// <summary>
    /// Handles returned by SoundManager for looping 3D sounds, kept so that the same loop can be
    /// stopped later. Each is zero until a loop is started.
    /// </summary>
    private int brokenSoundId = 0;
	private int upgradeSoundId = 0;
    /// <summary>
    /// Set by the loader to the owning ParkEntity's callback. It is invoked with this component
    /// after a successful load, or with null when no prefab could be loaded.
    /// </summary>
    private System.Action<ParkEntityComponent> OnParkEntityComponentCreatedAction;
    /// <summary>
    /// Assigned in InitializeParkEntity and cleared in OnDestroy; many methods test it for null
    /// because they may run outside that window.
    /// </summary>
    protected ParkEntity parkEntity;
    #endregion PrivateVariables

    //------------------------------------------------------------------------------
    // prefab loader functions / setup functions

    public static void LoadAndGetParkEntityGameObjectFromPrefab(BaseCardData peData, ParkEntity parkEntity)
	{
		if (brokenVFXPrefab == null) {
			brokenVFXPrefab = (GameObject)Resources.Load (RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_BROKEN_VFX);
			collectVFXPrefab = (GameObject)Resources.Load (RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_COLLECT_VFX);
			cardUpgradeVFXPrefab = (GameObject)Resources.Load (RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_UPGRADE_VFX);
			entityPlacedVFXPrefab = (GameObject)Resources.Load (RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX);
			coasterCloseTrackVFXPrefab = (GameObject)Resources.Load (RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_COASTER_CLOSE_TRACK_VFX);
		}

        // The card's identification name serves as the root object's name, as the Resources path
        // under "Items/" and as the asset key passed to ResourceLoader.
        string assetPath = peData.identificationName;
        GameObject parkEntityGameObject = new GameObject(peData.identificationName);

		// The component is attached before the model exists. That is why the callback is stored
		// now and fired later from OnPrefabLoaded, on either loading path.
		ParkEntityComponent parkEntityComponent = parkEntityGameObject.AddComponent<ParkEntityComponent>();
		parkEntityComponent.OnParkEntityComponentCreatedAction = parkEntity.OnParkEntityComponentInitialized;

		GameObject prefab = null;
		// Resources is tried first. A null result falls through to ResourceLoader with peData as
		// the callback parameter, so both paths reach OnPrefabLoaded with the same peData.
		prefab = (GameObject)Resources.Load (RESOURCE_ASSET_PATH + assetPath);

        if (prefab == null) {
			ResourceLoader.GetPrefabFromAsset(assetPath, peData, parkEntityComponent.OnPrefabLoaded);
        } else {
			parkEntityComponent.OnPrefabLoaded(peData, prefab);
        }
	}

	private void OnPrefabLoaded(object callbackParameter, GameObject prefab)
	{
		// A failed load still reports back, passing null so the owner learns that no usable
		// component exists; nothing else is set up.
		if (prefab == null) {


            if (OnParkEntityComponentCreatedAction != null) {
                OnParkEntityComponentCreatedAction(null);
            }

			return;
		}

		// The model copy becomes a child of the empty entity root. InitializeParkEntity later
		// looks it up among the root's children by name.
		GameObject parkEntityModels = GameObject.Instantiate (prefab);
		parkEntityModels.transform.SetParent (this.gameObject.transform);

        // Only BYO coaster cards get their station visuals reset to the basic look for the card's
        // coaster type. This assumes the model contains a CoasterStationVisuals component.
        if (callbackParameter as BYOCoasterData != null) {
            CoasterStationVisuals stationVisuals = parkEntityModels.GetComponentInChildren<CoasterStationVisuals>();

            stationVisuals.InitializeValues(((BaseCardData)callbackParameter).GetCoasterType());
            stationVisuals.ChangeToBasicStationVisuals(null, null);
        }

		// Instantiate names the copy "<prefab>(Clone)". Restoring the prefab name lets
		// InitializeParkEntity find the model with FindChild(base.name), which works when the
		// prefab name equals the card's identification name.
		parkEntityModels.name = prefab.name;

		// The owner is notified only after the model is parented and renamed, so whatever it does
		// next can rely on the model being present.
		if (OnParkEntityComponentCreatedAction != null) {
			OnParkEntityComponentCreatedAction(this);
		}

        // Once the park's entities have all been loaded, the asset bundle for this card is
        // released through ResourceLoader after the model has been instantiated.
        if (ParkManager.currentParkManager.LoadedParkEntities) {
            ResourceLoader.UnloadAssetBundle(((BaseCardData)callbackParameter).identificationName, false);
        }
	}

	/// <summary>
	/// Links the ParkEntity and this component both ways, then nests the model under a new
	/// VisualComponentsParent child. The model, the moving arrows and the influence overlay then
	/// sit in one group, separate from helpers attached directly to the root such as the moving
	/// tiles and the colour arrows.
	/// </summary>
	public void InitializeParkEntity(ParkEntity parkEntity)
	{
		this.parkEntity = parkEntity;
		parkEntity.gameObject = this.gameObject;
        // Depends on OnPrefabLoaded having renamed the model copy to the root's own name; with a
        // different name FindChild returns null and this line throws.
        parkEntity.parkEntityModels = base.transform.FindChild(base.name).gameObject;

        parkEntity.visualComponentsParent = new GameObject("VisualComponentsParent");
        parkEntity.visualComponentsParent.transform.SetParent(parkEntity.gameObject.transform);
        parkEntity.parkEntityModels.transform.SetParent(parkEntity.visualComponentsParent.transform);

		// Defaults must be captured before any custom colour is written, because they are read
		// from the same shader channels the custom colours overwrite. Collectibles then get their
		// saved colour choices right away.
		if (parkEntity.parkEntityData.recolor && !defaultColorsInitialized)
        {
			InitializeMainDefaultColors();

            if (parkEntity.parkEntityData as CollectiblePEData != null) {
                ApplyLoadedColors();
            }
		}

		// Only entities whose data influences others get an overlay, and
		// CreateRadiusOfInfluenceTiles builds it hidden.
		if (ParkEntityIdentityHelper.DoesParkEntityDataInfluenceOthers(parkEntity.parkEntityData)) {
			CreateRadiusOfInfluenceTiles ();
		}

		// Hooks the peep event of the entity's BasicBrick to the proximity sound. OnDestroy
		// removes the handler again, so the brick stops calling this component once it is gone.
		BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
		if (basicBrick != null) {
			basicBrick.PlaySoundOnPeep += PlaySoundOnPeeps;
		}

		// An entity created at night switches its lights on at once; by day nothing is changed
		// here.
		if (ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime()) {
			CoroutineRunner.RunCoroutine(SetNightLightsState ());
        }
    }
    
    public ParkEntity ParkEntity
    {
        get
        {
            return this.parkEntity;
        }
    }

	/// <summary>
	/// Unsubscribes the peep sound, stops any broken loop and disposes the ParkEntity. parkEntity
	/// is used without a null check, so InitializeParkEntity must have run on this component before
	/// it is destroyed.
	/// </summary>
	public void OnDestroy()
	{
		BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
		if (basicBrick != null) {
			basicBrick.PlaySoundOnPeep -= PlaySoundOnPeeps;
		}

        SoundManager.Instance.StopLoopingSound3D(this.brokenSoundId);

        this.parkEntity.Dispose ();
        this.parkEntity = null;
    }
    
    //------------------------------------------------------------------------------


    //------------------------------------------------------------------------------
    // gameobject creation functions

    #region AdditionalVisualComponents
    protected static readonly string PARK_ENTITY_PREFABS_PATH = "Environment/ParkEntity_Editing";

    /// <summary>
    /// Four arrows, one per side. Element 0 doubles as the marker for whether the arrows exist,
    /// both when creating and when destroying them.
    /// </summary>
    protected GameObject[] movingArrows = new GameObject[4];
    protected static readonly string PARK_ENTITY_MOVING_ARROWS_NAME = "ParkEntity_MovingArrow";

    protected GameObject[] colorMovingArrows = new GameObject[4];
    protected static readonly string ParkEntityColorMovingArrowsName = "ParkEntity_ColorMovingArrow";

    protected GameObject movingTilesParent;
    /// <summary>
    /// Jagged grid of tile objects. The first rows mirror availableTiles, and any further rows
    /// mirror coasterSafeTiles. It is null until the first create call and again after
    /// DestroyMovingTiles.
    /// </summary>
    protected GameObject[][] movingTiles;
    protected static readonly string PARK_ENTITY_MOVING_TILES_GREEN_NAME = "ParkEntity_GreenTile";
    protected static readonly string PARK_ENTITY_MOVING_TILES_RED_NAME = "ParkEntity_RedTile";
    protected static readonly string PARK_ENTITY_MOVING_TILES_YELLOW_NAME = "ParkEntity_YellowTile";
    protected static readonly string PARK_ENTITY_MOVING_TILES_CYAN_NAME = "ParkEntity_CyanTile";
    protected static readonly string ParkEntityMovingTilesWhiteName = "ParkEntity_WhiteTile";

    public void CreateMovingArrows()
    {
        if (this.movingArrows[0] == null)
        {
            // Distance from centre to just beyond an edge, at ten world units per cell: a width of
            // 3 gives (1+3)/2*10 = 20, and a width of 2 gives (1+2)/2*10 = 15.
            int entityHSize = (int)(((float)(1 + this.parkEntity.GetHorizontalSize()) / 2.0f) * 10);
            int entityVSize = (int)(((float)(1 + this.parkEntity.GetVerticalSize()) / 2.0f) * 10);

            // Slot order is +z, +x, -z, -x. The entity's rotation picks the first slot and each
            // following arrow takes the next one, so arrow i uses slot (rotation + i) mod 4 and
            // that slot's angle.
            Vector3[] movingArrowspositions = new Vector3[]
            {
                new Vector3(0, 2.0f, entityVSize),
                new Vector3(entityHSize, 2.0f, 0),
                new Vector3(0, 2.0f, -entityVSize),
                new Vector3(-entityHSize, 2.0f, 0)
            };

            ParkConstants.RotationAngleMultiplier rotation = this.parkEntity.GetRotation();
            for (int i = 0; i < movingArrows.Length; i++)
            {
                // spawn prefab
                this.movingArrows[i] = GameObject.Instantiate(Resources.Load<GameObject>(System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_ARROWS_NAME)));

                Transform movingArrowTransform = this.movingArrows[i].transform;

                // set this object as the parent
                movingArrowTransform.SetParent(this.gameObject.transform);

                // rotate
                movingArrowTransform.rotation = Quaternion.Euler(0, ParkConstants.ConvertRotationAngleMultiplierToAngle(rotation), 0);
                // The local position is set while the arrow is parented to the entity root.
                // Re-parenting under visualComponentsParent afterwards keeps its world position
                // and rotation.
                movingArrowTransform.localPosition = movingArrowspositions[(int)rotation];
                movingArrowTransform.SetParent(this.parkEntity.visualComponentsParent.transform);

                // increase rotation counter
                rotation = (ParkConstants.RotationAngleMultiplier)(((int)(rotation) + 1));

                // Wraps back to the first slot after the fourth. For example, starting at slot 2
                // the arrows use slots 2, 3, 0, 1.
                if ((int)rotation >= 4)
                {
                    rotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
                }
            }
        }
    }

    /// <summary>
    /// Same slot layout and rotation stepping as CreateMovingArrows, but it uses the colour-mode
    /// arrow prefab. These arrows stay parented to the entity root instead of moving under
    /// visualComponentsParent.
    /// </summary>
    public void CreateColorMovingArrows()
    {
        if (this.colorMovingArrows[0] == null)
        {
            int entityHSize = (int)(((float)(1 + this.parkEntity.GetHorizontalSize()) / 2.0f) * 10);
            int entityVSize = (int)(((float)(1 + this.parkEntity.GetVerticalSize()) / 2.0f) * 10);

            Vector3[] movingArrowsPositions = new Vector3[]
            {
                new Vector3(0, 2.0f, entityVSize),
                new Vector3(entityHSize, 2.0f, 0),
                new Vector3(0, 2.0f, -entityVSize),
                new Vector3(-entityHSize, 2.0f, 0)
            };

            ParkConstants.RotationAngleMultiplier rotation = this.parkEntity.GetRotation();
            for (int i = 0; i < colorMovingArrows.Length; i++)
            {
                // spawn prefab
                this.colorMovingArrows[i] = GameObject.Instantiate(Resources.Load<GameObject>(System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, ParkEntityColorMovingArrowsName)));

                Transform movingArrowTransform = this.colorMovingArrows[i].transform;

                // set this object as the parent
                movingArrowTransform.SetParent(this.gameObject.transform);

                // rotate
                movingArrowTransform.rotation = Quaternion.Euler(0, ParkConstants.ConvertRotationAngleMultiplierToAngle(rotation), 0);
                movingArrowTransform.localPosition = movingArrowsPositions[(int)rotation];

                // increase rotation counter
                rotation = (ParkConstants.RotationAngleMultiplier)(((int)(rotation) + 1));

                if ((int)rotation >= 4) {
                    rotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
                }
            }
        }
    }

    /// <summary>
    /// When the object is re-enabled after setup, the animator, ride extras and tiled-texture
    /// lighting are switched to match ParkEntity.ShouldBeAnimated. Before InitializeParkEntity has
    /// run it does nothing.
    /// </summary>
    public void OnEnable()
    {
        if (this.parkEntity != null)
        {
            bool animated = parkEntity.ShouldBeAnimated();

            SetAnimationEnabled(animated);
            SetExtrasInRideEnabled(animated);
            SetAnimationEnabled(animated);
            SetLightingAnimationEnabled(animated);
        }
    }
    
    /// <summary>
    /// Only element 0 is tested, because the arrays are always filled and cleared as a whole.
    /// </summary>
    public void DestroyMovingArrows()
    {
        if (this.movingArrows[0] != null)
        {
            for (int i = 0; i < this.movingArrows.Length; i++)
            {
                GameObject.Destroy(this.movingArrows[i]);
                this.movingArrows[i] = null;
            }
        }
    }

    public void DestroyColorMovingArrows()
    {
        if (this.colorMovingArrows[0] != null)
        {
            for (int i = 0; i < this.colorMovingArrows.Length; i++)
            {
                GameObject.Destroy(this.colorMovingArrows[i]);
                this.colorMovingArrows[i] = null;
            }
        }
    }

    /// <summary>
    /// Builds or refreshes the placement grid. Each availableTiles cell gets a green or red tile,
    /// and each coasterSafeTiles cell gets a yellow or red tile in the rows after them.
    /// coasterSafeTiles is read without a null check, so callers must pass an array, even an empty
    /// one.
    /// </summary>
    public void CreateOrUpdateMovingTiles(bool[][] availableTiles, bool[][] coasterSafeTiles)
    {
        if (availableTiles == null || availableTiles.Length == 0 || availableTiles[0].Length == 0)
        {
            DebugTools.LogError("ParkEntityComponent.CreateOrUpdateMovingTiles called with invalid parameters!");
            return;
        }

        // A different number of rows forces a full rebuild. Otherwise the arrays are reused and
        // each cell is checked below.
        if (this.movingTiles != null && availableTiles.Length != this.movingTiles.Length)
        {
            DestroyMovingTiles();
        }

        if (this.movingTiles == null)
        {
            // One row per footprint column is followed by one row per coaster-safe column, and
            // each row is sized to its source row.
            this.movingTiles = new GameObject[availableTiles.Length + coasterSafeTiles.Length][];
            for (int j = 0; j < availableTiles.Length; j++)
            {
                this.movingTiles[j] = new GameObject[availableTiles[j].Length];
            }
            for (int j = availableTiles.Length, c = 0; j < this.movingTiles.Length; j++, c++)
            {
                this.movingTiles[j] = new GameObject[coasterSafeTiles[c].Length];
            }

            // The tile parent hangs from the entity root with identity world rotation, so tiles
            // are laid out along world axes whatever the entity's rotation.
            this.movingTilesParent = new GameObject("MovingTiles");
            this.movingTilesParent.transform.SetParent(this.transform);
            this.movingTilesParent.transform.rotation = Quaternion.identity;
        }

        float entityVSize = this.parkEntity.GetVerticalSize();
        float entityHSize = this.parkEntity.GetHorizontalSize();
        string greenTileAssetPath = System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_GREEN_NAME);
        string redTileAssetPath = System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_RED_NAME);
        string yellowTileAssetPath = System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_YELLOW_NAME); //safe tiles for coaster

        var halfTileLenghtX = 5.0f;

        // The size is divided as an integer before scaling, so a width of 3 gives 10f*(3/2) = 10,
        // and so does a width of 2. The corner computed below is where the runners start, stepping
        // ten units per cell.
        float horizontalSize = 10f * (this.parkEntity.GetHorizontalSize() / 2);
        float verticalSize = 10f * (this.parkEntity.GetVerticalSize() / 2);
        
        // Get the upper left corner position that should be used
        Vector2 modifiedPosition = new Vector2(this.transform.position.x - horizontalSize, this.transform.position.z - verticalSize);

        // Odd sizes start at offset 0 and even sizes at half a tile, so tile centres fall on cell
        // centres. With a width of 3 the corner is x-10 and the centres are x-10, x and x+10; with
        // a width of 2 they are x-5 and x+5.
        var horizontalRunner = (this.parkEntity.GetHorizontalSize()) % 2 != 0 ? 0f : halfTileLenghtX;
        for (var c = 0; c < availableTiles.Length; ++c) {
            var verticalRunner = (this.parkEntity.GetVerticalSize() % 2 != 0) ? 0f : halfTileLenghtX;
            for (var r = 0 ; r < availableTiles[c].Length ; ++r) {
                // Check if there is already a tile here
                if (movingTiles[c][r] != null) {
                    // Check which color the tile should be
                    if (availableTiles[c][r] && movingTiles[c][r].name != PARK_ENTITY_MOVING_TILES_GREEN_NAME
                        || (!availableTiles[c][r] && movingTiles[c][r].name != PARK_ENTITY_MOVING_TILES_RED_NAME)) {
                        // Clear up the tile
                        GameObject.Destroy(movingTiles[c][r]);
                        movingTiles[c][r] = null;
                    }
                }

                if (movingTiles[c][r] == null) {
                    // Each empty cell is filled from Resources: green where the cell is true, red
                    // where it is false.
                    movingTiles[c][r] = GameObject.Instantiate(Resources.Load<GameObject>(availableTiles[c][r] ? greenTileAssetPath : redTileAssetPath));
                    movingTiles[c][r].transform.SetParent(movingTilesParent.transform);
                }

                // Columns advance along world x and cells within a column along world z, at a
                // height of 0.1.
                movingTiles[c][r].transform.position = new Vector3(modifiedPosition.x + horizontalRunner, 0.1f, modifiedPosition.y + verticalRunner);
                verticalRunner += 10.0f;
            }

            horizontalRunner += 10.0f;
        }

        // The coaster-safe rows start one or one and a half cells before the corner along x,
        // depending on which side of the footprint is longer.
        horizontalRunner = (entityHSize < entityVSize) ? -halfTileLenghtX * 2 : -halfTileLenghtX * 3;

        int start = availableTiles.Length;

        for (int i = start, c = 0; i < this.movingTiles.Length; i++, c++)
        {
            // Each coaster-safe row starts one or one and a half cells before the corner along z.
            // The offset is one cell when the footprint is wider than it is deep.
            float safeTileVerticalRunner = (entityHSize > entityVSize) ? -halfTileLenghtX * 2 : -halfTileLenghtX * 3;

            for (var r = 0; r < coasterSafeTiles[c].Length; ++r)
            {
                // Check if there is already a tile here
                if (movingTiles[i][r] != null)
                {
                    // Check which color the tile should be
                    if (coasterSafeTiles[c][r] && movingTiles[i][r].name != PARK_ENTITY_MOVING_TILES_YELLOW_NAME
                        || (!coasterSafeTiles[c][r] && movingTiles[i][r].name != PARK_ENTITY_MOVING_TILES_RED_NAME))
                    {
                        // Clear up the tile
                        GameObject.Destroy(movingTiles[i][r]);
                        movingTiles[i][r] = null;
                    }
                }

                if (movingTiles[i][r] == null)
                {
                    //Check if the tile is safe for a coaster
                    bool isCoasterSafeTile = coasterSafeTiles[c][r];

                    // Safe cells get the yellow prefab and unsafe cells the red one.
                    movingTiles[i][r] = GameObject.Instantiate(Resources.Load<GameObject>(isCoasterSafeTile ? yellowTileAssetPath : redTileAssetPath));
                    movingTiles[i][r].transform.SetParent(movingTilesParent.transform);
                }

                movingTiles[i][r].transform.position = new Vector3(modifiedPosition.x + horizontalRunner, 0.1f, modifiedPosition.y + safeTileVerticalRunner);
                if (entityHSize > entityVSize)
                {
                    // Example for a wider footprint, width 3 and depth 1: the depth offset
                    // 10*(1/2) is 0, so the corner z is the entity's z. A two-cell row starts at
                    // -10 and steps 10*(1+1) = 20, giving z-10 and z+10, one cell beyond each long
                    // side.
                    safeTileVerticalRunner += coasterSafeTiles[c].Length <= 2 ? 10f * (entityVSize + 1) : 10.0f;
                }
                else
                {
                    // Example for a 2 by 2 entity with four cells in a row: the row starts at -15
                    // and steps 10, 30, 10, giving offsets -15, -5, 25, 35 from the corner at
                    // z-10. That is z-25, z-15, z+15 and z+25, two cells on each side. Rows longer
                    // than four cells step ten per cell.
                    safeTileVerticalRunner += coasterSafeTiles[c].Length <= 4 ? r != 1 ? 10f : (entityVSize + 1) * 10.0f : 10.0f;
                }
            }

            // Each coaster-safe row advances one cell along world x.
            horizontalRunner += 10.0f;
        }
    }

    /// <summary>
    /// Colour-mode version of the grid. Every availableTiles cell gets a white tile whatever its
    /// value, placed with the same centring as CreateOrUpdateMovingTiles, and the grid has exactly
    /// one row per availableTiles column.
    /// </summary>
    public void CreateOrUpdateColorModeTiles(bool[][] availableTiles)
    {
        if (availableTiles == null || availableTiles.Length == 0 || availableTiles[0].Length == 0)
        {
            DebugTools.LogError("ParkEntityComponent.CreateOrUpdateColorModeTiles called with invalid parameters!");
            return;
        }

        // A different number of rows forces a full rebuild, exactly as in
        // CreateOrUpdateMovingTiles.
        if (this.movingTiles != null && availableTiles.Length != this.movingTiles.Length)
        {
            DestroyMovingTiles();
        }

        if (this.movingTiles == null)
        {
            this.movingTiles = new GameObject[availableTiles.Length][];
            for (int j = 0; j < availableTiles.Length; j++)
            {
                this.movingTiles[j] = new GameObject[availableTiles[j].Length];
            }
            for (int j = availableTiles.Length, c = 0; j < this.movingTiles.Length; j++, c++)
            {
                this.movingTiles[j] = new GameObject[0];
            }

            this.movingTilesParent = new GameObject("MovingTiles");
            this.movingTilesParent.transform.SetParent(this.transform);
            this.movingTilesParent.transform.rotation = Quaternion.identity;
        }

        string whiteTileAssetPath = System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, ParkEntityMovingTilesWhiteName);

        var halfTileLenghtX = 5.0f;

        float horizontalSize = 10f * (this.parkEntity.GetHorizontalSize() / 2);
        float verticalSize = 10f * (this.parkEntity.GetVerticalSize() / 2);

        // Get the upper left corner position that should be used
        Vector2 modifiedPosition = new Vector2(this.transform.position.x - horizontalSize, this.transform.position.z - verticalSize);

        var horizontalRunner = (this.parkEntity.GetHorizontalSize()) % 2 != 0 ? 0f : halfTileLenghtX;
        for (var c = 0; c < availableTiles.Length; ++c)
        {
            var verticalRunner = (this.parkEntity.GetVerticalSize() % 2 != 0) ? 0f : halfTileLenghtX;
            for (var r = 0; r < availableTiles[c].Length; ++r)
            {
                // Check if there is already a tile here
                if (movingTiles[c][r] != null)
                {
                    // Check which color the tile should be
                    if (availableTiles[c][r] && movingTiles[c][r].name != PARK_ENTITY_MOVING_TILES_GREEN_NAME
                        || (!availableTiles[c][r] && movingTiles[c][r].name != PARK_ENTITY_MOVING_TILES_RED_NAME))
                    {
                        // Clear up the tile
                        GameObject.Destroy(movingTiles[c][r]);
                        movingTiles[c][r] = null;
                    }
                }

                if (movingTiles[c][r] == null)
                {
                    // Missing cells are always filled with the white prefab, whatever the cell's
                    // value.
                    movingTiles[c][r] = GameObject.Instantiate(Resources.Load<GameObject>(whiteTileAssetPath));
                    movingTiles[c][r].transform.SetParent(movingTilesParent.transform);
                }

                movingTiles[c][r].transform.position = new Vector3(modifiedPosition.x + horizontalRunner, 0.1f, modifiedPosition.y + verticalRunner);
                verticalRunner += 10.0f;
            }

            horizontalRunner += 10.0f;
        }
    }

    /// <summary>
    /// Destroys every tile and the parent, then clears both fields so the next create call
    /// allocates fresh arrays. With no grid it does nothing.
    /// </summary>
    public void DestroyMovingTiles()
    {
        if (this.movingTiles != null)
        {
            for (int c = 0; c < movingTiles.Length; ++c)
            {
                for (int k = 0; k < movingTiles[c].Length; ++k)
                {
                    GameObject.Destroy(movingTiles[c][k]);
                    movingTiles[c][k] = null;
                }
            }

            this.movingTiles = null;
            GameObject.Destroy(this.movingTilesParent);
            this.movingTilesParent = null;
        }
    }

    /// <summary>
    /// Walks the whole hierarchy from the entity root, so extras under the model or under any other
    /// child are switched too.
    /// </summary>
    public void SetExtrasInRideEnabled(bool enabled = true)
	{
		SetExtrasInRideEnabledRecursive(this.transform, enabled);
	}

	private void SetExtrasInRideEnabledRecursive(Transform currentTransform, bool enabled = true)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = currentTransform.GetChild(i);

			// A tagged extra is switched as a whole, and its subtree is not searched further.
			if (child.CompareTag(TAG_PARK_ENTITY_EXTRA)) {
				child.gameObject.SetActive(enabled);
			} else {
				SetExtrasInRideEnabledRecursive(child, enabled);
			}
		}
	}

	public void SetAnimationEnabled(bool animationEnabled = true)
	{
		// Only the first Animator found is driven. GetComponentInChildren skips inactive objects
		// by default.
		Animator animator = this.GetComponentInChildren<Animator>();

		if (animator != null) {
			animator.SetBool(ANIMATION_PARAMETER_PAUSED, !animationEnabled);
		}
	}
    
    /// <summary>
    /// The previous broken loop is always stopped first, so repeated calls with true restart the
    /// sound instead of stacking loops. A call with false stops the sound and starts the fade.
    /// </summary>
    public void SetBrokenVFX(bool broken = true) {
		SoundManager.Instance.StopLoopingSound3D(this.brokenSoundId);

		if (broken) {
			// The loop plays at the entity position with the same 75-unit range used for peep
			// sounds.
			this.brokenSoundId = SoundManager.Instance.PlayLoopingSound3D(SoundManager.Instance.SoundBank.Broken3D, this.transform.position, DISTANCE_FOR_PEEPS_SOUND);
		}

		SetBrokenVFXRecursive(this.transform, broken);
    }

    private void SetBrokenVFXRecursive(Transform currentTransform, bool broken)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = currentTransform.GetChild(i);

            if (child.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_BROKEN_VFX))
            {
                if (broken)
                {
                    // There is one instance per component. The first tagged child gets the effect,
                    // and any later tagged child finds the field already set and only re-tints and
                    // re-registers it.
                    if (this.brokenVFXPrefabInstance == null)
                    {
                        this.brokenVFXPrefabInstance = GameObject.Instantiate(brokenVFXPrefab);
                        this.brokenVFXPrefabInstance.transform.SetParent(child, false);
                    }

                    ParticleSystem[] particles = this.brokenVFXPrefabInstance.GetComponentsInChildren<ParticleSystem>();
                    Renderer[] renderers = this.brokenVFXPrefabInstance.GetComponentsInChildren<Renderer>();

                    // Colours are reset only when the particle systems and renderers match in
                    // count, because the loop pairs the two arrays by index.
                    if (particles != null && particles.Length > 0 && particles.Length == renderers.Length)
                    {
                        int particlesLength = particles.Length;
                        for (int j = 0; j < particlesLength; ++j)
                        {
                            // Renderer.material gives each renderer its own material copy, so the
                            // tint changes only this effect instance.
                            renderers[j].material.SetColor(BROKEN_VFX_MATERIAL_COLOR_PROPERTY_NAME, BROKEN_VFX_DEFAULT_COLOR);
                        }
                    }

                    // The particle systems are handed to BrokenFXManager each time the entity is
                    // marked broken.
                    Evrivik.RCTM.BrokenFXManager.Instance.AddBrokenEntity(particles);
                }
                else if (this.brokenVFXPrefabInstance != null)
                {
                    ParticleSystem[] particles = this.brokenVFXPrefabInstance.GetComponentsInChildren<ParticleSystem>();
                    Renderer[] renderers = this.brokenVFXPrefabInstance.GetComponentsInChildren<Renderer>();

                    if (particles != null && particles.Length > 0 && particles.Length == renderers.Length)
                    {
                        int particlesLength = particles.Length;
                        for (int j = 0; j < particlesLength; ++j)
                        {
                            // DOTween fades the tint alpha to zero over two seconds. The removal
                            // coroutine destroys the instance after three seconds, once the fade
                            // has finished.
                            renderers[j].material.DOColor(BROKEN_VFX_FADE_COLOR, BROKEN_VFX_MATERIAL_COLOR_PROPERTY_NAME, 2);
                        }
                    }

                    CoroutineRunner.RunCoroutine(RemoveBrokenVFXInstance());
                }
            }
            else
            {
                SetBrokenVFXRecursive(child, broken);
            }
		}
	}

    /// <summary>
    /// Checks the field before waiting, so the coroutine ends at once when there is no instance to
    /// remove.
    /// </summary>
    private IEnumerator RemoveBrokenVFXInstance()
	{
		if (this.brokenVFXPrefabInstance != null) {
            yield return waitForSecondsVFXStopCoroutine;
			
			GameObject.Destroy(this.brokenVFXPrefabInstance);
			this.brokenVFXPrefabInstance = null;
		}
	}

	/// <summary>
	/// Plays the drop sound once per call, then spawns a placed effect under every marker tagged
	/// for it.
	/// </summary>
	public void PlayPlacedVFX()
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Drop);
		PlayPlacedVFXRecursive(this.transform);
	}

	private void PlayPlacedVFXRecursive(Transform currentTransform)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = currentTransform.GetChild(i);

			if (child.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX)) {
				// Unlike the broken effect, each call creates a new instance per tagged marker,
				// and each instance is destroyed by its own coroutine three seconds later.
				GameObject entityPlacedVFXPrefabInstance = GameObject.Instantiate (entityPlacedVFXPrefab);
				entityPlacedVFXPrefabInstance.transform.SetParent (child, false);

				ParticleSystem particleSystemInstance = entityPlacedVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				if (particleSystemInstance != null) {
					particleSystemInstance.Play();
				}

                CoroutineRunner.RunCoroutine(RemovePlacedVFXInstance(entityPlacedVFXPrefabInstance));
			} else {
					PlayPlacedVFXRecursive(child);
			}
		}
	}

	/// <summary>
	/// The coroutine keeps its own reference to the instance, so overlapping calls each clean up
	/// only the instance they spawned.
	/// </summary>
	private IEnumerator RemovePlacedVFXInstance(GameObject entityPlacedVFXPrefabInstance)
	{
		if (entityPlacedVFXPrefabInstance != null) {
            yield return waitForSecondsVFXStopCoroutine;

			GameObject.Destroy((UnityEngine.Object)entityPlacedVFXPrefabInstance);
			entityPlacedVFXPrefabInstance = null;
		}
	}

    public void PlayTrackCloseVFX()
    {
        PlayTrackCloseVFX(this.transform);
    }

    private void PlayTrackCloseVFX(Transform currentTransform)
    {
        int childCount = currentTransform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = currentTransform.GetChild(i);

            if (child.CompareTag(PREFAB_AND_TAG_PARK_COASTER_CLOSE_TRACK_VFX))
            {
                // Same pattern as the placed effect. If the spawned prefab has no particle system,
                // the tagged marker itself is activated instead.
                GameObject coasterCloseTrackVFXPrefabInstance = GameObject.Instantiate(coasterCloseTrackVFXPrefab);
                coasterCloseTrackVFXPrefabInstance.transform.SetParent(child, false);

                ParticleSystem particleSystemInstance = coasterCloseTrackVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
                if (particleSystemInstance != null)
                {
                    particleSystemInstance.Play();
                }
                else
                {
                    child.gameObject.SetActive(true);
                }

                CoroutineRunner.RunCoroutine(RemoveTrackCloseVFXInstance(coasterCloseTrackVFXPrefabInstance));
            }
            else
            {
                PlayTrackCloseVFX(child);
            }
        }
    }

    private IEnumerator RemoveTrackCloseVFXInstance(GameObject coasterCloseTrackVFXPrefabInstance)
    {
        if (coasterCloseTrackVFXPrefabInstance != null)
        {
            yield return waitForSecondsVFXStopCoroutine;

            GameObject.Destroy((UnityEngine.Object)coasterCloseTrackVFXPrefabInstance);
            coasterCloseTrackVFXPrefabInstance = null;
        }
    }

	/// <summary>
	/// Plays the coin sound once per call, then spawns a collect effect under every marker tagged
	/// for it.
	/// </summary>
	public void PlayCollectVFX()
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
		PlayCollectVFXRecursive(this.transform);
	}

	private void PlayCollectVFXRecursive(Transform currentTransform)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = currentTransform.GetChild(i);

			// A fresh instance is spawned per marker and removed after three seconds. A marker
			// without a particle system in its effect is activated instead.
			if (child.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_COLLECT_VFX)) {
				GameObject collectVFXPrefabInstance = GameObject.Instantiate (collectVFXPrefab);
				collectVFXPrefabInstance.transform.SetParent (child, false);

				ParticleSystem particleSystemInstance = collectVFXPrefabInstance.GetComponentInChildren<ParticleSystem> ();
				if (particleSystemInstance != null) {
					particleSystemInstance.Play ();
				} else {
					child.gameObject.SetActive (true);
				}

                CoroutineRunner.RunCoroutine(RemoveCollectVFXInstance(collectVFXPrefabInstance));
			} else {
					PlayCollectVFXRecursive(child);
			}
		}
	}

	private IEnumerator RemoveCollectVFXInstance(GameObject collectVFXPrefabInstance)
	{
		if (collectVFXPrefabInstance != null) {
            yield return waitForSecondsVFXStopCoroutine;

			GameObject.Destroy((UnityEngine.Object)collectVFXPrefabInstance);
			collectVFXPrefabInstance = null;
		}
	}

	public void PlayUpgradeVFX()
	{
		PlayUpgradeVFXRecursive(this.transform);
	}

	/// <summary>
	/// This guard runs at the top of every recursion level. Once an instance exists the walk stops,
	/// so only the first tagged marker is used, and repeated calls do nothing until
	/// RemoveUpgradeVFXInstance clears the field.
	/// </summary>
	private void PlayUpgradeVFXRecursive(Transform currentTransform)
	{
		if (this.cardUpgradeVFXPrefabInstance != null) {
			return;
		}

		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = currentTransform.GetChild(i);

			if (child.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_UPGRADE_VFX)) {
				this.cardUpgradeVFXPrefabInstance = GameObject.Instantiate (cardUpgradeVFXPrefab);
				this.cardUpgradeVFXPrefabInstance.transform.SetParent (child, false);

                ParticleSystem upgradeParticleSystem = this.cardUpgradeVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				// The particle system is handed to UpgradeFXManager only when it is not already
				// playing.
				if (upgradeParticleSystem != null && !upgradeParticleSystem.isPlaying) {
					UpgradeFXManager.Instance.AddUpgradedEntity(upgradeParticleSystem, this);
				}
			} else {
					PlayUpgradeVFXRecursive(child);
			}
		}
	}

	/// <summary>
	/// Requires the instance created by PlayUpgradeVFX, because its particle system is read
	/// directly. Starts the fireworks loop with a range of 100 and schedules the stop.
	/// </summary>
	public void StartingUpgradeVFX ()
	{
		upgradeSoundId = SoundManager.Instance.PlayLoopingSound3D(SoundManager.Instance.SoundBank.CardUpgradeFireworks, this.transform.position, 100);
		CoroutineRunner.RunCoroutine(StopUpgradeVFX(this.cardUpgradeVFXPrefabInstance.GetComponentInChildren<ParticleSystem>()));
	}

	/// <summary>
	/// Timeline: the fireworks run for 4.5 seconds, then the sound and particles stop, and the
	/// instance is destroyed three seconds later, about 7.5 seconds in all.
	/// </summary>
	private IEnumerator StopUpgradeVFX (ParticleSystem upgradeParticleSystem)
	{
		yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);

		SoundManager.Instance.StopLoopingSound3D(upgradeSoundId);
		upgradeParticleSystem.Stop();

		CoroutineRunner.RunCoroutine(RemoveUpgradeVFXInstance());
	}

	private IEnumerator RemoveUpgradeVFXInstance()
	{
		if (this.cardUpgradeVFXPrefabInstance != null) {
            yield return waitForSecondsVFXStopCoroutine;

            GameObject.Destroy(this.cardUpgradeVFXPrefabInstance);
			this.cardUpgradeVFXPrefabInstance = null;
		}
	}

	/// <summary>
	/// Drives only the first AnimateTiledTexture found under the entity.
	/// </summary>
	public void SetLightingAnimationEnabled(bool lightingAnimationEnabled = true)
	{
        AnimateTiledTexture texture = this.GetComponentInChildren<AnimateTiledTexture>();
        if (texture != null)
        {
            if (lightingAnimationEnabled)
            {
                texture.StartUpdatingTiling();
            }
            else
            {
                texture.StopUpdatingTiling();
            }
        }
    }
    #endregion AdditionalVisualComponents
    //------------------------------------------------------------------------------

    #region AreaOfInfluence
    //------------------------------------------------------------------------------
    // radius of influence logic
	private static readonly string TAG_VFX_MARKER = "VFX";

	/// <summary>
	/// Builds one cyan tile scaled to cover the footprint plus range cells on every side. For
	/// example, a 2 by 2 entity with range 3 gives 2+6 = 8 by 8 cells.
	/// </summary>
	public void CreateRadiusOfInfluenceTiles()
	{
		float halfTileLenghtX = 5.0f;

        float horizontalSize = 10f * (this.parkEntity.GetHorizontalSize() / 2);
        float verticalSize = 10f * (this.parkEntity.GetVerticalSize() / 2);

        int range = 0;
        // Entities whose data is not InfluenceablePEData keep range 0, so their overlay covers
        // only the footprint. Otherwise the range comes from the entity's current level.
        if (this.parkEntity.parkEntityData as InfluenceablePEData != null)
        {
            ((InfluenceablePEData)this.parkEntity.parkEntityData).Range(this.parkEntity.Level, out range);
        }
        
        Vector2 modifiedPosition = new Vector2(this.gameObject.transform.position.x - horizontalSize - (range * 10), this.gameObject.transform.position.z - verticalSize - (range * 10));

        float horizontalSizeRunner = this.parkEntity.GetHorizontalSize() % 2 != 0 ? 0f : halfTileLenghtX;

        this.areaOfInfluenceTiles = new GameObject(AOI_GAMEOBJECT_NAME);
        // Parented without keeping world position, so the overlay sits at the visual parent's
        // origin; its world rotation is then reset to identity.
        this.areaOfInfluenceTiles.transform.SetParent(this.parkEntity.visualComponentsParent.transform, false);
        this.areaOfInfluenceTiles.transform.rotation = Quaternion.identity;

        GameObject areaTile = GameObject.Instantiate(Resources.Load<GameObject>(System.IO.Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_CYAN_NAME)));
        areaTile.transform.SetParent(this.areaOfInfluenceTiles.transform, false);

        int displayWidth = this.parkEntity.GetHorizontalSize() + (2 * range);
        int displayHeight = this.parkEntity.GetVerticalSize() + (2 * range);

        Transform floorTilesTransform = areaTile.transform;

        // The x and y scales both use the width, and z uses the height.
        floorTilesTransform.localScale = new Vector3(displayWidth, displayWidth, displayHeight);

        // The texture repeats once per covered cell, so an 8 by 8 overlay shows 8 by 8 texture
        // tiles.
        areaTile.GetComponentInChildren<Renderer>().material.SetTextureScale(MAIN_TEXTURE_PROPERTY_NAME, new Vector2(displayWidth, displayHeight));

        // The overlay starts hidden; ShowAreaOfInfluenceTiles turns it on.
        HideRadiusOfInfluenceTiles();
    }

    public void ShowAreaOfInfluenceTiles()
    {
        if (this.areaOfInfluenceTiles != null) {
            this.areaOfInfluenceTiles.SetActive(true);
        }
    }

    public void HideRadiusOfInfluenceTiles()
    {
        if (this.areaOfInfluenceTiles != null) {
            this.areaOfInfluenceTiles.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the overlay from the current size and level. Destroy takes effect at the end of the
    /// frame, while the new overlay is assigned to the field at once.
    /// </summary>
    public void UpdateAreaOfInfluenceVisuals()
    {
        GameObject.Destroy(this.areaOfInfluenceTiles);

        CreateRadiusOfInfluenceTiles ();
    }
    #endregion AreaOfInfluence
	//------------------------------------------------------------------------------

    #region Color
    //------------------------------------------------------------------------------
    // color animation coroutines

    private IEnumerator HightlightParkEntity()
    {
        // Every 0.5 seconds the start and end values swap, so the level moves 1 to 0.5 and back
        // again continuously until the coroutine is stopped.
        float totalTime = 0.5f;
        float timeElapsed = 0.0f;

        float startValue = 1.0f;
        float endValue = 0.5f;

        while (true)
        {
            timeElapsed += Time.deltaTime;

            if (timeElapsed >= totalTime)
            {
                timeElapsed = 0.0f;

                float temp = startValue;
                startValue = endValue;
                endValue = temp;
            }

            float currentValue = Mathf.Lerp(startValue, endValue, (timeElapsed / totalTime));
            SetTintColorAndLevel(Color.white, currentValue);

            yield return null;
        }
    }

    /// <summary>
    /// Kept so that StopHighlightAnimation can stop the exact coroutine it started through
    /// CoroutineRunner.
    /// </summary>
    private IEnumerator highlightAnimationCoroutine = null;

    public void StartHighlightAnimation()
    {
        // Stopping first means only one pulse runs at a time, and the tint returns to white before
        // the new pulse starts.
        StopHighlightAnimation();

        this.highlightAnimationCoroutine = HightlightParkEntity();
        CoroutineRunner.RunCoroutine(this.highlightAnimationCoroutine);
    }

    public void StopHighlightAnimation()
    {
        if (this.highlightAnimationCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(this.highlightAnimationCoroutine);
            this.highlightAnimationCoroutine = null;

            // Restores the same white, level-1 state that RemoveTint sets.
            SetTintColorAndLevel(Color.white, 1);
        }
    }

    public void Tint(Color colorToTint)
    {
        // Tint writes the colour with level 0 into "_Toggle", and RemoveTint restores white with
        // level 1.
        this.SetTintColorAndLevel(colorToTint, 0);
    }

    public void RemoveTint()
    {
        this.SetTintColorAndLevel(Color.white, 1);
    }

    private void SetTintColorAndLevel(Color colorToTint, float level)
    {
        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();

        if (rendererArray != null)
        {
            for (int c = 0; c < rendererArray.Length; ++c)
            {
                // Renderers whose tag contains "VFX", such as BrokenVFX or PropLightVFX markers,
                // are skipped, so effects keep their own materials.
                if (rendererArray[c].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                rendererArray[c].material.SetFloat("_Toggle", level);
                rendererArray[c].material.SetColor("_Color", colorToTint);

            }
        }
    }
    //------------------------------------------------------------------------------
    #endregion Color

    //------------------------------------------------------------------------------
    // sound

    private const int DISTANCE_FOR_PEEPS_SOUND = 75;
    private const float ZOOM_RATIO_FOR_SOUND = 0.5f;

    /// <summary>
    /// Handler for the BasicBrick peep event. It plays a flush for entities with a BathroomBrick
    /// and a cash sound for any other entity.
    /// </summary>
    private void PlaySoundOnPeeps() {
        Vector3 centerScreenGroundPosition = CameraUtils.ScreenToGround(new Vector2(Screen.width / 2f, Screen.height / 2f));

        // Compares squared distances: 75*75 = 5625. The sound plays only when the ground point
        // under the screen centre lies within 75 units of the entity.
        if ((centerScreenGroundPosition - this.transform.position).sqrMagnitude < (DISTANCE_FOR_PEEPS_SOUND * DISTANCE_FOR_PEEPS_SOUND)) {
            if (this.parkEntity.construction.GetBrick<BathroomBrick>() != null) {
                SoundManager.Instance.PlaySound3D(SoundManager.Instance.SoundBank.ToiletFlush3D, this.transform.position, DISTANCE_FOR_PEEPS_SOUND);

            } else {
                SoundManager.Instance.PlaySound3D(SoundManager.Instance.SoundBank.ChaChing3D, this.transform.position, DISTANCE_FOR_PEEPS_SOUND);
            }
        }
    }

    private float nextTime = 0.0f;
    private const float CashUpdateFrequency = 3f;
    private bool firstUpdate = true;

    /// <summary>
    /// Collects on the first frame and then every 3 seconds. For example, a first Update at time 10
    /// collects at once and schedules 13. Cash is added only while connected to the entrance, but
    /// the timer advances either way.
    /// </summary>
    void Update() {
        if (firstUpdate || (Time.time >= this.nextTime)) {
            if (parkEntity != null && parkEntity.ConnectedToEntrance) {
                CollectableBrick collectableBrick = this.parkEntity.construction.GetBrick<CollectableBrick>();

                if (collectableBrick != null) {
                    collectableBrick.AddCash();
                }
            }

            this.nextTime = Time.time + CashUpdateFrequency;
        }

        this.firstUpdate = false;
    }
    //------------------------------------------------------------------------------

    //------------------------------------------------------------------------------
    // time of day changed functions

    public IEnumerator SetNightLightsState()
    {
        // The lights setting is read when the coroutine starts: 1 turns the night-light shader
        // value on, and 0 turns it off.
        bool areLightsOn = ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime();

        float value = areLightsOn ? 1.0f : 0f;

        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();

        if (rendererArray != null)
        {
            for (int c = 0; c < rendererArray.Length; ++c)
            {
                rendererArray[c].material.SetFloat("_NightLights", value);
                // Yields one frame per renderer to spread the material writes, so a model with 40
                // renderers takes 40 frames to finish.
                yield return null;
            }
        }

        // Prop lights are switched only after every material has been updated.
        if (this.gameObject != null)
        {
            SetPropLightStateRecursive(this.gameObject.transform, areLightsOn);
        }
    }

    private void SetPropLightStateRecursive(Transform currentTransform, bool arePropLightsOn) {
        int childCount = currentTransform.childCount;
        for (int i = 0; i < childCount; i++) {
            Transform child = currentTransform.GetChild (i);
            
            if (child.CompareTag(TAG_PROP_LIGHT_VFX)) {
                child.gameObject.SetActive (arePropLightsOn);
            } else {
                SetPropLightStateRecursive (child, arePropLightsOn);
            }
        }
    }
    //------------------------------------------------------------------------------

    #region SetOffsetColor
    //--------------------------------------------------------------------------------

    public void SetDefaultColor(EntityColorParts type)
    {
        // Restores one channel to its captured default. BYO entities pick the station, train or
        // rail set by material name, and every other entity uses the entity set.
        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();
        if (rendererArray != null)
        {
            for (int c = 0; c < rendererArray.Length; ++c)
            {
                if (rendererArray[c].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                if (!rendererArray[c].material.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }

                // On BYO entities, renderers whose material name matches none of the part names
                // are left unchanged.
                if (this.parkEntity != null && this.parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    string materialName = rendererArray[c].material.name.ToLower();
                    
                    if (materialName.Contains(StationPartName))
                    {
                        switch (type)
                        {
                            case EntityColorParts.Main:
                                rendererArray[c].material.SetColor(ChannelR, defaultEntityMainColor);
                                break;

                            case EntityColorParts.Secondary:
                                rendererArray[c].material.SetColor(ChannelG, defaultEntitySecondaryColor);
                                break;

                            case EntityColorParts.Detail:
                                rendererArray[c].material.SetColor(ChannelB, defaultEntityDetailColor);
                                break;
                        }
                    }
                    else if (materialName.Contains(TrainPartName))
                    {
                        switch (type)
                        {
                            case EntityColorParts.Main:
                                rendererArray[c].material.SetColor(ChannelR, defaultTrainMainColor);
                                break;

                            case EntityColorParts.Secondary:
                                rendererArray[c].material.SetColor(ChannelG, defaultTrainSecondaryColor);
                                break;

                            case EntityColorParts.Detail:
                                rendererArray[c].material.SetColor(ChannelB, defaultTrainDetailColor);
                                break;
                        }
                    }
                    else if (materialName.Contains(RailPartName) || materialName.Contains(SupportPartName))
                    {
                        switch (type)
                        {
                            case EntityColorParts.Main:
                                rendererArray[c].material.SetColor(ChannelR, defaultRailMainColor);
                                break;

                            case EntityColorParts.Secondary:
                                rendererArray[c].material.SetColor(ChannelG, defaultRailSecondaryColor);
                                break;

                            case EntityColorParts.Detail:
                                rendererArray[c].material.SetColor(ChannelB, defaultRailDetailColor);
                                break;
                        }
                    }
                }
                else
                {
                    switch (type)
                    {
                        case EntityColorParts.Main:
                            rendererArray[c].material.SetColor(ChannelR, defaultEntityMainColor);
                            break;

                        case EntityColorParts.Secondary:
                            rendererArray[c].material.SetColor(ChannelG, defaultEntitySecondaryColor);
                            break;

                        case EntityColorParts.Detail:
                            rendererArray[c].material.SetColor(ChannelB, defaultEntityDetailColor);
                            break;
                    }
                }
            }
        }
    }

    public void SetCustomColor(EntityColorParts type, Color customColor)
    {
        this.SetCustomColorToPart(this.gameObject, type, customColor);
    }

    /// <summary>
    /// Writes the chosen channel on every recolourable renderer under part, regardless of material
    /// name. Passing a single piece limits the change to that piece.
    /// </summary>
    public void SetCustomColorToPart(GameObject part, EntityColorParts type, Color customColor)
    {
        Renderer[] rendererArray = part.GetComponentsInChildren<Renderer>();
        if (rendererArray != null)
        {
            for (int c = 0; c < rendererArray.Length; ++c)
            {
                if (rendererArray[c].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                if (!rendererArray[c].material.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }

                switch (type)
                {
                    case EntityColorParts.Main:
                        rendererArray[c].material.SetColor(ChannelR, customColor);
                        break;

                    case EntityColorParts.Secondary:
                        rendererArray[c].material.SetColor(ChannelG, customColor);
                        break;

                    case EntityColorParts.Detail:
                        rendererArray[c].material.SetColor(ChannelB, customColor);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Stores the card id only; the visuals are not changed. ApplyCurrentColors later uses this id.
    /// </summary>
    public void SetCustomColorId(EntityColorParts type, string colorName)
    {
        switch (type)
        {
            case EntityColorParts.Main:
                currentCustomMainColor = colorName;
                break;

            case EntityColorParts.Secondary:
                currentCustomSecondaryColor = colorName;
                break;

            case EntityColorParts.Detail:
                currentCustomDetailColor = colorName;
                break;
        }
    }

    /// <summary>
    /// Returns the channel from the first recolourable renderer, which assumes every recolourable
    /// renderer shares the same colours. Returns null when there is none or when the type is not
    /// one of the three parts.
    /// </summary>
    public Color? GetCustomColor(EntityColorParts type)
    {
        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();
        if (rendererArray != null && rendererArray.Length > 0)
        {
            for (int i = 0; i < rendererArray.Length; i++)
            {
                if (rendererArray[i].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                if (!rendererArray[i].material.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }

                switch (type)
                {
                    case EntityColorParts.Main:
                        return rendererArray[i].material.GetColor("_ChannelR");

                    case EntityColorParts.Secondary:
                        return rendererArray[i].material.GetColor("_ChannelG");

                    case EntityColorParts.Detail:
                        return rendererArray[i].material.GetColor("_ChannelB");

                    default:
                        break;
                }
            }
        }

        return null;
    }

    public string GetCustomColorId(EntityColorParts type)
    {
        switch (type)
        {
            case EntityColorParts.Main:
                return this.currentCustomMainColor;

            case EntityColorParts.Secondary:
                return this.currentCustomSecondaryColor;

            case EntityColorParts.Detail:
                return this.currentCustomDetailColor;

            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// Returns only the entity set, never the rail or train defaults. Returns null before
    /// initialisation.
    /// </summary>
    public Color? GetDefaultColor(EntityColorParts type)
    {
        if (!this.defaultColorsInitialized)
        {
            return null;
        }

        switch (type)
        {
            case EntityColorParts.Main:
                return this.defaultEntityMainColor;

            case EntityColorParts.Secondary:
                return this.defaultEntitySecondaryColor;

            case EntityColorParts.Detail:
                return this.defaultEntityDetailColor;

            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// A type outside the three parts is reported as default.
    /// </summary>
    public bool IsDefaultColor(EntityColorParts type)
    {
        switch (type)
        {
            case EntityColorParts.Main:
                return this.isMainColorDefault;

            case EntityColorParts.Secondary:
                return this.isSecondaryColorDefault;

            case EntityColorParts.Detail:
                return this.isDetailColorDefault;

            default:
                break;
        }

        return true;
    }

    public void SetIsDefaultColor(EntityColorParts type, bool isOn)
    {
        switch (type)
        {
            case EntityColorParts.Main:
                this.isMainColorDefault = isOn;
                break;

            case EntityColorParts.Secondary:
                this.isSecondaryColorDefault = isOn;
                break;

            case EntityColorParts.Detail:
                this.isDetailColorDefault = isOn;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Captures the defaults from the first recolourable renderer, or on BYO entities from the
    /// first station material, and sets the initialised flag. If no such renderer exists the flag
    /// stays false, and the colour-apply methods do nothing.
    /// </summary>
    public void InitializeMainDefaultColors()
    {
        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();
        if (rendererArray != null && rendererArray.Length > 0)
        {
            for (int i = 0; i < rendererArray.Length; i++)
            {
                if (rendererArray[i].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                if (!rendererArray[i].material.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }

                if (this.parkEntity != null && this.parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    string materialName = rendererArray[i].material.name.ToLower();
                    if (materialName.Contains(StationPartName))
                    {
                        this.defaultEntityMainColor = rendererArray[i].material.GetColor(ChannelR);
                        this.defaultEntitySecondaryColor = rendererArray[i].material.GetColor(ChannelG);
                        this.defaultEntityDetailColor = rendererArray[i].material.GetColor(ChannelB);

                        this.defaultColorsInitialized = true;

                        break;
                    }
                }
                else
                {
                    this.defaultEntityMainColor = rendererArray[i].material.GetColor(ChannelR);
                    this.defaultEntitySecondaryColor = rendererArray[i].material.GetColor(ChannelG);
                    this.defaultEntityDetailColor = rendererArray[i].material.GetColor(ChannelB);

                    this.defaultColorsInitialized = true;

                    break;
                }
            }
        }
    }

    /// <summary>
    /// BYO only: captures the rail defaults from the first rail or support material. It does not
    /// touch the initialised flag.
    /// </summary>
    public void InitializeTrackDefaultColors()
    {
        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();
        if (rendererArray != null && rendererArray.Length > 0)
        {
            for (int i = 0; i < rendererArray.Length; i++)
            {
                if (rendererArray[i].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                if (!rendererArray[i].material.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }

                if (this.parkEntity != null && this.parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    string materialName = rendererArray[i].material.name.ToLower();
                    if (materialName.Contains(RailPartName) || materialName.Contains(SupportPartName))
                    {
                        this.defaultRailMainColor = rendererArray[i].material.GetColor(ChannelR);
                        this.defaultRailSecondaryColor = rendererArray[i].material.GetColor(ChannelG);
                        this.defaultRailDetailColor = rendererArray[i].material.GetColor(ChannelB);

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// BYO only: captures the train defaults from the first train material. Like the track
    /// initialiser, it leaves the initialised flag alone.
    /// </summary>
    public void InitializeTrainDefaultColors ()
    {
        Renderer[] rendererArray = this.gameObject.GetComponentsInChildren<Renderer>();
        if (rendererArray != null && rendererArray.Length > 0)
        {
            for (int i = 0; i < rendererArray.Length; i++)
            {
                if (rendererArray[i].gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }

                if (!rendererArray[i].material.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }

                if (this.parkEntity != null && this.parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    string materialName = rendererArray[i].material.name.ToLower();
                    if (materialName.Contains(TrainPartName))
                    {
                        this.defaultTrainMainColor = rendererArray[i].material.GetColor(ChannelR);
                        this.defaultTrainSecondaryColor = rendererArray[i].material.GetColor(ChannelG);
                        this.defaultTrainDetailColor = rendererArray[i].material.GetColor(ChannelB);

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the colour-card ids saved on the ParkEntity. A part's flag is cleared whenever an id
    /// is present, even if the lookup finds no ColorData, so that part is marked custom without any
    /// colour being written.
    /// </summary>
    public void ApplyLoadedColors()
    {
        if (this.defaultColorsInitialized && this.parkEntity != null)
        {
            if (this.parkEntity.MainColorCardId != null && this.parkEntity.MainColorCardId != string.Empty)
            {
                // The card is resolved by identification name and must be ColorData; any other
                // card type yields null and is ignored.
                var card = CardDatabase.GetCardByIdentificationName(this.parkEntity.MainColorCardId) as ColorData;
                if (card != null)
                {
                    this.SetCustomColor(EntityColorParts.Main, card.GetCardColor());
                    this.SetCustomColorId(EntityColorParts.Main, card.identificationName);
                }

                this.isMainColorDefault = false;
            }

            if (this.parkEntity.SecondaryColorCardId != null && this.parkEntity.SecondaryColorCardId != string.Empty)
            {
                var card = CardDatabase.GetCardByIdentificationName(this.parkEntity.SecondaryColorCardId) as ColorData;
                if (card != null)
                {
                    this.SetCustomColor(EntityColorParts.Secondary, card.GetCardColor());
                    this.SetCustomColorId(EntityColorParts.Secondary, card.identificationName);
                }

                this.isSecondaryColorDefault = false;
            }

            if (this.parkEntity.DetailColorCardId != null && this.parkEntity.DetailColorCardId != string.Empty)
            {
                var card = CardDatabase.GetCardByIdentificationName(this.parkEntity.DetailColorCardId) as ColorData;
                if (card != null)
                {
                    this.SetCustomColor(EntityColorParts.Detail, card.GetCardColor());
                    this.SetCustomColorId(EntityColorParts.Detail, card.identificationName);
                }

                this.isDetailColorDefault = false;
            }
        }
    }

    /// <summary>
    /// Re-applies the chosen colours to part, or to the whole entity when part is null, for example
    /// after a new piece is added. Only parts whose default flag is false are written.
    /// </summary>
    public void ApplyCurrentColors(GameObject part = null)
    {
        if (part == null)
        {
            part = this.gameObject;
        }

        if (this.defaultColorsInitialized && this.parkEntity != null)
        {
            if (!this.isMainColorDefault)
            {
                var card = CardDatabase.GetCardByIdentificationName(this.currentCustomMainColor) as ColorData;
                if (card != null)
                {
                    this.SetCustomColorToPart(part, EntityColorParts.Main, card.GetCardColor());
                }
            }
            else if (part == null)
            {
                this.SetDefaultColor(EntityColorParts.Main);
            }

            if (!this.isSecondaryColorDefault)
            {
                var card = CardDatabase.GetCardByIdentificationName(this.currentCustomSecondaryColor) as ColorData;
                if (card != null)
                {
                    this.SetCustomColorToPart(part, EntityColorParts.Secondary, card.GetCardColor());
                }
            }
            else if (part == null)
            {
                this.SetDefaultColor(EntityColorParts.Secondary);
            }

            if (!this.isDetailColorDefault)
            {
                var card = CardDatabase.GetCardByIdentificationName(this.currentCustomDetailColor) as ColorData;
                if (card != null)
                {
                    this.SetCustomColorToPart(part, EntityColorParts.Detail, card.GetCardColor());
                }
            }
            else if (part == null)
            {
                this.SetDefaultColor(EntityColorParts.Detail);
            }
        }
    }
    //------------------------------------------------------------------------------
    #endregion SetOffsetColor
}
