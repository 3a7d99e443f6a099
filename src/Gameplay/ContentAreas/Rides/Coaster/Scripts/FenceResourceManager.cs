using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;

/// <summary>
/// Holds the Fence Resources and loads them on creation. Afterwards, it will provide access to all the
/// fences in the game. Other classes can still provide a direct reference to a fence in the Editor, but
/// it is recommended to get the reference from here.
/// </summary>
public class FenceResourceManager: IEventObserver
{
    private List<FenceResource> fenceResources = null;
	private List<Material> fencesSharedMaterials = null;

    #region Values
    /// <summary>
    /// A position in this array is also the callback parameter passed to OnFenceLoaded and the slot
    /// in fenceLoaded. Reordering it shifts both.
    /// </summary>
    public static string[] fenceIds = new string[]
    {
        "FenceResourceBamboo",
        "FenceResourceCandyCane", 
        "FenceResourceCedar",
        "FenceResourceEaster", 
        "FenceResourceEnergyGate", 
        "FenceResourceGoldenFence", 
        "FenceResourceIron", 
        "FenceResourceRainbowFence", 
        "FenceResourceRockyDyke",
        "FenceResourceValentines",
        "FenceResourceWooden"
    };

  	#endregion Values

    static readonly Type[] eventsToListen = new Type[]{
		typeof(GameStateEvent)
	};

    #region Initialization
    private List<bool> fenceLoaded = new List<bool>();
    private int fenceCount;
    /// <summary>
    /// Only a true result is cached. While false, every call rescans fenceLoaded.
    /// </summary>
    private bool allFencesLoaded; //Used only as a cache, to avoid unnecessary checks

    /// <summary>
    /// This method will be called after the fence being loaded.
    /// Adds the loaded fence in the list of fences and activate flag.
    /// </summary>
    private void OnFenceLoaded(object callbackParameter, GameObject prefab)
    {
        // A null prefab leaves its slot false, so AreAllFencesLoaded never becomes true.
        if (prefab != null)
        {
            FenceResource fence = prefab.GetComponent<FenceResource>();
            // A prefab without a FenceResource still counts as loaded but is never stored.
            if (fence != null)
            {
                fenceResources.Add(fence);
                // Only the straight piece's shared material is kept. Tinting edits that material,
                // so it affects every renderer that shares it.
                fencesSharedMaterials.Add(fence.GetStraightFenceResource().GetComponent<Renderer>().sharedMaterial);
            }

            // callbackParameter must be a boxed int index into fenceIds.
            int index = (int)callbackParameter;
            fenceLoaded[index] = true;
        }
    }

    /// <summary>
    /// Returns whether or not all fences has been loaded On Demand.
    /// </summary>
    public bool AreAllFencesLoaded()
    {
        if (!allFencesLoaded)
        {
            allFencesLoaded = true;
            for (int i = 0; i < fenceCount && allFencesLoaded; i++)
                allFencesLoaded = allFencesLoaded && fenceLoaded[i];
        }

        return allFencesLoaded;
    }

    public FenceResource GetFenceResource(int fenceID)
    {
        // Linear search where the first match wins. Returns null for an unknown ID.
        for (int i = 0, count = fenceResources.Count; i < count; i++)
        {
            if (fenceResources[i].FenceID == fenceID)
            {
                return fenceResources[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Only GameStateEvent values are acted on. Other events and other states are ignored.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                case GameStateEvent.HeatmapsState:
                    TintGrey();
                    break;
                case GameStateEvent.CoasterBuildingState:
                    TintBlue();
                    break;
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                    RemoveTint();
                    break;
            }
        }
    }

    /// <summary>
    /// 150/255 ≈ 0.588 on each channel.
    /// </summary>
    static readonly Color HEATMAPS_GREY_TINT = new Color(150.0f / 255, 150.0f / 255, 150.0f / 255);
    static readonly Color COASTER_EDITOR_BLUE_TINT = new Color(97.0f / 255, 168.0f / 255, 1.0f);

    private void TintAllFences(Color tintColor, float tintLevel)
    {
		for(int i = 0; i != fencesSharedMaterials.Count; i++)
		{
			Material sharedMaterial = fencesSharedMaterials[i];
			sharedMaterial.SetColor("_Color", tintColor);
			// Tints pass 0 and RemoveTint passes 1, together with white.
			sharedMaterial.SetFloat("_Toggle", tintLevel);
		}
    }

    private void TintBlue()
    {
        TintAllFences(COASTER_EDITOR_BLUE_TINT, 0.0f);
    }

    private void TintGrey()
    {
        TintAllFences(HEATMAPS_GREY_TINT, 0.0f);
    }

    private void RemoveTint()
    {
        TintAllFences(Color.white, 1.0f);
    }

    private void Initialize()
    {
        fenceLoaded = new List<bool>();
        fenceCount = fenceIds.Length;
        for (int i = 0; i < fenceCount; i++)
            fenceLoaded.Add(false);
        allFencesLoaded = false;
        fenceResources = new List<FenceResource>();
		fencesSharedMaterials = new List<Material>();

        for (int i = 0; i < fenceCount; i++)
        {
            // The local Resources copy is tried first, and the on-demand loader is used only if
            // that fails.
            FenceResource fence = Resources.Load<FenceResource>(FENCES_RESOURCES_FOLDER_PATH + System.IO.Path.DirectorySeparatorChar + fenceIds[i]);
            if (fence == null)
            {
                ResourceLoader.GetPrefabFromAsset(fenceIds[i], i, OnFenceLoaded); // Load On Demand
            }
            else
            {
                // Synchronous path: the callback runs immediately with the same index the async
                // loader would receive.
                OnFenceLoaded(i, fence.gameObject);
            }
        }

		// Registration happens after loading has started, so a state event tints whatever
		// materials have been collected so far.
		EventSystem.Register(this, eventsToListen);
    }

    public static void Dispose()
    {
		EventSystem.Unregister(Instance, eventsToListen);
        // After Dispose, the next Instance access builds a new manager and reloads every fence.
        instance.fenceResources = null;
		instance.fencesSharedMaterials = null;
        instance = null;
    }

    // The path to the folder where all the fence resources available in the game can be found.
    // These are loaded by the FenceResourceManager and then split out into a more organised way.
    private static string FENCES_RESOURCES_FOLDER_PATH = "Fences/FenceResources";

    #endregion

    #region Singleton 
    private static FenceResourceManager instance = null;

    /// <summary>
    /// Returns the singleton FenceResourceManager.
    /// If it's not yet loaded, it will be automatically done here.
    /// </summary>
    public static FenceResourceManager Instance
    {
        get
        {
            if (instance == null) // Auto-initialize if didn't initialize before
            {
                // The constructor runs Initialize, so first access starts loading all fences and
                // registers with EventSystem.
                instance = new FenceResourceManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Loads the singleton if it's not currently loaded.
    /// FenceResourceManager.Instance will also load it, but this method allows loading it a bit earlier.
    /// </summary>
    public static void InitializeInstance()
    {
        if (instance == null) // Auto-initialize if didn't initialize before
        {
            instance = new FenceResourceManager();
        }
    }

    public FenceResourceManager()
    {
        Initialize();
    }
  	#endregion Singleton
	
	/// <summary>
	/// The values 0–3 match the non-negative entries stored in Fence.FENCE_PATTERN_CHART.
	/// </summary>
	public enum FenceShape
	{
		None = -1,
		Straight = 0,
		Corner = 1,
		TShape = 2,
		Cross = 3
	
	}
}
