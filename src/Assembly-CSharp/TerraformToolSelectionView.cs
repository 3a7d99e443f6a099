/*
 * Runs the terraform tool panel, where the path, grass, camera and fence toggles each dispatch
 * their TerraformEditorEvent, set a localized title and slide a highlight background to that
 * toggle's height. Opening the view plays a sound, records the highlight's x and width, selects
 * the path tool, filters the icon markers and removes two views, and closing restores those views.
 * The fence type choice sits in static fields, so it carries over to later instances. Fences need
 * player level 7 or more, and single fence buttons can also be locked.
 */
using System;
using System.Collections;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views {
	public class TerraformToolSelectionView : BaseView {
		/// <summary>
		/// Static, so the last chosen fence icon and ID survive closing and reopening the view; the
		/// ID starts at 1 until a fence button is picked.
		/// </summary>
		private static Sprite selectedFenceTypeSprite;
		private static int selectedFenceTypeID = 1;

		/// <summary>
		/// True once the fence tool is selected, so a later tap on the fence toggle toggles the
		/// fence menu instead of only selecting the tool.
		/// </summary>
		private bool fenceToggleAlreadyOn;

		[SerializeField] private FenceMenu fenceMenu;

		[SerializeField] private Text selectedItemText;

		[SerializeField] private Toggle paintPathToggle;
		[SerializeField] private Toggle paintGrassToggle;
		[SerializeField] private Toggle cameraToggle;
		[SerializeField] private Toggle fenceToggle;

		[SerializeField] private GameObject selectedItemBackground;

		[SerializeField] private Image fenceImageIcon;

		[SerializeField] private Image lockImage;
		[SerializeField] private Material greyscaleMaterial;

		/// <summary>
		/// Handle of the running slide coroutine, kept so a new slide can stop the old one; the two
		/// floats are the highlight's resting x and its width.
		/// </summary>
		private IEnumerator typeSelectionBackCoroutine;
		private float selectionBackWidth;
		private float selectionBackXPosition;

		protected void Awake() {
			// If no fence was chosen yet, the icon keeps the sprite it already has.
			if (selectedFenceTypeSprite != null) {
				fenceImageIcon.sprite = selectedFenceTypeSprite;
			}

			fenceToggleAlreadyOn = false;
		}

		public override void TransitionIn (Copper.Module.ViewManagerSystem.ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_CancelButton;

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

			// Must run before PaintPathToggleOn, which starts a slide that reads the saved x and
			// width.
			SaveSelectionAnimationParameters();
			PaintPathToggleOn();

			ViewManager viewManager = Copper.Module.ViewManagerSystem.ViewManager.Instance;

			// Markers show only disconnected entities while this view is open; TransitionOut
			// passes null to clear the filter.
			viewManager.UpdateView(ViewID.ParkEntitiesIconMarkersView, new ParkEntitiesIconMarkersView.IconMarkerTypeFilter[] { ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowDisconnected });

			viewManager.RemoveView(ViewID.TrophyButtonView, null);
			viewManager.RemoveView(ViewID.PlaneMapWalkPopupView, null);

			RefreshFenceToggleLock();

			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut (Copper.Module.ViewManagerSystem.ViewTransitionComplete onOutComplete)
		{
			MemoryCleaner.CleanMemory();

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

			ViewManager viewManager = Copper.Module.ViewManagerSystem.ViewManager.Instance;

			viewManager.UpdateView(ViewID.ParkEntitiesIconMarkersView, (Array)null);

			viewManager.AddView(ViewID.TrophyButtonView, null);
			viewManager.AddView(ViewID.PlaneMapWalkPopupView, null);

			base.TransitionOut(onOutComplete);
		}
		
		void RefreshFenceToggleLock() {

			// At level 7 or more a null material removes the greyscale and the lock image is
			// hidden; below 7 every child image turns grey and the lock shows.
			Material fenceToggleMaterial = Account.Instance.PlayerLevel >= 7 ? null : greyscaleMaterial;
			Image[] toggleImages = fenceToggle.GetComponentsInChildren<Image>();

			for(var index = 0; index < toggleImages.Length; index++) {
				toggleImages[index].material = fenceToggleMaterial;
			}

			lockImage.gameObject.SetActive(Account.Instance.PlayerLevel < 7);
		}

		private void SaveSelectionAnimationParameters() {
			// World-space x, reused as the fixed end x of every slide.
			selectionBackXPosition = selectedItemBackground.transform.position.x;
			selectionBackWidth = selectedItemBackground.GetComponent<RectTransform>().GetWidth();
		}

		private void StopTypeSelectionBackCoroutine() {
			if (typeSelectionBackCoroutine != null) {
				CoroutineRunner.StopCoroutine(typeSelectionBackCoroutine);
				typeSelectionBackCoroutine = null;
			}
		}

		private void StartTypeSelectionBackCoroutine(float finalYPosition) {
			// Stopping first keeps a single coroutine writing the highlight's position.
			StopTypeSelectionBackCoroutine();

			typeSelectionBackCoroutine = ShowTypeSelectionBack(finalYPosition);
			CoroutineRunner.RunCoroutine(typeSelectionBackCoroutine);
		}

		private IEnumerator ShowTypeSelectionBack(float finalYPosition) {
			Vector3 endPosition = new Vector3(selectionBackXPosition, finalYPosition, 0.0f);
			// The highlight enters from one width to the left: with x 300 and width 80 it starts
			// at 220 and, after 0.1 of the 0.2 seconds, sits at 260.
			Vector3 startPosition = endPosition - Vector3.right * selectionBackWidth;

			const float totalTime = 0.2f;
			float timeElapsed = 0.0f;

			while (timeElapsed < totalTime) {
				timeElapsed += Time.deltaTime;
				// Lerp clamps t at 1, so the last frame's overshoot of deltaTime lands exactly on
				// endPosition.
				selectedItemBackground.transform.position = Vector3.Lerp(startPosition, endPosition, timeElapsed / totalTime);

				yield return null;
			}

			// Cleared so a later StopTypeSelectionBackCoroutine call does nothing.
			typeSelectionBackCoroutine = null;

			yield return null;
		}

		public void UI_CancelButton() {
			// Sends cancel and then world changed before the view removes itself.
			EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed, null);
			EventSystem.Dispatch(TerraformEditorEvent.WorldChanged, null);
			
			ViewManager.Instance.RemoveView(viewID);
		}

		private void SetTitle(string titleId) {
			if (selectedItemText != null) {
				selectedItemText.text = Localization.Instance.GetLocalizedString(titleId);
			}
		}
		
		public void UI_PaintPathToggleOn() {
			// Each UI handler acts only while its toggle is on, so a call for a toggle that is off
			// does nothing.
			if (paintPathToggle.isOn) {
				PaintPathToggleOn();

				// The tab sound plays only when no other sound effect is playing.
				if (!SoundManager.Instance.IsSoundFXPlaying()) {
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
				}
			}
		}

		/// <summary>
		/// Shared by the UI handler and TransitionIn; it plays no sound, so opening the view plays
		/// only MenuOpen.
		/// </summary>
		public void PaintPathToggleOn() {
			if (paintPathToggle.isOn) {
				// Leaving the fence tool resets the flag, so the next fence tap selects fences
				// rather than toggling the menu.
				fenceToggleAlreadyOn = false;
				fenceMenu.CloseFenceMenu();

				EventSystem.Dispatch(TerraformEditorEvent.PaintPathToggleOn, null);

				SetTitle("menu__terraform__title_path");
				StartTypeSelectionBackCoroutine(paintPathToggle.gameObject.transform.position.y);
			}
		}

		public void UI_PaintGrassToggleOn() {
			if (paintGrassToggle.isOn) {
				fenceToggleAlreadyOn = false;
				fenceMenu.CloseFenceMenu();

				if (!SoundManager.Instance.IsSoundFXPlaying()) {
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
				}

				EventSystem.Dispatch(TerraformEditorEvent.PaintGrassToggleOn, null);

				SetTitle("menu__terraform__title_eraser");
				StartTypeSelectionBackCoroutine(paintGrassToggle.gameObject.transform.position.y);
			}
		}

		public void UI_CameraToggleOn() {
			if (cameraToggle.isOn) {
				fenceToggleAlreadyOn = false;
				fenceMenu.CloseFenceMenu();

				if (!SoundManager.Instance.IsSoundFXPlaying()) {
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
				}

				EventSystem.Dispatch(TerraformEditorEvent.CameraToggleOn, null);

				SetTitle("menu__terraform__title_camera");
				StartTypeSelectionBackCoroutine(cameraToggle.gameObject.transform.position.y);
			}
		}

		public void UI_FenceToggleOn() {
			if (fenceToggle.isOn) {
				// The first tap selects fences and closes the menu; further taps while fences are
				// active show or hide it.
				if (fenceToggleAlreadyOn) {
					fenceMenu.ToggleFenceMenuVisibility();
				}
				else {
					fenceToggleAlreadyOn = true;
					fenceMenu.CloseFenceMenu();
				}

				if (!SoundManager.Instance.IsSoundFXPlaying()) {
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
				}

				ToggleFencesOn();
			}
		}

		public void UI_FenceTypeSelected(TerraformFenceButton fenceButton) {
			// The level check runs before the per-button lock; either one shows its tooltip once,
			// unless it is already open, and drops the selection.
			if(Account.Instance.PlayerLevel < 7) {
				if(!ViewManager.Instance.IsActiveView(Tutorial.TutorialStaticData.RESERVED__LOCKED_FENCE_TOOLTIP))
					ViewManager.Instance.AddView(Tutorial.TutorialStaticData.RESERVED__LOCKED_FENCE_TOOLTIP,
					                             Localization.Instance.GetLocalizedString("menu__terraform__locked_fence_by_plvl"));
				return;
			}
				
			if(fenceButton.IsFenceLocked()) {
				if(!ViewManager.Instance.IsActiveView(Tutorial.TutorialStaticData.RESERVED__LOCKED_FENCE_TOOLTIP))
					ViewManager.Instance.AddView(Tutorial.TutorialStaticData.RESERVED__LOCKED_FENCE_TOOLTIP,
					                             Localization.Instance.GetLocalizedString("menu__terraform__locked_fence"));
				return;
			}

			fenceMenu.CloseFenceMenu();

			fenceToggle.isOn = true;
			// Marked as already on, so the next fence toggle tap opens the menu again.
			fenceToggleAlreadyOn = true;

			selectedFenceTypeSprite = fenceButton.GetSpriteUsed();
			fenceImageIcon.sprite = selectedFenceTypeSprite;

			selectedFenceTypeID = fenceButton.FenceButtonID;
			ToggleFencesOn();
		}

		private void ToggleFencesOn() {
			SetTitle("menu__terraform__title_fence");
			StartTypeSelectionBackCoroutine(fenceToggle.gameObject.transform.position.y);

			// Below level 7 the fence tool is still highlighted, but it sends Fence.DONT_DRAW_ID
			// instead of the chosen fence ID.
			if(Account.Instance.PlayerLevel < 7) {
				if(!ViewManager.Instance.IsActiveView(Tutorial.TutorialStaticData.RESERVED__LOCKED_FENCE_TOOLTIP))
					ViewManager.Instance.AddView(Tutorial.TutorialStaticData.RESERVED__LOCKED_FENCE_TOOLTIP,
					                             Localization.Instance.GetLocalizedString("menu__terraform__locked_fence_by_plvl"));

				EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, Fence.DONT_DRAW_ID);
			} else {		
				EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, selectedFenceTypeID);
			}

		}
	}
}
