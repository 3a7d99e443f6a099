/*
 * Behavior-tree leaf that always sends the peep on a random walk that stays in its current block
 * and reports RUNNING. PeepTrees adds it as the last child of the need selector.
 */
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeWalkRandomDestination : BehaviorTreeLeafNode
    {
        public NodeWalkRandomDestination()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext peepContext = (PeepBehaviorContext) context;
            Actor actor = peepContext.actor;

            actor.CurrentAction = new RandomWalkAction(actor, false);
            Status = BehaviorTreeStatus.RUNNING;
            // Clears any state left over, so NodeUseRide does not act on this walk on the next
            // tick.
            peepContext.State = PeepBehaviorContext.BehaviorState.None;    
        }
    }
}
