public class ParkConstants
{
    public const int EXPANSION_SLOT_SIZE = 16;
    public const int PARK_TILE_SIZE = 10;       // Size of the park tile in world space
    /// <summary>
    /// Half of PARK_TILE_SIZE (10 / 2 = 5), for offsets from a tile's centre to its edge.
    /// </summary>
    public const float PARK_TILE_HALF_SIZE = 5;
    /// <summary>
    /// Each park tile is split into a 3 by 3 grid of coaster tiles, so one park tile holds 9
    /// coaster tiles.
    /// </summary>
    public const int COASTER_TILE_SUBDIVISION = 3; // Each park tile will be subdivide to this number to make the coaster tile
    public const int MAX_COASTER_LENGTH_ALLOWED_IN_EDIT = 2000; // Based on the error message when we try to save a coaster with exceed that limit

    public const int PROTO_AUTO_FILL_MAX_RETRY = 200;

    public const string SCENE_PARK_NAME = "Park";

    public const float FloatEpsilon = 0.0001f;

    // Tile direction
    public const string NorthString = "North";
    public const string EastString = "East";
    public const string SouthString = "South";
    public const string WestString = "West";

    // Ride Filter
    public const string JuniorRideFilter = "Junior";
    public const string FamilyRideFilter = "Family";
    public const string ThrillRideFilter = "Thrill";

    // Park Contents
    public const int PRICE_TUNING_INCREMENT = 1;

    // Park Settings
    public const int PARK_ENTRANCE_LENGTH = 8;  // Length of pathway starting from entrance 
    public const int PARK_ENTRANCE_WIDTH = 6;   // Width of the pathway
    public const float REDUCED_REFUND_RATIO = 0.5f;
    public const int ROTATE_ANGLE = 90;
    public const float SecondsInOneHour = 3600f;
    public const int SecondsInOneMinute = 60;
    public const int MinutesInOneHour = 60;
    public const int MinPlayerLevelForDayAndNightCycles = 4;

    // A world block's path-finding status (WorldBlock.Status): walkable path or not
    public static class TileStatus
    {
        /// <summary>
        /// These map onto the pathfinder's node states, so a world block's status can be handed to
        /// the AI pathfinding as it is.
        /// </summary>
        public const Evrivik.RCTM.Core.AI.Node.NodeStatus Path = Evrivik.RCTM.Core.AI.Node.NodeStatus.Open;
        public const Evrivik.RCTM.Core.AI.Node.NodeStatus Blocked = Evrivik.RCTM.Core.AI.Node.NodeStatus.Blocked;
    }

    public enum TileTextureType
    {
        Grass = 0,
        Path = 1,
    }

    public enum TileTypeForPathProp
    {
        NoPath = -1,
        None = 0,
        StraightEnd = 1,
        Straight = 2,
        Corner = 3,
        TShapeIntersection = 4,
        CornerFull = 5,
        StraightFull = 6,
        TShapeFull01R = 7,
        TShapeFull01L = 8,
    }

    public enum RotationAngleMultiplier
    {
        Rotated_0 = 0,
        Rotated_90 = 1,
        Rotated_180 = 2,
        Rotated_270 = 3,

        /// <summary>
        /// Counts the four quarter turns, so it equals 4. Valid rotations are the values from 0 up
        /// to but not including this one.
        /// </summary>
        TotalRotations = Rotated_270 + 1,
        MaxValues = TotalRotations,
    }

    // Rotate path or building or assignment using this value. Rotate 90 degree clockwise following the index
    public static int ConvertRotationAngleMultiplierToAngle(RotationAngleMultiplier rotation)
    {
        // Values outside 0..3 give 0 degrees rather than an angle past a full turn. For example,
        // Rotated_180 (2) gives 2 * 90 = 180, and TotalRotations (4) gives 0.
        if (rotation >= RotationAngleMultiplier.Rotated_0 && rotation < RotationAngleMultiplier.TotalRotations)
        {
            return (int)rotation * ROTATE_ANGLE;
        }

        return 0;
    }
}
