/*
 * Behavior tree leaf that chooses an entity serving the need tier named by the context state.
 * Tiers are lowest, middle and highest, and the actor's PeepNeeds gives the entity types for each.
 * On a match it sets actor.DestinationEntity and reports Success. On failure it reports FAILED and
 * moves the state one tier on (None to Lowest, through Highest and back to None), so the next run
 * tries another tier.
 */
using System.Collections.Generic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeFindEntity : BehaviorTreeLeafNode
    {

        public NodeFindEntity()
        {

        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext peepContext = context as PeepBehaviorContext;
            Actor actor = peepContext.actor;

            ParkEntity entity = null;
            Evrivik.RCTM.GeneratedEnums.CardTypeEnum[] actions = null;

            // Any other state sets FAILED here and leaves actions null, so the failure branch
            // below still advances the state, for example None to Lowest.
            switch (peepContext.State)
            {
                case PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed:
                    actions = actor.PeepNeeds.GetMinNeedEntityTypes();
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed:
                    actions = actor.PeepNeeds.GetMiddleNeedEntityTypes();
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed:
                    actions = actor.PeepNeeds.GetMaxNeedEntityTypes();
                    break;
                default:
                    Status = BehaviorTreeStatus.FAILED;
                    break;
            }

            if (actions != null && actions.Length > 0)
            {
                // Candidate filtering (information booth or line of sight, open entities only)
                // happens inside Awareness.GetEntitiesForTypes.
                List<ParkEntity> entities = peepContext.awarenessComponent.GetEntitiesForTypes(ref actions);
                if (entities != null && entities.Count > 0)
                {
                    // All candidates are equally likely; no level, price or intensity ranking is
                    // applied at this step.
                    int index = RandomNumberGenerator.Instance.Range(0, entities.Count);
                    entity = entities[index];
                }
            }


            if (entity != null)
            {
                actor.DestinationEntity = entity;
                Status = BehaviorTreeStatus.Success;
            }
            else
            {
                Status = BehaviorTreeStatus.FAILED;
                // States outside this cycle, such as Exit, are left unchanged.
                switch (peepContext.State)
                {
                    case PeepBehaviorContext.BehaviorState.None:
                        peepContext.State = PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed;
                        break;
                    case PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed:
                        peepContext.State = PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed;
                        break;
                    case PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed:
                        peepContext.State = PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed;
                        break;
                    case PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed:
                        peepContext.State = PeepBehaviorContext.BehaviorState.None;
                        break;
                }
            }
        }
    }
}
