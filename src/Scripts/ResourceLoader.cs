/*
 * Maps lowercase bundle names to asset bundle files and loads each bundle on first request,
 * returning the prefab whose asset name equals the bundle name. Registration fills loadedBundles
 * with an AssetBundleReference per name that holds only a path. GetPrefabFromAsset looks that
 * entry up, loads the bundle in a coroutine on first use, caches it in the reference and reports
 * the prefab, or null, through the caller's callback. On Android paths point inside the main OBB,
 * so EarlyResourceRegistration must set mainPath before other registration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Copper.Utils;
using Evrivik.RCTM.AssetBundles;
using Evrivik.RCTM.Database;
using UnityEngine;

public static class ResourceLoader
{
	#region Variables
	/// <summary>
	/// Keyed by the lowercased, trimmed name; entries are only added, and a null assetBundle means
	/// not loaded yet, failed or unloaded.
	/// </summary>
	static Dictionary<string, AssetBundleReference> loadedBundles = new Dictionary<string, AssetBundleReference>();
	static string expPath = null;
	/// <summary>
	/// Only assigned in EarlyResourceRegistration; RegisterBundleByName embeds it in every Android
	/// path.
	/// </summary>
	static string mainPath = null;
	#endregion

	#region Statics
	static readonly string ASSET_BUNDLE_FILE_EXTENSION = ".unity3d";
	#endregion

	#region Public Functions
    /// <summary>
    /// The callback runs at once for unregistered or already loaded bundles, or on a later frame
    /// while a bundle loads, so callers must accept either timing. callbackParameter comes back
    /// untouched so callers can tell requests apart.
    /// </summary>
    public static void GetPrefabFromAsset(string bundleName, object callbackParameter, Action<object, GameObject> OnPrefabLoaded)
	{
        GetAssetBundleFromFile(bundleName, callbackParameter, OnAssetLoaded, OnPrefabLoaded);
	}

    private static void OnAssetLoaded(string bundleName, AssetBundle bundle, object callbackParameter, Action<object, GameObject> OnPrefabLoaded)
    {
        GameObject prefab = null;
        if (bundle != null)
        {
            // The normalized bundle name doubles as the asset name; a missing asset gives null,
            // while an asset that is not a GameObject makes the cast throw InvalidCastException.
            prefab = (GameObject)bundle.LoadAsset(bundleName);
        }

        OnPrefabLoaded(callbackParameter, prefab);
    }

    private static void GetAssetBundleFromFile(string bundleName, object callbackParameter, Action<string, AssetBundle, object, Action<object, GameObject>> OnAssetLoaded, Action<object, GameObject> OnPrefabLoaded)
    {
        AssetBundleReference bundleReference = null;
        // Normalized like RegisterBundleByName so " Train" and "train" reach the same key.
        bundleName = bundleName.ToLower();
        bundleName = bundleName.Trim();
        if (loadedBundles.TryGetValue(bundleName, out bundleReference))
        {
            if (bundleReference.IsLoaded)
            {
                OnAssetLoaded(bundleName, bundleReference.assetBundle, callbackParameter, OnPrefabLoaded);
            }
            else
            {
                if (GooglePlayDownloader.RunningOnAndroid())
                {
                    CoroutineRunner.RunCoroutine(LoadAssetFromDisk(bundleName, bundleReference, callbackParameter, OnAssetLoaded, OnPrefabLoaded));
                }
                else
                {
                    CoroutineRunner.RunCoroutine(FakeAsynchLoading(bundleName, bundleReference, callbackParameter, OnAssetLoaded, OnPrefabLoaded));
                }
            }
        }
        else
        {
            // Unregistered names still get a synchronous callback with a null prefab.
            OnAssetLoaded(bundleName, null, callbackParameter, OnPrefabLoaded);
        }
    }

    /// <summary>
    /// The load itself is synchronous, only deferred one frame. The first caller loads; later
    /// callers poll each frame until isLoading clears, then share whatever bundle was stored.
    /// </summary>
    private static IEnumerator FakeAsynchLoading(string bundleName, AssetBundleReference reference, object callbackParameter, Action<string, AssetBundle, object, Action<object, GameObject>> OnAssetLoaded, Action<object, GameObject> OnPrefabLoaded)
    {
        if (reference.isLoading)
        {
            do
            {
                yield return null;
            } while (reference.isLoading);
            Debug.Log("AssetLoader - The load for " + bundleName + " is finished, returning");
        }
        else
        {
            // Set before the first yield so a request arriving during the skipped frame waits
            // instead of loading the same file twice.
            reference.isLoading = true;
            yield return null;

            AssetBundle bundle = AssetBundle.LoadFromFile(reference.path);
            if (bundle != null)
            {
                reference.assetBundle = bundle;
                loadedBundles[bundleName] = reference;
            }

            // Cleared even when LoadFromFile returned null, so waiting callers are released and
            // receive a null bundle.
            reference.isLoading = false;

        }
        OnAssetLoaded(bundleName, reference.assetBundle, callbackParameter, OnPrefabLoaded);
    }

    /// <summary>
    /// Same first-caller-loads pattern, but reads the jar URL with WWW and yields until the
    /// download completes.
    /// </summary>
    private static IEnumerator LoadAssetFromDisk(string bundleName, AssetBundleReference reference, object callbackParameter, Action<string, AssetBundle, object, Action<object, GameObject>> OnAssetLoaded, Action<object, GameObject> OnPrefabLoaded)
    {
        if (reference.isLoading)
        {
            do
            {
                yield return null;
            } while (reference.isLoading);
            Debug.Log("AssetLoader - The load for " + bundleName + " is finished, returning");
        }
        else
        {
            reference.isLoading = true;

            yield return null;

            WWW www = new WWW(reference.path);

            yield return www;

            var bundle = www.assetBundle;
            reference.assetBundle = bundle;
            loadedBundles[bundleName] = reference;

            reference.isLoading = false;
        }

        OnAssetLoaded(bundleName, reference.assetBundle, callbackParameter, OnPrefabLoaded);

        yield return null;
    }

    /// <summary>
    /// Same pattern using AssetBundle.LoadFromFileAsync, yielding on the request until the bundle
    /// is ready.
    /// </summary>
    private static IEnumerator LoadAssetBundleAsyncForIOS(string bundleName, AssetBundleReference reference, object callbackParameter, Action<string, AssetBundle, object, Action<object, GameObject>> OnAssetLoaded, Action<object, GameObject> OnPrefabLoaded)
    {
        if (reference.isLoading)
        {
            do
            {
                yield return null;
            } while (reference.isLoading);
        }
        else
        {
            reference.isLoading = true;

            yield return null;

            var bundleLoadRequest = AssetBundle.LoadFromFileAsync(reference.path);

            yield return bundleLoadRequest;

            AssetBundle bundle = bundleLoadRequest.assetBundle;
            if (bundle != null)
            {
                reference.assetBundle = bundle;
                loadedBundles[bundleName] = reference;
            }

            reference.isLoading = false;
        }

        OnAssetLoaded(bundleName, reference.assetBundle, callbackParameter, OnPrefabLoaded);
    }

    /// <summary>
    /// Passes true, so objects created from the bundles are destroyed too; UnloadAssetBundle never
    /// adds or removes keys, so indexing the keys stays valid.
    /// </summary>
    private static void ClearAllLoadedBundles()
    {
        for (int i = 0; i < loadedBundles.Keys.Count; i++)
        {
            UnloadAssetBundle(loadedBundles.Keys.ElementAt(i), true);
        }
    }

    /// <summary>
    /// Lowercases but does not trim, so names must come without surrounding whitespace. Unknown or
    /// not-loaded names are ignored; false keeps objects already loaded from the bundle alive.
    /// </summary>
    public static void UnloadAssetBundle(string bundleName, bool unloadAllObjects = false)
    {

        bundleName = bundleName.ToLower();

        AssetBundleReference reference = null;
        if (loadedBundles.TryGetValue(bundleName, out reference))
        {
            if (reference.IsLoaded)
            {
                reference.assetBundle.Unload(unloadAllObjects);
                // The entry stays registered, so a later GetPrefabFromAsset can load the bundle
                // again.
                reference.assetBundle = null;
            }
        }
    }

    /// <summary>
    /// Call before RegisterResources. If no main OBB path is found it starts the fetch, but
    /// mainPath is not read again in this method.
    /// </summary>
    public static void EarlyResourceRegistration()
    {
        expPath = GooglePlayDownloader.GetExpansionFilePath();
        mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
        Caching.CleanCache();
        if (mainPath == null)
		{
			GooglePlayDownloader.FetchOBB();
		}

		// Resolves to "GameUtilities" + separator + "soundmanager.unity3d".
		RegisterBundleByName("SoundManager", BundleType.GameUtilities);

    }

    /// <summary>
    /// The first registration of a name wins, so call order decides the folder for duplicates: a
    /// name in both PropDatabase and RideDatabase stays under Decorations.
    /// </summary>
    public static void RegisterResources()
	{
		RegisterBundleResourcesByType(CardDatabase.PropDatabase.Cast<BaseCardData>().ToList(), BundleType.Decoration);
		RegisterBundleResourcesByType(CardDatabase.RideDatabase.Cast<BaseCardData>().ToList(), BundleType.FlatRide);

        var allShopDatabase = new List<BaseCardData>();
        allShopDatabase.AddRange(CardDatabase.ShopDatabase.Cast<BaseCardData>().ToList());
        allShopDatabase.AddRange(CardDatabase.UtilityDatabase.Cast<BaseCardData>().ToList());
        RegisterBundleResourcesByType(allShopDatabase, BundleType.Shop);

        RegisterBundleResourcesByType(CardDatabase.RestoDatabase.Cast<BaseCardData>().ToList(), BundleType.Resto);
        RegisterBundleByName(PathPropManager.PathPropBenchId, BundleType.PathProps);
        RegisterBundleByName(PathPropManager.PathPropGarbageCanId, BundleType.PathProps);
        RegisterBundleByName(PathPropManager.PathPropLampId, BundleType.PathProps);
        RegisterBundleByName(PathPropManager.PathPropBannerLampId, BundleType.PathProps);
        RegisterBundleByName(PathPropManager.PathPropBannerId, BundleType.PathProps);
        RegisterBundlesByName(FenceResourceManager.fenceIds, BundleType.Fence);

        RegisterCoasterItems();
	}

	/// <summary>
	/// Station and train modifier cards register into the same folders as their base cards.
	/// </summary>
	public static void RegisterCoasterItems()
	{
        RegisterBundleResourcesByType(CardDatabase.BYOCoasterDatabase.Cast<BaseCardData>().ToList(), BundleType.CoasterBYO);

        var coasterStations = new List<BaseCardData>();
        coasterStations.AddRange(CardDatabase.CoasterStationDatabase.Cast<BaseCardData>().ToList());
        coasterStations.AddRange(CardDatabase.CoasterStationModifierDatabase.Cast<BaseCardData>().ToList());
        RegisterBundleResourcesByType(coasterStations, BundleType.CoasterStation);

        var coasterTrains = new List<BaseCardData>();
        coasterTrains.AddRange(CardDatabase.CoasterTrainDatabase.Cast<BaseCardData>().ToList());
        coasterTrains.AddRange(CardDatabase.CoasterTrainModifierDatabase.Cast<BaseCardData>().ToList());
        RegisterBundleResourcesByType(coasterTrains, BundleType.CoasterTrains);
        RegisterBundleByName("Train", BundleType.CoasterTrains);

        RegisterCoasterSupports();

        RegisterBundlesByName(new string[]
        {
                        CoasterEditor.WoodenTrack,
                        CoasterEditor.MetallicTrack,
                        CoasterEditor.HyperTrack,
                        CoasterEditor.WingedTrack,
                        CoasterEditor.InvertedTrack,
                        CoasterEditor.DiveTrack,
                        CoasterEditor.AcceleratorTrack,
                        CoasterEditor.DefaultTrack,
                        CoasterEditor.MetallicTrack_Valentines,
                        CoasterEditor.WoodenTrack_Christmas
        }, BundleType.SpecificTracks);
    }

	/// <summary>
	/// Null cards are skipped, but a card with a null identificationName makes RegisterBundleByName
	/// throw on ToLower.
	/// </summary>
	public static void RegisterBundleResourcesByType(List<BaseCardData> baseCardDatas, BundleType type)
	{
		for (int i = 0; i < baseCardDatas.Count; i++)
		{
			if (baseCardDatas[i] != null)
			{
				string identificationName = baseCardDatas[i].identificationName;
				RegisterBundleByName(identificationName, type);
			}
		}

	}

    private static void RegisterCoasterSupports()
    {
        // Mixed case such as "Prefab_..." is fine because each id is lowercased on registration.
        var supportIds = new string[]
        {
            "prefab_CoasterSupport_Metal01_Post",
            "prefab_CoasterSupport_Metal01_Base",
            "prefab_CoasterSupport_Metal01_Corner",
            "prefab_CoasterSupport_Wingedl01_Post",
            "prefab_CoasterSupport_Wingedl01_Base",
            "prefab_CoasterSupport_Winged01_Corner",
            "Prefab_CoasterSupport_Inverted01_Post",
            "Prefab_CoasterSupport_Inverted01_Base",
            "Prefab_CoasterSupport_Inverted01_Corner",
            "prefab_CoasterSupport_Wooden01_Post",
            "prefab_CoasterSupport_Wooden01_Base",
            "prefab_CoasterSupport_Wooden01_Corner",
            "prefab_CoasterSupport_Hyper01_Post",
            "prefab_CoasterSupport_Hyper01_Base",
            "prefab_CoasterSupport_Hyper01_Corner",
            "prefab_CoasterSupport_Dive01_Post",
            "prefab_CoasterSupport_Dive01_Base",
            "prefab_CoasterSupport_Dive01_Corner",
            "prefab_CoasterSupport_Accelerator01_Post",
            "prefab_CoasterSupport_Accelerator01_Base",
            "prefab_CoasterSupport_Accelerator01_Corner",
            "prefab_CoasterSupport_Steel01_Post",
            "prefab_CoasterSupport_Steel01_Base",
            "prefab_CoasterSupport_Steel01_Corner",
            "WoodenSupportBuilder",
            "WoodenSupport"  
        };

        for (int i = 0; i < supportIds.Length; i++)
        {
            RegisterBundleByName(supportIds[i], BundleType.CoasterSupports);
        }
    }

    private static void RegisterBundlesByName(string[] nameArray, BundleType type)
	{
		for (int i = 0; i < nameArray.Length; i++)
		{
			RegisterBundleByName(nameArray[i], type);
		}
	}

	private static void RegisterBundleByName(string name, BundleType type)
	{
		name = name.ToLower();
		name = name.Trim();
		var filePath = (ResourcePaths.TypeToTargetFolderMap[type] + Path.DirectorySeparatorChar + name + ASSET_BUNDLE_FILE_EXTENSION);
		if (GooglePlayDownloader.RunningOnAndroid())
		{
			filePath = "jar:file://" + mainPath + "!/" + filePath;
		}

        var reference = new AssetBundleReference(filePath);
        // An existing name keeps its first path and loaded bundle; the new reference is dropped.
        if (!loadedBundles.ContainsKey(name))
		{
            loadedBundles.Add(name, reference);
		}
	}
	#endregion
}
