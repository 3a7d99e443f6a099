/*
 * Drives a HUD button that hands out a free card pack on an hour-based cooldown and, while that
 * pack is cooling down, one video-ad pack on a minute-based cooldown. Update redraws the button
 * about once per second from two countdowns, computed from TimeManager's clock and the last-reward
 * times kept on Account. A tap either claims the free pack with the current time, or goes through
 * a one-time confirmation dialog, an internet check and the reward video, whose completion calls
 * GiveReward with no time. Claiming with a time resets both timestamps and the video flag and
 * reschedules the reminder notification; claiming without one only marks the video as used, so one
 * video is offered per daily cycle.
 */
using System.Collections;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Copper.Utils;

public class DailyReward : MonoBehaviour
{

	[SerializeField]
	private Button button = null;

	[SerializeField]
	private Text counter = null;

	[SerializeField]
	private Text nextInLabel = null;

	[SerializeField]
	private Image icon = null;

	[SerializeField]
	private Image videoIcon = null;

	/// <summary>
	/// Time.time value after which Update recomputes the button; firstUpdate forces a recompute on
	/// the first frame whatever this holds.
	/// </summary>
	private float nextTime;

	private bool firstUpdate = true;

	public static readonly string SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY = "AlreadySeenVideoReward";
	private static readonly string PACK_NOTIFICATION = "pushnotes__pack";
	/// <summary>
	/// Used as the notification id for both cancel and schedule, so each new claim replaces the
	/// earlier pending reminder.
	/// </summary>
	private readonly static int PACK_NOTIFICATION_HASH = PACK_NOTIFICATION.GetHashCode();

	public void Update()
	{
		if (this.firstUpdate || Time.time >= this.nextTime)
		{
			if (this.button && this.counter)
			{
				var timeSpan = GetNextDailyRewardTime();
				// Daily pack still cooling down; any positive remainder counts, e.g. 30 seconds
				// left is 0.5 minutes and still blocks.
				if (timeSpan != null && timeSpan.Value.TotalMinutes > 0)
				{
					// The video offer appears only while the daily pack is blocked and only if no
					// video reward was taken since the last daily claim.
					if (RewardVideosBehaviour.Instance.CanPlayVideos() && !Account.Instance.DailyRewardVideoShown)
					{
						var videoTimeSpan = GetNextVideoRewardTime();
						// Video on cooldown: the label shows whole minutes and leftover seconds,
						// e.g. 125 seconds gives 2 and 5.
						if (videoTimeSpan != null && videoTimeSpan.Value.TotalSeconds > 0)
						{
							this.button.interactable = false;
							nextInLabel.enabled = true;
							counter.enabled = true;
							icon.enabled = false;
							icon.GetComponent<JumpingFeedback>().enabled = false;
							videoIcon.enabled = true;
							videoIcon.GetComponent<JumpingFeedback>().enabled = false;
							videoIcon.color = Color.gray;
							counter.text = string.Format(Localization.Instance.GetLocalizedString("view__main_hud__video_pack__counter_message"), (int)videoTimeSpan.Value.TotalMinutes, videoTimeSpan.Value.Seconds);
						}
						else if (videoTimeSpan != null)
						{
							// Video ready; when the video countdown is null the button is left as
							// it was.
							this.button.interactable = true;
							nextInLabel.enabled = false;
							icon.enabled = false;
							icon.GetComponent<JumpingFeedback>().enabled = false;
							videoIcon.enabled = true;
							videoIcon.GetComponent<JumpingFeedback>().enabled = true;
							videoIcon.color = Color.white;
							counter.text = Localization.Instance.GetLocalizedString("view__card_pack__button__watch");
							counter.enabled = true;
						}
					}
					else
					{
						// No video to offer: show the free pack countdown in whole hours and
						// leftover minutes, e.g. 5.2 hours gives 5 and 12.
						this.button.interactable = false;
						nextInLabel.enabled = true;
						counter.enabled = true;
						icon.enabled = true;
						icon.color = Color.gray;
						counter.text = string.Format(Localization.Instance.GetLocalizedString("view__main_hud__free_pack__counter_message"), (int)timeSpan.Value.TotalHours, timeSpan.Value.Minutes);
						icon.GetComponent<JumpingFeedback>().enabled = false;
						videoIcon.enabled = false;
						videoIcon.GetComponent<JumpingFeedback>().enabled = false;
					}
				}
				else if (timeSpan != null)
				{
					// Zero or negative remainder means the pack is claimable, which includes a
					// park that never claimed one.
					this.button.interactable = true;
					nextInLabel.enabled = false;
					counter.enabled = true;
					icon.enabled = true;
					icon.color = Color.white;
					counter.text = Localization.Instance.GetLocalizedString("view__main_hud__free_pack__open_message");
					icon.GetComponent<JumpingFeedback>().enabled = true;
					videoIcon.enabled = false;
					videoIcon.GetComponent<JumpingFeedback>().enabled = false;
				}
				else
				{
					// No clock time available, so the whole widget is hidden.
					this.button.interactable = false;
					nextInLabel.enabled = false;
					counter.enabled = false;
					icon.enabled = false;
					videoIcon.enabled = false;
				}
			}
			// Set only inside the refresh block, so refreshes happen roughly once per second.
			this.nextTime = Time.time + 1f;
		}
		this.firstUpdate = false;
	}

	/// <summary>
	/// Registered as the video completion callback just before the ad is shown; calls GiveReward
	/// with no time so only the video flag changes.
	/// </summary>
	public void OnVideoCompletedEvent(bool wasUnityAd)
	{
		var adNetwork = wasUnityAd ? "VideoAdUnity" : "VideoAdTapjoy";
		AnalyticsWrapper.SendEvent(
			AnalyticsConstants.VideoAdSeenEventName,
			new Dictionary<string, object>
			{
				{ "videoAdNetwork", adNetwork},
				{ "videoAdFeature", "FreePack"},
			});

		this.GiveReward();
	}

	public void UI_DailyRewardButton()
	{
		// The video icon being enabled is the mode Update chose, so it decides between the video
		// flow and a direct claim.
		if (videoIcon.enabled)
		{
			// The preference is set before the dialog opens, so the confirmation appears once even
			// if the player dismisses it.
			if (!PlayerPrefsX.GetBool(SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY))
			{
				PlayerPrefsX.SetBool(SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY, true);
				var localization = Localization.Instance;
				var dialog = new GameDialog(localization.GetLocalizedString("video_ad__confirmation__message"));
				dialog.title = localization.GetLocalizedString("video_ad__confirmation__title");
				dialog.acceptButtonString = localization.GetLocalizedString("generic__yes");
				dialog.acceptButtonCallback = PlayVideo;
				dialog.closeButtonCallback = DismissedVideoAdPopup;
				Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView((int)ViewID.GameDialogView, dialog);
			}
			else
			{
				PlayVideo();
			}
		}
		else
		{
			// If the clock has no time, the tap does nothing.
			var now = TimeManager.Instance.GetDateTime();
			if (now!= null)
			{
				this.GiveReward(now);
			}
		}
	}

	/// <summary>
	/// The unused parameter gives it the signature the dialog callbacks need.
	/// </summary>
	private void PlayVideo(object data = null)
	{
		CoroutineRunner.RunCoroutine(CheckInternetConnectionAndPlayVideo());

		AnalyticsWrapper.SendEvent(
			AnalyticsConstants.UserAcceptVideoAdEventName,
			new Dictionary<string, object>
			{
				{ "acceptVideoAdAnswer", "Yes"}
			});
	}

	private void DismissedVideoAdPopup(object data = null)
	{
		AnalyticsWrapper.SendEvent(
			AnalyticsConstants.UserAcceptVideoAdEventName,
			new Dictionary<string, object>
			{
				{ "acceptVideoAdAnswer", "No"}
			});
	}

	/// <summary>
	/// Polls once per second until the connection check reports done, then acts on its result.
	/// </summary>
	private IEnumerator CheckInternetConnectionAndPlayVideo()
	{
		ConnectionManager.StartCheckForInternetConnection();
		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1.0f);
		while (!ConnectionManager.checkingDone)
		{
			yield return waitForSecondsInstance;
		}
        
		if (!ConnectionManager.hasInternetConnection)
		{
			ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "DailyReward:DismissedVideoAdPopup");
		}
		else
		{
			// Checked again because availability may change during the wait.
			if (RewardVideosBehaviour.Instance.CanPlayVideos())
			{
				MemoryCleaner.CleanMemory();
				RewardVideosBehaviour.Instance.OnDailyVideoCompleted = OnVideoCompletedEvent;
				RewardVideosBehaviour.Instance.ShowRewardVideo();
			}
		}
	}

	public void GiveReward(DateTime? time = null)
	{
		CardPack pack;
		// With no earlier claim on record the first pack is the tutorial pack.
		if (Account.Instance.LastDailyRewardDateTime == null)
		{
			// Force the newly created park to receive the tutorial pack.
			pack = CardPack.GetCardPackOfPackId("Pack_Tutorial_01");
		}
		else
		{
			pack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Daily);
		}
		// If no pack is found, no timestamps change and nothing opens.
		if (pack != null)
		{
			// A time marks a daily claim; no time marks a video claim.
			if (time != null)
			{
				Account.Instance.LastDailyRewardDateTime = time;
				Account.Instance.LastVideoRewardDateTime = time;
				Account.Instance.DailyRewardVideoShown = false;
				NotificationsManager.Instance.CancelNotification(PACK_NOTIFICATION_HASH);
				// The reminder fires one full interval after this claim.
				NotificationsManager.Instance.ScheduleNotification(
					time.Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours()),
					Localization.Instance.GetLocalizedString(PACK_NOTIFICATION),
					PACK_NOTIFICATION_HASH);
			}
			else
			{
				Account.Instance.DailyRewardVideoShown = true;
			}

			// A new pack instance is generated from the chosen template each time.
			var cardPack = new CardPack();
			cardPack.Generate(pack);

			EventSystem.Dispatch(UIEvent.OpenPackPressed, cardPack, false);
		}
	}

	/// <summary>
	/// Returns the time left until the daily pack: null with no clock time, zero if never claimed,
	/// negative when overdue.
	/// </summary>
	private TimeSpan? GetNextDailyRewardTime()
	{
		TimeSpan? nextDailyRewardTime = null;
		var now = TimeManager.Instance.GetDateTime();
		if (now != null)
		{
			if (Account.Instance.LastDailyRewardDateTime != null)
			{
				nextDailyRewardTime = Account.Instance.LastDailyRewardDateTime.Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours()).Subtract(now.Value);

				// A remainder above the whole interval means the last claim lies in the future.
				// E.g. with 24 hours and a claim 10 hours ahead, 34 exceeds 24, so the claim moves
				// to now and the wait becomes exactly 24 hours.
				if (nextDailyRewardTime.Value.TotalHours > SimulationParameters.GetDailyRewardTimeIntervalInHours())
				{
					// Clock was back, close the gap to avoid indefinite reward blockage.
					Account.Instance.LastDailyRewardDateTime = now;
					nextDailyRewardTime = Account.Instance.LastDailyRewardDateTime.Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours()).Subtract(now.Value);
				}
			}
			else
			{
				nextDailyRewardTime = new TimeSpan(0);
			}
		}

		return nextDailyRewardTime;
	}

	/// <summary>
	/// Same rules as the daily countdown but in minutes; it starts from the daily claim time,
	/// because GiveReward sets both timestamps together.
	/// </summary>
	private TimeSpan? GetNextVideoRewardTime()
	{
		TimeSpan? nextVideoRewardTime = null;
		var now = TimeManager.Instance.GetDateTime();
		if (now != null)
		{
			if (Account.Instance.LastVideoRewardDateTime != null)
			{
				nextVideoRewardTime = Account.Instance.LastVideoRewardDateTime.Value.AddMinutes(SimulationParameters.GetVideoRewardTimeIntervalInMinutes()).Subtract(now.Value);

				if (nextVideoRewardTime.Value.TotalMinutes > SimulationParameters.GetVideoRewardTimeIntervalInMinutes())
				{
					// Clock was back, close the gap to avoid indefinite reward blockage.
					Account.Instance.LastVideoRewardDateTime = now;
					nextVideoRewardTime = Account.Instance.LastVideoRewardDateTime.Value.AddMinutes(SimulationParameters.GetVideoRewardTimeIntervalInMinutes()).Subtract(now.Value);
				}
			}
			else
			{
				nextVideoRewardTime = new TimeSpan(0);
			}
		}

		return nextVideoRewardTime;
	}

}
