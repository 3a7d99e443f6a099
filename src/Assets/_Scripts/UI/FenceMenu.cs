/*
 * Drives the slide-out fence menu. Toggle, arrow and open/close calls all route through
 * PlayOpenFenceAnimation or PlayCloseFenceAnimation. Those play the animator state, set
 * fenceMenuOpened, refresh the red badge, flip the arrow and play a sound. Opening also records
 * each visible, not-locked fence in the account as unlocked, so the badge (counted only while the
 * menu is closed) drops those fences afterwards. The static lastShowingNewFencePopup keeps the
 * new-fence dialog from reappearing for the same set of fences.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Player;

public class FenceMenu : MonoBehaviour {

	[SerializeField]
	private Text fenceRedBadge;

	[SerializeField]
	private Button fenceMenuArrowButton;

	private Animator fenceMenuAnimator;
	private readonly string OPEN_FENCE_MENU_ANIMATION_NAME = "anim_FenceMenu_OpenFenceMenu";
	private readonly string CLOSE_FENCE_MENU_ANIMATION_NAME = "anim_FenceMenu_CloseFenceMenu";

	private bool fenceMenuOpened;

	/// <summary>
	/// Concatenated IDs of the fences last announced by the popup. It is static, so it is shared by
	/// every FenceMenu instance.
	/// </summary>
	private static string lastShowingNewFencePopup;

	public bool FenceMenuOpened {
		get{ return fenceMenuOpened; }
	}
	
	public void Awake () {
		Initialize();
	}

	private void Initialize(){
		fenceMenuAnimator = gameObject.GetComponent<Animator>();

		fenceMenuOpened = false;

		RefreshFenceRedBadge();
	}

	private void PlayOpenFenceAnimation() {
		fenceMenuAnimator.Play(OPEN_FENCE_MENU_ANIMATION_NAME);

		fenceMenuOpened = true;
		
		RefreshFenceRedBadge();

		UpdateFenceLock();

		UpdateFenceArrow();

		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
	}

	private void PlayCloseFenceAnimation() {
		fenceMenuAnimator.Play(CLOSE_FENCE_MENU_ANIMATION_NAME);

		fenceMenuOpened = false;

		RefreshFenceRedBadge();

		UpdateFenceArrow();

		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
	}
	
	/// <summary>
	/// Behaves like UI_FenceArrowButtonPressed. The guarded OpenFenceMenu and CloseFenceMenu below
	/// do nothing when the menu is already in the requested state.
	/// </summary>
	public void ToggleFenceMenuVisibility(){
		if (fenceMenuOpened) {
			PlayCloseFenceAnimation();
			return;
		}

		PlayOpenFenceAnimation();
	}

	public void UI_FenceArrowButtonPressed (){
		if (fenceMenuOpened) {
			PlayCloseFenceAnimation();
			return;
		}

		PlayOpenFenceAnimation();
	}
	
	public void OpenFenceMenu() {
		if (fenceMenuOpened == false) {
			PlayOpenFenceAnimation();
		}
	}
	
	public void CloseFenceMenu() {
		if (fenceMenuOpened == true) {
			PlayCloseFenceAnimation();
		}
	}

	public void RefreshFenceRedBadge() {
		// The badge is hidden first, so it stays hidden while the menu is open or when the count
		// is zero.
		fenceRedBadge.transform.parent.gameObject.SetActive(false);

		if (fenceMenuOpened == false) { //Only show when fence menu is close
			int badgesToShow = 0;
			var coldNewFenceNames = "";
			TerraformFenceButton[] fenceButtons = GetComponentsInChildren<TerraformFenceButton>();
			for (int i = 0, l = fenceButtons.Length; i < l; i++) {
				var fenceButton = fenceButtons[i];
				if (fenceButton.gameObject.activeSelf && !fenceButton.IsFenceLocked()) {
					if (!Account.Instance.IsFenceUnlocked(fenceButton.FenceButtonID.ToString())) {
						// A button counts only if it is active, not locked, not yet recorded in
						// the account, and has a filter or seasonal tag. For example, two such
						// buttons give a badge of 2 and a key made of their two IDs joined.
						if(!string.IsNullOrEmpty(fenceButton.filter )|| !string.IsNullOrEmpty(fenceButton.seasonal )) // only count the cold and new ones
						{
							badgesToShow++;
							coldNewFenceNames += fenceButton.FenceButtonID.ToString();
						}
					}
				}
			}

			if (badgesToShow > 0) {
				fenceRedBadge.text = badgesToShow.ToString();
				fenceRedBadge.transform.parent.gameObject.SetActive(true);

				// The dialog opens only when this key differs from the one last shown. The same
				// unseen set in the same child order does not trigger it again.
				if( lastShowingNewFencePopup == null || lastShowingNewFencePopup == string.Empty || lastShowingNewFencePopup != coldNewFenceNames)
				{
					lastShowingNewFencePopup = coldNewFenceNames;

					Localization loc = Localization.Instance;
					GameDialog gameDialog = new GameDialog(loc.GetLocalizedString ("menu__terraform__new_fence_popup_message"));
					gameDialog.title = loc.GetLocalizedString("menu__terraform__new_fence_popup_title");
					gameDialog.acceptButtonString = loc.GetLocalizedString("generic__ok");
					ViewManager.Instance.AddView(ViewID.GameDialogView, gameDialog);
				}
			}
		}
	}

	private void UpdateFenceLock() {
		if (fenceMenuOpened) {
			TerraformFenceButton[] fenceButtons = GetComponentsInChildren<TerraformFenceButton>();
			for (int i = 0, l = fenceButtons.Length; i < l; i++) {
				var fenceButton = fenceButtons[i];
				if(fenceButton.gameObject.activeSelf && !fenceButton.IsFenceLocked()){
					// Recording fences here is what removes them from the badge count once the
					// menu closes again.
					Account.Instance.AddUnlockedFence(fenceButton.FenceButtonID.ToString());
				}
			}
		}
	}
	
	private void UpdateFenceArrow() {
		if (fenceMenuOpened) {
			// A negative X scale mirrors the arrow so it points the other way while the menu is
			// open.
			fenceMenuArrowButton.transform.localScale = new Vector3(-1f, 1f, 1f);
		}
		else {
			fenceMenuArrowButton.transform.localScale = new Vector3(1f, 1f, 1f);
		}
	}
}
