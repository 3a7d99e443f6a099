/*
 * Keeps one ground tile's grass or path state and its fence, and picks the path prop shape and
 * rotation that fit its neighbours. ApplyPathUV takes a neighbour bit pattern, where a negative
 * value means grass, and stores it. Unless a park entity stands on the tile, it classifies the
 * pattern with ComputePathShape into a dead end, corner, straight or T-junction; the diagonals
 * decide the "Full" variants. The rotation is the index into the clockwise side order top, right,
 * bottom, left. ApplyFencePattern stores the fence values and forwards them to a Fence component,
 * which is fetched or added the first time.
 */
using UnityEngine;

/// <summary>
/// The ground tile under one world block: grass or path (with the path's shape and orientation, read by the path props),
/// the fence drawn on it; the garbage lying on it is the GarbageTile's.
/// </summary>
public class ParkTile : GarbageTile
{
    // Bits of WorldBlock.CalculatePathPattern: neighbour i is bit (7 - i)
    private const int TOP_LEFT = 1 << 7;
    private const int TOP = 1 << 6;
    private const int TOP_RIGHT = 1 << 5;
    private const int RIGHT = 1 << 4;
    private const int BOTTOM_RIGHT = 1 << 3;
    private const int BOTTOM = 1 << 2;
    private const int BOTTOM_LEFT = 1 << 1;
    private const int LEFT = 1;

    /// <summary>
    /// -1 marks grass, and TextureType reads the sign.
    /// </summary>
    private int pathPattern = -1;
    /// <summary>
    /// Both fence values stay NO_FENCE until ApplyFencePattern sets them.
    /// </summary>
    private int fencePattern = Fence.NO_FENCE;
    private int fenceTypeID = Fence.NO_FENCE;
    private ParkConstants.RotationAngleMultiplier orientation = ParkConstants.RotationAngleMultiplier.Rotated_0;
    private ParkConstants.TileTypeForPathProp tileTypeForPathProp = ParkConstants.TileTypeForPathProp.NoPath;
    private Fence fence;

    public ParkConstants.RotationAngleMultiplier Orientation
    {
        get { return orientation; }
    }

    public ParkConstants.TileTypeForPathProp TileTypeForPathProp
    {
        get { return tileTypeForPathProp; }
    }

    public ParkConstants.TileTextureType TextureType
    {
        get { return pathPattern < 0 ? ParkConstants.TileTextureType.Grass : ParkConstants.TileTextureType.Path; }
    }

    public int PathPattern
    {
        get { return pathPattern; }
    }

    public int FencePattern
    {
        get { return fencePattern; }
    }

    public int FenceTypeID
    {
        get { return fenceTypeID; }
    }

    public void ApplyGrassUV()
    {
        pathPattern = -1;
        orientation = ParkConstants.RotationAngleMultiplier.Rotated_0;
        tileTypeForPathProp = ParkConstants.TileTypeForPathProp.NoPath;
    }

    /// <summary>
    /// Shows the path piece for the pattern of connected neighbours; a path under a park entity carries no props.
    /// </summary>
    public void ApplyPathUV(int pattern, ParkEntity parkEntity)
    {
        // A negative pattern resets the tile to grass.
        if (pattern < 0)
        {
            ApplyGrassUV();
            return;
        }

        pathPattern = pattern;
        // Under a park entity the pattern is still stored, so TextureType is Path, but no prop
        // shape is chosen.
        if (parkEntity != null)
        {
            orientation = ParkConstants.RotationAngleMultiplier.Rotated_0;
            tileTypeForPathProp = ParkConstants.TileTypeForPathProp.None;
            return;
        }
        ComputePathShape(pattern, out tileTypeForPathProp, out orientation);
    }

    private static bool Has(int pattern, int bit)
    {
        return (pattern & bit) != 0;
    }

    /// <summary>
    /// Only the count of connected sides chooses the case; the diagonals only pick between the
    /// plain and "Full" variants.
    /// </summary>
    private static void ComputePathShape(int pattern, out ParkConstants.TileTypeForPathProp type, out ParkConstants.RotationAngleMultiplier rotation)
    {
        // The four sides clockwise from the top, with the diagonal after each side
        int[] sides = { TOP, RIGHT, BOTTOM, LEFT };
        int[] diagonalsAfter = { TOP_RIGHT, BOTTOM_RIGHT, BOTTOM_LEFT, TOP_LEFT };
        int count = 0;
        for (int i = 0; i < 4; i++)
        {
            if (Has(pattern, sides[i]))
            {
                count++;
            }
        }

        // Defaults that remain for zero or four connected sides.
        type = ParkConstants.TileTypeForPathProp.None;
        rotation = ParkConstants.RotationAngleMultiplier.Rotated_0;

        switch (count)
        {
            case 1:
                // With one side, the rotation is that side's index. For example, only RIGHT (16)
                // gives StraightEnd with rotation 1.
                for (int i = 0; i < 4; i++)
                {
                    if (Has(pattern, sides[i]))
                    {
                        type = ParkConstants.TileTypeForPathProp.StraightEnd;
                        rotation = (ParkConstants.RotationAngleMultiplier)i;
                    }
                }
                break;
            // Looks for two neighbouring sides, wrapping LEFT round to TOP. TOP|RIGHT (80) gives
            // Corner at rotation 0, and adding TOP_RIGHT (112) makes it CornerFull.
            case 2:
                for (int i = 0; i < 4; i++)
                {
                    int next = (i + 1) % 4;
                    if (Has(pattern, sides[i]) && Has(pattern, sides[next]))
                    {
                        type = Has(pattern, diagonalsAfter[i]) ? ParkConstants.TileTypeForPathProp.CornerFull : ParkConstants.TileTypeForPathProp.Corner;
                        rotation = (ParkConstants.RotationAngleMultiplier)i;
                    }
                }
                // No adjacent pair means the sides are opposite. Top and bottom give rotation 0;
                // left and right give Rotated_90.
                if (type == ParkConstants.TileTypeForPathProp.None)
                {
                    type = ParkConstants.TileTypeForPathProp.Straight;
                    rotation = Has(pattern, TOP) ? ParkConstants.RotationAngleMultiplier.Rotated_0 : ParkConstants.RotationAngleMultiplier.Rotated_90;
                }
                break;
            case 3:
                for (int i = 0; i < 4; i++)
                {
                    // Example: RIGHT|BOTTOM|LEFT with BOTTOM_RIGHT (29) is missing TOP, so the
                    // stem is 2. Only rightFull (BOTTOM_RIGHT) holds, which gives TShapeFull01R at
                    // rotation 2.
                    if (!Has(pattern, sides[i]))
                    {
                        // The open side is i: the T's bar runs along sides i+1 and i+3, its stem is i+2
                        int stem = (i + 2) % 4;
                        bool rightFull = Has(pattern, diagonalsAfter[(stem + 3) % 4]);
                        bool leftFull = Has(pattern, diagonalsAfter[stem]);
                        if (rightFull && leftFull)
                        {
                            type = ParkConstants.TileTypeForPathProp.StraightFull;
                        }
                        else if (rightFull)
                        {
                            type = ParkConstants.TileTypeForPathProp.TShapeFull01R;
                        }
                        else if (leftFull)
                        {
                            type = ParkConstants.TileTypeForPathProp.TShapeFull01L;
                        }
                        else
                        {
                            type = ParkConstants.TileTypeForPathProp.TShapeIntersection;
                        }
                        rotation = (ParkConstants.RotationAngleMultiplier)stem;
                    }
                }
                break;
        }
    }

    public void ApplyFencePattern(int fencePattern, int fenceTypeID)
    {
        this.fencePattern = fencePattern;
        this.fenceTypeID = fenceTypeID;

        // The component is cached. An existing Fence is reused before one is added, so this code
        // adds at most one.
        if (fence == null)
        {
            fence = GetComponent<Fence>();
            if (fence == null)
            {
                fence = gameObject.AddComponent<Fence>();
            }
        }
        fence.ApplyFencePattern(fencePattern, fenceTypeID);
    }

    public void CleanUpAllGarbage()
    {
        // Garbage is cleared by setting the level to zero.
        SetGarbageLevel(0);
    }
}
