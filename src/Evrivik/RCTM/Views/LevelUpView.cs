/*
 * Level-up popup that takes focus from the main HUD, plays the level-up effect and reveals the
 * level bubble images one at a time. A previous level can be passed as an int through UpdateView.
 * The ceremony coroutine started in Start shows that level if it is non-zero, and otherwise the
 * account's current level.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.Views
{
	public class LevelUpView : BaseView
	{
		[SerializeField]
		private Text levelText;

		[SerializeField]
		private LevelBubble levelBubbleView;

		[System.NonSerialized]
		public int prevPlayerLevel;

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			// Data that is not an int is ignored, and prevPlayerLevel keeps its value.
			if (data != null && data is int)
			{
				prevPlayerLevel = (int)data;
			}
		}

		private void Start()
		{
			StartCoroutine(LevelUpCeremony());
			CelebrationManager.celebrationFXManager.PlayLevelUpVFX();
		}

		private void Reset()
		{
			levelText.text = Account.Instance.PlayerLevel.ToString();
			// Zero means no previous level was supplied, so the current account level stays on
			// screen.
			if (prevPlayerLevel != 0)
			{
				levelText.text = prevPlayerLevel.ToString();
			}
			foreach (Image image in levelBubbleView.img)
			{
				if (image != null)
				{
					image.gameObject.SetActive(false);
				}
			}
		}

		private IEnumerator LevelUpCeremony()
		{
			Reset();
			// After 0.2 s, each bubble image is enabled in turn with 0.1 s between them. A null
			// slot still takes its 0.1 s step, so five slots finish at 0.2 + 5 × 0.1 = 0.7 s.
			yield return new WaitForSeconds(0.2f);
			// One WaitForSeconds instance is reused for every step of the loop.
			WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.1f);
			foreach (Image imgUnlock in levelBubbleView.img)
			{
				if (imgUnlock != null)
				{
					imgUnlock.gameObject.SetActive(true);
				}
				yield return waitForSecondsInstance;
			}
		}

		public void CloseButtonUi()
		{
			ViewManager.Instance.RemoveView(ViewID.LevelUpView);
			SoundManager.Instance.StopLoopingSoundFX();
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewLostFocus();
			OnBackButtonPressed = CloseButtonUi;
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			// Leaving cleans memory and gives focus back to the main HUD, which TransitionIn took
			// it from.
			MemoryCleaner.CleanMemory();
			ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewGainedFocus();
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			base.TransitionOut(onOutComplete);
		}
	}
}
