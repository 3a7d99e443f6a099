using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Database;
using System;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GameState;

public class TerraformFenceButton : MonoBehaviour {

    #region Enum
    #endregion

    #region Structure Types
    #endregion

    #region Constants
    /// <summary>
    /// Players below this level see every fence locked, even ones unlocked by challenges, because
    /// the level check runs first in IsFenceLocked.
    /// </summary>
    public const int FENCE_MIN_LEVEL = 7;
    #endregion

    #region Public Fields
    #endregion

    #region Serializables
    [SerializeField] private int fenceButtonID;
    [SerializeField] private Image fenceImage;
    [SerializeField] private Image lockImage;
    [SerializeField] private Material greyscaleMaterial;
    #endregion

    #region Structs
    #endregion

    #region Private Fields

    public string filter;
    public string seasonal;

    // Is the fence lock?
    private bool isLocked;

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Program entry point for this class.
    /// </summary>
    protected void Awake()
    {
        Initialize();
    }

    #endregion

    // ID of the fence setting.
    public int FenceButtonID {
        get {
            return fenceButtonID;
        }
    }

    /// <summary>
    /// Called when the component is awake, the main function of the class.
    /// </summary>
    private void Initialize()
    {
        RefreshLock(true);
    }

    /// <summary>
    /// Force reapplies the visuals even when isLocked already matches. Initialize needs it because
    /// isLocked starts false, so an unforced Unlock would leave the scene's material as is.
    /// </summary>
    private void RefreshLock(bool force = false)
    {
        if (IsFenceLocked())
        {
            Lock(force);
            
            // hide seasonal button if not the right season
            if (seasonal != null
                && seasonal != string.Empty
                && seasonal != SeasonalManager.Instance.Seasonal)
            {
                // Only a locked seasonal fence is hidden. Once unlocked, it stays visible in any
                // season.
                gameObject.SetActive(false);
            }
        }
        else
        {
            Unlock(force);
        }
    }

    /// <summary>
    /// Checks if fence is locked. A Fence requires either to be user level 7,
    /// have a specific seasonal, or to have collected all of a given type.
    /// (1) Check to see the level [Free]
    /// (2) Specific fences must be unlocked with every prop in that theme
    /// (3) Seasonal Filters require all seasonals of that type
    /// </summary>
    public bool IsFenceLocked()
    {
        // not unlocked by level
        if (Account.Instance.PlayerLevel < FENCE_MIN_LEVEL)
        {
           return true;
        }

		// unlocked by challenges
		if (Account.Instance.IsFenceUnlocked(FenceButtonID.ToString()))
		{
			return false;
		}

        // if not filter nor seasonal, meant for all fences only
        if ((filter == null || filter == string.Empty)
            && (seasonal == null || seasonal == string.Empty))
        {
            return false;
        }

        // unlocked by filter
        if (filter != null
            && filter != string.Empty
            && IsOwningAllFilterProps(filter))
        {
            return false;
        }

        // unlocked by seasonal
        if (seasonal != null
            && seasonal != string.Empty
            && IsOwningAllSeasonalProps(seasonal))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when no prop has this filter. Props that also carry a seasonal are skipped
    /// here.
    /// </summary>
    public static bool IsOwningAllFilterProps(string filter)
    {
        // check all props with matching filters
        for (int i = 0, iMax = CardDatabase.PropMenuDatabase.Count; i < iMax; i++)
        {
            var propData = CardDatabase.PropMenuDatabase[i];

            // match, ignoring seasonals, which are checked with IsOwningAllSeasonalProps
            if (propData.filter == filter
                && (propData.seasonal == null
                || propData.seasonal == string.Empty))
            {
                // short circuit: not owning even one all by itself sees no use in checking other props
                if (propData.GetCard() == null)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Matches on seasonal alone, whatever the prop's filter. Returns true when no prop has this
    /// seasonal.
    /// </summary>
    public static bool IsOwningAllSeasonalProps(string seasonal)
    {
        // only need to check props since background does not describe a kind of prop
        for (int i = 0, iMax = CardDatabase.PropDatabase.Count; i < iMax; i++)
        {
            var propData = CardDatabase.PropDatabase[i];

            // match
            if (propData.seasonal == seasonal)
            {
                if (propData.GetCard() == null)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// A locked fence is something where its sprite is grayed out
    /// and has a lock icon floating over it. You cannot set a bunch of
    /// objects' fences by selecting this menu item: it shows a popup instead - some info
    /// on how to unlock it.
    /// </summary>
    private void Lock(bool forceLock = false)
    {
        if (!isLocked || forceLock)
        {
            isLocked = true;

            // fenceImage must be assigned. lockImage is optional.
            this.fenceImage.material = greyscaleMaterial;

            if (lockImage != null)
            {
                this.lockImage.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Called when unlocking the fence. For an unlocked fence, its sprite is normal
    /// and there is no lock icon over it. Clicking on this fence will allow user
    /// to set the fence of the selected object.
    /// </summary>
    private void Unlock(bool forceUnlock = false)
    {
        if (isLocked || forceUnlock)
        {
            isLocked = false;

            // show normal sprite - library should have figured that out beforehand when user
            // first unlocks a card
            this.fenceImage.material = null;

            // hide lock image, if there is one
            if (lockImage != null)
            {
                this.lockImage.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The sprite is the same whether locked or not. Only the material changes.
    /// </summary>
    public Sprite GetSpriteUsed()
    {
        return this.fenceImage.sprite;
    }
}
