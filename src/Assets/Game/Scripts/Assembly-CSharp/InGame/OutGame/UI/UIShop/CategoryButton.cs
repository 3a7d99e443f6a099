/*
 * A shop or build-menu tab button that shows one of three states (selected, unselected, empty),
 * writes its localized label and passes a click to the shop view, the park selection view or the
 * mission bubble, depending on which fields are set. Awake saves the resting local positions of
 * the filter panel and red badge. Each time Refresh selects the tab, a coroutine slides both up
 * from below into those positions. The owner must assign the category and view fields before
 * calling Refresh or SelectCategory.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Database;

public class CategoryButton : MonoBehaviour {

	#region Inspector

	[SerializeField] private Text[]  nameLabel      = null;
	[SerializeField] private RectTransform filterParent = null;
	[SerializeField] private GameObject unselected   = null;
	[SerializeField] private GameObject selected     = null;
	[SerializeField] private GameObject empty        = null;
    public bool missionTab;
    public int panelIndex;

    [NonSerialized] public ShopCategory      shopCategory      = null;
	[NonSerialized] public BuildMenuFilter   buildMenuCategory = null;
	[NonSerialized] public ShopView          shopView          = null;
	[NonSerialized] public ParkEntitySelectionView selectionView = null;

	#endregion

    #region Class variable

    [SerializeField] public GameObject redBadge;
    [SerializeField] public Text redBadgeText;
    /// <summary>
    /// Once Refresh sees this field or its isEmpty argument as true, it sets this field to true,
    /// and no code here resets it, so the tab keeps showing the empty state.
    /// </summary>
    public bool isEmpty = false;
    public Vector3 StartPosition;
    public Vector3 StartPositionBadge;
    /// <summary>
    /// The slide animation that is running, kept so a new selection can stop it before starting
    /// again.
    /// </summary>
    IEnumerator ShowBackFilterCoroutine = null;

    #endregion

    #region Monobehaviour
    public void Awake()
    {
        if(redBadge != null)
        {
            redBadge.SetActive(false);
        }
        if (redBadgeText != null)
        {
            redBadgeText.text = string.Empty;
        }
        // The resting positions must be saved before any slide moves the objects; filterParent is
        // required here, while the badge is optional.
        StartPosition = new Vector3(filterParent.transform.localPosition.x, filterParent.transform.localPosition.y, filterParent.transform.localPosition.z);
        if (redBadge != null)
        {
            StartPositionBadge = new Vector3(redBadge.transform.localPosition.x, redBadge.transform.localPosition.y, redBadge.transform.localPosition.z);
        }
    }
    #endregion

    #region Public methods

    public void Refresh(bool isSelected = false, bool isEmpty = false)
    {
        // set text
        if (buildMenuCategory != null) { SetName(buildMenuCategory.displayName); }
        // When both categories are set, the shop category's name is written last and wins.
        if (shopCategory != null)      { SetName(shopCategory     .displayName); }

        // The parameter hides the field; if either is true, the empty state is shown.
        if (this.isEmpty || isEmpty)
        {
            this.isEmpty = true;
            selected  .SetActive(false);
            empty     .SetActive(true);
            unselected.SetActive(false);
        }
        else
        if(isSelected && gameObject.activeSelf)
        {
			selected  .SetActive(true);
			empty     .SetActive(false);
			unselected.SetActive(false);
            if (ShowBackFilterCoroutine != null)
            {
                StopCoroutine(ShowBackFilterCoroutine);
            }
            // StartCoroutine needs the object to be active in the hierarchy, so under an inactive
            // parent the selected visuals are set without the slide.
            if (gameObject.activeInHierarchy)
            {
                ShowBackFilterCoroutine = ShowBackFilter();
                StartCoroutine(ShowBackFilterCoroutine);
            }
        }
        else
        {
            // Reached when the tab is not selected, or when it is selected but this object itself
            // is inactive.
            selected  .SetActive(false);
			empty     .SetActive(false);
            unselected.SetActive(true);
        }
	}
	public void SetName(string name) 
	{
        for (int i = 0, i_max = nameLabel.Length; i < i_max; i++)
        {
            // Every label gets the localized text for the same key.
            nameLabel[i].text = Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(name);
        }
	}

	public void SelectCategory()
	{
		if (selectionView != null && buildMenuCategory != null) 
		{
			// Only the presence of selectionView is checked; the update itself goes through
			// ViewManager with the build category's sub filter.
			ViewManager.Instance.UpdateView ((int)ViewID.ParkEntitySelectionView, 
				new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubFilter, 
				buildMenuCategory.subFilter });

		}
		if (shopView != null && shopCategory != null) 
		{
			shopView.Filter(shopCategory.shopCategory);
		}

        if (missionTab)
        {
            MissionBubble.SelectMissionPrefabTab(panelIndex);
        }
    }
        
    public void SelectCategoryUI()
	{
		// The tab sound is skipped while any sound effect is already playing.
		if (!SoundManager.Instance.IsSoundFXPlaying()) {
			SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.TabSelect);
		}
		SelectCategory ();
	}

	#endregion

	#region Private methods

    #region Coroutines
    private IEnumerator ShowBackFilter()
    {
        // The slide starts on the frame after Refresh.
        yield return null;

        Vector3 endPosition = StartPosition;

        // The start point is one GetHeight of filterParent below the resting position, and the
        // panel rises into place from there.
        Vector3 startPosition = endPosition - Vector3.up * filterParent.GetHeight();

        Vector3 endPositionBadge = StartPositionBadge;

        Vector3 startPositionBadge = endPositionBadge - Vector3.up * filterParent.GetHeight();

        float totalTime = 0.2f;
        float timeElapsed = 0f;
        // Progress is timeElapsed / 0.2, and Lerp clamps values above 1, so the last frame lands
        // exactly on the resting position; at 60 frames per second about 12 frames run.
        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;

            filterParent.transform.localPosition = Vector3.Lerp(startPosition, endPosition, timeElapsed / totalTime);
            if (redBadge != null)
            {
                redBadge.transform.localPosition = Vector3.Lerp(startPositionBadge, endPositionBadge, timeElapsed / totalTime);
            }
            yield return null;
        }
        // Cleared so the next Refresh finds nothing to stop.
        ShowBackFilterCoroutine = null;
        yield return null;
    }
    #endregion

    #endregion
}
