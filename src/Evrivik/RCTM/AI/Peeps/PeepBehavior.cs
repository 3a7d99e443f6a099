/*
 * Per-peep driver that owns one behavior tree built from PeepTrees and the context passed to every
 * node. Execute runs a single pass of the tree against that context.
 */
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class PeepBehavior
    {
        private readonly BehaviorTree PeepBehaviorTree;
        private readonly PeepBehaviorContext behaviorTreeContext;

        public PeepBehavior(Awareness awareness, Actor peep)
        {
            // Every peep gets its own node instances, so no state is shared between peeps through
            // the tree.
            PeepBehaviorTree = new BehaviorTree
            {
                Root = PeepTrees.PeepBehaviorRoot()
            };
            behaviorTreeContext = new PeepBehaviorContext(awareness, peep);
        }

        public void Execute()
        {
            // A peep with no Awareness is skipped entirely, since the nodes read blocks and
            // entities from it.
            if (behaviorTreeContext.awarenessComponent == null) return;

            PeepBehaviorTree.Execute(behaviorTreeContext);
        }
    }
}
