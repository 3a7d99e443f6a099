/*
 * Plays particle and sound effects for reward moments: level-up fireworks and confetti, mission
 * coin, ticket and XP bursts, achievement rewards, friend gifts and shop purchases. On Awake the
 * component stores itself in CelebrationManager, where other code can reach it. The achievement,
 * gift and shop flows are coroutines. Each one shows a canvas object passed in by the caller and
 * plays a particle system. A watcher coroutine then hides that canvas once the particles finish or
 * a newer request cancels it. Achievement effects use one cancel flag and watcher slot. Gift and
 * shop effects share the other, so any new gift or shop effect cuts the previous one short.
 * IsPlayingVFX lets callers wait out the main part of the bursts.
 */
using System.Collections;
using UnityEngine;

using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;

using Copper;
using Copper.Utils;

public class CelebrationFXManager : MonoBehaviour {
	
	[SerializeField]
	private ParticleSystem coinsVFX = null;
	[SerializeField]
	private ParticleSystem ticketsVFX = null;
	[SerializeField]
	private ParticleSystem xpVFX = null;
	[SerializeField]
	private ParticleSystem fireworksVFX = null;
	[SerializeField]
	private ParticleSystem confettiVFX = null;
	[SerializeField]
	private ParticleSystem achievementTicketsVFX = null;
	[SerializeField]
	private ParticleSystem achievementMedalVFX = null;
	[SerializeField]
	private ParticleSystem giftCoinsVFX = null;
	
	//Coroutine wat until achievementTicketsVFX and achievementMedalVFX stopped playing
	private IEnumerator currentAchievementAnimation = null;
	/// <summary>
	/// A new achievement request sets this to true so the running watcher exits early. It is reset
	/// to false only after that watcher has cleared currentAchievementAnimation, so the next
	/// watcher does not exit at once.
	/// </summary>
	private bool shouldStopCurrentAchievementAnimation = false;
	
	//Coroutine wat until giftCoinsVFX or giftTicketsVFX stopped playing
	private IEnumerator currentGiftAnimation = null;
	/// <summary>
	/// Shared by both the gift flow and the shop flow, so a shop purchase cancels a gift animation
	/// and the reverse. A cancelled gift watcher still hides its canvas and raises the gift
	/// callback.
	/// </summary>
	private bool shouldStopCurrentGiftAnimation = false;
	
	/// <summary>
	/// How long the level-up fireworks and confetti keep emitting before DelayStopFireworks and
	/// DelayStopConfetti stop them.
	/// </summary>
	private float loopingFXDurationSeconds = 20f;
	/// <summary>
	/// The window at the start of a burst during which IsPlayingVFX reports true. For example,
	/// coins at time 0.8 count as playing, but at 1.5 they no longer do, even while particles
	/// remain.
	/// </summary>
	private float missionVFXMainDurationSeconds = 1.2f;
	
	void Awake() {
		// Static registration: if more than one instance wakes, CelebrationManager holds the last
		// one whose Awake ran.
		CelebrationManager.celebrationFXManager = this;
	}
	
	//### LEVEL UP ###
	public void PlayLevelUpVFX() {
		// The level-up sound plays on every call. Fireworks and confetti only start when they are
		// not already playing, so a repeat call while they play adds no second stop timer.
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.LevelUp);
		if (fireworksVFX != null && !fireworksVFX.isPlaying) {
			SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.LevelUpFireworks);
			PlayFireworks();
			CoroutineRunner.RunCoroutine(DelayStopFireworks());
		}
		if (confettiVFX != null && !confettiVFX.isPlaying) {
			PlayConfetti();
			CoroutineRunner.RunCoroutine(DelayStopConfetti());
		}
	}
	
	public void PlayFireworks() {
		if (fireworksVFX != null) {
			fireworksVFX.Play();
		}
	}
	public void StopFireworks() {
		if (fireworksVFX != null) {
			fireworksVFX.Stop();
		}
	}
	public void ClearFireworks() {
		if (fireworksVFX != null) {
			fireworksVFX.Clear();
		}
	}
	/// <summary>
	/// Waits loopingFXDurationSeconds, 20 s by default, and then stops emission. Stop lets live
	/// particles finish, while ClearFireworks removes them at once.
	/// </summary>
	public IEnumerator DelayStopFireworks() {
		yield return new WaitForSeconds(loopingFXDurationSeconds);
		StopFireworks();
	}
	
	public void PlayConfetti() {
		if (confettiVFX != null) {
			confettiVFX.Play();
		}
	}
	public void StopConfetti() {
		if (confettiVFX != null) {
			confettiVFX.Stop();
		}
	}
	public void ClearConfetti() {
		if (confettiVFX != null) {
			confettiVFX.Clear();
		}
	}
	public IEnumerator DelayStopConfetti() {
		yield return new WaitForSeconds(loopingFXDurationSeconds);
		StopConfetti();
	}
	
	//### MISSION REWARDS ###
	public void PlayMissionCoinsVFX() {
		// Each mission burst plays its sound only when its particle system is assigned, so a
		// missing system gives neither sound nor particles.
		if (coinsVFX != null) {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
			coinsVFX.Play();
		}
	}
	public void PlayMissionTicketsVFX() {
		if (ticketsVFX != null) {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect);
			ticketsVFX.Play();
		}
	}
	public void PlayMissionXpVFX() {
		if (xpVFX != null) {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.XpCollect);
			xpVFX.Play();
		}
	}
	
	/// <summary>
	/// Returns true while any of five bursts is playing and still within its first
	/// missionVFXMainDurationSeconds: coins, tickets, XP, achievement tickets or achievement medal.
	/// It also returns true while MainHUDView.ceremonyLock is set. Fireworks, confetti and gift
	/// coins are not checked.
	/// </summary>
	public bool IsPlayingVFX() {
		if (coinsVFX != null && coinsVFX.isPlaying && coinsVFX.time <= missionVFXMainDurationSeconds) {
			return true;
		}
		if (ticketsVFX != null && ticketsVFX.isPlaying && ticketsVFX.time <= missionVFXMainDurationSeconds) {
			return true;
		}
		if (xpVFX != null && xpVFX.isPlaying && xpVFX.time <= missionVFXMainDurationSeconds) {
			return true;
		}
		if (achievementTicketsVFX != null && achievementTicketsVFX.isPlaying && achievementTicketsVFX.time <= missionVFXMainDurationSeconds) {
			return true;
		}
		if (achievementMedalVFX != null && achievementMedalVFX.isPlaying && achievementMedalVFX.time <= missionVFXMainDurationSeconds) {
			return true;
		}
		if (MainHUDView.ceremonyLock) {
			return true;
		}
		return false;
	}
	
	//### ACHIEVEMENT REWARDS ###
	public void PlayAchievementVFX(GameObject[] canvasVFX) {
		//Ensure nulls are taken care of
		CoroutineRunner.RunCoroutine(DoPlayAchievementVFX(canvasVFX));
	}
	
	/// <summary>
	/// Runs only when both achievement systems exist and canvasVFX has at least one entry;
	/// otherwise it ends with no effect. It first flags the current watcher to stop. It then yields
	/// frame by frame until that watcher has hidden its canvases and cleared
	/// currentAchievementAnimation.
	/// </summary>
	private IEnumerator DoPlayAchievementVFX(GameObject[] canvasVFX) {
		if (achievementTicketsVFX != null && achievementMedalVFX != null && canvasVFX != null && canvasVFX.Length > 0) {
			//Cancel current animation if any
			shouldStopCurrentAchievementAnimation = true;
			while (currentAchievementAnimation != null) {
				yield return null;
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect);
			//Play new animation
			for (int i = 0, count = canvasVFX.Length; i < count; i++) {
				canvasVFX[i].SetActive(true);
			}
			achievementTicketsVFX.Play();
			achievementMedalVFX.Play();
			shouldStopCurrentAchievementAnimation = false;
			// The enumerator is stored before it starts, so a later request can see that an
			// animation is in progress and wait for it.
			currentAchievementAnimation = DisableCanvasForAchievementVFXWhenDone(canvasVFX);
			CoroutineRunner.RunCoroutine(currentAchievementAnimation);
		}
	}
	
	/// <summary>
	/// Polls each frame until both achievement systems stop playing or a newer request sets the
	/// cancel flag. It then hides every non-null canvas entry. Clearing the field last releases any
	/// request waiting in DoPlayAchievementVFX.
	/// </summary>
	private IEnumerator DisableCanvasForAchievementVFXWhenDone(GameObject[] canvasVFX) {
		while (!shouldStopCurrentAchievementAnimation && (achievementTicketsVFX.isPlaying || achievementMedalVFX.isPlaying)) {
			yield return null;
		}
		for (int i = 0, count = canvasVFX.Length; i < count; i++) {
			if (canvasVFX[i] != null) {
				canvasVFX[i].SetActive(false);
			}
		}
		currentAchievementAnimation = null;
	}
	
	//### GIFT REWARDS ###
	public void PlayGiftVFX(int itemID, GiftFriendData giftData, GameObject canvasVFX) {
		// Only item IDs 1 and 2 start an effect. Any other ID does nothing, and
		// SocialGiftView.OnGiftCeremonyFinish is not called for it.
		switch (itemID) {
			case 1: //tickets
				CoroutineRunner.RunCoroutine(DoPlayTicketsGiftVFX(giftData, canvasVFX));
				break;
			case 2: //coins
				CoroutineRunner.RunCoroutine(DoPlayCoinsGiftVFX(giftData, canvasVFX));
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Uses the same cancel-then-wait pattern as the achievement flow, but on the shared gift slot.
	/// If its null checks fail, nothing plays and the finish callback is never raised.
	/// </summary>
	private IEnumerator DoPlayTicketsGiftVFX(GiftFriendData giftData, GameObject canvasVFX) {
		if (ticketsVFX != null && canvasVFX != null) {
			//Cancel current animation if any
			shouldStopCurrentGiftAnimation = true;
			while (currentGiftAnimation != null) {
				yield return null;
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect);
			//Play new animation
			canvasVFX.SetActive(true);
			achievementTicketsVFX.Play();
			shouldStopCurrentGiftAnimation = false;
			currentGiftAnimation = DisableCanvasForTicketsGiftVFXWhenDone(giftData, canvasVFX);
			CoroutineRunner.RunCoroutine(currentGiftAnimation);
		}
	}

	/// <summary>
	/// Ends when the ticket particles stop or when a newer gift or shop request cancels it. Either
	/// way it hides the canvas and frees the slot. It then passes the original giftData to
	/// SocialGiftView.
	/// </summary>
	private IEnumerator DisableCanvasForTicketsGiftVFXWhenDone(GiftFriendData giftData, GameObject canvasVFX) {
		while (!shouldStopCurrentGiftAnimation && achievementTicketsVFX.isPlaying) {
			yield return null;
		}
		if (canvasVFX != null) {
			canvasVFX.SetActive(false);
		}
		currentGiftAnimation = null;
		//Callback
		SocialGiftView.OnGiftCeremonyFinish(giftData);
	}

	/// <summary>
	/// Coins version of DoPlayTicketsGiftVFX: it plays the coins sound and giftCoinsVFX, and hands
	/// giftData to its watcher.
	/// </summary>
	private IEnumerator DoPlayCoinsGiftVFX(GiftFriendData giftData, GameObject canvasVFX) {
		if (coinsVFX != null && canvasVFX != null) {
			//Cancel current animation if any
			shouldStopCurrentGiftAnimation = true;
			while (currentGiftAnimation != null) {
				yield return null;
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
			//Play new animation
			canvasVFX.SetActive(true);
			giftCoinsVFX.Play();
			shouldStopCurrentGiftAnimation = false;
			currentGiftAnimation = DisableCanvasForCoinsGiftVFXWhenDone(giftData, canvasVFX);
			CoroutineRunner.RunCoroutine(currentGiftAnimation);
		}
	}

	/// <summary>
	/// Ends the same way as the tickets watcher, but waits on giftCoinsVFX.
	/// </summary>
	private IEnumerator DisableCanvasForCoinsGiftVFXWhenDone(GiftFriendData giftData, GameObject canvasVFX) {
		while (!shouldStopCurrentGiftAnimation && giftCoinsVFX.isPlaying) {
			yield return null;
		}
		if (canvasVFX != null) {
			canvasVFX.SetActive(false);
		}
		currentGiftAnimation = null;
		//Callback
		SocialGiftView.OnGiftCeremonyFinish(giftData);
	}
	
	//## SHOP ####
	// ANIMATION: COINS
	public void PlayShopItemCoinsVFX(GameObject canvasVFX) {
		CoroutineRunner.RunCoroutine(DoPlayShopCoinsVFX(canvasVFX));
	}

	/// <summary>
	/// Uses the shared gift slot, so it cancels and waits for any gift or shop effect in progress.
	/// Unlike the gift flow, its watcher raises no callback.
	/// </summary>
	private IEnumerator DoPlayShopCoinsVFX(GameObject canvasVFX) {
		if (coinsVFX != null && canvasVFX != null) {
			//Cancel current animation if any
			shouldStopCurrentGiftAnimation = true;
			while (currentGiftAnimation != null) {
				yield return null;
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
			//Play new animation
			canvasVFX.SetActive(true);
			giftCoinsVFX.Play();
			shouldStopCurrentGiftAnimation = false;
			currentGiftAnimation = DisableCanvasForCoinsShopVFXWhenDone(canvasVFX);
			CoroutineRunner.RunCoroutine(currentGiftAnimation);
		}
	}

	private IEnumerator DisableCanvasForCoinsShopVFXWhenDone(GameObject canvasVFX) {
		while (!shouldStopCurrentGiftAnimation && giftCoinsVFX.isPlaying) {
			yield return null;
		}
		if (canvasVFX != null) {
			canvasVFX.SetActive(false);
		}
		currentGiftAnimation = null;
	}
	
	// ANIMATION: TICKETS
	public void PlayShopItemTicketsVFX(GameObject canvasVFX) {
		CoroutineRunner.RunCoroutine(DoPlayShopTicketsVFX(canvasVFX));
	}

	/// <summary>
	/// Tickets version of the shop effect, played through achievementTicketsVFX with the ticket
	/// sound.
	/// </summary>
	private IEnumerator DoPlayShopTicketsVFX(GameObject canvasVFX) {
		if (achievementTicketsVFX != null && canvasVFX != null) {
			//Cancel current animation if any
			shouldStopCurrentGiftAnimation = true;
			while (currentGiftAnimation != null) {
				yield return null;
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect);
			//Play new animation
			canvasVFX.SetActive(true);
			achievementTicketsVFX.Play();
			shouldStopCurrentGiftAnimation = false;
			currentGiftAnimation = DisableCanvasForTicketsShopVFXWhenDone(canvasVFX);
			CoroutineRunner.RunCoroutine(currentGiftAnimation);
		}
	}

	private IEnumerator DisableCanvasForTicketsShopVFXWhenDone(GameObject canvasVFX) {
		while (!shouldStopCurrentGiftAnimation && achievementTicketsVFX.isPlaying) {
			yield return null;
		}
		if (canvasVFX != null) {
			canvasVFX.SetActive(false);
		}
		currentGiftAnimation = null;
	}
}
