/*
 * Selector composite that moves the context state one need tier on before its children run. The
 * order is None, Lowest, Middle, Highest and back to None, and other states are left alone. The
 * children, such as NodeFindEntity, read that new state. Advancing first is what lets each run of
 * this node aim the search at a different need tier.
 */
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeSelectNeedToAttend : BehaviorTreeCompositeNode
    {

        public NodeSelectNeedToAttend()
        {
            Mode = (BehaviorTreeCompositeMode.Selector);
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext peepContext = context as PeepBehaviorContext;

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

            base.DoExecute(context);
        }
    }
}
