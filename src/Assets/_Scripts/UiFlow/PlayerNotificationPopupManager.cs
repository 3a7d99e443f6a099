using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// This class manages all notification logic that is related to popups (push note, facebook consumate).
/// </summary>
public class PlayerNotificationPopupManager : IEventObserver
{
	/// <summary>
	/// Created lazily by Instance. No events arrive until Instance is first read, since the
	/// constructor registers them.
	/// </summary>
	private static PlayerNotificationPopupManager instance;

	const int levelToReachForRatePopup = 10;
	const int levelToReachForConnectToFbPopup = 7;

	/// <summary>
	/// PlayerPrefs keys. Renaming one loses the saved value on existing installs.
	/// </summary>
	const string RatePopupPref = "HasDismissedRatePopup";
	const string PreviousBuildVersionPref = "PreviousBuildVersion";
	/// <summary>
	/// Used when nothing is stored, so any real build compares as newer on first launch and clears
	/// the rate dismissal.
	/// </summary>
	const string DefaultBuildVersion = "0.0";
	const string WeeklyChallengeAnnouncement = "WeeklyChallengeAnnouncement";

	bool cardOpeningOngoing = false;

	bool hasDismissedRatePopup = false;
	string previousBuildVersion;

	private PopupType lastPopupShown = PopupType.None;

	// the following are used for popups
	public static bool needCheckForNextTutorial = false;
	/// <summary>
	/// Static flags work as single-run guards and make the queued coroutines wait for each other.
	/// </summary>
	public static bool needShowChallengePopup = false;
	static bool needShowPushNotificationsPopup = false;
	static bool needShowRateTheAppPopup = false;
	static bool needShowConnectToFacebookPopup = false;

	/*******************************************************************
     * Constructor
     * *****************************************************************/
	private PlayerNotificationPopupManager()
	{
		EventSystem.Register(this, typeof(GameStateEvent));
		EventSystem.Register(this, typeof(UIEvent));
	}

	public static PlayerNotificationPopupManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new PlayerNotificationPopupManager();
			}
			return instance;
		}
	}

	~PlayerNotificationPopupManager()
	{
		EventSystem.Unregister(this, typeof(GameStateEvent));
		EventSystem.Unregister(this, typeof(UIEvent));
	}

	// public properties
	public bool IsShowingPushNotPopup { get; set; }
	public bool IsShowingRatePopup { get; set; }

	public bool HasDismissedRatePopup
	{
		get { return hasDismissedRatePopup; }
		set
		{
			hasDismissedRatePopup = value;
			// Written to PlayerPrefs at once, as 0 or 1.
			PlayerPrefs.SetInt(RatePopupPref, hasDismissedRatePopup == false ? 0 : 1);
		}
	}
	public string PreviousBuildVersion
	{
		get { return previousBuildVersion; }
		set
		{
			previousBuildVersion = value;
			PlayerPrefs.SetString(PreviousBuildVersionPref, previousBuildVersion);
		}
	}

	private enum PopupType
	{
		PushNotes,
		ConnectFb,
		RateApp,
		None
	}

	public void Initialize()
	{
		NotificationsManager.Instance.Initialize();
		RetentionNotificationsScheduler.Schedule();

		// Must run before CheckApplicationVersion, which reads previousBuildVersion.
		SetSettingsFromPrefs();

		// Triggers the notification popup if build got updated.
		CheckApplicationVersion(Application.version, this.previousBuildVersion);
	}

	/// <summary>
	/// Loads PlayerPrefs and sets the settings
	/// </summary>
	public void SetSettingsFromPrefs()
	{
		hasDismissedRatePopup = PlayerPrefs.GetInt(RatePopupPref, 0) == 0 ? false : true;
		previousBuildVersion = PlayerPrefs.GetString(PreviousBuildVersionPref, DefaultBuildVersion);
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is GameStateEvent)
		{
			// Celebration of mouse scratch art was being played twice - it was being initialized in HandleEvent because this class's HandleEvent is called before NormalGameState's
			// so we had to add this check first.
			if (gameEvent.As<GameStateEvent>() != GameStateEvent.NormalResumed)
			{
				CelebrationManager.IsInNormalGameState = gameEvent.As<GameStateEvent>() == GameStateEvent.NormalGameState;
			}
		}

		else if (gameEvent is UIEvent)
		{
			switch (gameEvent.As<UIEvent>())
			{
				case UIEvent.OpenPackPressed:
					cardOpeningOngoing = true;
					break;
				case UIEvent.OpenPackEnded:
					cardOpeningOngoing = false;
					break;

				case UIEvent.StartNewChallenge:
					CoroutineRunner.RunCoroutine(DoShowChallengePopup());
					break;

				case UIEvent.AddLevelEvent:
					CelebrationManager.PlayLevelUpCelebration();

					// The branches are exclusive. Level 7 without Facebook gets only the Facebook
					// popup, and exactly level 10 gets the rate popup even if it was dismissed.
					if (Account.Instance.PlayerLevel == levelToReachForConnectToFbPopup
						&& !SocialPlatformsManager.Instance.IsFacebookConnected())
					{
						CoroutineRunner.RunCoroutine(DoShowConnectToFacebookPopup());
					}

					else if (Account.Instance.PlayerLevel == levelToReachForRatePopup
					    && !IsShowingRatePopup)
					{
						CoroutineRunner.RunCoroutine(DoShowRateTheAppPopup());
					}
                    else
                    {
						// we only want to show the "wants notifications" popup OR rate the app popup depending on last popup shown
                        // check if we should show wants push notification popup
                        // should show after: fb connect popup dismissed
                        //                    wants-push-notes-popup rescheduled - persistent, ie save/lead from app kill
                        // do not show again: if showing popup already
                        if ((lastPopupShown != PopupType.PushNotes || hasDismissedRatePopup)
                            && Account.Instance.HasRescheduledNotifPopup && !IsShowingPushNotPopup)
                        {
                            StartShowingPushNotificationsPopup();
                        }
                        //else check if we should show rate the app popup (if push notif popup not showing), then show it        
                        else if (lastPopupShown != PopupType.RateApp || !Account.Instance.HasRescheduledNotifPopup)
                        {
                            // should show after: connect to fb popup dismissed
                            //                    player level requirement
                            // do not show again: if showing popup already
                            // priority: rate app popups shows after push notif and also can be shown even if push notif never showed
                            if (Account.Instance.PlayerLevel > levelToReachForRatePopup
                                && !IsShowingRatePopup
                                && !hasDismissedRatePopup)
                            {
                                CoroutineRunner.RunCoroutine(DoShowRateTheAppPopup());
                            }
                        }
                    }

                    // Invoke CheckForNextTutorial - waits for celebration, tutorials, etc to finish first
                    CoroutineRunner.RunCoroutine(DoCheckForNextTutorial());

					break;
				default:
					break;
			}
		}
    }

	/// <summary>
	/// Coroutine to show level up/tutorial prompts.
	/// </summary>
	public IEnumerator DoCheckForNextTutorial()
	{
		// Only one wait runs at a time, so a second call returns at once. Clearing the flag
		// elsewhere cancels both the wait and the final dispatch.
		if (PlayerNotificationPopupManager.needCheckForNextTutorial)
			yield break;
		PlayerNotificationPopupManager.needCheckForNextTutorial = true;
		// Needs three checks in a row with no blocker. Any blocker resets the count, so after the
		// last blocker clears, three more frames pass.
		for (int i = 0; i < 3; i++)
		{
			while (PlayerNotificationPopupManager.needCheckForNextTutorial
					&& (CelebrationManager.levelUpCeremonyOngoing
					|| cardOpeningOngoing
					|| PlayerNotificationPopupManager.needShowPushNotificationsPopup
					|| PlayerNotificationPopupManager.needShowRateTheAppPopup
					|| PlayerNotificationPopupManager.needShowConnectToFacebookPopup
					|| PlayerNotificationPopupManager.needShowChallengePopup
					|| ViewManager.Instance.IsActiveView(ViewID.UnlockingModule)
					|| ViewManager.Instance.IsActiveView(ViewID.RateTheAppPopupView)
					|| ViewManager.Instance.IsActiveView(ViewID.ConnectToFacebookPopupView)
					|| ViewManager.Instance.IsActiveView(ViewID.PushNotificationsPopupView)
					|| ViewManager.Instance.IsActiveView(ViewID.PushNotificationPopupCustom)
					|| TutorialManager.Instance.IsInSequence
					|| !CelebrationManager.IsInNormalGameState
					|| ViewManager.Instance.IsOverlayOpen()))
			{
				i = 0;
				yield return null;
			}

			yield return null;
		}

		// False here means the flag was cleared elsewhere, and the level-up tutorial steps are
		// skipped.
		if (PlayerNotificationPopupManager.needCheckForNextTutorial)
		{
			EventSystem.Dispatch(TutorialEvent.Tutorial, "FinishPlayerLevelUp");

			//check if the player can finish the coaster after the level up.
			TutorialView.CheckLevelUpForCoaster();

			//check if the player can buy a park expansion after the level up.
			TutorialView.CheckLevelUpForParkExpansion();

			// after exit show ; nothing else function stops calls from happening					
			PlayerNotificationPopupManager.needCheckForNextTutorial = false;
		}
	}

	/// <summary>
	/// Coroutine to show challenge announcement - after Level notification coroutine is finished (see: DoCheckForNextTutorial)
	/// </summary>
	public IEnumerator DoShowChallengePopup()
	{
		if (PlayerNotificationPopupManager.needShowChallengePopup)
			yield break;
		PlayerNotificationPopupManager.needShowChallengePopup = true;
		// Needs two clear frames in a row. It does not wait on needCheckForNextTutorial, while the
		// tutorial wait does wait on this flag, so the announcement comes first.
		for (int i = 0; i < 2; i++)
		{
			while (PlayerNotificationPopupManager.needShowChallengePopup
					&& (CelebrationManager.levelUpCeremonyOngoing
					|| cardOpeningOngoing
					|| PlayerNotificationPopupManager.needShowPushNotificationsPopup
					|| PlayerNotificationPopupManager.needShowRateTheAppPopup
					|| PlayerNotificationPopupManager.needShowConnectToFacebookPopup
					|| ViewManager.Instance.IsActiveView(ViewID.PushNotificationsPopupView)
					|| ViewManager.Instance.IsActiveView(ViewID.PushNotificationsPopupView)
					|| ViewManager.Instance.IsActiveView(ViewID.ConnectToFacebookPopupView)
					|| TutorialManager.Instance.IsInSequence
					|| !CelebrationManager.IsInNormalGameState
					|| ViewManager.Instance.IsOverlayOpen()))
			{
				i = 0;
				yield return null;
			}

			yield return null;
		}

		if (PlayerNotificationPopupManager.needShowChallengePopup)
		{
			// clear the screen first
			MainHUDView.ClearScreen();
			AnnouncementManager.Instance.ShowAnnouncement(WeeklyChallengeAnnouncement);

			PlayerNotificationPopupManager.needShowChallengePopup = false;
		}
	}

	/**
     * This method ensures the display of notification popups at times where it won't interfere
     * with other popups or events in play.
     */
	public void StartShowingPushNotificationsPopup()
	{
		// handles push notification popup for when platform is on editor or iOS
		if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			CoroutineRunner.RunCoroutine(DoShowPushNotificationsPopup());
		}

		// on Android, notification permissions are set directly instead
		else if (Application.platform == RuntimePlatform.Android)
		{
			NotificationsManager.Instance.SetNotificationPermissions();
			// Only the Android path clears the reschedule flag here.
			Account.Instance.HasRescheduledNotifPopup = false;
		}
	}

	/// <summary>
	/// Coroutine the shows the push notification popup
	/// </summary>
	/// <returns>The show push notifications popup.</returns>
	private IEnumerator DoShowPushNotificationsPopup()
	{
		needShowPushNotificationsPopup = true;
		// Recorded when the popup is queued, before the view actually opens.
		lastPopupShown = PopupType.PushNotes;

		// Waits only on the ceremony and card opening, not on other popups, so popups queued
		// together can open back to back.
		while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
		{
			yield return null;
		}

		MainHUDView.ClearScreen();

		ViewManager.Instance.AddView(ViewID.PushNotificationsPopupView);
		needShowPushNotificationsPopup = false;
	}

	/// <summary>
	/// Coroutine to shows the rate the app popup.
	/// 
	/// </summary>
	private IEnumerator DoShowRateTheAppPopup()
	{
		needShowRateTheAppPopup = true;
		lastPopupShown = PopupType.RateApp;

		while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
		{
			yield return null;
		}

		ViewManager.Instance.AddView(ViewID.RateTheAppPopupView);
		needShowRateTheAppPopup = false;
	}

	/// <summary>
	/// Coroutine to shows the connect to facebook popup.
	/// </summary>
	private IEnumerator DoShowConnectToFacebookPopup()
	{
		needShowConnectToFacebookPopup = true;
		lastPopupShown = PopupType.ConnectFb;

		while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
		{
			yield return null;
		}

		ViewManager.Instance.AddView(ViewID.ConnectToFacebookPopupView);
		needShowConnectToFacebookPopup = false;
	}

	/// <summary>
	/// Used to determine, if needed, when to show the rate app popup based on build version change since last open
	/// 
	/// If application version is new, we want to allow the rate prompt to show again.
	/// </summary>
	/// <param name="applicationVersion">Application version string</param>
	/// <param name="previousVersion">Previous version string, typically from PlayerPrefs</param>
	private void CheckApplicationVersion(string applicationVersion, string previousVersion)
	{
		// System.Version needs two to four numeric parts, so any other string throws here and ends
		// Initialize. For example, "1.2" against a stored "1.1" is newer, clears the dismissal and
		// stores "1.2". The same or an older build changes nothing.
		Version currentApplicationVersion = new Version(applicationVersion);
		Version previousApplicationVersion = new Version(previousVersion);

		bool isNewerBuild = currentApplicationVersion.CompareTo(previousApplicationVersion) > 0;
		if (isNewerBuild)
		{
			// reset rate my app reminder so it can show again
			HasDismissedRatePopup = false;
			// Saved only when newer, so after a downgrade the higher stored version is kept.
			PreviousBuildVersion = applicationVersion;
		}
	}
}
