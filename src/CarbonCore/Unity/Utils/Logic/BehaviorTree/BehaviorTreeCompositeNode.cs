using System.Collections.Generic;
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace CarbonCore.Unity.Utils.Logic.BehaviorTree
{
    /// <summary>
    /// A node that runs its children in order, as a sequence or as a selector (see BehaviorTreeCompositeMode).
    /// </summary>
    public abstract class BehaviorTreeCompositeNode : BehaviorTreeNode
    {
        private readonly List<IBehaviorTreeNode> children = new List<IBehaviorTreeNode>();

        public BehaviorTreeCompositeMode Mode { get; protected set; }

        public void AddChild(IBehaviorTreeNode child)
        {
            children.Add(child);
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            // A sequence goes on while its children succeed, a selector while they fail.
            BehaviorTreeStatus goOn = Mode == BehaviorTreeCompositeMode.Sequence
                ? BehaviorTreeStatus.Success
                : BehaviorTreeStatus.FAILED;

            for (int i = 0; i < children.Count; i++)
            {
                BehaviorTreeStatus childStatus = children[i].Execute(context);
                if (childStatus != goOn)
                {
                    Status = childStatus;
                    return;
                }
            }

            Status = goOn;
        }
    }
}
