using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace CarbonCore.Unity.Utils.Logic.BehaviorTree
{
    public abstract class BehaviorTreeNode : IBehaviorTreeNode
    {
        protected BehaviorTreeNode()
        {
            Status = BehaviorTreeStatus.FAILED;
        }

        /// <summary>
        /// The answer of the last execution; a node keeps it until it sets it again.
        /// </summary>
        public BehaviorTreeStatus Status { get; protected set; }

        public BehaviorTreeStatus Execute(BehaviorTreeContext context)
        {
            DoExecute(context);
            return Status;
        }

        protected abstract void DoExecute(BehaviorTreeContext context);
    }
}
