/*
 * Represents one purchasable area of the park as a sign object that covers a set of world blocks.
 * InitializeParkExpansion stores the data's id, level requirement and cost, along with the blocks,
 * two corner blocks and the buy callback. It shows the object only while the area is locked. An
 * area can be bought when the player level suffices and either corner borders an unlocked block.
 * Buying hides the sign, disposes the icon marker, deactivates the object and unlocks each block.
 * CallBuyEventHandler passes the id to the manager's callback.
 */
using UnityEngine;
using Evrivik.RCTM.Player;

[RequireComponent(typeof(SphereCollider))]
public class ParkExpansion : MonoBehaviour
{
    private const string PARK_EXPANSION_ICON_MARKER = "Billboards/ParkExpansionIconMarkerUI";

    public int ParkExpansionID { get { return parkExpansionID; } }
    public int PlayerLevelRequirement { get { return playerLevelRequirement; } }
    public int CostToPurchase { get { return costToPurchase; } }

    [SerializeField]
    private MeshRenderer visualPurchaseSign;

    /// <summary>
    /// Locked and unlocked as a group by BuyParkExpansion and SetParkExpansionWorldBlocksLocked.
    /// </summary>
    private WorldBlock[] expansionBlocks;
    private int parkExpansionID;
    private bool isLocked;

    private int playerLevelRequirement;
    private int costToPurchase;

    private WorldBlock bottomLeftCornerWorldBlock;
    private WorldBlock topRightCornerWorldBlock;
    private ParkExpansionIconMarker iconMarker;
    private ParkExpansionManager.BuyExpansionEventHandler buyEventHandler;

    public void InitializeParkExpansion(ParkExpansionData parkExpansionData, WorldBlock[] expansionBlocks, WorldBlock bottomLeftCornerWorldBlock, WorldBlock topRightCornerWorldBlock, bool startLocked, ParkExpansionManager.BuyExpansionEventHandler buyEventHandler)
    {
		this.isLocked = startLocked;
        this.expansionBlocks = expansionBlocks;
        this.parkExpansionID = parkExpansionData.parkExpansionID;
        this.playerLevelRequirement = parkExpansionData.pLevelRequired;
        this.costToPurchase = parkExpansionData.cost;
        this.bottomLeftCornerWorldBlock = bottomLeftCornerWorldBlock;
        this.topRightCornerWorldBlock = topRightCornerWorldBlock;

        // Only locked expansions stay visible; unlocked ones are deactivated at once.
        if (startLocked)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
        this.buyEventHandler = buyEventHandler;
    }

    public void BuyParkExpansion()
    {
        SetParkExpansionUnlocked();
        for (int i = 0; i < expansionBlocks.Length; i++)
        {
            expansionBlocks[i].Unlock();
        }
    }

    public void SetParkExpansionUnlocked()
	{
        // Hides the sign and disposes the marker, but the iconMarker field keeps its reference.
        visualPurchaseSign.enabled = false;
        isLocked = false;

        if (iconMarker != null)
        {
            iconMarker.Dispose();
        }

        gameObject.SetActive(false);
    }

    public void SetParkExpansionWorldBlocksLocked()
    {
        // Locks only the blocks; isLocked and visibility are left as they are.
        for (int i = 0; i < expansionBlocks.Length; i++)
        {
            expansionBlocks[i].Lock();
        }
    }

    public bool IsPurchasable()
    {
        return IsRequiredLevelToBuy() && HasAdjacentUnlockedArea();
    }

    public bool HasAdjacentUnlockedArea()
    {
        // Only the two corner blocks are checked, so an unlocked neighbor that touches only
        // another block of the area does not count.
        return bottomLeftCornerWorldBlock.HasAnUnlockedNeighbor() || topRightCornerWorldBlock.HasAnUnlockedNeighbor();
    }

    public bool IsRequiredLevelToBuy()
    {
        return Account.Instance.PlayerLevel >= playerLevelRequirement;
    }

    public bool IsLocked()
    {
        return isLocked;
    }

    public Vector3 GetMiddlePosition()
    {
        if (gameObject != null)
        {
            Vector3 gameObjectPosition = gameObject.transform.position;
            // Height is flattened to 0. Vector3.zero is returned when Unity reports the object as
            // gone.
            return new Vector3(gameObjectPosition.x, 0, gameObjectPosition.z);
        }

        return Vector3.zero;
    }

    public void SetIconMarkerReference(ParkExpansionIconMarker iconMarker)
    {
        // The first marker reference wins, and later calls are ignored.
        if (this.iconMarker != null)
        {
            return;
        }

        this.iconMarker = iconMarker;
    }

    public void CallBuyEventHandler()
    {
        // Reports this area's id to the handler given at initialization.
        buyEventHandler(ParkExpansionID);
    }

    public void Dispose()
    {
        // Drops all references before destroying the sign and the object itself.
        expansionBlocks = null;
        bottomLeftCornerWorldBlock = null;
        topRightCornerWorldBlock = null;
        iconMarker = null;
        buyEventHandler = null;

        if (visualPurchaseSign != null)
        {
            Destroy(visualPurchaseSign.gameObject);
        }

        Destroy(gameObject);
    }
}
