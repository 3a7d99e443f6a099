/*
 * Swaps a mesh renderer's shared material to the one listed for the active seasonal name. It
 * restores the starting or default material when seasonal effects are off, or when no material
 * ends up assigned. Entries are parallel arrays: seasonal[i] pairs with material[i], or with the
 * Resources path resourcesMaterial[i] when material[i] is empty. Materials loaded from Resources
 * are cached in a static dictionary shared by all instances for the app's lifetime. Later switches
 * are driven by SeasonalManager events, but only instances that had a seasonal name and a renderer
 * at Start subscribe.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SeasonalMaterialSwitcher : MonoBehaviour, IEventObserver
{
    //Unity serializes arrays here, so parallel arrays are used instead of a list of entries
    public string[] seasonal;
    /// <summary>
    /// material and resourcesMaterial are indexed by the seasonal index, so both must be at least
    /// as long as seasonal.
    /// </summary>
    public Material[] material;
    /// <summary>
    /// Resources path used when no starting material was captured; its extension is dropped before
    /// loading.
    /// </summary>
    public string defaultResourcesMaterial;
    public string[] resourcesMaterial;

    //calling resources.Load() kills fps wich is why we use this trick
    private static Dictionary<string, Material> sharedMat = new Dictionary<string, Material>();

    /// <summary>
    /// Captured only when Start subscribes. While it is null and defaultResourcesMaterial is empty,
    /// EnableSeasonal and DisableSeasonal change nothing.
    /// </summary>
    private Material startMaterial;
    private MeshRenderer meshRenderer;

    /// <summary>
    /// Registration and the start material both depend on a seasonal name being set at this moment;
    /// with an empty name, the object never hears later events.
    /// </summary>
    private void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();

        if (SeasonalManager.Instance.Seasonal != string.Empty && meshRenderer)
        {
            EventSystem.Register(this, typeof(SeasonalEvent));
            startMaterial = meshRenderer.sharedMaterial;
        }

        EnableSeasonal();
    }

    private void OnDestroy()
    {
        if (startMaterial != null || !string.IsNullOrEmpty(defaultResourcesMaterial))
        {
            if (meshRenderer)
            {
                EventSystem.Unregister(this, typeof(SeasonalEvent));
            }
        }
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is SeasonalEvent)
        {
            switch ((SeasonalEvent)gameEvent)
            {
                case SeasonalEvent.DisableSeasonal:
                    DisableSeasonal();
                    break;

                case SeasonalEvent.EnableSeasonal:
                    EnableSeasonal();
                    break;
            }
        }
    }

    private void EnableSeasonal()
    {
        if (startMaterial != null || !string.IsNullOrEmpty(defaultResourcesMaterial))
        {
            if (meshRenderer)
            {
                if (SeasonalManager.Instance.Seasonal != string.Empty && !SeasonalManager.Instance.IsSeasonalFXDisabled)
                {
                    // Stops at the first matching name: with seasonal ["Winter", "Halloween"] and
                    // the active name "Halloween", index 1 is used. If nothing matches, the
                    // current material stays.
                    for (int i = 0, tmax = seasonal.Length; i < tmax; i++)
                    {
                        if (seasonal[i] == SeasonalManager.Instance.Seasonal)
                        {
                            // Unity's bool check on Material treats an unassigned or destroyed
                            // slot as false, which sends the lookup to the Resources path.
                            if (material[i])
                            {
                                meshRenderer.sharedMaterial = material[i];
                            }
                            else if (!string.IsNullOrEmpty(resourcesMaterial[i]))
                            {
                                //get rid of the extension
                                string fileNameWithoutExtension = Path.ChangeExtension(resourcesMaterial[i], null);

                                //if we didn't store the material before, store it now
                                if (!sharedMat.ContainsKey(fileNameWithoutExtension))
                                {
                                    sharedMat.Add(fileNameWithoutExtension, Resources.Load<Material>(fileNameWithoutExtension));
                                }

                                meshRenderer.sharedMaterial = sharedMat[fileNameWithoutExtension];
                            }

                            break;
                        }
                    }
                }
                else
                {
                    DisableSeasonal();
                }
            }
        }

        //if no material ended up assigned, fall back to the default one
        if (meshRenderer && !meshRenderer.sharedMaterial)
        {
            DisableSeasonal();
        }
    }

    /// <summary>
    /// Prefers the material captured at Start. The default Resources material is used only when
    /// none was captured, and it goes through the same cache as the seasonal paths.
    /// </summary>
    private void DisableSeasonal()
    {
        if (startMaterial != null || !string.IsNullOrEmpty(defaultResourcesMaterial))
        {
            if (meshRenderer)
            {

                if (startMaterial)
                {
                    meshRenderer.sharedMaterial = startMaterial;
                }
                else
                {
                    //get rid of the extension
                    string fileNameWithoutExtension = Path.ChangeExtension(defaultResourcesMaterial, null);

                    //if we didn't store the material before, store it now
                    if (!sharedMat.ContainsKey(fileNameWithoutExtension))
                    {
                        sharedMat.Add(fileNameWithoutExtension, Resources.Load<Material>(fileNameWithoutExtension));
                    }

                    meshRenderer.sharedMaterial = sharedMat[fileNameWithoutExtension];
                }
            }
        }
    }
}
