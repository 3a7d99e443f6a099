/*
 * Defines the folder strings used to find prefabs in the project and asset bundle files on disk,
 * plus a map from each BundleType to its bundle folder. Prefab paths hang off PrefabFolders and
 * join subfolders with '/', while bundle paths are relative folders joined with the platform's
 * directory separator. ResourceLoader.RegisterBundleByName reads TypeToTargetFolderMap to build
 * each bundle's file path, so the map's values decide where every registered bundle is looked for.
 */
using System.Collections.Generic;
using System.IO;

namespace Evrivik.RCTM.AssetBundles
{
    public static class ResourcePaths
    {
        /// <summary>
        /// Ends with a slash, so derived prefab paths append a bare folder name; CoastersPrefabPath
        /// becomes "Assets/Art/Prefabs/Coasters".
        /// </summary>
        public static readonly string PrefabFolders = "Assets/Art/Prefabs/";

        /// <summary>
        /// Static field initializers run in declaration order, so each base path must stay above
        /// the fields built from it; moved below them, it would still be null when read and the
        /// derived strings would silently lose their prefix.
        /// </summary>
        public static readonly string CoastersPrefabPath = PrefabFolders + "Coasters";
        /// <summary>
        /// Path.AltDirectorySeparatorChar is '/' on both Windows and Unix, giving
        /// "Assets/Art/Prefabs/Coasters/BlueprintCoasters" everywhere.
        /// </summary>
        public static readonly string BlueprintCoasterPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "BlueprintCoasters";
        public static readonly string BYOCoasterPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "BYOCoasters";
        public static readonly string CoasterEditorUtilitiesPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "Utilities";
        public static readonly string CoasterStationPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "CoasterStations";
        public static readonly string CoasterTrainsPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "CoasterTrains";
        public static readonly string SpecificTracksPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "SpecificTracks";
        public static readonly string SpecialtyPiecesPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "SpecialtyPieces";
        public static readonly string SupportPrefabPath = CoastersPrefabPath + Path.AltDirectorySeparatorChar + "Supports";

        public static readonly string DecorationsPrefabsPath = PrefabFolders + "Decorations";
        public static readonly string FlatRidePrefabsPath = PrefabFolders + "FlatRides";
        public static readonly string PeepPrefabsPaths = PrefabFolders + "Peeps";
        public static readonly string ShopsPrefabsPath = PrefabFolders + "Shops";
        public static readonly string RestosPrefabsPath = PrefabFolders + "Restos";
        public static readonly string FencePrefabPaths = PrefabFolders + "Fences/FenceResources";
        public static readonly string PathPropsPrefabs = PrefabFolders + "PathProps";
        /// <summary>
        /// Unlike the other prefab paths it does not start with PrefabFolders, and it ends with its
        /// own slash.
        /// </summary>
        public static readonly string UtilitiesPrefabPaths = "GameUtilities/";

        public static readonly string AndroidAssetBundles = "AndroidAssetBundles";
        public static readonly string iOSPathAddition = "iOSAssetBundles";

        public static readonly string CurrentAssetBundleDataPath = "AssetBundles";

        public static readonly string CoasterAssetBundlePath = "Coasters";
        /// <summary>
        /// Bundle subfolders use Path.DirectorySeparatorChar, so this is
        /// "Coasters\BlueprintCoasters" on Windows and "Coasters/BlueprintCoasters" on Android or
        /// iOS.
        /// </summary>
        public static readonly string BlueprintCoasterAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "BlueprintCoasters";
        public static readonly string BYOCoasterAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "BYOCoasters";
        public static readonly string CoasterEditorUtilitiesAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "Utilities";
        public static readonly string CoasterStationAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "CoasterStations";
        public static readonly string CoasterTrainsAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "CoasterTrains";
        public static readonly string SpecificTracksAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "SpecificTracks";
        public static readonly string SpecialtyPiecesAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "SpecialtyPieces";
        public static readonly string SupportAssetBundlePath = CoasterAssetBundlePath + Path.DirectorySeparatorChar + "Supports";

        /// <summary>
        /// Bundle folders do not always mirror prefab folders: fences use "Fences" here but
        /// "Fences/FenceResources" among the prefabs.
        /// </summary>
        public static readonly string DecorationsAssetBundleFolder = "Decorations";
        public static readonly string FlatRideAssetBundleFolder = "FlatRides";
        public static readonly string PeepAssetBundleFolder = "Peeps";
        public static readonly string ShopsAssetBundleFolder = "Shops";
        public static readonly string RestosAssetBundleFolder = "Restos";
        public static readonly string FenceAssetBundleFolder = "Fences";
        public static readonly string PathPropsAssetBundleFolder = "PathProps";
        public static readonly string GameUtilitiesAssetBundleFolder = "GameUtilities";

        /// <summary>
        /// Holds 17 entries and is declared last so every folder field it reads is already set.
        /// ResourceLoader reads it with the indexer, so a BundleType missing from the map throws
        /// KeyNotFoundException at registration.
        /// </summary>
        public static IDictionary<BundleType, string> TypeToTargetFolderMap = new Dictionary<BundleType, string>()
        {
            {BundleType.Coaster, CoasterAssetBundlePath },
            {BundleType.Decoration, DecorationsAssetBundleFolder },
            {BundleType.FlatRide, FlatRideAssetBundleFolder },
            {BundleType.Peep, PeepAssetBundleFolder },
            {BundleType.Shop, ShopsAssetBundleFolder },
            {BundleType.Resto, RestosAssetBundleFolder },
            {BundleType.CoasterBlueprint, BlueprintCoasterAssetBundlePath },
            {BundleType.CoasterBYO, BYOCoasterAssetBundlePath },
            {BundleType.CoasterStation, CoasterStationAssetBundlePath },
            {BundleType.CoasterTrains, CoasterTrainsAssetBundlePath },
            {BundleType.SpecificTracks, SpecificTracksAssetBundlePath },
            {BundleType.SpecialtyPieces, SpecialtyPiecesAssetBundlePath },
            {BundleType.CoasterSupports, SupportAssetBundlePath },
            {BundleType.CoasterEditorUtilities, CoasterEditorUtilitiesAssetBundlePath },
            {BundleType.Fence, FenceAssetBundleFolder },
            {BundleType.PathProps, PathPropsAssetBundleFolder },
            {BundleType.GameUtilities, GameUtilitiesAssetBundleFolder }
        };
    }
}
