using System.Linq;

public class World
{
    /// <summary>
    /// Resources path of the prefab that InitializeParkTilesAndProps instantiates to get the
    /// ParkTiler used to build the ground.
    /// </summary>
    private const string PARK_TILER_PATH = "Environment/ParkTiler";

    /// <summary>
    /// Set in the constructor and used only for tiling: creating the ground, linking its tiles to
    /// the blocks, and refreshing them. Dispose clears it.
    /// </summary>
    private WorldGround worldGround;

    //  grid of all world blocks
    //  first dimension is the vertical blocks ( rows )
    //  second dimension is the horizontal blocks ( columns )
    private WorldBlock[][] worldBlocks;

    //  number of tiles on one side of the square
    private int worldSize;

    //  We keep a reference to the entrance block so that the exit block can be found.
    private WorldBlock entranceBlock;

    // world border
    private Bbox2_s worldBorder;

    /// <summary>
    /// Created after the grid exists, with the same width. Tile edits remove props around the
    /// changed cells, and PlacePathProps clears every prop and places them all again.
    /// </summary>
    private PathPropManager pathPropManager;

    /// <summary>
    /// Shared by SetBlockTileType and SetFenceType so that dragging across several invalid tiles
    /// plays the invalid sound only on the first one. Any call that reaches the end of either
    /// method clears it.
    /// </summary>
    private bool lastInvalid = false;

    /// <summary>
    /// Flag to describe if world has been loaded or not
    /// Used to prevent from saving blocks stats if it hasn't been loaded from save file.
    /// Feature that prevents real saved data to be erased. 
    /// </summary>
    private bool isLoaded = false;

    /// <summary>
    /// Path blocks keyed by their grid index (x, z). FindAllPathFindingBlocks rebuilds it
    /// completely, and UpdatePathFindingBlocks patches it. Because the key is the cell index, the
    /// same block can never appear twice.
    /// </summary>
    private System.Collections.Generic.Dictionary<UnityEngine.Vector2, WorldBlock> pathFindingBlocks = new System.Collections.Generic.Dictionary<UnityEngine.Vector2, WorldBlock>();
    /// <summary>
    /// True whenever the path set may have changed. GetInfoBoothPathCoverage recomputes the ratio
    /// only while this is true, then clears it.
    /// </summary>
    public bool coverageIsDirty = true;
    /// <summary>
    /// Cached result of GetInfoBoothPathCoverage; stays -1 until the first full count.
    /// </summary>
    private float infoBoothPathCoverage = -1f;

    public World(WorldGround worldGround)
    {
		// The order matters: worldSize must be read before the arrays and border are sized, and
		// GenerateWorld needs the allocated rows. The prop manager is built last, sized from the
		// same width.
		lock (this) {
			this.worldGround = worldGround;
        
        	// The same settings width is read again in CalculateExpansionSlotIndex, so the grid
        	// and the slot layout agree.
        	worldSize = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.GetLevelWidth();
			worldBlocks = new WorldBlock[worldSize][];
			for (int i = 0; i < worldBlocks.Length; i++)
				worldBlocks[i] = new WorldBlock[worldSize];

	        InitWorldBB2D();

	        GenerateWorld();

	        pathPropManager = new PathPropManager(worldSize);
		}
    }

    public int WorldSize
    {
        get { return worldSize; }
    }

    public WorldBlock EntranceBlock
    {
        get { return entranceBlock; }
    }

    /// <summary>
    /// Returns null instead of throwing for any index outside 0..worldSize-1. LoadWorld and
    /// GetWorldBlocks read cells through this indexer.
    /// </summary>
    public WorldBlock this[int i, int j]
    {
        get
        {
			lock (this) {
	        	if ( i < 0 
	        	  || j < 0 
	        	  || i >= worldSize 
	        	  || j >= worldSize )
	                return null;
	        	return worldBlocks[i][j];
			}
        }
    }

    /// <summary>
    /// Created a grid of WorldBlocks for the information to be stored in
    /// </summary>
    protected void GenerateWorld()
    {
		// Clears any existing cells first, so building the grid again does not keep old blocks.
		for (int x = 0; x < worldSize; ++x)
			for (int z = 0; z < worldSize; ++z)
				worldBlocks[x][z] = null;

		// The 10-unit cell size matches the hard-coded 10 and 5 in GetBlockIndexFromPosition and
		// the *10 in InitWorldBB2D, so all three must change together.
		float cellSize = 10f;
        float half = cellSize / 2;

        // Shifts the grid so it is centred on the origin. For worldSize 4 the offset is 5 - 20 =
        // -15, which gives cell centres at -15, -5, 5 and 15 and an extent of -20 to 20.
        float offsetXZ = (half - (worldSize * cellSize) / 2);
        float xPos, zPos;

        WorldBlock newBlock;

        for (int x = 0; x < worldSize; ++x)
        {
            xPos = cellSize * x + offsetXZ;

            for (int z = 0; z < worldSize; ++z)
            {
                zPos = cellSize * z + offsetXZ;

                newBlock = new WorldBlock(
                    new UnityEngine.Vector2(xPos, zPos),
                    new UnityEngine.Vector2(cellSize, cellSize),
                    new UnityEngine.Vector2(x, z));

                // connect to previous blocks
                if (z != 0 || x != 0)
                {
                    // Only cells built earlier in the loop (lower z or lower x) exist yet, so each
                    // new cell links itself to its south and west cells, and those cells link back
                    // to it as north and east. This covers every orthogonal pair exactly once.
                    if (z > 0)
                    {
                        newBlock.AddNeighbor(worldBlocks[x][z - 1], cellSize, "South");
                        worldBlocks[x][z - 1].AddNeighbor(newBlock, cellSize, "North");
                    }

                    if (x > 0)
                    {
                        newBlock.AddNeighbor(worldBlocks[x - 1][z], cellSize, "West");
                        worldBlocks[x - 1][z].AddNeighbor(newBlock, cellSize, "East");
                    }
                }

                // The cell is stored only after it is linked, because the link code reads only
                // indices that are already filled.
                worldBlocks[x][z] = newBlock;
            }
        }

        int worldSizeMinusOne = worldSize - 1;

        // This second pass has to wait until every cell exists, because it also reads the +1
        // neighbours. North is z+1 and East is x+1.
        for (int x = 0; x < worldSize; ++x)
        {
            for (int z = 0; z < worldSize; ++z)
            {
                // A new array for each cell, indexed by the TravelDirection enum value. Slots that
                // would fall off the grid are explicitly null.
                WorldBlock[] blockNeighbours = new WorldBlock[8];


                if (x > 0 && z < worldSizeMinusOne)
                    blockNeighbours[(int)TravelDirection.NorthWest] = worldBlocks[x - 1][z + 1];
                else
                    blockNeighbours[(int)TravelDirection.NorthWest] = null;


                if (z < worldSizeMinusOne)
                    blockNeighbours[(int)TravelDirection.North] = worldBlocks[x][z + 1];
                else
                    blockNeighbours[(int)TravelDirection.North] = null;


                if (z < worldSizeMinusOne && x < worldSizeMinusOne)
                    blockNeighbours[(int)TravelDirection.NorthEast] = worldBlocks[x + 1][z + 1];
                else
                    blockNeighbours[(int)TravelDirection.NorthEast] = null;


                if (x < worldSizeMinusOne)
                    blockNeighbours[(int)TravelDirection.East] = worldBlocks[x + 1][z];
                else
                    blockNeighbours[(int)TravelDirection.East] = null;


                if (x < worldSizeMinusOne && z > 0)
                    blockNeighbours[(int)TravelDirection.SouthEast] = worldBlocks[x + 1][z - 1];
                else
                    blockNeighbours[(int)TravelDirection.SouthEast] = null;


                if (z > 0)
                    blockNeighbours[(int)TravelDirection.South] = worldBlocks[x][z - 1];
                else
                    blockNeighbours[(int)TravelDirection.South] = null;


                if (x > 0 && z > 0)
                    blockNeighbours[(int)TravelDirection.SouthWest] = worldBlocks[x - 1][z - 1];
                else
                    blockNeighbours[(int)TravelDirection.SouthWest] = null;


                if (x > 0)
                    blockNeighbours[(int)TravelDirection.West] = worldBlocks[x - 1][z];
                else
                    blockNeighbours[(int)TravelDirection.West] = null;


                // The array is handed to the block as its eight-way neighbour set, with each slot
                // filled by the checks above.
                worldBlocks[x][z].SetNeighbours(blockNeighbours);
            }
        }

        // The entrance is the middle column of the first z row; for worldSize 64 that is
        // worldBlocks[32][0].
        entranceBlock = worldBlocks[(worldSize / 2)][0];

        // Fills the path dictionary from the new blocks' Status and marks the coverage as dirty.
        FindAllPathFindingBlocks();
    }

    /// <summary>
    /// Returns the box built by InitWorldBB2D, which is centred on the origin.
    /// </summary>
    public Bbox2_s GetWorldBounds()
    {
        return worldBorder;
    }

    /// <summary>
    /// Derives a grid index from a position in 3D world space.
    /// </summary>
    /// <param name="position">world position of graphical object</param>
    /// <param name="i">grid i refrence to pass back</param>
    /// <param name="j">grid j refrence to pass back</param>
    /// <returns>if grid index is valid</returns>
    protected bool GetBlockIndexFromPosition(UnityEngine.Vector3 position, ref int i, ref int j)
    {
        // Reverses the cell-centre formula in GenerateWorld. For worldSize 4, x = -15 gives
        // (-20)/10 + 2 = 0, and x = 15 gives 1 + 2 = 3. Positions beyond the grid give indices
        // outside 0..worldSize-1.
        i = (int)UnityEngine.Mathf.Round((position.x - 5) / 10 + (worldSize / 2));
        j = (int)UnityEngine.Mathf.Round((position.z - 5) / 10 + (worldSize / 2));

        //  check for out of block range
        if (i >= worldSize ||
            j >= worldSize ||
            i < 0 ||
            j < 0)
        {
            // When it returns false, i and j still hold the out-of-range values it computed, so
            // callers must check the result before indexing.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null for positions off the grid. The index lookup and the array read happen under
    /// one lock.
    /// </summary>
    public WorldBlock GetBlockAtPosition(UnityEngine.Vector3 position)
    {
		lock (this) {
		    int i = -1;
		    int j = -1;
		    if (!GetBlockIndexFromPosition(position, ref i, ref j))
		    {
		        return null;
		    }

		    return worldBlocks[i][j];
		}
    }

    public void SetBlockTileType(UnityEngine.Vector3 position, ParkConstants.TileTextureType tileType)
    {
        int i = -1;
        int j = -1;
        if (!GetBlockIndexFromPosition(position, ref i, ref j))
        {
            return;
        }

        // The index is already known to be inside the grid, so only a null cell needs checking
        // here.
        WorldBlock block = worldBlocks[i][j];
        
        if (block != null)
        {
            // if we're clearing a path/grass we don't care what the current block type is
            if (tileType == ParkConstants.TileTextureType.Grass)
            {
                // A single grass stroke does one thing: on a fenced block it removes only the
                // fence, and the path is cleared only if the block has no fence.
                if (block.HasFence())
                {
                    block.SetFence(Fence.NO_FENCE, true);
                }
                else if (block.IsUsingPathTexture() && block.CanPlacePathOn())
                {
                    // After the block turns to grass, its own path prop goes and neighbouring
                    // entities recheck their path link, because their access may have been on this
                    // tile.
                    block.SetAsGrass();

                    pathPropManager.RemovePathProp(i, j);

                    System.Collections.Generic.HashSet<ParkEntity> parkEntities = block.GetNeighbouringParkEntities();
                    for (int k = 0; k < parkEntities.Count; k++)
                    {
                        parkEntities.ElementAt(k).CheckConnectionToPath(this, false, false);
                    }

					Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(
						Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.GrassPlacing);
                    // Passing true to UpdateParkTile is used for player edits; the entity
                    // placement code passes false.
                    block.UpdateParkTile(true);
                }
            }
            else if (tileType == ParkConstants.TileTextureType.Path)
            {
                // if we're dragging over the same invalid block don't play the sound again
                if (!block.CanPlacePathOn())
                {
                    // The sound plays only on the first invalid block of a drag. The flag then
                    // stays set because of the early return below.
                    if (!lastInvalid)
                    {
						Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(
							Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.InvalidPlacing);
                    }
                    lastInvalid = true;
                    // Returns before lastInvalid is cleared, so the next invalid block in the same
                    // drag stays silent.
                    return;
                }

                // Only grass becomes path. A block that is already path changes nothing, but the
                // call still clears lastInvalid at the end.
                if (block.IsUsingGrassTexture())
                {
                    block.SetAsPath();

                    // A new path tile changes the shape of the paths around it, so the props on
                    // its four orthogonal neighbours are removed. Each one is bounds-checked; at i
                    // = 0, for example, the i-1 removal is skipped.
                    if (i >= 1)
                        pathPropManager.RemovePathProp(i - 1, j);
                    if (i + 1 < worldSize)
                        pathPropManager.RemovePathProp(i + 1, j);
                    if (j >= 1)
                        pathPropManager.RemovePathProp(i, j - 1);
                    if (j + 1 < worldSize)
                        pathPropManager.RemovePathProp(i, j + 1);

                    System.Collections.Generic.HashSet<ParkEntity> parkEntities = block.GetNeighbouringParkEntities();
                    for (int k = 0; k < parkEntities.Count; k++)
                    {
                        parkEntities.ElementAt(k).CheckConnectionToPath(this, false, false);
                    }

					Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(
						Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PathPlacing);
                    block.UpdateParkTile(true);
                }
            }
        }

        // Reached by every call that did not stop at an invalid block or an off-grid position,
        // which ends any run of invalid blocks.
        lastInvalid = false;
    }

    public void SetFenceType(UnityEngine.Vector3 position, int fenceTypeID)
    {
        // the UI will pass Fence.DONT_DRAW_ID when we're dragging off
        // the park surface. We don't want to clear it when this happens
        if (fenceTypeID == Fence.DONT_DRAW_ID)
        {
            return;
        }

        // The DONT_DRAW_ID check comes first, so that value never reaches the grid lookup.
        int i = -1;
        int j = -1;
        if (!GetBlockIndexFromPosition(position, ref i, ref j))
        {
            return;
        }

        WorldBlock block = worldBlocks[i][j];

        if (block != null)
        {
            //  If we can't add the fence play the invalid sound once
            if (!block.CanPlaceFenceOn())
            {
                // Uses the same shared flag as SetBlockTileType, so a drag that mixes both edit
                // kinds still plays the invalid sound once.
                if (!lastInvalid)
                {
					Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(
						Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.InvalidPlacing);
                }
                lastInvalid = true;
                return;
            }

            // Any valid ID, including NO_FENCE, is applied with true, the same argument the
            // grass-clearing path uses when it removes a fence.
            block.SetFence(fenceTypeID, true);
        }

        lastInvalid = false;
    }

    /// <summary>
    /// Saved-entity placement: path connection is checked with true as its second argument,
    /// AddToSightList gets false, and path props are not rebuilt.
    /// </summary>
    public void AddParkEntityFromSavedData(Point position, ParkEntity parkEntity)
    {
        AddParkEntity(position, parkEntity, false);
    }

    /// <summary>
    /// Placement of a new entity: ends by rebuilding every path prop through PlacePathProps.
    /// </summary>
    public void AddParkEntity(Point position, ParkEntity parkEntity)
    {
        AddParkEntity(position, parkEntity, true);
    }

    /// <summary>
    /// Indexes worldBlocks directly without bounds checks, so the caller must pass a footprint that
    /// lies inside the grid, for example one accepted by AreTilesAvailable.
    /// </summary>
    private void AddParkEntity(Point position, ParkEntity parkEntity, bool isNewEntity)
    {
		lock (this) {
	        parkEntity.PositionInGrid = position;

	        Point elementSize = parkEntity.GetCurrentSizing();

	        System.Collections.Generic.List<WorldBlock> selectedBlocks = new System.Collections.Generic.List<WorldBlock>();

	        // Marks every cell of the footprint. For position (3,4) and size (2,1), that is cells
	        // (3,4) and (4,4).
	        for (int i = 0; i < elementSize.x; ++i)
	        {
	            for (int j = 0; j < elementSize.y; ++j)
	            {
	                int xx = position.x + i;
	                int zz = position.y + j;

	                worldBlocks[xx][zz].SetEntity(parkEntity);
	                selectedBlocks.Add(worldBlocks[xx][zz]);
	            }
	        }

	        // join path to entity
	        parkEntity.CheckConnectionToPath(this, !isNewEntity, false);
	        
	        // Get the new blocks as well as the blocks on the edge of the selection
	        // as the park tile round edges could have changed
	        selectedBlocks.AddRange(GetBlockNeighbours(position, elementSize));
	        // Refreshes the footprint and its surrounding ring with false, the same call
	        // RemoveParkEntity makes.
	        for (int i = 0; i < selectedBlocks.Count; ++i)
	        {
	            selectedBlocks[i].UpdateParkTile(false);
	        }

	        // Sight lists are updated only for entities that are not Prop and not Station, and not
	        // Utilities unless their data is BathroomData.
	        if ((parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop) &&
	            (parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Station) &&
	            (parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Utilities ||
	             (parkEntity.parkEntityData is BathroomData)))
	        {
	            // This local list hides the field of the same name. It holds every cell within the
	            // peep-knowledge range around the footprint, clipped to the grid.
	            System.Collections.Generic.List<WorldBlock> worldBlocks = this.GetWorldBlocks(position, parkEntity.GetCurrentSizing(), SimulationParameters.GetPeepParkKnowledge());
	            for (int i = 0; i < worldBlocks.Count; ++i)
	            {
	                worldBlocks[i].AddToSightList(parkEntity, isNewEntity);
	            }
	        }	
		}

        // Runs outside the lock and only for new entities, because PlacePathProps clears and
        // re-adds every prop in the grid.
        if (isNewEntity)
        {
            PlacePathProps();
        }
    }

    /// <summary>
    /// The footprint size comes from the rotation passed in, not from GetCurrentSizing, so the
    /// caller must pass the rotation the entity was placed with.
    /// </summary>
    public void RemoveParkEntity(Point position, ParkConstants.RotationAngleMultiplier rotationAngleMultiplier, ParkEntity parkEntity)
    {
		lock (this) {
	        // This local list hides the field; the loop below reaches the grid through
	        // this.worldBlocks.
	        System.Collections.Generic.List<WorldBlock> worldBlocks = new System.Collections.Generic.List<WorldBlock>();

	        int sizeX = parkEntity.GetHorizontalSize(rotationAngleMultiplier);
	        int sizeY = parkEntity.GetVerticalSize(rotationAngleMultiplier);

	        for (int i = 0; i < sizeX; ++i)
	        {
	            for (int j = 0; j < sizeY; ++j)
	            {
	                int xx = position.x + i;
	                int zz = position.y + j;

	                // Reset clears each footprint cell before the list of cells to refresh is
	                // built.
	                this.worldBlocks[xx][zz].Reset();
	                worldBlocks.Add(this.worldBlocks[xx][zz]);
	            }
	        }

	        Point elementSize = new Point(sizeX, sizeY);

	        // Get the new blocks as well as the blocks on the edge of the selection
	        // as the park tile round edges could have changed
	        worldBlocks.AddRange(GetBlockNeighbours(position, elementSize));

	        int l_Count = worldBlocks.Count;
	        for (int i = 0; i < l_Count; ++i)
	        {
	            worldBlocks[i].UpdateParkTile(false);
	        }

	        // Unlike placement, removal has no card-type filter: the entity is removed from the
	        // sight lists of all cells in range.
	        System.Collections.Generic.List<WorldBlock> rangedWorldBlocks = GetWorldBlocks(position, elementSize, SimulationParameters.GetPeepParkKnowledge());
	        for (int i = 0; i < rangedWorldBlocks.Count; ++i)
	        {
	            rangedWorldBlocks[i].RemoveFromSightList(parkEntity);
	        }
		}
    }

    /// <summary>
    /// Returns a list of the neighbour blocks to the given set of blocks
    /// starting at origin and extendeding to origin + size
    /// </summary>
    protected System.Collections.Generic.List<WorldBlock> GetBlockNeighbours(Point position, Point size)
    {
		// Collects the one-cell ring around a rectangle, leaving out sides that would fall off the
		// grid. The flags are true when a neighbouring row or column exists on that side.
		lock (this) {
			System.Collections.Generic.List<WorldBlock> neighbourBlocks = new System.Collections.Generic.List<WorldBlock>();

	        // Worked example in a 10x10 grid: position (0,2) and size (2,2) give left = false,
	        // right, front and rear = true. The result is 3 front cells (x 0 to 2 at z 1), 3 rear
	        // cells (z 4), and 2 right cells (x 2, z 2 and 3), for 8 in all.
	        bool l_IsLeftEdge = position.x > 0;
	        bool l_IsRightEdge = position.x + size.x < worldSize;
	        bool l_IsFrontEdge = position.y > 0;
	        bool l_IsRearEdge = position.y + size.y < worldSize;

	        #region Nested Ifs
	        // Corner cells are added only in the front and rear passes. The side passes cover just
	        // size.y cells, so no corner is listed twice.
	        if (l_IsFrontEdge)
	        {
	            int j = position.y - 1;
	            for (int i = 0; i < size.x; ++i)
	            {
	                neighbourBlocks.Add(worldBlocks[position.x + i][j]);
	            }

	            if (l_IsLeftEdge)
	            {
	                neighbourBlocks.Add(worldBlocks[position.x - 1][j]);
	            }

	            if (l_IsRightEdge)
	            {
	                neighbourBlocks.Add(worldBlocks[position.x + size.x][j]);
	            }
	        }

	        if (l_IsRearEdge)
	        {
	            int j = position.y + size.y;
	            for (int i = 0; i < size.x; ++i)
	            {
	                neighbourBlocks.Add(worldBlocks[position.x + i][j]);
	            }

	            if (l_IsLeftEdge)
	            {
	                neighbourBlocks.Add(worldBlocks[position.x - 1][j]);
	            }

	            if (l_IsRightEdge)
	            {
	                neighbourBlocks.Add(worldBlocks[position.x + size.x][j]);
	            }
	        }

	        if (l_IsLeftEdge)
	        {
	            int i = position.x - 1;
	            for (int j = 0; j < size.y; ++j)
	            {
	                neighbourBlocks.Add(worldBlocks[i][position.y + j]);
	            }
	        }

	        if (l_IsRightEdge)
	        {
	            int i = position.x + size.x;
	            for (int j = 0; j < size.y; ++j)
	            {
	                neighbourBlocks.Add(worldBlocks[i][position.y + j]);
	            }
	        }
	        #endregion
			
			return neighbourBlocks;
		}
    }

    /// <summary>
    /// Returns true if the tiles a park entity would take up at the given location and size are all empty
    /// </summary>
    public bool AreTilesAvailable(Point blockSize, Point position)
    {
		// Stops at the first failure. A tile fails if it goes past the far edge, holds any entity,
		// or is walkable path. A size of 0 in either axis returns true.
		lock (this) {
			for (int i = 0; i < blockSize.x; ++i)
	        {
	            for (int j = 0; j < blockSize.y; ++j)
	            {
	                int xx = position.x + i;
	                int zz = position.y + j;

	                if (xx >= worldSize)
	                {
	                    return false;
	                }

	                if (zz >= worldSize)
	                {
	                    return false;
	                }

	                //  check for existing entities
	                if (worldBlocks[xx][zz].ParkEntity != null ||
	                    worldBlocks[xx][zz].IsWalkablePath())
	                {
	                    return false;
	                }
	            }
	        }
	
	        return true;
		}
    }

    /// <summary>
    /// Unlike the first overload, this fills a per-tile map instead of stopping early, so the
    /// caller can show which tiles are blocked.
    /// </summary>
    public bool AreTilesAvailable(ParkEntity peObject, Point position, out bool[][] availableTiles)
    {
		lock (this) {
	        Point blockSize = peObject.GetCurrentSizing();

	        bool isAvailable = true;

	        availableTiles = new bool[blockSize.x][];
	        for (int i = 0; i < blockSize.x; ++i)
	        {
	            availableTiles[i] = new bool[blockSize.y];
	            for (int j = 0; j < blockSize.y; ++j)
	            {
	                availableTiles[i][j] = true;

	                int xx = position.x + i;
	                int zz = position.y + j;

	                if (xx < 0 || xx >= worldSize ||
	                    zz < 0 || zz >= worldSize)
	                {
	                    availableTiles[i][j] = false;
	                    isAvailable = false;
	                }
	                else
	                {
	                    WorldBlock worldBlock = worldBlocks[xx][zz];

	                    // Also rejects fences and locked tiles. Tiles held by peObject itself
	                    // count as free, so an entity can be checked against the place it already
	                    // occupies.
	                    if (worldBlock.IsWalkablePath()
	                        || worldBlock.HasFence()
	                        || worldBlock.IsLocked()
	                        || (worldBlock.ParkEntity != null && worldBlock.ParkEntity != peObject))
	                    {
	                        availableTiles[i][j] = false;
	                        isAvailable = false;
	                    }
	                }
	            }
	        }

	        return isAvailable;
		}
    }

    /// <summary>
    /// Checks a ring of tiles around the footprint for locks and grid edges only. The returned
    /// jagged array follows its own layout, so callers must map its indices the same way this
    /// method does.
    /// </summary>
    public bool AreSafeTilesAvailable(ParkEntity peObject, Point position, out bool[][] safeTiles)
    {
		lock (this) {
	        Point blockSize = peObject.GetCurrentSizing();

	        bool isAvailable = true;

	        // we want to allocate for the entity size then add
	        // the entity safety zone, which is the perimeter around it
	        // for the 1x and 1x4 we need the outside safety zone plus a wider inner safety zone
	        int parentColumns = blockSize.x <= blockSize.y ? blockSize.y + 4 : blockSize.x + 4;
	        int parentRows = blockSize.x <= blockSize.y ? blockSize.x + 2 : blockSize.y + 2;

	        // Wide case: one entry per x from position.x-2 to position.x+size.x+1. The two entries
	        // at each end span the whole z range, and the inner entries hold only the z cells just
	        // before and after the footprint.
	        if (blockSize.x > blockSize.y)
	        {
	            safeTiles = new bool[parentColumns][];
	            safeTiles[0] = new bool[parentRows];
	            safeTiles[1] = new bool[parentRows];

	            int rearRow = safeTiles.Length - 2;
	            for (int i = 2; i < rearRow; ++i)
	            {
	                safeTiles[i] = new bool[2];
	            }

	            safeTiles[rearRow] = new bool[parentRows];
	            safeTiles[rearRow + 1] = new bool[parentRows];
	        }
	        else
	        {
	            // Tall or square case: one entry per x from position.x-1 to position.x+size.x. The
	            // first and last entries span the whole z range, and each inner entry holds 4
	            // cells, two before and two after the footprint.
	            safeTiles = new bool[parentRows][];
	            safeTiles[0] = new bool[parentColumns];

	            int rearRow = safeTiles.Length - 1;
	            for (int i = 1; i < rearRow; ++i)
	            {
	                safeTiles[i] = new bool[4];
	            }

	            safeTiles[rearRow] = new bool[parentColumns];
	        }

	        int numRows = safeTiles.Length;

	        for (int i = 0; i < numRows; ++i)
	        {
	            int numColumns = safeTiles[i].Length;
	            for (int j = 0; j < numColumns; ++j)
	            {
	                int zz = 0;
	                int xx = 0;

	                safeTiles[i][j] = true;

	                if (blockSize.x > blockSize.y)
	                {
	                    // extending out side of the column range of the entity ( safetyzone needs to overlab this )
	                    // 2 rows stacked with comoln count in zz
	                    // define out comlumns with j variable
	                    // define the back 2 rows with 1 spare column each
	                    // define the front 2 rows with 1 spare column each

	                    xx = position.x + i - 2;

	                    // in the inner rows
	                    if (numColumns <= 2)
	                    {
	                        // Inner wide entry: j = 0 gives position.y-1 and j = 1 gives
	                        // position.y+size.y, the cells on either side of the footprint.
	                        zz = position.y + (j * blockSize.y) + (j - 1);
	                    }
	                    else // outer rows
	                    {
	                        zz = position.y + j - 1;
	                    }
	                }
	                else
	                {
	                    // Worked example for size (1,4) at (5,5): entries for x = 4 and 6 cover z
	                    // 3 to 10, and the inner entry for x = 5 covers z 3, 4, 9 and 10. The
	                    // footprint is z 5 to 8.
	                    xx = position.x + i - 1;

	                    if (numColumns <= 4 && j > 1)
	                    {
	                        /*
	                        * extending along side the column sa the entity
	                        *  Need to start( 0, -) and extend to the height of the entity but inset by 1
	                        * this one needs the long set of rows to be the columns
	                        * each own has a spare access point
	                        */

	                        zz = position.y + blockSize.y + j - 2;

	                    }
	                    else
	                    {
	                        zz = position.y + j - 2;
	                    }
	                }

	                //off the grid - can't be allocated
	                if (xx < 0 || xx >= worldSize ||
	                    zz < 0 || zz >= worldSize)
	                {
	                    safeTiles[i][j] = false;
	                    isAvailable = false;
	                }
	                else
	                {
	                    WorldBlock worldBlock = worldBlocks[xx][zz];

	                    // Only locks block the safety zone here; entities, paths and fences in the
	                    // ring are not checked.
	                    if (worldBlock.IsLocked())
	                    {
	                        safeTiles[i][j] = false;
	                        isAvailable = false;

	                    }
	                }
	            }
	        }

	        return isAvailable;
		}
    }

    /// <summary>
    /// Calculates the index of the expansion slot that the current position is on.
    /// </summary>
    public int CalculateExpansionSlotIndex(Point tilePosition)
    {
		// Slots are 16x16 tiles, numbered row by row. With width 64 there are 4 slots per row, so
		// tile (20,35) is in column 1, row 2, which is slot 1 + 2*4 = 9.
		lock (this) {
	        int column = tilePosition.x / 16;
	        int row = tilePosition.y / 16;

	        int slotIndex = column + row * (Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.GetLevelWidth() / 16);

	        return slotIndex;
		}
    }

    /// <summary>
    /// Returns the percentage of the world that is filled
    /// </summary>
    public int PercentageFilled()
    {
		// Worked example: in a 10x10 grid with 25 occupied tiles, 25/100 * 100 gives 25.
		// OccupiedTilesAmount takes the same lock again, which the reentrant monitor allows.
		lock (this) {
	        return UnityEngine.Mathf.RoundToInt(((float)OccupiedTilesAmount() / (WorldSize * WorldSize)) * 100f);
		}
    }

    /// <summary>
    /// The amount of tiles that are filled by park entities
    /// </summary>
    public int OccupiedTilesAmount()
    {
		// Counts cells, not entities, so one 2x2 entity adds 4. Path tiles without an entity are
		// not counted.
		lock (this) {
	        int result = 0;
	        for (int i = 0; i < worldBlocks.Length; ++i)
	        {
	            for (int j = 0; j < worldBlocks[i].Length; ++j)
	            {
	                if (worldBlocks[i][j].ParkEntity != null)
	                {
	                    ++result;
	                }
	            }
	        }

	        return result;
		}
    }

    /// <summary>
    /// The amount of tiles that are empty
    /// </summary>
    public int EmptyTilesAmount()
    {
        // Counts every tile without an entity, so path and fenced tiles count as empty.
        return (WorldSize * WorldSize) - OccupiedTilesAmount();
    }


    /// <summary>
    /// Check if there is a station in a specific tile
    /// </summary>
    public ParkEntity CheckTile(Point position)
    {
		// Returns whatever entity is on the tile, of any kind, or null for an empty tile or a
		// Point off the grid.
		lock (this) {
	        if (position.x >= worldSize || position.x < 0 ||
	            position.y >= worldSize || position.y < 0)
	        {
	            return null;
	        }

	        return worldBlocks[position.x][position.y].ParkEntity;
		}
    }

    public void FindAllPathFindingBlocks()
    {
		// Full rebuild: clears the dictionary, then adds every block whose Status is Path. Uses
		// the outer array length for both axes, since the grid is square.
		lock (this) {
			pathFindingBlocks.Clear();

        	int dimensions = worldBlocks.Length;
        	coverageIsDirty = true;

			for (int i = 0; i < dimensions; ++i)
	        {
	            for (int j = 0; j < dimensions; ++j)
	            {
	                if (worldBlocks[i][j].Status == ParkConstants.TileStatus.Path)
	                {
	                    pathFindingBlocks[worldBlocks[i][j].index] = worldBlocks[i][j];
	                }
	            }
	        }	
		}
    }

    /// <summary>
    /// Removals happen before additions, so a block in both lists ends up present. Blocks that are
    /// not user-editable are never removed here. Additions overwrite by index, so a duplicate does
    /// no harm.
    /// </summary>
    public void UpdatePathFindingBlocks(System.Collections.Generic.List<WorldBlock> addedBlocks, System.Collections.Generic.List<WorldBlock> removedBlocks)
    {
        for (int i = 0; i < removedBlocks.Count; ++i)
        {
            WorldBlock worldBlock = removedBlocks[i];
            if (worldBlock.IsUserEditable())
            {
                pathFindingBlocks.Remove(worldBlock.index);
            }
        }

        for (int i = 0; i < addedBlocks.Count; ++i)
        {
            WorldBlock worldBlock = addedBlocks[i];
            pathFindingBlocks[worldBlock.index] = worldBlock;
        }

        // Our path tiles have changed - need to do a recount
        coverageIsDirty = true;
    }

    public void UpdateAllFences()
    {
		// Calls UpdateFence(false) on every cell; LoadWorld runs this after setting fences block
		// by block.
		lock (this) {
	        int dimensions = worldBlocks.Length;
	        for (int i = 0; i < dimensions; ++i)
	        {
	            for (int j = 0; j < dimensions; ++j)
	            {
	                worldBlocks[i][j].UpdateFence(false);
	            }
	        }	
		}
    }

    /// <summary>
    /// Returns the live dictionary itself, not a copy, so the caller sees later adds and removes.
    /// </summary>
    public System.Collections.Generic.Dictionary<UnityEngine.Vector2, WorldBlock> GetPathFindingBlocks()
    {
		lock (this) {
			return pathFindingBlocks;
		}
    }

    public System.Collections.Generic.List<WorldBlock> GetPathFindingBlocksAsList()
    {
		lock (this) {
			// ToList makes a separate list of the current values, which later dictionary changes
			// do not affect.
			return GetPathFindingBlocks().Values.ToList();
		}
    }

    /// <summary>
    /// Runs one A* search from origin to every other path block, so the cost grows with the number
    /// of path blocks. Destinations are visited from the last dictionary entry to the first, and
    /// origin is skipped.
    /// </summary>
    public System.Collections.Generic.List<WorldBlock> GetPathFindingBlocksConnected(WorldBlock origin)
    {
        System.Collections.Generic.List<WorldBlock> blocks = new System.Collections.Generic.List<WorldBlock>();
        Evrivik.RCTM.Core.AI.Pathfinder pathfinder = new Evrivik.RCTM.Core.AI.Pathfinder();

        for (int i = pathFindingBlocks.Count - 1; i >= 0; --i)
        {
            WorldBlock destination = pathFindingBlocks.ElementAt(i).Value;
            if (destination == origin)
            {
                continue;
            }

            if (pathfinder.AreNodesConnectedUsingAStar(origin, destination))
            {
                blocks.Add(destination);
            }
        }

        return blocks;
    }

    public void Dispose()
    {
		// Drops the grid, the ground and the prop manager. Most methods use these without null
		// checks, so the world must not be used after this.
		lock (this) {
	        worldBlocks = null;
	        worldGround = null;
	        pathPropManager = null;	
		}
    }

    private void InitWorldBB2D()
    {
        // Half the width times the cell size. For worldSize 64 that gives 320, so the box runs
        // from (-320,-320) to (320,320), matching the extent of the grid.
        int size = (worldSize >> 1) * 10;
        UnityEngine.Vector2 min = new UnityEngine.Vector2(-size, -size);
        UnityEngine.Vector2 max = new UnityEngine.Vector2(size, size);
        worldBorder = new Bbox2_s(min, max);
    }

    /*************************************/
    //              TILING               //
    /*************************************/

    public void InitializeParkTilesAndProps()
    {
        // The ParkTiler comes from a new instance of the prefab.
        UnityEngine.Object ParkTilerPrefab = UnityEngine.Resources.Load(PARK_TILER_PATH);
        ParkTiler parkTiler = ((UnityEngine.GameObject)UnityEngine.Object.Instantiate(ParkTilerPrefab)).GetComponent<ParkTiler>();
        
        // The order matters: props are initialised, the ground is built and linked to the blocks,
        // then LoadWorld sets the block states, and only then are all tiles refreshed so they show
        // the loaded states.
        pathPropManager.InitializePathProps();

        worldGround.CreateParkGround(parkTiler);
        
        worldGround.LinkAllParkTiles(worldBlocks);

        LoadWorld();

        worldGround.UpdateAllParkTiles(worldBlocks);
     }

    public void SetPropsVisibility(bool isVisible)
    {
        pathPropManager.SetPropsVisibility(isVisible);
    }

    public void PlacePathProps()
    {
        //clear all our props so we can place them fresh (makes it easier to extend too!)
        pathPropManager.RemoveAllPathProps();

        // The first pass walks worldBlocks[i][j] with j increasing, so each run is along z for a
        // fixed x. Both counters restart for each new line.
        int straightTilesInRow = 0;
        int straightFullTilesInRow = 0;
        for (int i = 0; i < worldSize; ++i)
        {
            // resetting to 0 here is logical since we'll restart at row start
            straightTilesInRow = 0;
            straightFullTilesInRow = 0;
            for (int j = 0; j < worldSize; ++j)
            {
                WorldBlock l_WorldBlock = worldBlocks[i][j];

                // NoPath tiles and entrance tiles break any run in progress.
                if (l_WorldBlock.ParkTileTypeForPathProp 
                    == ParkConstants.TileTypeForPathProp.NoPath ||
                    l_WorldBlock.IsParkEntranceTile())
                {
                    straightTilesInRow = 0;
                    straightFullTilesInRow = 0;
                }
                else
                {
                    // this is true but gets reset in next step
                    if (l_WorldBlock.ParkTileTypeForPathProp
                        == ParkConstants.TileTypeForPathProp.Straight)
                    {
                        // Straight tiles are counted whatever their orientation, so the same tile
                        // can be counted in both passes.
                        ++straightTilesInRow;

                        // reset straight full tiles in block count
                        straightFullTilesInRow = 0;
                    }
                    else
                    {
                        // reset straight tiles in row count
                        straightTilesInRow = 0;

                        if (l_WorldBlock.ParkTileTypeForPathProp 
                            == ParkConstants.TileTypeForPathProp.StraightFull)
                        {
                            // In this pass only even orientations count as full straights. Each
                            // one gets first-full props at once, so a lone tile is still
                            // decorated.
                            if ((int)l_WorldBlock.ParkTileOrientation % 2 == 0)
                            {
                                ++straightFullTilesInRow;

                                // If we find one add it because might not get to two (look at South.)
                                pathPropManager.AddPathPropsToFirstStraightFullTile(i, j, worldBlocks[i][j].Get2DPositon(), worldBlocks[i][j].ParkTileOrientation);
                            }
                            else
                            {
                                straightFullTilesInRow = 0;
                            }
                        }
                        else
                        {
                            // reset straight full tiles in row count
                            straightFullTilesInRow = 0;

                            // Other path tile types get their props only in this pass; the second
                            // pass adds nothing for them.
                            pathPropManager.AddPathPropToTileForTileType(i, j, l_WorldBlock.Get2DPositon(), l_WorldBlock.ParkTileOrientation, l_WorldBlock.ParkTileTypeForPathProp);
                        }
                    }
                    //  check to see if we have 2 straight tiles
                    if (straightTilesInRow == 2)
                    {
                        // Two straight tiles in a row get a first/second prop pair, then the count
                        // restarts. For Straight at j = 3, 4, 5 and 6 the pairs are (3,4) and
                        // (5,6); a run of 3 leaves the last tile without a pair.
                        pathPropManager.AddPathPropsToFirstStraightTile(i, j - 1, worldBlocks[i][j - 1].Get2DPositon(), worldBlocks[i][j - 1].ParkTileOrientation);

                        pathPropManager.AddPathPropsToSecondStraightTile(i, j, worldBlocks[i][j].Get2DPositon(), worldBlocks[i][j].ParkTileOrientation);

                        straightTilesInRow = 0;
                    }

                    //check to see if we have 2 straight full tiles
                    if (straightFullTilesInRow == 2)
                    {
                        // Every second consecutive full straight also gets second-full props on
                        // top of its first-full props. For even full tiles at j = 2, 3 and 4, tile
                        // 3 gets both.
                        pathPropManager.AddPathPropsToSecondStraightFullTile(i, j, worldBlocks[i][j].Get2DPositon(), worldBlocks[i][j].ParkTileOrientation);

                        straightFullTilesInRow = 0;
                    }
                }
            }
        }

        // Vertical
        for (int i = 0; i < worldSize; ++i)
        {
            // resetting to 0 here is logical since we'll restart at row start
            straightTilesInRow = 0;
            straightFullTilesInRow = 0;
            for (int j = 0; j < worldSize; ++j)
            {
                // The indices are swapped, so this pass walks along x for a fixed z, and props are
                // added at (j, i).
                WorldBlock l_WorldBlock = worldBlocks[j][i];

                if (l_WorldBlock.ParkTileTypeForPathProp
                    == ParkConstants.TileTypeForPathProp.NoPath ||
                    l_WorldBlock.IsParkEntranceTile())
                {
                    straightTilesInRow = 0;
                    straightFullTilesInRow = 0;
                }
                else
                {
                    // this is true but gets reset in next step
                    if (l_WorldBlock.ParkTileTypeForPathProp
                        == ParkConstants.TileTypeForPathProp.Straight)
                    {
                        ++straightTilesInRow;

                        // reset straight full tiles in block count
                        straightFullTilesInRow = 0;
                    }
                    else
                    {
                        // reset straight tiles in row count
                        straightTilesInRow = 0;

                        if (l_WorldBlock.ParkTileTypeForPathProp == ParkConstants.TileTypeForPathProp.StraightFull)
                        {
                            // This pass takes only odd orientations, so each full straight is
                            // handled by exactly one of the two passes.
                            if ((int)l_WorldBlock.ParkTileOrientation % 2 == 1)
                            {
                                ++straightFullTilesInRow;

                                // If we find one add it because might not get to two (look at path east.
                                pathPropManager.AddPathPropsToFirstStraightFullTile(j, i, worldBlocks[j][i].Get2DPositon(), worldBlocks[j][i].ParkTileOrientation);
                            }
                            else
                            {
                                straightFullTilesInRow = 0;
                            }
                        }
                        else
                        {
                            // Other tile types just break the full-straight run here; their props
                            // were added in the first pass.
                            straightFullTilesInRow = 0;
                        }
                    }
                    //  check to see if we have 2 straight tiles
                    if (straightTilesInRow == 2)
                    {
                        // The same pairing as the first pass, with the earlier tile of the pair at
                        // x = j-1.
                        pathPropManager.AddPathPropsToFirstStraightTile(j - 1, i, worldBlocks[j - 1][i].Get2DPositon(), worldBlocks[j - 1][i].ParkTileOrientation);

                        pathPropManager.AddPathPropsToSecondStraightTile(j, i, worldBlocks[j][i].Get2DPositon(), worldBlocks[j][i].ParkTileOrientation);

                        straightTilesInRow = 0;
                    }

                    //check to see if we have 2 straight full tiles
                    if (straightFullTilesInRow == 2)
                    {
                        pathPropManager.AddPathPropsToSecondStraightFullTile(j, i, worldBlocks[j][i].Get2DPositon(), worldBlocks[j][i].ParkTileOrientation);

                        straightFullTilesInRow = 0;
                    }
                }
            }
        }
    }
    
    /*************************************/
    //              SAVING               //
    /*************************************/

    public void SaveWorld()
    {
        // Saving before any load is treated as fatal: the game closes with a localised error, and
        // nothing is written.
        if (!isLoaded)
        {
            ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_save_before_load"), "world:SaveWorld");
            return;
        }

        Evrivik.RCTM.SaveManager.SaveData<World, WorldSaveData>.CreateSaveDataObject(this).Save();
    }

    public void LoadWorld()
    {
        // Set before reading, so saving becomes allowed even when there is no save data.
        isLoaded = true;

        WorldSaveData saveObject = Evrivik.RCTM.SaveManager.SaveData<World, WorldSaveData>.LoadSaveData();

        // With no save, the blocks keep their generated states, and the path rebuild and fence
        // update below do not run.
        if (saveObject == null)
            return;

        // The save's own width drives the loops and the flat index.
        int size = saveObject.worldSize;

        int j;
        for (int i = 0; i < size; i++)
        {
            for (j = 0; j < size; j++)
            {
                // Entrance tiles keep their generated state and ignore the saved data.
                if (this[i, j].IsParkEntranceTile())
                    continue;

                // The data is stored one row of j values after another. For a saved width of 64,
                // cell (2,5) is entry 2*64 + 5 = 133.
                int index = i * saveObject.worldSize + j;

                // '0' is grass, possibly fenced; '1' to '4' are path with garbage levels 0 to 3;
                // any other character is grass.
                switch (saveObject.worldBlockInfo[index])
                {
                    case '0':

                        // Fence data is optional. A fenced cell breaks out before SetAsGrass, so
                        // the fence takes the place of the grass setting.
                        if (!string.IsNullOrEmpty(saveObject.worldBlockFenceInfo))
                        {
                            int fenceTypeID = WorldSaveData.ConvertFenceIDCharToFenceIDInt(saveObject.worldBlockFenceInfo[index]);
                            if (fenceTypeID != Fence.NO_FENCE)
                            {
                                this[i, j].SetFence(fenceTypeID, false);
                                break;
                            }
                        }

                        this[i, j].SetAsGrass();
                        break;

                    case '1':
                        this[i, j].SetAsPath();
                        // These SetGarbageLevel calls pass false as their second argument, as
                        // SetFence does during loading.
                        this[i, j].SetGarbageLevel(0, false);
                        break;

                    case '2':
                        this[i, j].SetAsPath();
                        this[i, j].SetGarbageLevel(1, false);
                        break;

                    case '3':
                        this[i, j].SetAsPath();
                        this[i, j].SetGarbageLevel(2, false);
                        break;

                    case '4':
                        this[i, j].SetAsPath();
                        this[i, j].SetGarbageLevel(3, false);
                        break;

                    default:
                        this[i, j].SetAsGrass();
                        break;
                }
            }
        }

        // Done once after the loop, so the path dictionary and fences reflect the whole loaded
        // grid.
        FindAllPathFindingBlocks();
        UpdateAllFences();
    }

    /*************************************/
    //     RADIUS AND RANGING BLOCKS     //
    /*************************************/

    public bool IsWithinWorld(Point position)
    {
        return position.x >= 0 && position.x < worldSize
            && position.y >= 0 && position.y < worldSize;
    }

    /// <summary>
    /// Treats the position as a 1x1 footprint.
    /// </summary>
    public System.Collections.Generic.List<WorldBlock> GetWorldBlocks(Point position, int range)
    {
        return GetWorldBlocks(position, new Point(1, 1), range);
    }

    public System.Collections.Generic.List<WorldBlock> GetWorldBlocks(Point position, Point size, int range)
    {
        System.Collections.Generic.List<WorldBlock> worldBlockList = new System.Collections.Generic.List<WorldBlock>();

        // Only the origin must be on the grid; cells in the expanded area that fall off the grid
        // are skipped, not rejected.
        if (!this.IsWithinWorld(position))
        {
            return worldBlockList;
        }

        int startX = position.x - range;
        int startZ = position.y - range;
        // Doubling the range widens both sides. For position (1,1), size (2,2) and range 3 in a
        // 10x10 grid, the area is x and z from -2 to 5, clipped to 0 to 5, giving 36 blocks.
        range <<= 1;

        int newSizeX = size.x + range;
        int newSizeZ = size.y + range;

        for (int i = 0; i < newSizeX; ++i)
        {
            for (int j = 0; j < newSizeZ; ++j)
            {
                if (startX + i < 0 || 
                    startX + i >= worldSize || 
                    startZ + j < 0 || 
                    startZ + j >= worldSize )
                {
                    continue;
                }
                
                worldBlockList.Add(this[startX + i, startZ + j]);
            }
        }

        return worldBlockList;
    }

    public float GetInfoBoothPathCoverage()
    {
        // Returns the cached ratio until something sets coverageIsDirty.
        if (coverageIsDirty == false)
        {
            return infoBoothPathCoverage;
        }

        // With no path blocks it returns 0 without caching it or clearing the flag, so the next
        // call checks again.
        if (this.pathFindingBlocks.Count == 0)
        {
            return 0;
        }

        float numberOfBoothedBlocks = 0;

        UnityEngine.Vector2 vec = new UnityEngine.Vector2();
        // Uses ElementAt on the key collection at each step, then reads each block back from the
        // dictionary by that key.
        for (int i = 0; i < pathFindingBlocks.Keys.Count; ++i)
        {
            vec = pathFindingBlocks.Keys.ElementAt(i);
            if (pathFindingBlocks[vec].IsInfoboothed())
            {
                ++numberOfBoothedBlocks;
            }
        }

        // set coverage value
        infoBoothPathCoverage = numberOfBoothedBlocks / pathFindingBlocks.Count;
        coverageIsDirty = false;

        return infoBoothPathCoverage;
    }
}
