namespace Evrivik.RCTM.Tutorial
{
    /// <summary>
    /// Views the tutorial's messages borrow.
    /// </summary>
    public static class TutorialStaticData
    {
        /// <summary>The park editor's tooltip, kept for the message that a fence is locked.</summary>
        public const ViewID RESERVED__LOCKED_FENCE_TOOLTIP = ViewID.PARK_EDITOR_TOOLTIP_VIEW_ID;
    }
}
