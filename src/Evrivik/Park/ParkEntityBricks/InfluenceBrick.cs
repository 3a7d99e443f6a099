using System.Collections.Generic;
using UnityEngine;

using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// 	Infulence Brick. It allows that ParkEntity that holds the brick to be show it's influence area on the grid.
/// </summary>
public class InfluenceBrick : Brick {

	public ParkEntity entity;
	public InfluenceablePEData data;						//InfluenceablePEData to be used as data holder;

	private List<ParkEntity> influencedEntities;			//A list of ParkEntities that this brick influences.

	public InfluenceBrick(ParkEntityConstruction construction, ParkEntity entity, InfluenceablePEData data) : base(construction)
	{
		this.entity = entity;
		this.data = data;
		this.influencedEntities = new List<ParkEntity>();
	}

    /// <summary>
    /// Assigns the source's own influencedEntities list, so both bricks share one list.
    /// </summary>
    public InfluenceBrick(InfluenceBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        influencedEntities = brick.influencedEntities;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }

	/// <summary>
	/// Compare and transform into new values the two lists of influenced entities the brick had and now has.
	/// </summary>
	/// <param name="newListOfDecoratedRides">New list of decorated rides.</param>
	public void UpdateListOfDecoratedEntities (List<ParkEntity> newListOfDecoratedRides)
	{
        // Only props give decoration bonuses.
        if (!ParkEntityIdentityHelper.IsParkEntityProp(entity))
        {
            return;
        }

        // First pass: this prop stops being a source for entities that left its range.
        for (int i = 0; i < influencedEntities.Count; i++)
        {
            if (!newListOfDecoratedRides.Contains(influencedEntities[i]))
            {
                /// Remove this prop entity from the list of sources of decoration bonus for influenced ride entities
                DecoratedBrick otherEntityDecoratedBrick = influencedEntities[i].construction.GetBrick<DecoratedBrick>();
                if (otherEntityDecoratedBrick != null)
                {
					otherEntityDecoratedBrick.RemoveDecorationBonusSource(this.entity);
					otherEntityDecoratedBrick.UpdateTotalDecorationBonus();
                }
            }
        }

        for (int i = 0; i < newListOfDecoratedRides.Count; i++)
        {
			/// Add this prop entity to the list of sources of decoration bonus for the influenced ride entity
            DecoratedBrick otherEntityDecoratedBrick = newListOfDecoratedRides[i].construction.GetBrick<DecoratedBrick>();
            if (otherEntityDecoratedBrick != null)
            {
                // Only entities new to the range gain this prop as a source. Every entity in range
                // gets its total recomputed.
                if (!influencedEntities.Contains(newListOfDecoratedRides[i]))
                {
                    otherEntityDecoratedBrick.AddDecorationBonusSource(this.entity);
                }

                otherEntityDecoratedBrick.UpdateTotalDecorationBonus();
            }

        }

        // Replaced only after both passes, since both compare against the old list.
        influencedEntities.Clear();
        influencedEntities.AddRange(newListOfDecoratedRides);
    }

    /// <summary>
    /// Adds a park entity to the list of entities that are affected by this decoration entity bonus.
    /// </summary>
    /// <param name="parkEntity">Park entity.</param>
    public void AddToListOfDecoratedEntities(ParkEntity parkEntity)
    {
        if (!DecoratedBrick.CanBeAffectedByProps(parkEntity))
        {
            return;
        }

        // Appends without a duplicate check.
        influencedEntities.Add(parkEntity);
    }

    /// <summary>
    /// Compare and transform into new values the two lists of influenced entities the brick had and now has.
    /// </summary>
    /// <param name="newListOfEnhancedEntities">New list of mechanically enhanced entities.</param>
	public void UpdateListOfMechanicallyEnhancedEntities(List<ParkEntity> newListOfEnhancedEntities)
	{
        // Only maintenance booths give durability bonuses.
        if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
        {
            return;
        }

        for (int i = 0; i < influencedEntities.Count; i++)
        {
            // A booth not connected to the entrance treats every influenced entity as leaving.
            if (!entity.ConnectedToEntrance || !newListOfEnhancedEntities.Contains(influencedEntities[i]))
            {
                /// Collects cash from influenced entity before removing it from the list of influenced entities
                CollectableBrick otherEntityCollectableBrick = influencedEntities[i].construction.GetBrick<CollectableBrick>();
                if (otherEntityCollectableBrick != null)
                {
                    otherEntityCollectableBrick.CollectCash();
                }

                /// Remove this maintenance booth entity from the list of sources of durability bonus for influenced entities
                BreakableBrick otherEntityBreakableBrick = influencedEntities[i].construction.GetBrick<BreakableBrick>();
                if (otherEntityBreakableBrick != null)
                {
                    otherEntityBreakableBrick.RemoveDurabilityBonusSource(entity);
					otherEntityBreakableBrick.UpdateTotalDurabilityBonus();
                }
            }
        }

        // A disconnected booth influences nothing and adds no new sources.
        if (!entity.ConnectedToEntrance)
        {
            influencedEntities.Clear();
            return;
        }

        for (int i = 0; i < newListOfEnhancedEntities.Count; i++)
        {
            /// Add this maintenance booth entity to the list of sources of durability bonus for the influenced entity
            BreakableBrick otherEntityBreakableBrick = newListOfEnhancedEntities[i].construction.GetBrick<BreakableBrick>();
            if (otherEntityBreakableBrick != null)
            {
                // Only entities new to the range gain this booth as a source. Every entity in
                // range gets its total recomputed.
                if (!influencedEntities.Contains(newListOfEnhancedEntities[i]))
                {
                    otherEntityBreakableBrick.AddDurabilityBonusSource(entity);
                }

                otherEntityBreakableBrick.UpdateTotalDurabilityBonus();
            }
        }

        influencedEntities.Clear();
        influencedEntities.AddRange(newListOfEnhancedEntities);
    }

    /// <summary>
    /// Adds a park entity to the list of entities that are affected by this mechanical bonus.
    /// </summary>
    /// <param name="parkEntity">Park entity.</param>
    public void AddToListOfMechanicallyEnhancingEntities(ParkEntity parkEntity)
    {
        if (!BreakableBrick.CanBeAffectedByMechanicalBooths(parkEntity))
        {
            return;
        }

        // Appends without a duplicate check.
        influencedEntities.Add(parkEntity);
    }

    public void StopMechanicallyEnhancingSurroundingEntities()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
        {
            return;
        }

        // Every influenced entity has its cash collected and loses this booth's bonus, then the
        // list is emptied.
        for (int i = 0; i < influencedEntities.Count; i++)
        {
            /// Collects cash from influenced entity before removing it from the list of influenced entities
            CollectableBrick otherEntityCollectableBrick = influencedEntities[i].construction.GetBrick<CollectableBrick>();
            if (otherEntityCollectableBrick != null)
            {
                otherEntityCollectableBrick.CollectCash();
            }

            /// Remove this maintenance booth entity from the list of sources of durability bonus for influenced entities
            BreakableBrick otherEntityBreakableBrick = influencedEntities[i].construction.GetBrick<BreakableBrick>();
            if (otherEntityBreakableBrick != null)
            {
                otherEntityBreakableBrick.RemoveDurabilityBonusSource(entity);
                otherEntityBreakableBrick.UpdateTotalDurabilityBonus();
            }
        }

        influencedEntities.Clear();
    }

    public void StopDecoratingSurroundingEntities()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityProp(entity))
        {
            return;
        }

        // Every influenced entity loses this prop's bonus, then the list is emptied.
        for (int i = 0; i < influencedEntities.Count; i++)
        {
            /// Remove this prop entity from the list of sources of decoration bonus for influenced ride entities
            DecoratedBrick otherEntityDecoratedBrick = influencedEntities[i].construction.GetBrick<DecoratedBrick>();

            if (otherEntityDecoratedBrick != null)
            {
                otherEntityDecoratedBrick.RemoveDecorationBonusSource(entity);
                otherEntityDecoratedBrick.UpdateTotalDecorationBonus();
            }
        }

        influencedEntities.Clear();
    }

	public void UpdateAreaOfInfluenceVisuals()
	{
        entity.gameObject.GetComponent<ParkEntityComponent>().UpdateAreaOfInfluenceVisuals();
    }

	public void ShowAreaOfInfluence()
	{
        entity.gameObject.GetComponent<ParkEntityComponent>().ShowAreaOfInfluenceTiles();
	}

	public void HideAreaOfInfluence()
	{
        entity.gameObject.GetComponent<ParkEntityComponent>().HideRadiusOfInfluenceTiles();
	}

    public static bool IsWithinInfluenceRange(ParkEntity entity, ParkEntity influentialParkEntity)
    {
        int influenceRange = 0;

        if (influentialParkEntity.parkEntityData is InfluenceablePEData)
        {
            ((InfluenceablePEData)influentialParkEntity.parkEntityData).Range(influentialParkEntity.Level, out influenceRange);
        }

        // Range is 0 when the data is not InfluenceablePEData. A range of zero or less never
        // reaches anything.
        if (influenceRange <= 0)
        {
            return false;
        }

        // The bounds are exclusive. An influencer at x 10 with width 2 and range 3, and an entity
        // of width 1, give min 6 and max 15, so x 7 to 14 is in range.
        int horMinRange = influentialParkEntity.PositionInGrid.x - influenceRange - entity.GetHorizontalSize();
        int verMinRange = influentialParkEntity.PositionInGrid.y - influenceRange - entity.GetVerticalSize();
        int horMaxRange = influentialParkEntity.PositionInGrid.x + influenceRange + influentialParkEntity.GetHorizontalSize();
        int verMaxRange = influentialParkEntity.PositionInGrid.y + influenceRange + influentialParkEntity.GetVerticalSize();

        Point propPositionInGrid = entity.PositionInGrid;

        if ((propPositionInGrid.x > horMinRange) && (propPositionInGrid.x < horMaxRange) && (propPositionInGrid.y > verMinRange) && (propPositionInGrid.y < verMaxRange))
        {
            return true;
        }

        return false;
    }

	/// Checks if the park entity is a influencer
	public bool IsInfluencer
	{
		get
		{
			return influencedEntities.Count > 0;
		}
	}

	/// gets the total amount of park entities influenced by this one
	public int InfluenceCount
	{
		get
		{
			return influencedEntities.Count;
		}
	}
}
