/*
 * Builds a support post under a wooden coaster as a stack of copies of one segment prefab, enough
 * to reach ten times the wooden coaster's maximum height. Awake, or FastGenerate when Awake has
 * not yet run, creates all segments once as children. SpecificUpdate then re-stacks them from
 * ground level and shows only those below the post's height. It hides low segments over a path or
 * park entity and hides every segment outside the park. Update repeats that layout whenever the
 * post moves, and CanPlacePost classifies the ground under the post.
 */
using System.Collections.Generic;
using UnityEngine;

public class WoodenSupport : MonoBehaviour
{
    private const int MAX_UNITS = 20;
    /// <summary>
    /// Ground classes under a post; NoPark and OnEntity are negative so the layout treats both with
    /// one (int)result &lt; 0 test, and OnPath is exactly 0.
    /// </summary>
    protected enum CanPlaceTest
    {
        NoPark = -2,
        OnEntity = -1,
        OnPath = 0,
        Free = 1,
    }

    [SerializeField]
    private GameObject support;

    private Dreamteck.Splines.SplineComputer computer;
    protected bool active = true;
    private Vector3 currentPosition = Vector3.zero;

    private bool init = false;

    protected float supportHeight = 0;
    /// <summary>
    /// Segment count: maxHeight * 10 divided by the segment height read from the prefab's renderer
    /// bounds, truncated.
    /// </summary>
    protected int maxUnits = 0;
    private const float TILES_TO_START_OVER_PATHS = 1;
    protected List<GameObject> units = new List<GameObject>();

    public List<GameObject> Units
    {
        get
        {
            return this.units;
        }
    }

    /// <summary>
    /// Creates every segment once, inactive, one segment below the post and parented to it; the
    /// init flag makes repeat calls and FastGenerate skip creation.
    /// </summary>
    public void Awake()
    {
        if (this.init)
        {
            return;
        }
        float max = Evrivik.RCTM.Database.CoasterDatabase.CoasterLimitationsDatabase[Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Wooden].maxHeight * 10;
        this.supportHeight = this.support.GetComponentInChildren<Renderer>().bounds.size.y;
        this.maxUnits = (int)(max / supportHeight);
        for (int i = 1; i <= this.maxUnits; i++)
        {
            GameObject unit = Instantiate(this.support);
            unit.name = "unit" + i;
            unit.transform.position = this.transform.position + (Vector3.down * this.supportHeight);
            unit.transform.rotation = this.transform.rotation;
            unit.transform.parent = this.transform;
            this.units.Add(unit);
            unit.SetActive(false);
        }
        this.init = true;
    }

    /// <summary>
    /// If the segments already exist, this only re-runs SpecificUpdate; otherwise it creates and
    /// lays them out in one pass, numbering from 1, with the same ground rules.
    /// </summary>
    public void FastGenerate()
    {
        if (this.init)
        {
            SpecificUpdate();
            return;
        }
        float max = Evrivik.RCTM.Database.CoasterDatabase.CoasterLimitationsDatabase[Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Wooden].maxHeight * 10;
        this.supportHeight = this.support.GetComponentInChildren<Renderer>().bounds.size.y;
        this.maxUnits = (int)(max / supportHeight);
        Vector3 position = this.transform.position;
        this.currentPosition = position;
        // Number of segments that fit below the post: y 25 with segments 2.5 high gives 10.
        int target = (int)(this.currentPosition.y / supportHeight);
        CanPlaceTest result = CanPlacePost(position);
        float heightMax = float.MinValue;
        // Over an entity, the hidden band is its height * 10, from BaseParkEntityData or the
        // CoasterBrick station data; other entity data leaves heightMax at float.MinValue, hiding
        // nothing.
        if (result == CanPlaceTest.OnEntity)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock block = world.GetBlockAtPosition(position);
            if (block.ParkEntity.parkEntityData is BaseParkEntityData)
            {
                heightMax = (block.ParkEntity.parkEntityData as BaseParkEntityData).height * 10;
            }
            else if ((block.ParkEntity.parkEntityData is BYOCoasterData) && block.ParkEntity.construction.GetBrick<CoasterBrick>() != null)
            {
                heightMax = block.ParkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height * 10;
            }
        }
        else if (result == CanPlaceTest.NoPark)
        {
            heightMax = float.MaxValue;
        }

        for (int i = 1; i <= this.maxUnits; i++)
        {
            GameObject unit = Instantiate(this.support);
            unit.name = "unit" + i;
            unit.transform.parent = this.transform;
            this.units.Add(unit);

            position.y = 0;
            unit.transform.position = position + (this.supportHeight * i * Vector3.up);
            unit.transform.rotation = this.transform.rotation;
            if ((int)result < 0)
            {
                if (i * this.supportHeight < heightMax)
                {
                    unit.SetActive(false);
                    continue;
                }
            }
            else if ((int)result == 0)
            {
                if (((i * this.supportHeight) < 10))
                {
                    unit.SetActive(false);
                    continue;
                }
            }

            if (i < target)
            {
                unit.SetActive(true);
            }
            else
            {
                unit.SetActive(false);
            }
        }
        init = true;
    }

    /// <summary>
    /// Re-stacks the existing units list and returns unchanged at height 0 or with no prefab.
    /// Segment i sits i segment heights above ground and shows when i &lt; target and it is outside
    /// the hidden band. For example, a post at 25 over a path with segments 2.5 high shows segments
    /// 4 to 9.
    /// </summary>
    public void SpecificUpdate()
    {
        if (this.support == null)
        {
            return;
        }
        Vector3 position = this.transform.position;
        this.currentPosition = position;
        if (this.currentPosition.y == 0)
        {
            return;
        }
        float supportHeight = this.support.GetComponentInChildren<Renderer>().bounds.size.y;
        int target = (int)(this.currentPosition.y / supportHeight);
        CanPlaceTest result = CanPlacePost(position);

        float heightMax = float.MinValue;
        if (result == CanPlaceTest.OnEntity)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock block = world.GetBlockAtPosition(position);

            if (block.ParkEntity.parkEntityData is BaseParkEntityData)
            {
                heightMax = (block.ParkEntity.parkEntityData as BaseParkEntityData).height * 10;
            }
            else if ((block.ParkEntity.parkEntityData is BYOCoasterData) && block.ParkEntity.construction.GetBrick<CoasterBrick>() != null)
            {
                heightMax = block.ParkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height * 10;
            }
        }
        else if (result == CanPlaceTest.NoPark)
        {
            // float.MaxValue hides every segment outside the park.
            heightMax = float.MaxValue;
        }


        for (int i = 0; i < this.maxUnits; i++)
        {
            GameObject unit = this.units[i];

            // Zeroing y builds the stack from ground level regardless of the post's height.
            position.y = 0;
            unit.transform.position = position + (supportHeight * i * Vector3.up);
            unit.transform.rotation = this.transform.rotation;
            if ((int)result < 0)
            {
                if (i * supportHeight < heightMax)
                {
                    this.units[i].SetActive(false);
                    continue;
                }
            }
            else if ((int)result == 0)
            {
                // Over a path, segments below 10 units stay hidden.
                if (((i * supportHeight) < 10))
                {
                    this.units[i].SetActive(false);
                    continue;
                }
            }

            if (i < target)
            {
                unit.SetActive(true);
            }
            else
            {
                unit.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Re-lays out only when the transform differs from the position recorded by the last layout.
    /// </summary>
    public void Update()
    {
        if (this.transform.position != this.currentPosition)
        {
            this.SpecificUpdate();
        }
    }

    public void Show(bool show)
    {
        this.active = show;
        this.gameObject.SetActive(show);
    }

    /// <summary>
    /// Counts segments visible in the hierarchy, so it returns 0 while the post itself is hidden.
    /// </summary>
    public int MeshesCount()
    {
        int total = 0;
        int length = this.units.Count;
        for (int i = 0; i < length; i++)
        {
            if (this.units[i].activeInHierarchy)
            {
                total++;
            }
        }
        return total;
    }

    /// <summary>
    /// Checks are ordered: no block means outside the park, a path wins over any entity, and only
    /// then does an entity count.
    /// </summary>
    protected CanPlaceTest CanPlacePost(Vector3 position)
    {
        World world = ParkManager.currentParkManager.GetWorld();
        WorldBlock block = world.GetBlockAtPosition(position);
        if (block == null)
        {
            return CanPlaceTest.NoPark;
        }
        if (block.Status == WorldBlockStatus.Path)
        {
            return CanPlaceTest.OnPath;
        }
        if (block.ParkEntity != null)
        {
            return CanPlaceTest.OnEntity;
        }
        return CanPlaceTest.Free;
    }
}
