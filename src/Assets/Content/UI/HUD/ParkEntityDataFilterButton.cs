/*
 * A filter tab for the park entity list: it tints its icon dark or white on request, and on tap
 * plays a tab sound and sends its filter string to the selection view.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;

public class ParkEntityDataFilterButton : MonoBehaviour 
{

	/// <summary>
	/// Same value for red, green and blue gives a neutral grey at 45 percent brightness.
	/// </summary>
	private const float DARKENED_RGB_COLOR = 0.45f;

    [SerializeField]
    private Image filterIcon = null;
    
    [SerializeField]
	public GameObject redBadge = null;

    [SerializeField]
	public Text redBadgeText = null;

	[SerializeField]
	public Text hiddenTitleText = null;
	public TranslatableText hiddenTitleTextLocId;

	public string filter;

	public void Awake()
	{
		// Needs hiddenTitleText assigned before Awake runs, or this lookup fails.
		hiddenTitleTextLocId = hiddenTitleText.gameObject.GetComponent<TranslatableText>();
	}

	public void Darken()
	{
		this.filterIcon.color = new Color(DARKENED_RGB_COLOR, DARKENED_RGB_COLOR, DARKENED_RGB_COLOR);
	}

	public void LightUp()
	{
		this.filterIcon.color = Color.white;
	}

	public void UI_ButtonTapped()
	{
		// Skipped while another effect plays so rapid taps don't stack sounds.
		if (!SoundManager.Instance.IsSoundFXPlaying())
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
		}
		// The view receives an update type and this button's filter value as its data.
		ViewManager.Instance.UpdateView((int)ViewID.ParkEntitySelectionView, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, this.filter });
	}

}
