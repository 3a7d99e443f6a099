/*
 * Root composite of the peep tree, set to Sequence mode in its constructor; DoExecute only defers
 * to the base composite.
 */
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodePeepRootSequence : BehaviorTreeCompositeNode
    {

        public NodePeepRootSequence()
        {
            Mode = (BehaviorTreeCompositeMode.Sequence);
        }


        protected override void DoExecute(BehaviorTreeContext context)
        {
            base.DoExecute(context);
        }
    }
}
