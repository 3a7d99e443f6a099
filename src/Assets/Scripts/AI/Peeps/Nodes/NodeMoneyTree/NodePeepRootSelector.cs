/*
 * Root composite of the peep tree, set to Selector mode in its constructor; DoExecute only defers
 * to the base composite.
 */
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodePeepRootSelector : BehaviorTreeCompositeNode
    {

        public NodePeepRootSelector()
        {
            Mode = (BehaviorTreeCompositeMode.Selector);
        }


        protected override void DoExecute(BehaviorTreeContext context)
        {
            base.DoExecute(context);
        }

      
    }
}
