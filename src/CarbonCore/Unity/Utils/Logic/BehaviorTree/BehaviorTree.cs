/*
 * Holds the root node and runs the tree from it, handing the context down to it. A tree with no
 * root reports FAILED instead of throwing.
 */
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace CarbonCore.Unity.Utils.Logic.BehaviorTree
{
    public class BehaviorTree
    {
        public IBehaviorTreeNode Root { get; set; }

        public BehaviorTreeStatus Execute(BehaviorTreeContext context)
        {
            if (Root == null)
            {
                return BehaviorTreeStatus.FAILED;
            }

            return Root.Execute(context);
        }
    }
}
