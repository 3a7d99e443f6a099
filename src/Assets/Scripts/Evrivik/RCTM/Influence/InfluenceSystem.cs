/*
 * Tracks how influencing park entities (props, maintenance booths, info booths and janitor booths)
 * affect other entities and path tiles, both while one is being placed and after it is placed,
 * upgraded or deleted. While an influencer is edited, the entities in its range are tinted and
 * kept in highlightedRides, or the path tiles in its range are kept in influencedTiles. When
 * editing stops, those lists are handed to the entity's InfluenceBrick, or the tiles have the
 * entity removed and re-added as an influence source. Path-tile influencers register on
 * WorldBlocks only while ConnectedToEntrance is true, and janitor booth changes are always
 * followed by a JanitorSystem refresh. StartedEditingParkEntity must run before
 * StoppedEditingParkEntity, because the latter reads the lists the former fills.
 */
namespace Evrivik.RCTM.Influence
{
    using Evrivik.RCTM.Cardulum;
    using Evrivik.RCTM.Events;
    using System;
    using UnityEngine;
    using System.Collections.Generic;
    using Evrivik.RCTM.Achievements;

    /// <summary>
    /// A lazily created singleton that also listens for InfluenceSystemEvent through the event
    /// system, so entrance-connection changes reach it through HandleEvent.
    /// </summary>
    public class InfluenceSystem : IEventObserver
    {
        /// <summary>
        /// Created on the first read of Instance and reset to null by Dispose, so the next read
        /// builds a fresh object.
        /// </summary>
        private static InfluenceSystem instance;
        /// <summary>
        /// Taken from the current park manager at construction and used for every range query
        /// through GetWorldBlocks.
        /// </summary>
        private World worldObject;
        /// <summary>
        /// The entities currently tinted for the influencer being edited; it is also the list
        /// committed to the InfluenceBrick when placement ends, and IsInfluencer reads its count.
        /// </summary>
        private List<ParkEntity> highlightedRides;
        /// <summary>
        /// Tiles in range of a path-influencing entity at the position it had when editing began;
        /// StoppedEditingParkEntity removes the entity as a source from exactly these tiles.
        /// </summary>
        private List<WorldBlock> influencedTiles;
        /// <summary>
        /// Owned by this object; it is built in the constructor but only initialised by
        /// InitializeInfluenceSubsystems, and it is disposed in Dispose.
        /// </summary>
        private JanitorSystem janitorSystem;

        #region Influence & Highlight Visuals
        private readonly Color INFLUENCED_RIDE_TINT_COLOR = new Color(0, 0.73f, 0.75f);
        #endregion

        /// <summary>
        /// ParkManager.currentParkManager must be set before the first Instance read, since the
        /// world is fetched here; registering here is what routes InfluenceSystemEvent to
        /// HandleEvent.
        /// </summary>
        private InfluenceSystem()
        {
            this.worldObject = ParkManager.currentParkManager.GetWorld();
            this.highlightedRides = new List<ParkEntity>();
            this.influencedTiles = new List<WorldBlock>();
            this.janitorSystem = new JanitorSystem();
            EventSystem.Register(this, new Type[] { typeof(InfluenceSystemEvent) });
        }

        #region Singleton Instance Methods
        /// <summary>
        /// After Dispose the next read constructs a new object, which fetches the world again and
        /// registers for events again.
        /// </summary>
        public static InfluenceSystem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InfluenceSystem();
                }

                return instance;
            }
        }
        #endregion


        /// <summary>
        /// The constructor does not initialise the janitor system, so this must be called once
        /// after the instance exists.
        /// </summary>
        public void InitializeInfluenceSubsystems()
        {
            this.janitorSystem.Initiliaze();
        }

        /// <summary>
        /// Unregisters first so no event arrives after the fields are nulled; after this, every
        /// member of the old object that reads the lists or the janitor system would throw a
        /// NullReferenceException, so callers must go back through Instance.
        /// </summary>
        public void Dispose()
        {
            EventSystem.Unregister(this, new Type[] { typeof(InfluenceSystemEvent) });
            this.worldObject = null;
            this.highlightedRides = null;
            this.influencedTiles = null;
            if (janitorSystem != null)
            {
                janitorSystem.Dispose();
                janitorSystem = null;
            }
            instance = null;
        }

        /// <summary>
        /// Returns false and changes nothing for entities without an InfluenceBrick. Otherwise it
        /// starts a fresh preview: tints from any earlier edit are removed and tiles from an
        /// earlier edit are forgotten before the new range is shown.
        /// </summary>
        public bool StartedEditingParkEntity(ParkEntity parkEntity)
        {
            // Verify if it's an influence park entity
            InfluenceBrick influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
            if (influenceBrick == null)
            {
                return false;
            }

            StopAndClearHighlightedRides();
            this.influencedTiles.Clear();

            // Visualize influence range
            if (ParkEntityIdentityHelper.InfluencesOtherParkEntities(parkEntity))
            {
                // Highlights at the entity's current cell; further calls to UpdateHighlightedRides
                // with new grid positions keep the highlight in step as the entity moves.
                UpdateHighlightedRides(parkEntity, parkEntity.PositionInGrid);
            }
            else if (ParkEntityIdentityHelper.InfluencesPathTiles(parkEntity))
            {
                // Range fills the value from the entity's level, and GetWorldBlocks then returns
                // the blocks for the footprint and that range.
                int influenceablePERange = 0;
                ((InfluenceablePEData)parkEntity.parkEntityData).Range(parkEntity.Level, out influenceablePERange);
                // Replaces the cleared list with a new one, so influencedTiles keeps the blocks
                // from this starting position until editing stops.
                this.influencedTiles = this.worldObject.GetWorldBlocks(parkEntity.PositionInGrid, parkEntity.GetCurrentSizing(), influenceablePERange);
            }

            influenceBrick.ShowAreaOfInfluence();

            return true;
        }

        /// <summary>
        /// Hides the radius tiles for influencers and drops ride tints for entity-influencers; it
        /// returns true for any non-null entity, even one that influences nothing.
        /// </summary>
        public bool StoppedVisualizingParkEntity(ParkEntity parkEntity)
        {
            if (parkEntity == null)
            {
                return false;
            }

            // Verify if it's an influence park entity
            InfluenceBrick influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                var parkEntityComponent = parkEntity.gameObject.GetComponent<ParkEntityComponent>();
                parkEntityComponent.HideRadiusOfInfluenceTiles();
            }

            if (ParkEntityIdentityHelper.InfluencesOtherParkEntities(parkEntity))
            {
                StopAndClearHighlightedRides();
            }

            return true;
        }

        /// <summary>
        /// When cancelPlacement is true, bonus sources and the brick's decorated or mechanical
        /// lists are left untouched. Path-tile sources are still removed and re-added, and the
        /// visuals are still hidden. It returns false for non-influencers only after their own
        /// bonus sources have been refreshed.
        /// </summary>
        public bool StoppedEditingParkEntity(ParkEntity parkEntity, bool cancelPlacement = false)
        {
            if (parkEntity == null)
            {
                return false;
            }

            // Any entity that receives prop or booth bonuses refreshes its sources here, whether
            // or not it influences others itself.
            DecoratedBrick decoratedBrick = parkEntity.construction.GetBrick<DecoratedBrick>();
            if(decoratedBrick != null && !cancelPlacement)
            {
                decoratedBrick.UpdateListOfDecorationBonusSources();
            }

            BreakableBrick breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
            if (breakableBrick != null && !cancelPlacement)
            {
                breakableBrick.UpdateListOfDurabilityBonusSources();
            }

            // Verify if it's an influence park entity
            InfluenceBrick influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
            if (influenceBrick == null)
            {
                return false;
            }

            influenceBrick.HideAreaOfInfluence();

            // Update all decorated entities visuals or Update all park entities mechanical visuals
            if (ParkEntityIdentityHelper.IsParkEntityProp(parkEntity))
            {
                // highlightedRides holds the result of the last UpdateHighlightedRides call, so
                // the entities in range at the final position become the decorated list.
                if(!cancelPlacement)
                    influenceBrick.UpdateListOfDecoratedEntities(this.highlightedRides);
            }
            else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(parkEntity))
            {
                if(!cancelPlacement)
                    influenceBrick.UpdateListOfMechanicallyEnhancedEntities(this.highlightedRides);
            }
            // Influencing path tiles
            else if (ParkEntityIdentityHelper.InfluencesPathTiles(parkEntity))
            {
                //Must now tell the world component to no longer display nor count the undone path tiles
                for (int i = this.influencedTiles.Count - 1; i >= 0; i--)
                {
                    this.influencedTiles[i].RemoveInfluentialSource(parkEntity);
                }

                // An entity not connected to the entrance is only removed and is not re-added
                // anywhere.
                if (parkEntity.ConnectedToEntrance)
                {
                    int influenceablePERange = 0;
                    ((InfluenceablePEData)parkEntity.parkEntityData).Range(parkEntity.Level, out influenceablePERange);
                    List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(parkEntity.PositionInGrid, parkEntity.GetCurrentSizing(), influenceablePERange);

                    //Must updated the setting of path tiles in a range displaying his importance to the user/guest now
                    for (int i = 0, length = worldBlocksInRange.Count; i < length; i++)
                    {
                        worldBlocksInRange[i].AddInfluenceSource(parkEntity);
                    }
                }

                // Runs after the tile sources are updated so the janitor system sees the new
                // coverage.
                if(ParkEntityIdentityHelper.IsParkEntityJanitorBooth(parkEntity))
                {
                    this.janitorSystem.HandleChangeInJanitoredTiles();
                }
            }

            // Must come after the lists are committed above, because it clears highlightedRides
            // and removes the tints.
            StoppedVisualizingParkEntity(parkEntity);

            return true;
        }

        /// <summary>
        /// Applies only the difference between the current highlight and the new range. For
        /// example, highlighted {A, B} with {B, C} in range untints and drops A, tints and adds C,
        /// and leaves B as it is.
        /// </summary>
        public void UpdateHighlightedRides(ParkEntity parkEntityBeingEdited, Point gridPosition)
        {
            List<ParkEntity> entitiesInRange = GetListOfInfluencedEntitiesInRange(parkEntityBeingEdited, gridPosition);

            // Remove the highlighted entities from list and remove tint
            for (int i = this.highlightedRides.Count - 1; i >= 0; i--)
            {
                if (!entitiesInRange.Contains(this.highlightedRides[i]))
                {
                    this.highlightedRides[i].construction.GetBrick<BasicBrick>().RemoveTint();
                    // Remove drops the first match, which is enough because additions below are
                    // guarded by Contains, so the list holds no duplicates.
                    this.highlightedRides.Remove(this.highlightedRides[i]);
                }
            }

            // Add the entities not highlighted and tint them
            for (int i = entitiesInRange.Count - 1; i >= 0; i--)
            {
                if (!this.highlightedRides.Contains(entitiesInRange[i]))
                {
                    entitiesInRange[i].construction.GetBrick<BasicBrick>().Tint(INFLUENCED_RIDE_TINT_COLOR);
                    this.highlightedRides.Add(entitiesInRange[i]);
                }
            }
        }

        /// <summary>
        /// True only while at least one entity is tinted for the current edit; it does not say
        /// whether an entity type influences others.
        /// </summary>
        public bool IsInfluencer
        {
            get
            {
                return this.highlightedRides.Count > 0;
            }
        }

        /// <summary>
        /// Recomputes an influencer's effect in place, and it is reached through HandleEvent when
        /// the entrance connection changes. For entity-influencers an empty range result returns
        /// early and leaves the brick's lists as they were. Info and janitor booths add themselves
        /// as a source on every block in range when connected, and remove themselves when not.
        /// </summary>
        public void UpdateInfluenceData(ParkEntity entity)
        {
            // Verify if it's an influence park entity or of a park entity
            if (!ParkEntityIdentityHelper.DoesParkEntityInfluenceOthers(entity))
            {
                return;
            }

            if (ParkEntityIdentityHelper.InfluencesOtherParkEntities(entity))
            {
                List<ParkEntity> entitiesInRange = GetListOfInfluencedEntitiesInRange(entity, entity.PositionInGrid);
                if (entitiesInRange.Count == 0)
                {
                    return;
                }

                InfluenceBrick influenceBrick = entity.construction.GetBrick<InfluenceBrick>();
                if (influenceBrick != null)
                {
                    if (ParkEntityIdentityHelper.IsParkEntityProp(entity))
                    {
                        influenceBrick.UpdateListOfDecoratedEntities(entitiesInRange);
                    }
                    else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
                    {
                        influenceBrick.UpdateListOfMechanicallyEnhancedEntities(entitiesInRange);
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityInfoBooth(entity))
            {
                var infoBoothData = ((InfoBoothData)entity.parkEntityData);


                int range = 0;
                infoBoothData.Range(entity.Level, out range);
                List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(entity.PositionInGrid, entity.GetCurrentSizing(), range);

                if (entity.ConnectedToEntrance)
                {
                    for (int i = 0; i < worldBlocksInRange.Count; i++)
                    {
                        worldBlocksInRange[i].AddInfluenceSource(entity);
                    }
                }
                else
                {
                    for (int i = worldBlocksInRange.Count - 1; i >= 0; i--)
                    {
                        worldBlocksInRange[i].RemoveInfluentialSource(entity);
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityJanitorBooth(entity))
            {
                JanitorBoothData janitorBoothData = ((JanitorBoothData)entity.parkEntityData);

                int range = 0;
                janitorBoothData.Range(entity.Level, out range);
                List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(entity.PositionInGrid, entity.GetCurrentSizing(), range);

                if (entity.ConnectedToEntrance)
                {
                    for (int i = 0; i < worldBlocksInRange.Count; i++)
                    {
                        worldBlocksInRange[i].AddInfluenceSource(entity);
                    }
                }
                else
                {
                    for (int i = worldBlocksInRange.Count - 1; i >= 0; i--)
                    {
                        worldBlocksInRange[i].RemoveInfluentialSource(entity);
                    }
                }

                // Runs after either the add or the remove branch, so janitor coverage is refreshed
                // both when the booth gains and when it loses its connection.
                this.janitorSystem.HandleChangeInJanitoredTiles();
            }
        }

        /// <summary>
        /// Gets the range from InfluenceablePEData, or 0 for other data, and a range of 0 gives an
        /// empty list. Occupants of the blocks in range are collected once each (a multi-tile ride
        /// spans several blocks), the influencer itself is skipped, and the result is filtered by
        /// kind: props keep what DecoratedBrick accepts, maintenance booths keep what
        /// BreakableBrick accepts, and any other influencer gets an empty list. gridPosition may
        /// differ from the entity's own position during a drag preview.
        /// </summary>
        public List<ParkEntity> GetListOfInfluencedEntitiesInRange(ParkEntity influentialParkEntity, Point gridPosition)
        {
            int range = 0;

            if (influentialParkEntity.parkEntityData is InfluenceablePEData)
            {
                ((InfluenceablePEData)influentialParkEntity.parkEntityData).Range(influentialParkEntity.Level, out range);
            }

            if (range == 0)
            {
                return new List<ParkEntity>();
            }

            List<ParkEntity> parkEntitiesInInfluenceRange = new List<ParkEntity>();
            List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(gridPosition, influentialParkEntity.GetCurrentSizing(), range);

            for (int i = 0; i < worldBlocksInRange.Count; i++)
            {
                ParkEntity pkEntityToAdd = worldBlocksInRange[i].ParkEntity;

                if (pkEntityToAdd != null && pkEntityToAdd != influentialParkEntity && !parkEntitiesInInfluenceRange.Contains(pkEntityToAdd))
                {
                    if ((ParkEntityIdentityHelper.IsParkEntityProp(influentialParkEntity) && DecoratedBrick.CanBeAffectedByProps(pkEntityToAdd))
                        || (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(influentialParkEntity) && BreakableBrick.CanBeAffectedByMechanicalBooths(pkEntityToAdd)))
                    {
                        parkEntitiesInInfluenceRange.Add(pkEntityToAdd);
                    }
                }
            }

            return parkEntitiesInInfluenceRange;
        }

        /// <summary>
        /// Reapplies influence for every placed entity whose id matches the upgraded card. Props
        /// and maintenance booths recompute their affected entities at their own level. Info and
        /// janitor booths use the card's level for the range, and only connected booths are
        /// handled.
        /// </summary>
        public void UpdateWithUpgradedCard(Card upgradedCard)
        {
            if (!ParkEntityIdentityHelper.DoesCardTypeInfluenceOthers(upgradedCard))
            {
                return;
            }

            List<ParkEntity> parkEntitesToUpdate = ParkManager.currentPark.GetParkEntitiesById(upgradedCard.entityData.identificationName);

            if (ParkEntityIdentityHelper.IsCardProp(upgradedCard))
            {
                for (int i = 0; i < parkEntitesToUpdate.Count; i++)
                {
                    InfluenceBrick influenceBrick = parkEntitesToUpdate[i].construction.GetBrick<InfluenceBrick>();
                    if (influenceBrick != null)
                    {
                        influenceBrick.UpdateAreaOfInfluenceVisuals();
                        List<ParkEntity> entitiesInRange = GetListOfInfluencedEntitiesInRange(parkEntitesToUpdate[i], parkEntitesToUpdate[i].PositionInGrid);
                        influenceBrick.UpdateListOfDecoratedEntities(entitiesInRange);
                        // Runs once per upgraded prop that has an InfluenceBrick.
                        AchievementManager.Instance.UpdateAverageDecorationData();
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardMaintenanceBooth(upgradedCard))
            {
                for (int i = 0; i < parkEntitesToUpdate.Count; i++)
                {
                    InfluenceBrick influenceBrick = parkEntitesToUpdate[i].construction.GetBrick<InfluenceBrick>();
                    if (influenceBrick != null)
                    {
                        influenceBrick.UpdateAreaOfInfluenceVisuals();
                        List<ParkEntity> entitiesInRange = GetListOfInfluencedEntitiesInRange(parkEntitesToUpdate[i], parkEntitesToUpdate[i].PositionInGrid);
                        influenceBrick.UpdateListOfMechanicallyEnhancedEntities(entitiesInRange);
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardInfoBooth(upgradedCard))
            {
                // The range comes from the card's data and level rather than from each entity, so
                // every booth of this card uses the same upgraded range.
                var infoBoothData = ((InfoBoothData)upgradedCard.entityData);

                int range = 0;
                infoBoothData.Range(upgradedCard.Level, out range);

                for (int i = 0; i < parkEntitesToUpdate.Count; i++)
                {
                    ParkEntity pe = parkEntitesToUpdate[i];

                    if (pe.ConnectedToEntrance)
                    {
                        InfluenceBrick influenceBrick = pe.construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            influenceBrick.UpdateAreaOfInfluenceVisuals();
                        }

                        // Sources are only added here, nothing is removed, so tiles outside the
                        // new range keep whatever sources they already had.
                        List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(pe.PositionInGrid, pe.GetCurrentSizing(), range);

                        for (int j = 0; j < worldBlocksInRange.Count; j++)
                        {
                            worldBlocksInRange[j].AddInfluenceSource(pe);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardJanitorBooth(upgradedCard))
            {
                var janitorBoothData = ((JanitorBoothData)upgradedCard.entityData);

                int range = 0;
                janitorBoothData.Range(upgradedCard.Level, out range);

                for (int i = 0; i < parkEntitesToUpdate.Count; i++)
                {
                    ParkEntity pe = parkEntitesToUpdate[i];

                    if (pe.ConnectedToEntrance)
                    {
                        InfluenceBrick influenceBrick = pe.construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            influenceBrick.UpdateAreaOfInfluenceVisuals();
                        }

                        List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(pe.PositionInGrid, pe.GetCurrentSizing(), range);
                        for (int j = 0; j < worldBlocksInRange.Count; j++)
                        {
                            worldBlocksInRange[j].AddInfluenceSource(pe);
                        }
                    }
                }

                // Called once after all janitor booths are updated, even if none were connected.
                this.janitorSystem.HandleChangeInJanitoredTiles();
            }
        }

        /// <summary>
        /// Removes the tint from every highlighted entity and empties the list; the early return
        /// skips the work when nothing is tinted.
        /// </summary>
        private void StopAndClearHighlightedRides()
        {
            if (this.highlightedRides.Count == 0)
            {
                return;
            }

            for (int i = 0; i < highlightedRides.Count; i++)
            {
                this.highlightedRides[i].construction.GetBrick<BasicBrick>().RemoveTint();
            }

            highlightedRides.Clear();
        }

        /// <summary>
        /// Undoes an influencer's effect before deletion. Props and maintenance booths stop their
        /// bonuses and clear any tint. Info and janitor booths remove themselves as a source from
        /// the blocks in range at their current position and level.
        /// </summary>
        public void DeleteInfluentialData(ParkEntity parkEntityToDelete)
        {
            // Verify if it's an influence park entity
            InfluenceBrick influenceBrick = parkEntityToDelete.construction.GetBrick<InfluenceBrick>();
            if (influenceBrick == null)
            {
                return;
            }

            if (ParkEntityIdentityHelper.IsParkEntityProp(parkEntityToDelete))
            {
                influenceBrick.StopDecoratingSurroundingEntities();
                StopAndClearHighlightedRides();
            }
            else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(parkEntityToDelete))
            {
                influenceBrick.StopMechanicallyEnhancingSurroundingEntities();
                StopAndClearHighlightedRides();
            }
            else if (ParkEntityIdentityHelper.IsParkEntityInfoBooth(parkEntityToDelete))
            {
                int range = 0;
                ((InfoBoothData)parkEntityToDelete.parkEntityData).Range(parkEntityToDelete.Level, out range);
                List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(parkEntityToDelete.PositionInGrid, parkEntityToDelete.GetCurrentSizing(), range);

                for (int i = worldBlocksInRange.Count - 1; i >= 0; i--)
                {
                    worldBlocksInRange[i].RemoveInfluentialSource(parkEntityToDelete);
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityJanitorBooth(parkEntityToDelete))
            {
                int range = 0;
                ((JanitorBoothData)parkEntityToDelete.parkEntityData).Range(parkEntityToDelete.Level, out range);
                List<WorldBlock> worldBlocksInRange = this.worldObject.GetWorldBlocks(parkEntityToDelete.PositionInGrid, parkEntityToDelete.GetCurrentSizing(), range);

                for (int i = worldBlocksInRange.Count - 1; i >= 0; i--)
                {
                    worldBlocksInRange[i].RemoveInfluentialSource(parkEntityToDelete);
                }

                this.janitorSystem.HandleChangeInJanitoredTiles();
            }
        }

        /// <summary>
        /// Refreshes the preview for an entity after its card is upgraded: props and maintenance
        /// booths re-run the highlight diff at their current cell, and any influencer shows its
        /// area again.
        /// </summary>
        public void UpdateInfluenceableParkEntityVisualsOnCardUpgraded(ParkEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            if (ParkEntityIdentityHelper.IsParkEntityProp(entity) ||
                ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
            {
                this.UpdateHighlightedRides(entity, entity.PositionInGrid); 
            }

            InfluenceBrick influenceBrick = entity.construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.ShowAreaOfInfluence();
            }
        }

        /// <summary>
        /// Acts only when the event is an InfluenceSystemEvent and the data is an
        /// InfluenceSystemEventCommandStruct, and only EntityConnectionToEntranceChangedStatus does
        /// anything; other values are ignored.
        /// </summary>
        public void HandleEvent(System.IComparable gameEvent, object data)
        {
            if (gameEvent is InfluenceSystemEvent && data is InfluenceSystemEventCommandStruct)
            {
                InfluenceSystemEventCommandStruct eventCommandData = (InfluenceSystemEventCommandStruct)data;

                switch ((InfluenceSystemEvent)gameEvent)
                {
                    case InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus:
                        this.UpdateInfluenceData(eventCommandData.parkEntity);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Passes path changes straight to the janitor system, which owns how path edits affect
        /// janitor coverage.
        /// </summary>
        public void UpdateInfluencesWithNewPathFindingBlocks(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
        {
            janitorSystem.HandleChangeInPaths(addedPaths, removedPaths);
        }

        /// <summary>
        /// Both getters below return the janitor system's own values unchanged.
        /// </summary>
        public float GetHygienePenaltyFromJanitorCoverage()
        {
            return janitorSystem.GetHygienePenaltyFromJanitorCoverage();
        }

        public float GetJanitorPercentageVisualCleanliness()
        {
            return janitorSystem.GetJanitorPercentageVisualCleanliness();
        }
    }
}
