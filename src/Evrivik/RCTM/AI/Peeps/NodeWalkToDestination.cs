/*
 * Behavior-tree leaf that walks the peep toward its chosen destination entity and, once the walk
 * is set up, prepares the hand-off to NodeUseRide.
 */
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeWalkToDestination : BehaviorTreeLeafNode
    {
        public NodeWalkToDestination()
        {

        }
        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext peepContext = (PeepBehaviorContext)context;
            Actor actor = peepContext.actor;

            // A destination entity must already have been chosen; without one the node fails and
            // leaves State as it was.
            if (actor.DestinationEntity != null)
            {
                // Returns the entrance block of the entity or the nearest reachable node; null
                // means no route exists.
                WorldBlock destination = peepContext.awarenessComponent.GetEntranceOrNearestNodeToEntity(actor.DestinationEntity);
                
                if (destination == null) //no path found
                {
                    Status = BehaviorTreeStatus.FAILED;
                    return;
                }

                // When the peep already stands on the destination block, no walk action is created
                // and the current action stays in place.
                if (destination != peepContext.awarenessComponent.GetCurrentBlock())
                {
                    actor.CurrentAction = new WalkToDestinationAction(actor, destination, false);
                }

                // Set even when no walk was started, so NodeUseRide, the first child of the root
                // selector, handles using the entity on a later tick.
                peepContext.State = PeepBehaviorContext.BehaviorState.Ready_To_Use_Entity;

                Status = BehaviorTreeStatus.RUNNING;
            }
            else
            {
                Status = BehaviorTreeStatus.FAILED;
            }
        }
    }
}
