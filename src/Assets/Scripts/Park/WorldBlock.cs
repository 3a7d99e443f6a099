/*
 * Represents one grid cell of the park: it records the cell's entity, ground texture (grass or
 * path), fence type and lock state, and drives its visual ParkTile from that state. After
 * construction, the owner must hand it its neighbours and its ParkTile, and each is accepted only
 * once. The texture, fence and garbage methods read both. Path and fence looks are encoded as
 * neighbour bitmasks, so changing one block's texture or fence also redraws nearby blocks.
 * Walkability combines the path texture, an empty entity slot and the Open status inherited from
 * GridNode. Per-block lists track which entities see the block and which infobooths or janitor
 * booths cover it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GeneratedEnums;
using Random = System.Random;

/// <summary>
/// Extends GridNode for its status, grid index and 3D position; the index is compared as floats
/// below, with y equal to 0 marking the row that holds the park entrance.
/// </summary>
public class WorldBlock : GridNode {

	/// <summary>
	/// Neighbour slots run clockwise from top-left, so odd slots (1, 3, 5, 7) share an edge with
	/// this block and even slots touch only a corner; the loops that step by 2 from 1 visit edge
	/// neighbours only.
	/// </summary>
	public const int TOP_LEFT_NEIGHBOUR = 0;
	public const int TOP_NEIGHBOUR = 1;
	public const int TOP_RIGHT_NEIGHBOUR = 2;
	public const int RIGHT_NEIGHBOUR = 3;
	public const int BOTTOM_RIGHT_NEIGHBOUR = 4;
	public const int BOTTOM_NEIGHBOUR = 5;
	public const int BOTTOM_LEFT_NEIGHBOUR = 6;
	public const int LEFT_NEIGHBOUR = 7;
	/// <summary>
	/// Also the expected neighbours array length: the path mask width follows the array length, so
	/// a different length changes every pattern value.
	/// </summary>
	public const int NUMBER_OF_NEIGHBOURS = 8;

	/// <summary>
	/// Static, and set only while still 0, so the first block built fixes one entrance centre
	/// shared by all blocks; a level width of 20 or 21 gives 10.
	/// </summary>
	private static int middleTile = 0; //contains the park entrance middle x tile
	/// <summary>
	/// Indexed by the slot constants above, with null in slots outside the grid; set once through
	/// SetNeighbours and read by the path, fence, adjacency and garbage methods.
	/// </summary>
	private WorldBlock[] neighbours;
	/// <summary>
	/// Visual tile that receives grass or path UVs, fence patterns and garbage state; null until
	/// SetParkTileReference is called.
	/// </summary>
	private ParkTile parkTile;
	/// <summary>
	/// Holds the entity, lock, texture, editability and fence id that the queries below read.
	/// </summary>
	private TileInformation tileInfo;

	// Dictionary that store in list how many entities in sight of cardType
	private Dictionary<CardTypeEnum, List<ParkEntity>> entitiesInSightByType = new Dictionary<CardTypeEnum, List<ParkEntity>>();
	// Store a list of all infobooth adidng infly to this block
	private List<ParkEntity> infoboothSources = new List<ParkEntity>();
	/// <summary>
	/// Janitor booths covering this block; IsJanitored is true while any remain.
	/// </summary>
	private List<ParkEntity> janitorSources = new List<ParkEntity>();

	public WorldBlock (Vector2 position, Vector2 dimension, Vector2 index) : base(position, dimension, index)
	{
		// Every new block starts as editable, unlocked, fence-less grass with no entity; entrance
		// tiles are then turned into fixed path.
		tileInfo.parkEntity = null;
		tileInfo.tileTextureType = ParkConstants.TileTextureType.Grass;
		tileInfo.isUserEditable = true;
		tileInfo.isLocked = false;
		tileInfo.fenceTypeID = Fence.NO_FENCE;

		//using static past middle as soon as we create a world block so we don't need to make a reference of the WorldBlockController
		if (middleTile == 0) {
			middleTile = Settings.Instance.UserSettingsData.GetLevelWidth () / 2;
		}

		//setting as path if its tile at park's entrance
		if (IsParkEntranceTile ())
		{
			//set as path and not user editable
			ForceAsPath();
		}
	}

	#region Entity in Range Stuff
	/// <summary>
	/// Card type mapped to the entities that see this block, filled by AddToSightList; emptied
	/// lists stay in the dictionary, so check Count rather than key presence.
	/// </summary>
	public Dictionary<CardTypeEnum, List<ParkEntity>> EntitiesInSightByType {
		get {
			return this.entitiesInSightByType;
		}
		private set {
			this.entitiesInSightByType = value;
		}
	}

	public ParkEntity ParkEntity {
		get {
			return this.tileInfo.parkEntity;
		}
	}

	public ParkConstants.RotationAngleMultiplier ParkTileOrientation {
		get {
			return this.parkTile.Orientation;
		}
	}
	
	public ParkConstants.TileTypeForPathProp ParkTileTypeForPathProp {
		get {
			return this.parkTile.TileTypeForPathProp;
		}
	}
		
	/// <summary>
	/// Expects a non-null entity, since its data is read. It sets the slot, the texture and the
	/// Blocked status without redrawing UVs. Reset clears the slot.
	/// </summary>
	public void SetEntity (ParkEntity parkEntity)
	{
		if( !this.IsUserEditable() )
		{
			return;
		}

		this.tileInfo.parkEntity = parkEntity;

		// Entities whose data asks for a path base sit on path texture; any other entity turns the
		// ground back to grass.
		if (parkEntity.parkEntityData is BaseParkEntityData 
			&& ((BaseParkEntityData)parkEntity.parkEntityData).HasPathTextureBase ())
		{
			this.tileInfo.tileTextureType = ParkConstants.TileTextureType.Path;
		}
		else
		{
			this.tileInfo.tileTextureType = ParkConstants.TileTextureType.Grass;
		}

		// Blocked keeps IsWalkablePath false even when the entity stands on path texture.
		this.status = NodeStatus.Blocked;
	}

	/// <summary>
	/// False for entrance tiles, which ForceAsPath makes non-editable, and for any locked block.
	/// </summary>
	public bool IsUserEditable()
	{
		return this.tileInfo.isUserEditable && !this.tileInfo.isLocked;
	}

	/// <summary>
	/// Accepts the array only once; later calls are ignored and return false.
	/// </summary>
	public bool SetNeighbours(WorldBlock[] neighbours)
	{
		if (this.neighbours != null)
		{
			return false;
		}
		
		this.neighbours = neighbours;
		
		return true;
	}

	/// <summary>
	/// Checks edge neighbours in the order top, right, bottom, left and returns the first walkable
	/// one, or null; corner neighbours are never returned.
	/// </summary>
	public WorldBlock GetFirstWalkableNeighbour()
	{
		for (int i = 1; i < NUMBER_OF_NEIGHBOURS; i += 2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].IsWalkablePath())
			{
				return this.neighbours[i];
			}
		}
		
		return null;
	}

	public bool SetParkTileReference(ParkTile parkTile)
	{
		if (this.parkTile != null)
		{
			return false;
		}
		
		this.parkTile = parkTile;
		
		return true;
	}

	/// <summary>
	/// Builds an 8-bit mask with slot 0 (top-left) as the highest bit and slot 7 (left) as the
	/// lowest, shifting after every slot but the last. Example: only top (slot 1) and bottom (slot
	/// 5) connect, giving bits 6 and 2, so 64 + 4 = 68. Returns -1 for non-path blocks.
	/// </summary>
	public int CalculatePathPattern()
	{
		if (!this.IsUsingPathTexture())
		{
			return -1;
		}

		int pathConnectionCode = 0;

		for (int i = 0; i < this.neighbours.Length-1; i++)
		{
			if (this.ShouldConnectPath(i))
			{
				pathConnectionCode += 1;
			}

			pathConnectionCode = pathConnectionCode << 1;
		}
		
		// The last slot is added without a shift so the mask stays 8 bits wide instead of 9.
		if (this.ShouldConnectPath(this.neighbours.Length-1))
		{
			pathConnectionCode += 1;
		}

		return pathConnectionCode;
	}

	/// <summary>
	/// Casts the GridNode neighbour found by connection name.
	/// </summary>
	public WorldBlock GetWorldBlockAtConnection(string name)
	{
		return (WorldBlock)this.GetNeighborAtConnection(name);
	}

	public ParkConstants.TileTextureType GetTileTextureType()
	{
		return tileInfo.tileTextureType;
	}

	/// <summary>
	/// Does nothing when locked or when the texture is unchanged, so repeated calls trigger no
	/// redraws.
	/// </summary>
	public void SetTileTextureType(ParkConstants.TileTextureType tileTextureType, bool updateUVs=true)
	{
		if( tileInfo.isLocked )
		{
			return;
		}

		if (this.tileInfo.tileTextureType == tileTextureType)
		{
			return;
		}

		this.tileInfo.tileTextureType = tileTextureType;

		// Neighbours are redrawn too because their path masks read this block's texture. Passing
		// false skips both redraws, which ForceAsPath needs during construction while parkTile and
		// neighbours are still null.
		if (updateUVs)
		{
			//updating the park tile itself and its neighbours
			UpdateParkTile(false);
			UpdateNeighbours();
		}
		
	}

	/// <summary>
	/// Redraws only grass and path textures; any other texture type leaves the tile as it is.
	/// </summary>
	public void UpdateParkTile(bool updateNeighbours = false)
	{
		if( tileInfo.isLocked )
		{
			return;
		}

		if (this.tileInfo.tileTextureType == ParkConstants.TileTextureType.Grass)
		{
			this.parkTile.ApplyGrassUV();
		}
		else if (this.tileInfo.tileTextureType == ParkConstants.TileTextureType.Path)
		{
			this.parkTile.ApplyPathUV(this.CalculatePathPattern(), this.ParkEntity);
		}
		
		if (updateNeighbours)
		{
			UpdateNeighbours();
		}
	}

	/// <summary>
	/// Calls each neighbour with updateNeighbours false, so a redraw reaches one ring of eight
	/// blocks and spreads no further.
	/// </summary>
	private void UpdateNeighbours()
	{
		for (int i = 0; i < this.neighbours.Length; i++)
		{
			if (this.neighbours[i] != null)
			{
				this.neighbours[i].UpdateParkTile(false);
			}
		}
	}

	public bool HasParkEntity()
	{
		return this.tileInfo.parkEntity != null;
	}
	
	public bool IsUsingPathTexture()
	{
		return this.tileInfo.tileTextureType == ParkConstants.TileTextureType.Path;
	}

	public bool IsUsingGrassTexture()
	{
		return this.tileInfo.tileTextureType == ParkConstants.TileTextureType.Grass;
	}

	/// <summary>
	/// All three conditions must hold, so an under-building path or a grass block (both Blocked) is
	/// not walkable.
	/// </summary>
	public bool IsWalkablePath()
	{
		return this.tileInfo.tileTextureType == ParkConstants.TileTextureType.Path
				&& this.tileInfo.parkEntity == null
				&& this.status == NodeStatus.Open;
	}
	#endregion Entity in Range Stuff

	/// <summary>
	/// A path that is already Blocked, as SetAsUnderbuildingPath leaves it, stays blocked, so
	/// laying path over it does not make it walkable.
	/// </summary>
	public void SetAsPath()
	{
		if( tileInfo.isLocked )
		{
			return;
		}

		if (this.tileInfo.tileTextureType == ParkConstants.TileTextureType.Path
			&& this.status == NodeStatus.Blocked)
		{
			return;
		}

		this.status = NodeStatus.Open;

		SetTileTextureType(ParkConstants.TileTextureType.Path);
	}

	/// <summary>
	/// Opens the block as path without redrawing, then clears isUserEditable so that SetEntity and
	/// CanPlacePathOn reject later edits.
	/// </summary>
	void ForceAsPath()
	{
		if( tileInfo.isLocked )
		{
			return;
		}

		this.status = NodeStatus.Open;
		SetTileTextureType(ParkConstants.TileTextureType.Path, false);//making sure this path isn't users editable
		this.tileInfo.isUserEditable = false;
	}

	public  void SetAsUnderbuildingPath()
	{
		// Status becomes Blocked even on a locked block, although SetTileTextureType refuses the
		// texture change there.
		this.status = NodeStatus.Blocked;
		SetTileTextureType(ParkConstants.TileTextureType.Path);
	}

	public void SetAsGrass()
	{
		// Grass is Blocked, so IsWalkablePath is false for it.
		this.status = NodeStatus.Blocked;
		this.SetTileTextureType(ParkConstants.TileTextureType.Grass);
	}
	#region Entity in Range Stuff

	/// <summary>
	/// Clears only the entity and texture; status, fence, lock and the visual tile keep their
	/// values.
	/// </summary>
	public void Reset()
	{
		this.tileInfo.parkEntity = null;
		this.tileInfo.tileTextureType = ParkConstants.TileTextureType.Grass;
	}

	/// <summary>
	/// Decides one bit of the path mask. An existing path neighbour connects unless this block
	/// holds an entity; in that case, only a neighbour holding the same entity connects. A non-path
	/// diagonal connects on an entity-free block when both edge neighbours beside it hold entities.
	/// Missing neighbours on row 0 connect only for entrance tiles.
	/// </summary>
	bool ShouldConnectPath(int neighbourIndex)
	{
		if( tileInfo.isLocked )
		{
			return false;
		}

		WorldBlock neighbour = this.neighbours[neighbourIndex];

		if (neighbour != null)
		{
			if (neighbour.IsUsingPathTexture())
			{
				// If our parkEntity is null, it is a decorative path
				// In this case, if no neighbours is not a parkEntity, but one is a parkEntity, do not connect
				if (this.ParkEntity == null)
				{
					bool hasParkEntityNeighbor = false;
					for (int j = 0; j < this.neighbours.Length; j++)
					{
						if (this.neighbours[j] != null 
							&& this.neighbours[j].ParkEntity != null)
						{
							hasParkEntityNeighbor = true;
							break;
						}
					}

					// No neighbouring parkEntity, so we connect
					if (!hasParkEntityNeighbor)
					{
						return true;
					}
				}

				// Entities are compared by reference, so blocks under one entity join their path
				// textures while different entities stay apart.
				if (this.ParkEntity != null)
				{
					if (this.ParkEntity == neighbour.ParkEntity)
					{
						return true;
					}
					else
					{
						return false;
					}
				}

				return true;
			}
			else
			{
				//Assess connectivity of diagonals if no entity here
				if (this.ParkEntity == null)
				{
					int neighbourX = -1;
					int neighbourY = -1;
					
					// Maps each diagonal to the two edge neighbours flanking it; for example,
					// top-right uses top and right. Edge slots fall to default and do not connect
					// here.
					switch (neighbourIndex)
					{
					case TOP_LEFT_NEIGHBOUR:
						neighbourX = TOP_NEIGHBOUR;
						neighbourY = LEFT_NEIGHBOUR;
						break;
					case TOP_RIGHT_NEIGHBOUR:
						neighbourX = TOP_NEIGHBOUR;
						neighbourY = RIGHT_NEIGHBOUR;
						break;
					case BOTTOM_RIGHT_NEIGHBOUR:
						neighbourX = BOTTOM_NEIGHBOUR;
						neighbourY = RIGHT_NEIGHBOUR;
						break;
					case BOTTOM_LEFT_NEIGHBOUR:
						neighbourX = BOTTOM_NEIGHBOUR;
						neighbourY = LEFT_NEIGHBOUR;
						break;
					default:
						return false;
					}

					if (this.neighbours[neighbourX].ParkEntity != null
						&& this.neighbours[neighbourY].ParkEntity != null)
					{
						return true;
					}
				}
			}
		}
		else if (this.index.y == 0)
		{
			switch (neighbourIndex)
			{
			case BOTTOM_NEIGHBOUR:
				return this.IsParkEntranceMiddleTiles()
					|| this.IsParkEntranceExtremeTileLeft()
					|| this.IsParkEntranceExtremeTileRight();
			case BOTTOM_LEFT_NEIGHBOUR:
				return this.IsParkEntranceMiddleTiles()
					|| this.IsParkEntranceExtremeTileLeft();
			case BOTTOM_RIGHT_NEIGHBOUR:
				return this.IsParkEntranceMiddleTiles()
					|| this.IsParkEntranceExtremeTileRight();
			default:
				return false;
			}
		}
		
		return false;
	}

	#region nearby the world block
	/// <summary>
	/// Collects entities from the four edge neighbours; the set holds an entity once even when it
	/// borders this block on several sides.
	/// </summary>
	public HashSet<ParkEntity> GetNeighbouringParkEntities ()
	{
		HashSet<ParkEntity> neighbouringParkEntities = new HashSet<ParkEntity> ();

		for (int i = 1; i < neighbours.Length; i+= 2)
		{
			if (neighbours [i] != null && neighbours [i].ParkEntity != null)
			{
				neighbouringParkEntities.Add (neighbours [i].ParkEntity);
			}
		}
		return neighbouringParkEntities;
	}

	// Where a peep standing on this block walks to reach the entity: the edge shared with the entity's neighbouring block
	public bool GetNeighbouringParkEntityPositionForWalking(ParkEntity entity, out Vector3 position)
	{
		// Falls back to this block's own position whenever false is returned.
		position = this.Get3DPosition();
		if (entity == null)
		{
			return false;
		}

		// Only edge neighbours count, matched by UniqueId, and the first match in the order top,
		// right, bottom, left wins. Example: this block at (0,0,0) and the match at (2,0,0) give
		// (1,0,0).
		for (int i = 1; i < neighbours.Length; i+= 2)
		{
			if (neighbours [i] != null 
				&& neighbours [i].ParkEntity != null
				&& neighbours [i].ParkEntity.UniqueId == entity.UniqueId)
			{
				position = (this.Get3DPosition() + neighbours [i].Get3DPosition()) * 0.5f;
				return true;
			}
		}
		return false;
	}

	public bool HasNeighbouringParkEntity()
	{
		for (int i = 1; i < neighbours.Length; i+= 2)
		{
			if (neighbours [i] != null && neighbours [i].ParkEntity != null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when this block or one of its edge neighbours holds an entity with the same UniqueId;
	/// diagonal contact does not count.
	/// </summary>
	public bool IsConnectedToParkEntity(ParkEntity entity)
	{
		if (entity == null)
		{
			return false;
		}

		if (this.ParkEntity != null 
			&& this.ParkEntity.UniqueId == entity.UniqueId)
		{
			return true;
		}

		for (int i = 1; i < neighbours.Length; i+= 2)
		{
			if (neighbours [i] != null 
				&& neighbours [i].ParkEntity != null
				&& neighbours [i].ParkEntity.UniqueId == entity.UniqueId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when this block or one of its edge neighbours is walkable path.
	/// </summary>
	public bool IsConnectedToPath()
	{
		if (this.IsWalkablePath())
		{
			return true;
		}
		
		for (int i = 1; i < neighbours.Length; i+= 2)
		{
			if (neighbours [i] != null && neighbours[i].IsWalkablePath())
			{
				return true;
			}
		}
		return false;
	}

	#endregion nearby the world block

	/// <summary>
	/// The entrance lies on row 0 and spans x from middleTile - 3 to middleTile + 2, six tiles;
	/// with middleTile 10 that is 7 to 12.
	/// </summary>
	public bool IsParkEntranceTile()
	{
		if (this.index.y != 0f)
		{
			return false;
		}

		if (this.index.x <= middleTile + 2 && this.index.x >= middleTile - 3)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Strict bounds leave the four inner entrance tiles, middleTile - 2 to middleTile + 1.
	/// </summary>
	bool IsParkEntranceMiddleTiles()
	{
		if (this.index.y != 0f)
		{
			return false;
		}

		if (this.index.x < middleTile + 2 && this.index.x > middleTile - 3)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Matches only middleTile + 2, the highest entrance x.
	/// </summary>
	bool IsParkEntranceExtremeTileLeft()
	{
		if (this.index.y != 0f)
		{
			return false;
		}

		if (this.index.x == middleTile + 2)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Matches only middleTile - 3, the lowest entrance x.
	/// </summary>
	bool IsParkEntranceExtremeTileRight()
	{
		if (this.index.y != 0f)
		{
			return false;
		}

		if (this.index.x == middleTile-3)
		{
			return true;
		}
		return false;
	}

	#endregion Entity in Range Stuff

	#region Influence Zone
	// Call on entity added, store in list if valid
	public bool AddToSightList(ParkEntity parkEntity, bool isNewEntity)
	{
		// Store entity in sightList typeDictionary
		List<ParkEntity> cardTypeList = null;
		// Entities are grouped by the card type in their data; a missing list is created and then
		// stored, and an entity already listed returns false with no change.
		CardTypeEnum cardType = parkEntity.parkEntityData.cardType;
		this.entitiesInSightByType.TryGetValue (cardType, out cardTypeList);

		if (cardTypeList == null)
		{
			cardTypeList = new List<ParkEntity> ();
		}
		else if (cardTypeList.Contains (parkEntity))
		{
			//return false because the entity is already in the list
			return false;
		}

		cardTypeList.Add (parkEntity);

		this.entitiesInSightByType [cardType] = cardTypeList;

		return true;
	}
	
	// Call on entity removed, pop from list
	public bool RemoveFromSightList(ParkEntity parkEntity)
	{
		// Fetch entity list from sightList typeDictionary
		List<ParkEntity> cardTypeList = null;
		// Returns false when the entity's type has no list or the list lacks the entity; an
		// emptied list stays stored.
		this.entitiesInSightByType.TryGetValue (parkEntity.parkEntityData.cardType, out cardTypeList);

		if (cardTypeList == null || !cardTypeList.Contains (parkEntity))
		{
			// There is nothing to remove, all good
			return false;
		}

		cardTypeList.Remove (parkEntity);
		// Replace the list
		this.entitiesInSightByType[parkEntity.parkEntityData.cardType] = cardTypeList;

		return true;
	}


	/// <summary>
	/// Determines whether tile is covered by an infobooth
	/// </summary>
	public bool IsInfoboothed()
	{
		if (this.infoboothSources.Count > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Infobooths go to infoboothSources and janitor booths to janitorSources, each without
	/// duplicates; an already present entity, or one of neither kind, returns false. The infobooth
	/// test runs first.
	/// </summary>
	public bool AddInfluenceSource(ParkEntity influentialParkEntity)
	{
		if( ParkEntityIdentityHelper.IsParkEntityInfoBooth( influentialParkEntity ) )
		{
			if (this.infoboothSources.Contains (influentialParkEntity))
			{
				return false;
			}
			
			this.infoboothSources.Add (influentialParkEntity);
			
			return true;
		}

		if( ParkEntityIdentityHelper.IsParkEntityJanitorBooth( influentialParkEntity ) )
		{
			if (this.janitorSources.Contains (influentialParkEntity))
			{
				return false;
			}

			this.janitorSources.Add (influentialParkEntity);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Mirrors AddInfluenceSource: returns false if the entity is of neither kind or is not in its
	/// list.
	/// </summary>
	public bool RemoveInfluentialSource(ParkEntity influentialParkEntity)
	{
		if( ParkEntityIdentityHelper.IsParkEntityInfoBooth( influentialParkEntity ) )
		{
			if (!this.infoboothSources.Contains (influentialParkEntity))
			{
				return false;
			}
			
			this.infoboothSources.Remove (influentialParkEntity);
			
			return true;
		}

		if( ParkEntityIdentityHelper.IsParkEntityJanitorBooth( influentialParkEntity ) )
		{
			if (!this.janitorSources.Contains (influentialParkEntity))
			{
				return false;
			}

			this.janitorSources.Remove (influentialParkEntity);
			
			return true;
		}

		return false;
	}
	#endregion Influence Zone

	#region land stuff

	/// <summary>
	/// Only edge neighbours count, and null slots at the grid border are skipped.
	/// </summary>
	public bool HasAnUnlockedNeighbor()
	{
		if(this.neighbours[TOP_NEIGHBOUR] != null
			&& this.neighbours[TOP_NEIGHBOUR].IsLocked() == false)
		{
			return true;
		}
		if(this.neighbours[RIGHT_NEIGHBOUR] != null
			&& this.neighbours[RIGHT_NEIGHBOUR].IsLocked() == false)
		{
			return true;
		}
		if(this.neighbours[LEFT_NEIGHBOUR] != null
			&& this.neighbours[LEFT_NEIGHBOUR].IsLocked() == false)
		{
			return true;
		}
		if(this.neighbours[BOTTOM_NEIGHBOUR] != null
			&& this.neighbours[BOTTOM_NEIGHBOUR].IsLocked() == false)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Locking stops texture changes, redraws, and path and fence connections for this block, and
	/// makes it non-editable; the stored entity, texture and fence id are kept.
	/// </summary>
	public void Lock()
	{
		tileInfo.isLocked = true;
	}

	public void Unlock()
	{
		tileInfo.isLocked = false;
	}

	public bool IsLocked()
	{
		return tileInfo.isLocked;
	}

	#endregion land stuff

	#region Fence Stuff
	/// <summary>
	/// Determines whether this instance can place path on the specified worldBlock.
	/// </summary>
	/// <returns><c>true</c> if this instance can place path on the specified worldBlock; otherwise, <c>false</c>.</returns>
	public bool CanPlacePathOn()
	{
		// A fenced block refuses path, and CanPlaceFenceOn requires grass, so together the two
		// checks keep path and fence off the same block.
		return this.IsUserEditable()
				&& this.ParkEntity == null
				&& this.HasFence() == false;
	}
	
	/// <summary>
	/// Determines whether this instance can place fence on the specified worldBlock.
	/// </summary>
	/// <returns><c>true</c> if this instance can place fence on the specified worldBlock; otherwise, <c>false</c>.</returns>
	public bool CanPlaceFenceOn()
	{
		return this.IsUserEditable()
				&& this.ParkEntity == null
				&& this.IsUsingGrassTexture();
	}

	public int GetFenceID()
	{
		return tileInfo.fenceTypeID;
	}

	/// <summary>
	/// An unchanged id does nothing; otherwise the new id is redrawn here and on the four edge
	/// neighbours whose masks read it.
	/// </summary>
	public void SetFence(int fenceTypeID, bool updateFence = true)
	{
		if (tileInfo.fenceTypeID == fenceTypeID)
		{
			return;
		}

		tileInfo.fenceTypeID = fenceTypeID;
		
		if (updateFence)
		{
			this.UpdateFence(true);
		}
	}

	/// <summary>
	/// Neighbours are updated with false so the redraw stops one block out; diagonals are skipped
	/// because fence masks read edge neighbours only.
	/// </summary>
	public void UpdateFence(bool updateNeighbours = false)
	{
		int fencePattern = CalculateFencePattern();

		this.parkTile.ApplyFencePattern( fencePattern, tileInfo.fenceTypeID );

		if (updateNeighbours)
		{
			// Call without recursion to update our neighbours

			// Removing redundant diagonals
			if (this.neighbours[TOP_NEIGHBOUR] != null)
			{
				this.neighbours[TOP_NEIGHBOUR].UpdateFence(false);
			}
			if (this.neighbours[RIGHT_NEIGHBOUR] != null)
			{
				this.neighbours[RIGHT_NEIGHBOUR].UpdateFence(false);
			}
			if (this.neighbours[BOTTOM_NEIGHBOUR] != null)
			{
				this.neighbours[BOTTOM_NEIGHBOUR].UpdateFence(false);
			}
			if (this.neighbours[LEFT_NEIGHBOUR] != null)
			{
				this.neighbours[LEFT_NEIGHBOUR].UpdateFence(false);
			}
		}
	}

	/// <summary>
	/// Builds a 4-bit mask with top, right, bottom and left from high bit to low, shifting after
	/// every slot but the left one. Example: fences above and to the left give binary 1001 = 9.
	/// </summary>
	int CalculateFencePattern()
	{
		if (tileInfo.fenceTypeID == -1)
		{
			return Fence.NO_FENCE;
		}
		
		int fenceConnectionCode = 0;
		
		for (int i = 1; i < this.neighbours.Length; i+=2)
		{
			if (this.ShouldConnectFence(i))
			{
				fenceConnectionCode += 1;
			}
			
			// Skip last bit
			if (i != LEFT_NEIGHBOUR)
			{
				fenceConnectionCode = fenceConnectionCode << 1;
			}
		}
		
		return fenceConnectionCode;
	}
	
	/// <summary>
	/// A fence of any type on an edge neighbour connects; a block with no fence, or a locked block,
	/// connects nothing.
	/// </summary>
	bool ShouldConnectFence(int neighbourIndex)
	{
		if (tileInfo.fenceTypeID == Fence.NO_FENCE)
		{
			return false;
		}

		if( tileInfo.isLocked )
		{
			return false;
		}

		switch (neighbourIndex)
		{
		case TOP_NEIGHBOUR:
		case RIGHT_NEIGHBOUR:
		case BOTTOM_NEIGHBOUR:
		case LEFT_NEIGHBOUR:
			break;
		default:
			return false;
		}	
		
		WorldBlock neighbour = this.neighbours[neighbourIndex];
		
		// We connect to adjacent fences
		if (neighbour != null && neighbour.HasFence())
		{
			return true;
		}
		
		return false;
	}
	
	public bool HasFence()
	{
		return (tileInfo.fenceTypeID != Fence.NO_FENCE);
	}
	#endregion Fence Stuff

	#region Janitoring

	/// <summary>
	/// Determines whether this instance is clean.
	/// </summary>
	public bool IsClean()
	{
		// Only walkable path reports its tile's garbage; every other block counts as clean.
		if (IsWalkablePath())
		{
			return parkTile.IsClean();
		}
		return true;
	}

	public bool IsJanitored()
	{
		return this.janitorSources.Count > 0;
	}

	public bool AddGarbage()
	{
		return parkTile.AddGarbage();
	}

	public bool CleanUpGarbage()
	{
		return parkTile.CleanUpGarbage();
	}

	public int GetGarbageLevel()
	{
		return parkTile.GetGarbageLevel();
	}

	public void SetGarbageLevel(int garbageLevel, bool updateVisuals)
	{
		parkTile.SetGarbageLevel(garbageLevel, updateVisuals);
	}

	/// <summary>
	/// Cleans up all garbage on tile (used to clean up garbage when a janitor walks by)
	/// </summary>
	public void CompletelyCleanUpGarbage()
	{
		parkTile.CleanUpAllGarbage();
	}

	/// <summary>
	/// Forces to updatle its garbage visual. Used by editor for save-load garbage visual info
	/// </summary>
	public void ForceUpdateGarbageVisual()
	{
		parkTile.ForceUpdateGarbageVisual();
	}

	/// <summary>
	/// Unlike IsClean, reads the tiles directly with no walkability check, covering this block and
	/// all eight neighbour slots.
	/// </summary>
	public bool HasGarbageNearby()
	{
		if (!parkTile.IsClean())
		{
			return true;
		}
		
		for (int i = 0, count = this.neighbours.Length; i < count; i++)
		{
			if (this.neighbours[i] != null 
				&& !this.neighbours[i].parkTile.IsClean())
			{
				return true;
			}
		}
		
		return false;
	}
	#endregion Janitoring

	/// <summary>
	/// Stored as a field rather than a property, so member writes such as tileInfo.isLocked = true
	/// update the stored struct, not a copy.
	/// </summary>
	struct TileInformation
	{
		public ParkEntity parkEntity;
		public bool isLocked;
		public ParkConstants.TileTextureType tileTextureType;
		public bool isUserEditable;
		/// <summary>
		/// Fence.NO_FENCE when unfenced; CalculateFencePattern also returns no pattern for -1.
		/// </summary>
		public int fenceTypeID;
	}
}
