/*
 * Builds a square grid of fence objects around park expansion slots and shows or hides them slot
 * by slot. InitFences reads the level width from user settings and creates one horizontal and one
 * vertical fence per grid edge, plus a connector at every grid corner. It maps each slot to its
 * four bordering fences, opens the default central area, removes two entrance fences and refreshes
 * the connectors. ToggleFences works only after InitFences, and every toggle refreshes all
 * connectors so they follow the fences beside them.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrivik.RCTM;

public class FenceManager  {

    private const float Y_POSITION_FENCES = 0f;
    private const float Y_POSITION_FENCE_CONNECTORS = 0;

    private const string FENCE_ASSET_NAME = "Environment/TEMP_Decoration_Fence";
    private const string FENCE_CONNECTOR_ASSET_NAME = "Environment/TEMP_Decoration_FenceConnector";

    private const string FENCES_PARENT_NAME = "Fences";
    private const string FENCE_CONNECTOR_PARENT_NAME = "FenceConnectors";

    /// <summary>
    /// Indexed [x cell, z cell], and each entry holds four fences: bottom and top horizontal, then
    /// left and right vertical. It is static, so every FenceManager shares it and each InitFences
    /// call replaces it.
    /// </summary>
    private static ParkFence[,][] expansionSlots;

    /// <summary>
    /// The horizontal fence for x-segment s on z grid line r sits at index r + s * rowsOfFences;
    /// the vertical fence on x grid line c for z-segment s sits at c + s * rowsOfFences.
    /// </summary>
    private ParkFence[] horizontalParkFences;
    private ParkFence[] verticalParkFences;

    private List<ParkFenceConnector> parkFenceConnectors;

    /// <summary>
    /// World units: zeroReferencePosition is the bottom-left corner and expansionSize is the side
    /// of one slot. rowsOfFences is the number of grid lines per axis, one more than the number of
    /// slots.
    /// </summary>
    private int zeroReferencePosition, numOfExpansionSlots, expansionSize, rowsOfFences;

    public FenceManager()
    {
        
    }

    public void InitFences()
    {
        // Each unit of level width becomes 10 world units; width 64 gives zeroReferencePosition
        // -320, 4 slots per side, expansionSize 160 and 5 fence rows.
        int levelSideLength = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.GetLevelWidth();

        //the first position, bottom left corner
        zeroReferencePosition = -(levelSideLength / 2) * 10;

        //number of 2x2 bases of a side of the park
        numOfExpansionSlots = levelSideLength / 16;

        // A width below 16 yields zero slots and this division throws. Widths that are not a
        // multiple of 16 round the slot count down and widen each slot; width 40 gives 2 slots of
        // 200.
        expansionSize = (levelSideLength / numOfExpansionSlots) * 10;
        rowsOfFences = numOfExpansionSlots + 1;

        horizontalParkFences = new ParkFence[numOfExpansionSlots * rowsOfFences];
        verticalParkFences = new ParkFence[numOfExpansionSlots * rowsOfFences];

        expansionSlots = new ParkFence[numOfExpansionSlots, numOfExpansionSlots][];

        Object fenceAsset = Resources.Load(FENCE_ASSET_NAME);

        GameObject fenceParent = new GameObject(FENCES_PARENT_NAME);

        // Here z is the segment index and x the grid-line index for both orientations. With width
        // 64, z = 1 and x = 2 place horizontal index 7 at (-80, 0, 0).
        for (int z = 0; z < numOfExpansionSlots; z++)
        {
            for (int x = 0; x <= numOfExpansionSlots; x++)
            {
                //HORIZONTAL
                float xpos = zeroReferencePosition + expansionSize * z + expansionSize / 2;
                float zpos = zeroReferencePosition + expansionSize * x;
                Vector3 pos = new Vector3(xpos, Y_POSITION_FENCES, zpos);
                horizontalParkFences[x + z * rowsOfFences] = ((GameObject)Object.Instantiate(fenceAsset, pos, Quaternion.identity)).GetComponent<ParkFence>();
                horizontalParkFences[x + z * rowsOfFences].transform.SetParent(fenceParent.transform);

                //VERTICAL
                float altXpos = zeroReferencePosition + expansionSize * x;
                float altZpos = zeroReferencePosition + expansionSize * z + expansionSize / 2 ;
                Vector3 altPos = new Vector3(altXpos, Y_POSITION_FENCES, altZpos);
                verticalParkFences[x + z * rowsOfFences] = ((GameObject)Object.Instantiate(fenceAsset, altPos, Quaternion.identity)).GetComponent<ParkFence>();
                // Vertical fences are the same asset turned 90 degrees about the up axis, so they
                // run along z.
                verticalParkFences[x + z * rowsOfFences].transform.Rotate(Vector3.up, 90);
                verticalParkFences[x + z * rowsOfFences].transform.SetParent(fenceParent.transform);
            }
        }
        // Here z indexes the slot's x cell and x its z cell. Slot [z, x] gets horizontal lines x
        // and x + 1 of x-segment z, and vertical lines z and z + 1 of z-segment x.
        for (int z = 0; z < numOfExpansionSlots; z++)
        {
            for (int x = 0; x < numOfExpansionSlots; x++)
            {
                expansionSlots[z, x] = new ParkFence[4];
                expansionSlots[z, x][0] = horizontalParkFences[x + z * rowsOfFences];
                expansionSlots[z, x][1] = horizontalParkFences[x + z * rowsOfFences + 1];
                expansionSlots[z, x][2] = verticalParkFences[z + x * rowsOfFences];
                expansionSlots[z, x][3] = verticalParkFences[z + x * rowsOfFences + 1];
            }
        }

        Object fenceConnectorAsset = Resources.Load(FENCE_CONNECTOR_ASSET_NAME);
        parkFenceConnectors = new List<ParkFenceConnector>();

        GameObject fenceConnectorParent = new GameObject(FENCE_CONNECTOR_PARENT_NAME);
        
        // One connector goes at each grid intersection, rowsOfFences squared in all (25 for width
        // 64). Each collects the fences that meet there: two at corners, three on edges, four
        // inside.
        for (int z = 0; z < rowsOfFences; z++)
        {
            for (int x = 0; x < rowsOfFences; x++)
            {
                float xpos = zeroReferencePosition + (expansionSize * x);
                float zpos = zeroReferencePosition + (expansionSize * z);


                Vector3 pos = new Vector3(xpos, Y_POSITION_FENCE_CONNECTORS, zpos);
                ParkFenceConnector parkFenceConnector = ((GameObject)Object.Instantiate(fenceConnectorAsset, pos, Quaternion.identity)).GetComponent<ParkFenceConnector>();

                // The horizontal left index is the fence on line z running from this point toward
                // +x, and the right index the one toward -x. The vertical pair run along line x
                // toward +z and -z. Indices that fall outside the arrays at the park border are
                // dropped by the range checks below.
                int horizontalLeftFenceIndex = x * rowsOfFences + z;
                int horizontalRightFenceIndex = (x * rowsOfFences + z) - rowsOfFences;

                int verticalLeftFenceIndex = (z * rowsOfFences + x);
                int verticalRightFenceIndex = ((z * rowsOfFences + x) - rowsOfFences);

                if (horizontalLeftFenceIndex >= 0 && horizontalLeftFenceIndex < horizontalParkFences.Length)
                {
                    parkFenceConnector.AddParkFence(horizontalParkFences[horizontalLeftFenceIndex]);
                }
                if (horizontalRightFenceIndex >= 0 && horizontalRightFenceIndex < horizontalParkFences.Length)
                {
                    parkFenceConnector.AddParkFence(horizontalParkFences[horizontalRightFenceIndex]);
                }

                if (verticalLeftFenceIndex >= 0 && verticalLeftFenceIndex < verticalParkFences.Length)
                {
                    parkFenceConnector.AddParkFence(verticalParkFences[verticalLeftFenceIndex]);
                }
                if (verticalRightFenceIndex >= 0 && verticalRightFenceIndex < verticalParkFences.Length)
                {
                    parkFenceConnector.AddParkFence(verticalParkFences[verticalRightFenceIndex]);
                }

                // worldPositionStays false makes pos the local position; the parent was just
                // created at the origin, so the world position is unchanged.
                parkFenceConnector.transform.SetParent(fenceConnectorParent.transform, false);
                parkFenceConnectors.Add(parkFenceConnector);
            }
        }

        // Each toggle in CreateDefautArea already refreshes the connectors, but the entrance
        // fences are switched off afterwards, so a final refresh is needed for the connectors next
        // to them.
        CreateDefautArea();

        RemoveParkEntranceFences();

        UpdateFenceConnectorsVisibility();

    }

    public void ToggleFences(Point gridPosition)
    {
        ToggleFences(gridPosition.x, gridPosition.y);
    }

    /// <summary>
    /// Calls TogglePresence once on each of the slot's four fences. A fence shared with a
    /// neighbouring slot is reached once per slot toggled. Indices outside 0 to numOfExpansionSlots
    /// - 1 throw.
    /// </summary>
    public void ToggleFences(int x, int z)
    {
        for (int i = 0; i < expansionSlots[x, z].Length; i++)
        {
            expansionSlots[x, z][i].TogglePresence();
        }
        UpdateFenceConnectorsVisibility();
    }

    /// <summary>
    /// Row-major slot index; with 4 slots per side, index 6 gives x 2 and z 1.
    /// </summary>
    public void ToggleFences(int index)
    {
        int x = index % numOfExpansionSlots;
        int z = index / numOfExpansionSlots;
        ToggleFences(x, z);
    }

    /// <summary>
    /// Width 64 gives middlePosition 2, so slots at x 1 and 2 in the bottom two z rows form the
    /// starting 2x2 area. This equals numOfExpansionSlots / 2.
    /// </summary>
    public void CreateDefautArea()
    {
        int middlePosition = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.GetLevelWidth() / 16 / 2 ;

        ToggleFences(middlePosition, 0);
        ToggleFences(middlePosition - 1, 0);

        ToggleFences(middlePosition, 1);
        ToggleFences(middlePosition - 1, 1);
    }

    /// <summary>
    /// Toggles each slot once, refreshing all connectors after every slot.
    /// </summary>
    public void CreateEntireArea()
    {
        for (int z = 0; z < numOfExpansionSlots; z++)
        {
            for (int x = 0; x < numOfExpansionSlots; x++)
            {
                ToggleFences(z, x);
            }
        }
    }

    private void RemoveParkEntranceFences()
    {
        int middlePosition = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.GetLevelWidth() / 16 / 2;

        horizontalParkFences[middlePosition * rowsOfFences].SetPresence(false);
        horizontalParkFences[(middlePosition - 1) * rowsOfFences].SetPresence(false);
    }

    private void UpdateFenceConnectorsVisibility()
    {
        for (int i = 0; i < parkFenceConnectors.Count; i++)
        {
            parkFenceConnectors[i].UpdatePresence();
        }
    }

    /// <summary>
    /// Disposes connectors before fences and nulls every array entry and array. After this, the
    /// tint methods do nothing because of their null checks.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0; i < parkFenceConnectors.Count; i++)
        {
            if (parkFenceConnectors[i] != null)
            {
                parkFenceConnectors[i].Dispose();
            }
            parkFenceConnectors[i] = null;
        }
        parkFenceConnectors = null;

        for (int i = 0; i < horizontalParkFences.Length; i++)
        {
            if (horizontalParkFences[i] != null)
            {
                horizontalParkFences[i].Dispose();
            }
            horizontalParkFences[i] = null;
        }
        horizontalParkFences = null;
        
        for (int i = 0; i < verticalParkFences.Length; i++)
        {
            if (verticalParkFences[i] != null)
            {
                verticalParkFences[i].Dispose();
            }
            verticalParkFences[i] = null;
        }
        verticalParkFences = null;
    }

    public void TintFences(Color colorToTint)
    {
        SetFencesAndConnectorsTintColorAndLevel(colorToTint, 0.0f);
    }

    public void RemoveFencesTint()
    {
        SetFencesAndConnectorsTintColorAndLevel(Color.white, 1.0f);
    }

    /// <summary>
    /// Sets the _Toggle float and _Color on every renderer under each active fence and connector.
    /// Tinting uses level 0 with the given color; removing the tint uses level 1 with white.
    /// </summary>
    private void SetFencesAndConnectorsTintColorAndLevel(Color colorToTint, float level)
    {
        if (horizontalParkFences != null)
        {
            for (int i = 0; i < horizontalParkFences.Length; i++)
            {
                // Hidden fences are skipped, so a fence shown later keeps whatever values its
                // materials last had.
                if (horizontalParkFences[i].gameObject.activeSelf == false)
                {
                    continue;
                }

                Renderer[] renderers = horizontalParkFences[i].GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        // Renderer.material gives each renderer its own material instance, so only
                        // these objects change, not other users of the shared material.
                        renderers[j].material.SetFloat("_Toggle", level);
                        renderers[j].material.SetColor("_Color", colorToTint);
                    }
                }
            }
        }

        if (verticalParkFences != null)
        {
            for (int i = 0; i < verticalParkFences.Length; i++)
            {
                if (verticalParkFences[i].gameObject.activeSelf == false)
                {
                    continue;
                }

                Renderer[] renderers = verticalParkFences[i].GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        renderers[j].material.SetFloat("_Toggle", level);
                        renderers[j].material.SetColor("_Color", colorToTint);
                    }
                }
            }
        }

        if (parkFenceConnectors != null)
        {
            for (int i = 0, length = parkFenceConnectors.Count; i < length; i++)
            {
                if (parkFenceConnectors[i].gameObject.activeSelf == false)
                {
                    continue;
                }

                Renderer[] renderers = parkFenceConnectors[i].GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        renderers[j].material.SetFloat("_Toggle", level);
                        renderers[j].material.SetColor("_Color", colorToTint);
                    }
                }
            }
        }
    }
}
