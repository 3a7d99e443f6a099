/*
 * Answers a peep's questions about the park: which block it stands on, which open entities of
 * given card types it knows of and may use, where the park entrance is, and which block to walk to
 * for an entity. It reads the world through ParkManager.currentParkManager and the owner's
 * EntitiesList, locking the world for block lookups. GetEntitiesForTypes does the filtering that
 * GetEntityForCardTypes draws from at random. The level, intensity and price methods each narrow a
 * given candidate list to at most the peep choice list size. Dispose drops the actor, so methods
 * that read the actor throw after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    using UnityEngine;
    
    public class Awareness : IDisposable
    {
        /// <summary>
        /// Owner whose position, known entity lists and profile drive every query; set once by the
        /// constructor and cleared by Dispose.
        /// </summary>
        private Actor actor;

        public Awareness(Actor owner)
        {
            actor = owner;
        }


        /// <summary>
        /// Fetches the world while holding a lock on the park manager, then looks up the block
        /// under the actor's position while holding a lock on the world.
        /// </summary>
        public WorldBlock GetCurrentBlock()
        {
            World world = null;
            ParkManager parkManager = ParkManager.currentParkManager;
            lock (parkManager)
            {
                world = ParkManager.currentParkManager.GetWorld();
            }
            // This lock covers only the single return statement below it.
            lock (world)
            return world.GetBlockAtPosition((Vector3)actor.ActorPosition);
        }

        /// <summary>
        /// Draws one entity at random from what GetEntitiesForTypes returns; returns null when
        /// nothing matches, so callers must check.
        /// </summary>
        public ParkEntity GetEntityForCardTypes(CardTypeEnum[] types)
        {
            var entities = GetEntitiesForTypes(ref types);

            if (entities.Count > 0)
            {
                int index = RandomNumberGenerator.Instance.Range(0, entities.Count);
                return entities[index];
            }

            return null;
        }

        /// <summary>
        /// Returns the entity's own entrance when it has one. Otherwise it scans every pathfinding
        /// block and returns the one with the smallest 3D distance to the block at the entity's
        /// grid position. If there are no pathfinding blocks it returns default(WorldBlock).
        /// </summary>
        public WorldBlock GetEntranceOrNearestNodeToEntity(ParkEntity entity)
        {
            World world = ParkManager.currentParkManager.GetWorld();

            if (entity.GetEntrance() != null)
            {
                return entity.GetEntrance();
            }
            var bestNode = default(WorldBlock);
            var minDistance = float.MaxValue;
            lock (world)
            {
                
                // Iterates a ToList snapshot of the pathfinding blocks rather than the
                // dictionary's values themselves.
                foreach (var node in world.GetPathFindingBlocks().Values.ToList())
                {
                    // The block at the entity's grid cell is looked up again on every iteration;
                    // only the magnitude of the difference is compared.
                    var vector = node.Get3DPosition()- world[entity.PositionInGrid.x,entity.PositionInGrid.y].Get3DPosition();
                    if (vector.magnitude < minDistance)
                    {
                        bestNode = node;
                        minDistance = vector.magnitude;
                    }
                }
            }

            return bestNode;
        }

        /// <summary>
        /// Reads the entrance block while holding the world lock.
        /// </summary>
        public WorldBlock GetEntrancePosition()
        {
            var world = ParkManager.currentParkManager.GetWorld();
            lock (world)
            {
                return world.EntranceBlock;
            }
        }

        /// <summary>
        /// Has two modes. On a block where IsInfoboothed() is true, every open entity of the
        /// requested types in the actor's list counts: Prop and Station are skipped, and Utilities
        /// only count when their data is BathroomData. On any other block, only entities that the
        /// block lists as in sight count, and they must also be in the actor's list and open. A
        /// type repeated in the array adds its entities twice.
        /// </summary>
        public List<ParkEntity> GetEntitiesForTypes(ref CardTypeEnum[] types)
        {
            WorldBlock currentBlock = GetCurrentBlock();
            List<ParkEntity> entities = new List<ParkEntity>();
            if (currentBlock.IsInfoboothed())
            {
                for (int j = 0; j < types.Length; ++j)
                {
                    CardTypeEnum type = types[j];
                    if (type == CardTypeEnum.Prop || type == CardTypeEnum.Station)
                    {
                        continue;
                    }
                    List<ParkEntity> allEntitesOfType = null;
                    actor.EntitiesList.TryGetValue(type, out allEntitesOfType);
                    if (allEntitesOfType != null && allEntitesOfType.Count > 0)
                    {
                        for (int i = 0; i < allEntitesOfType.Count; ++i)
                        {
                            if (allEntitesOfType[i].IsOpen)
                            {
                                if (type != CardTypeEnum.Utilities ||
                                        allEntitesOfType[i].parkEntityData is BathroomData)
                                {
                                    entities.Add(allEntitesOfType[i]);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                for (int j = 0; j < types.Length; ++j)
                {
                    CardTypeEnum type = types[j];
                    List<ParkEntity> entitiesOfTypeInSight = null;
                    // Both lookups leave null when the type has no key, and the later check treats
                    // that the same as an empty list.
                    currentBlock.EntitiesInSightByType.TryGetValue(type, out entitiesOfTypeInSight);

                    List<ParkEntity> allEntitesOfType = null;
                    actor.EntitiesList.TryGetValue(type, out allEntitesOfType);
                    if (entitiesOfTypeInSight != null && entitiesOfTypeInSight.Count > 0 && allEntitesOfType != null && allEntitesOfType.Count > 0)
                    {
                        for (int i = 0; i < entitiesOfTypeInSight.Count; ++i)
                        {
                            // Matching by UniqueId adds the actor's own instance rather than the
                            // one in the block's sight list; in-sight entities missing from the
                            // actor's list are dropped.
                            var entityOfType = allEntitesOfType.Find(
                                entry => entry.UniqueId == entitiesOfTypeInSight[i].UniqueId);
                            if (entityOfType != null && entityOfType.IsOpen)
                            {
                                entities.Add(entityOfType);
                            }
                        }
                    }
                }
            }


            return entities;
        }

        /// <summary>
        /// Fills min(choice list size, list.Count) slots. Each slot takes a random pick among the
        /// not-yet-chosen entities with the highest Level. Example: levels [3,5,5,1] and three
        /// slots give the two level-5 entities in random order, then the level-3 one. An empty list
        /// gives an empty array.
        /// </summary>
        public ParkEntity[] GetBestLevelEntities(List<ParkEntity> list)
        {
            ParkEntity[] entities = new ParkEntity[Math.Min(SimulationParameters.GetPeepChoiceListSize(), list.Count)];
            for (int i = 0; i < entities.Length; ++i)
            {
                entities[i] = null;
            }
            for (int i = 0; i < entities.Length; ++i)
            {
                int bestLevel = Int32.MinValue;
                List<ParkEntity> bestEntities = new List<ParkEntity>();

                for (int j = 0; j < list.Count; ++j)
                {
                    // Array.Find returns the match or null, so a non-null result means list[j]
                    // already fills an earlier slot.
                    if (Array.Find(entities, entity => entity == list[j]) != null)
                    {
                        continue;
                    }
                    if (list[j].Level > bestLevel)
                    {
                        bestEntities.Clear();
                        bestEntities.Add(list[j]);
                        bestLevel = list[j].Level;
                    }
                    else if (list[j].Level == bestLevel)
                    {
                        bestEntities.Add(list[j]);
                    }
                }

                // When the list entries are distinct, at least one is still unchosen here because
                // the slot count never exceeds list.Count, so bestEntities is not empty.
                entities[i] = bestEntities[(RandomNumberGenerator.Instance.Range(0, bestEntities.Count))];
            }

            return entities;
        }

        /// <summary>
        /// Keeps RideData entities whose Intensity(level, out) returns true, plus every
        /// BaseCoasterData entity, when SimulationParameters accepts their intensity for the peep's
        /// ride preference. It returns null, not an empty array, when none are kept. Each slot is
        /// drawn independently, so one entity can fill several slots.
        /// </summary>
        public ParkEntity[] GetIntensityCompatibleEntities(List<ParkEntity> list)
        {
            PeepCategory.RidePreference ridePreference = actor.Profile.peepCategory.ridePreference;
            List<ParkEntity> intensityCompatibleEntities = new List<ParkEntity>();
            for (int i = 0; i < list.Count; ++i)
            {
                int intensity = 0;
                if ((list[i].parkEntityData is RideData && ((RideData)list[i].parkEntityData).Intensity(list[i].Level, out intensity)) ||
                    list[i].parkEntityData is BaseCoasterData)
                {
                    // Coaster data carries its own Intensity property, which replaces any value
                    // set by the RideData branch.
                    if (list[i].parkEntityData is BaseCoasterData)
                    {
                        intensity = ((BaseCoasterData)list[i].parkEntityData).Intensity;
                    }
                    if (SimulationParameters.IsPreferredIntensity(intensity, ridePreference))
                    {
                        intensityCompatibleEntities.Add(list[i]);
                    }
                }
            }

            if (intensityCompatibleEntities.Count > 0)
            {
                ParkEntity[] entities = new ParkEntity[Math.Min(SimulationParameters.GetPeepChoiceListSize(), intensityCompatibleEntities.Count)];
                for (int i = 0; i < entities.Length; ++i)
                {
                    entities[i] = intensityCompatibleEntities[RandomNumberGenerator.Instance.Range(0, intensityCompatibleEntities.Count)];
                }
                return entities;
            }

            return null;
        }

        /// <summary>
        /// Works like GetBestLevelEntities, but it ranks by the CollectableBrick price difference,
        /// highest first. Entries without a brick skip both the ranking and the already-chosen
        /// check. They join the pool directly, and a later higher price clears them out. Example:
        /// [B(no brick), A(2), C(2)] gives B, then A clears it, then C ties, so the pool is [A,C].
        /// [A(2), B, C(2)] gives [A,B,C].
        /// </summary>
        public ParkEntity[] GetBestPriceEntities(List<ParkEntity> list)
        {
            ParkEntity[] entities = new ParkEntity[Math.Min(SimulationParameters.GetPeepChoiceListSize(), list.Count)];
            for (int i = 0; i < entities.Length; ++i)
            {
                entities[i] = null;
            }
            for (int i = 0; i < entities.Length; ++i)
            {
                float bestPrice = Single.MinValue;
                List<ParkEntity> bestEntities = new List<ParkEntity>();

                for (int j = 0; j < list.Count; ++j)
                {
                    CollectableBrick brick = (list[j].construction.GetBrick<CollectableBrick>());
                    if (brick != null)
                    {
                        float newPriceDiff = brick.GetPriceDifference();

                        if (Array.Find(entities, entity => entity == list[j]) != null)
                        {
                            continue;
                        }

                        if (newPriceDiff > bestPrice)
                        {
                            bestEntities.Clear();
                            bestEntities.Add(list[j]);
                            bestPrice = newPriceDiff;
                        }
                        else if (newPriceDiff == bestPrice)
                        {
                            bestEntities.Add(list[j]);
                        }
                    }
                    else
                    {
                        bestEntities.Add(list[j]);
                    }
                }

                entities[i] = bestEntities[(RandomNumberGenerator.Instance.Range(0, bestEntities.Count))];
            }

            return entities;
        }

        public int GetTotalParkEntitiesAmount()
        {
            // Adds up the list sizes for every type, so an entity listed under two types is
            // counted twice.
            return actor.EntitiesList.Values.Sum(entitiesOfType => entitiesOfType.Count);
        }


        /// <summary>
        /// Only clears the owner reference; the actor itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            actor = null;
        }
    }

}
