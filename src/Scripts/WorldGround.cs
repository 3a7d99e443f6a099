/*
 * CreateParkGround has to come first, because LinkAllParkTiles asks the stored tiler for every
 * tile; with no tiler set, that call throws. Linking then builds parkTiles with the same jagged
 * shape as the blocks. Linking, updating and setting a tiler each mark the combined ground stale.
 * Only UpdateCombinedGroundMesh recounts the grass and path tiles and marks the ground up to date.
 * Dispose destroys the tiler's object and drops both references, so linking afterwards needs a new
 * CreateParkGround.
 */
using UnityEngine;

/// <summary>
/// The ground of the park: made by ParkManager and handed to World, it lays the park tiles with the ParkTiler,
/// links each world block to its tile, refreshes them and keeps the combined ground (how many tiles show grass or path).
/// </summary>
public class WorldGround
{
    private ParkTiler parkTiler;
    private ParkTile[][] parkTiles;

    public int GrassTilesCount { get; private set; }
    public int PathTilesCount { get; private set; }
    public bool IsCombinedGroundMeshUpToDate { get; private set; }

    public ParkTiler ParkTiler
    {
        get { return parkTiler; }
    }

    public void CreateParkGround(ParkTiler parkTiler)
    {
        // Passing the tiler already held keeps it and only renames it; a different one replaces
        // it, and the old ground object is destroyed.
        if (this.parkTiler != null && this.parkTiler != parkTiler)
        {
            Object.Destroy(this.parkTiler.gameObject);
        }
        this.parkTiler = parkTiler;
        this.parkTiler.gameObject.name = "ParkGround";
        IsCombinedGroundMeshUpToDate = false;
    }

    public void LinkAllParkTiles(WorldBlock[][] worldBlocks)
    {
        // Rebuilt on every call; an entry stays null where the block is null or where the block
        // refuses its tile.
        parkTiles = new ParkTile[worldBlocks.Length][];
        for (int x = 0; x < worldBlocks.Length; x++)
        {
            parkTiles[x] = new ParkTile[worldBlocks[x].Length];
            for (int z = 0; z < worldBlocks[x].Length; z++)
            {
                WorldBlock block = worldBlocks[x][z];
                if (block == null)
                {
                    continue;
                }
                ParkTile tile = parkTiler.CreateTile(block);
                // When SetParkTileReference returns false, the tile is not kept: its object is
                // destroyed and the entry stays null.
                if (block.SetParkTileReference(tile))
                {
                    parkTiles[x][z] = tile;
                }
                else
                {
                    Object.Destroy(tile.gameObject);
                }
            }
        }
        IsCombinedGroundMeshUpToDate = false;
    }

    public void UpdateAllParkTiles(WorldBlock[][] worldBlocks)
    {
        for (int x = 0; x < worldBlocks.Length; x++)
        {
            for (int z = 0; z < worldBlocks[x].Length; z++)
            {
                WorldBlock block = worldBlocks[x][z];
                if (block == null)
                {
                    continue;
                }
                // The tile and fence are refreshed for every non-null block; the combined ground
                // is marked stale once, after the loop.
                block.UpdateParkTile(false);
                block.UpdateFence(false);
            }
        }
        IsCombinedGroundMeshUpToDate = false;
    }

    /// <summary>
    /// Combines the tiles into the ground shown at once, after the park is loaded.
    /// </summary>
    public void UpdateCombinedGroundMesh()
    {
        GrassTilesCount = 0;
        PathTilesCount = 0;
        // Before any linking, both counts stay 0, yet the ground is still marked up to date below.
        if (parkTiles != null)
        {
            for (int x = 0; x < parkTiles.Length; x++)
            {
                for (int z = 0; z < parkTiles[x].Length; z++)
                {
                    ParkTile tile = parkTiles[x][z];
                    if (tile == null)
                    {
                        continue;
                    }
                    // Any texture type other than Path counts as grass; for example, 3 path tiles
                    // and 5 others give PathTilesCount 3 and GrassTilesCount 5.
                    if (tile.TextureType == ParkConstants.TileTextureType.Path)
                    {
                        PathTilesCount++;
                    }
                    else
                    {
                        GrassTilesCount++;
                    }
                }
            }
        }
        IsCombinedGroundMeshUpToDate = true;
    }

    public void Dispose()
    {
        if (parkTiler != null)
        {
            Object.Destroy(parkTiler.gameObject);
        }
        parkTiler = null;
        parkTiles = null;
    }
}
