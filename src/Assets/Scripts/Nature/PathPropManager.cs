/*
 * Keeps a grid of decorative path props, up to two per path cell, and places benches, lamps,
 * banner lamps or trash bins on a cell according to its path tile type and rotation.
 * AddPathPropToTileForTileType picks a per-shape method that clears the cell and requests one or
 * two props through AddPathPropToSlot. That method loads the prefab from Resources or, failing
 * that, through ResourceLoader, and OnPrefabLoaded then instantiates, places and parents it.
 * InitializePathProps must run before props load or are removed, since both use the parent
 * transform it creates. On each day/night change, light effects tagged inside the props are
 * switched on at night and off by day, one cell per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Events;
using UnityEngine;


public class PathPropManager : IEventObserver
{
    /// <summary>
    /// Prefix for Resources.Load; the prop id is appended, so a bench loads from
    /// Items/PathProp_Bench.
    /// </summary>
    private const string PATH_PROPS_PATH = "Items/";
    /// <summary>
    /// Tag that marks the light effect children switched on at night and off by day.
    /// </summary>
    private static readonly string TAG_PATH_PROP_LIGHT_VFX = "PropLightVFX";
    public static readonly string PathPropBenchId = "PathProp_Bench";
    public static readonly string PathPropGarbageCanId = "PathProp_TrashBin";
    public static readonly string PathPropLampId = "PathProp_Lamp";
    public static readonly string PathPropBannerLampId = "PathProp_LampBanner";
    public static readonly string PathPropBannerId = "PathProp_Banner";
    /// <summary>
    /// Sizes the innermost array of each cell; RemoveAllPathProps and RemovePathProp address slots
    /// 0 and 1 directly.
    /// </summary>
    private const int MAX_PROP_COUNT_PER_PATH = 2;

    /// <summary>
    /// Carries the target cell and slot in pos as {i, j, slot} plus the placement, boxed as the
    /// callback parameter so a deferred load can still find where its prop goes.
    /// </summary>
    public struct LoadPathPropParam
    {
        public int[] pos;
        public Vector2 positionInWorld;
        public ParkConstants.RotationAngleMultiplier rotation;
    }

    public enum PathPropType
    {
        Bench = 1,
        GarbageCan = 2,
        Lamp = 3,
        BannerLamp = 4,
        Banner = 5
    }

    /// <summary>
    /// Shared across instances and filled once by Init; each of the five PathPropType values maps
    /// to the prop id used as the resource name.
    /// </summary>
    private static Dictionary<PathPropType, string> pathPropIds;
    private GameObject pathPropsParent;
    private Transform pathPropsParentTransform;
    /// <summary>
    /// Indexed [i][j][slot]; a null entry means the slot is empty or its prefab has not been placed
    /// yet.
    /// </summary>
    public GameObject[][][] pathProps;


    /// <summary>
    /// Allocates worldSize by worldSize cells of two slots each; no GameObjects exist until
    /// InitializePathProps creates the parent.
    /// </summary>
    public PathPropManager(int worldSize)
    {
        pathPropsParent = null;

        Init();

        pathProps = new GameObject[worldSize][][];

        for (int i = 0; i < worldSize; i++)
        {
            pathProps[i] = new GameObject[worldSize][];

            for (int j = 0; j < worldSize; j++)
            {
                pathProps[i][j] = new GameObject[MAX_PROP_COUNT_PER_PATH];
            }
        }
        // Registration lets HandleEvent receive DayNightTimeChanged.
        EventSystem.Register(this, typeof(NatureEvents));
    }

    private static void Init()
    {
        // Later instances return here and reuse the dictionary built by the first.
        if (pathPropIds != null)
        {
            return;
        }

        pathPropIds = new Dictionary<PathPropType, string>();
        pathPropIds[PathPropType.Bench] = PathPropBenchId;
        pathPropIds[PathPropType.GarbageCan] = PathPropGarbageCanId;
        pathPropIds[PathPropType.Lamp] = PathPropLampId;
        pathPropIds[PathPropType.BannerLamp] = PathPropBannerLampId;
        pathPropIds[PathPropType.Banner] = PathPropBannerId;
    }

    /// <summary>
    /// Unregisters from the event system when the garbage collector finalizes the manager.
    /// </summary>
    ~PathPropManager()
    {
        EventSystem.Unregister(this, typeof(NatureEvents));
    }

    public void InitializePathProps()
    {
        // Destroying a previous parent also destroys every prop parented under it, so the new
        // parent starts empty.
        if (pathPropsParent != null)
        {
            UnityEngine.Object.Destroy(pathPropsParent);
        }

        pathPropsParent = new GameObject("PathProps");
        pathPropsParentTransform = pathPropsParent.transform;
    }

    public void SetPropsVisibility(bool isVisible)
    {
        // A UnityEngine.Object converts to false when null or destroyed, so this does nothing
        // before InitializePathProps.
        if (pathPropsParent)
        {
            pathPropsParent.SetActive(isVisible);
        }
    }

    public void RemoveAllPathProps()
    {
        // Object.Destroy is deferred to the end of the frame, so the children stay in place and
        // indexing up to the captured count remains valid during the loop.
        int childCount = pathPropsParentTransform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject pathProp = pathPropsParentTransform.GetChild(i).gameObject;
            UnityEngine.Object.Destroy(pathProp);
        }

        // The grid is square, so the outer length serves for both dimensions.
        int worldSize = pathProps.Length;
        for (int i = 0; i < worldSize; i++)
        {
            for (int j = 0; j < worldSize; j++)
            {
                pathProps[i][j][0] = null;
                pathProps[i][j][1] = null;
            }
        }
    }

    public void RemovePathProp(int i, int j)
    {
        // Slot 1 is cleared only when slot 0 holds a prop; AddPathProp fills slot 0 first, so slot
        // 1 is normally occupied only alongside slot 0.
        if (pathProps[i][j][0] != null)
        {
            UnityEngine.Object.Destroy(pathProps[i][j][0]);
            pathProps[i][j][0] = null;

            if (pathProps[i][j][1] != null)
            {
                UnityEngine.Object.Destroy(pathProps[i][j][1]);
                pathProps[i][j][1] = null;
            }
        }
    }

    public void AddPathProp(int i, int j, PathPropType type, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier rotation)
    {
        // Picks the first free slot, slot 0 before slot 1, and returns without placing anything
        // when both hold props.
        int slot = 0;
        if (pathProps[i][j][0] != null)
        {
            if (pathProps[i][j][1] != null)
            {
                return;
            }
            slot = 1;
        }

        AddPathPropToSlot(i, j, slot, type, positionInWorld, rotation);
    }

    /// <summary>
    /// Does not destroy an object already in the slot, which is why the AddPathPropsTo methods
    /// clear the cell with RemovePathProp first; a type outside the five mapped values makes the
    /// dictionary lookup throw KeyNotFoundException.
    /// </summary>
    public void AddPathPropToSlot(int i, int j, int slot, PathPropType type, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier rotation)
    {
        LoadPathPropParam param;
        param = new LoadPathPropParam();
        param.pos = new[] { i, j, slot };
        param.positionInWorld = positionInWorld;
        param.rotation = rotation;

        GameObject prefab = null;
        // Tries a synchronous Resources load first; a null result falls back to ResourceLoader,
        // which is handed the same param and OnPrefabLoaded as its callback.
        prefab = Resources.Load<GameObject>(PATH_PROPS_PATH + pathPropIds[type]);

        if (prefab == null)
        {
            ResourceLoader.GetPrefabFromAsset(pathPropIds[type], param, OnPrefabLoaded);
        }
        else
        {
            OnPrefabLoaded(param, prefab);
        }
    }

    private void OnPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        // A null prefab places nothing and leaves the slot as it was.
        if (prefab != null)
        {
            LoadPathPropParam param = (LoadPathPropParam)callbackParameter;
            int i = param.pos[0];
            int j = param.pos[1];
            int slot = param.pos[2];

            pathProps[i][j][slot] = UnityEngine.Object.Instantiate(prefab);
            Transform propTransform = pathProps[i][j][slot].transform;
            // The 2D world position maps x to X and y to Z, with the prop standing on the ground
            // at height 0.
            propTransform.position = new Vector3(param.positionInWorld.x, 0.0f, param.positionInWorld.y);
            // Rotation is about the vertical axis only, using the angle ParkConstants derives from
            // the multiplier.
            propTransform.rotation = Quaternion.Euler(0, ParkConstants.ConvertRotationAngleMultiplierToAngle(param.rotation), 0);
            // Parenting under PathProps lets SetPropsVisibility and RemoveAllPathProps reach every
            // prop.
            propTransform.SetParent(pathPropsParentTransform);
            // The light state is applied one frame after instantiation, reading day or night at
            // that moment.
            CoroutineRunner.RunCoroutine(SetPropLightStateAsync(pathProps[i][j][slot]));
        }
    }

    /// <summary>
    /// Places two benches in slots 0 and 1, the second turned two rotation steps from the first.
    /// </summary>
    public void AddPathPropsToFirstStraightTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        // Two steps forward, falling back to two steps back when the sum reaches MaxValues, so the
        // cast value never reaches MaxValues.
        ParkConstants.RotationAngleMultiplier propsRotation1 =
            (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation + 2);
        if (propsRotation1 >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation1 = (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation - 2);
        }

        AddPathPropToSlot(i, j, 0, PathPropType.Bench, positionInWorld, pathTileRotation);
        AddPathPropToSlot(i, j, 1, PathPropType.Bench, positionInWorld, propsRotation1);
    }

    /// <summary>
    /// Same layout as the first straight tile, but with a pair of lamps.
    /// </summary>
    public void AddPathPropsToSecondStraightTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        ParkConstants.RotationAngleMultiplier propsRotation1 =
            (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation + 2);
        if (propsRotation1 >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation1 = (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation - 2);
        }

        AddPathPropToSlot(i, j, 0, PathPropType.Lamp, positionInWorld, pathTileRotation);
        AddPathPropToSlot(i, j, 1, PathPropType.Lamp, positionInWorld, propsRotation1);
    }

    /// <summary>
    /// One banner lamp turned one step past the tile rotation, wrapping to Rotated_0 when that step
    /// reaches MaxValues.
    /// </summary>
    public void AddPathPropsToStraighEndTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        ParkConstants.RotationAngleMultiplier propsRotation =
            (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation + 1);

        if (propsRotation >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
        }

        AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, propsRotation);
    }

    public void AddPathPropsToCornerTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);
        // Only corners rotated 270 get a prop; any other corner is left empty after the clear.
        if(pathTileRotation != ParkConstants.RotationAngleMultiplier.Rotated_270) { return; }

        ParkConstants.RotationAngleMultiplier propsRotation =
            (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation + 1);

        if (propsRotation >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
        }

        ParkConstants.RotationAngleMultiplier propsRotation0 =
            (ParkConstants.RotationAngleMultiplier)((int)propsRotation + 1);

        if (propsRotation0 >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation0 = ParkConstants.RotationAngleMultiplier.Rotated_0;
        }

        // The banner lamp uses the one-step rotation computed above.
        AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, propsRotation);
    }

    public void AddPathPropsToTShapeIntersectionTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        ParkConstants.RotationAngleMultiplier propsRotation0 =
            pathTileRotation;

        // A single bench facing the same way as the tile.
        AddPathPropToSlot(i, j, 0, PathPropType.Bench, positionInWorld, propsRotation0);
    }

    public void AddPathPropsToCornerFullTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);
        // As with plain corners, only Rotated_270 keeps a prop, but here the banner lamp takes the
        // tile rotation itself.
        if(pathTileRotation != ParkConstants.RotationAngleMultiplier.Rotated_270) { return; }

        ParkConstants.RotationAngleMultiplier propsRotation =
            (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation + 1);

        if (propsRotation >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
        }

        AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToFirstStraightFullTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        // One banner lamp aligned with the tile.
        AddPathPropToSlot(i, j, 0, PathPropType.BannerLamp, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToSecondStraightFullTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        // One lamp aligned with the tile.
        AddPathPropToSlot(i, j, 0, PathPropType.Lamp, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToTShapeFull01RTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        RemovePathProp(i, j);

        // One trash bin aligned with the tile; the left-hand variant reuses this method with a
        // turned rotation.
        AddPathPropToSlot(i, j, 0, PathPropType.GarbageCan, positionInWorld, pathTileRotation);
    }

    public void AddPathPropsToTShapeFull01LTile(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation)
    {
        // Turns the rotation two steps with the same wrap as the straight tiles; the cell is
        // cleared inside the right-hand call.
        ParkConstants.RotationAngleMultiplier propsRotation =
            (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation + 2);
        if (propsRotation >= ParkConstants.RotationAngleMultiplier.MaxValues)
        {
            propsRotation = (ParkConstants.RotationAngleMultiplier)((int)pathTileRotation - 2);
        }

        AddPathPropsToTShapeFull01RTile(i, j, positionInWorld, propsRotation);
    }

    public void AddPathPropToTileForTileType(int i, int j, Vector2 positionInWorld,
        ParkConstants.RotationAngleMultiplier pathTileRotation, ParkConstants.TileTypeForPathProp tileType)
    {
        // Straight tiles get the lamp pair and full straight tiles a banner lamp; None and any
        // unlisted type only clear the cell.
        switch (tileType)
        {
            case ParkConstants.TileTypeForPathProp.StraightEnd:
                AddPathPropsToStraighEndTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.Straight:
                AddPathPropsToSecondStraightTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.Corner:
                AddPathPropsToCornerTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.TShapeIntersection:
                AddPathPropsToTShapeIntersectionTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.CornerFull:
                AddPathPropsToCornerFullTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.StraightFull:
                AddPathPropsToFirstStraightFullTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.TShapeFull01R:
                AddPathPropsToTShapeFull01RTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.TShapeFull01L:
                AddPathPropsToTShapeFull01LTile(i, j, positionInWorld, pathTileRotation);
                break;
            case ParkConstants.TileTypeForPathProp.None:
            default:
                RemovePathProp(i, j);
                break;
        }
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (!(gameEvent is NatureEvents)) return;
        switch ((NatureEvents)gameEvent)
        {
            // Only DayNightTimeChanged is acted on; other nature events pass through.
            case NatureEvents.DayNightTimeChanged:
                CoroutineRunner.RunCoroutine(SetPropLightsStateAsync());
                break;
        }
    }

    private IEnumerator SetPropLightsStateAsync()
    {
        // Lights are on only at night, and off when no park is loaded.
        var arePropLightsOn = ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime();
        // Walks columns then rows and yields after each cell, so a 100 by 100 grid spreads the
        // update over 10,000 frames.
        for (var j = 0; j  < pathProps[0].Length; j ++)
        {
            for (var i = 0; i < pathProps.Length; i++)
            {
                // Slot 1 is checked only when slot 0 holds a prop, matching RemovePathProp's rule.
                if (SetPropLightState(pathProps[i][j][0], arePropLightsOn))
                {
                    SetPropLightState(pathProps[i][j][1], arePropLightsOn);
                }
                yield return null;
            }
        }
    }
    private IEnumerator SetPropLightStateAsync(GameObject prop)
    {
        yield return null;
        var arePropLightsOn = ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime();
        SetPropLightState(prop, arePropLightsOn);
    }

    /// <summary>
    /// Returns false for an empty slot so the caller can skip the second slot.
    /// </summary>
    private bool SetPropLightState(GameObject prop, bool arePropLightsOn)
    {
        if (prop == null)
        {
            return false;
        }
        SetPropLightStateRecursive(prop.transform, arePropLightsOn);
        return true;
    }

    private void SetPropLightStateRecursive(Transform currentTransform, bool arePropLightsOn)
    {
        for (var i = 0; i < currentTransform.childCount; i++)
        {
            var child = currentTransform.GetChild(i);

            // A tagged child is switched as a whole and its subtree is not searched further;
            // untagged children are searched recursively.
            if (child.CompareTag(TAG_PATH_PROP_LIGHT_VFX))
            {
                child.gameObject.SetActive(arePropLightsOn);
            }
            else
            {
                SetPropLightStateRecursive(child, arePropLightsOn);
            }
        }
    }
}
