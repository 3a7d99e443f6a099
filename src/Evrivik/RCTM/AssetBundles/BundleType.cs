namespace Evrivik.RCTM.AssetBundles
{
    /// <summary>
    /// The kinds of asset bundles, each in its own folder (ResourcePaths.TypeToTargetFolderMap).
    /// </summary>
    public enum BundleType
    {
        /// <summary>
        /// Values are implicit, so inserting a member renumbers every member after it.
        /// </summary>
        Coaster,
        Decoration,
        FlatRide,
        Peep,
        Shop,
        Resto,
        CoasterBlueprint,
        CoasterBYO,
        CoasterStation,
        CoasterTrains,
        SpecificTracks,
        SpecialtyPieces,
        CoasterSupports,
        CoasterEditorUtilities,
        Fence,
        PathProps,
        GameUtilities
    }
}
