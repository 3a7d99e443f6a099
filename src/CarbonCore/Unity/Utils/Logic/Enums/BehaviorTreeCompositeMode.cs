namespace CarbonCore.Unity.Utils.Logic.Enums
{
    /// <summary>
    /// How a composite node runs its children:
    /// a Sequence stops at the first child that does not succeed,
    /// a Selector stops at the first child that does not fail.
    /// </summary>
    public enum BehaviorTreeCompositeMode
    {
        Sequence,
        Selector
    }
}
