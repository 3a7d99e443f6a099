/*
 * Wraps Android local notification scheduling in a lazily created singleton that also listens for
 * application resume events. Scheduling and cancelling do nothing until the player has been asked
 * for notification permission. That flag is read from Account in Initialize or set through
 * SetNotificationPermissions. Enabling it stores the flag on Account and in PlayerPrefsX, then
 * sends an analytics event. Until Initialize runs, both flags stay false, so scheduling returns
 * early unless permission was just requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using SA.Common.Pattern;
using SA.Common.Util;

public class NotificationsManager : IEventObserver {
	/// <summary>
	/// PlayerPrefsX key under which local notification enablement is persisted.
	/// </summary>
	private const string NotificationLocal = "NOTIFICATIONS_LOCAL";

	private bool hasAskedForNotifications;
	private bool hasNotificationsLocal;

	private static NotificationsManager instance;
	public static NotificationsManager Instance {
		get {
			if (instance == null) {
				instance = new NotificationsManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Private so instances only come from Instance; the first access registers this object for
	/// ApplicationStateEvent.
	/// </summary>
	private NotificationsManager() {
		EventSystem.Register(this, new Type[] { typeof(ApplicationStateEvent) });
	}

	public void Initialize() {
		hasAskedForNotifications = Account.Instance.HasAskedForPushNotifications;
		hasNotificationsLocal = PlayerPrefsX.GetBool(NotificationLocal);

		ResetBadgeCount();
	}

	public void HandleEvent(IComparable gameEvent, object data) {
		if (gameEvent is ApplicationStateEvent) {
			ApplicationStateEvent command = (ApplicationStateEvent)gameEvent;
			switch (command) {
				case ApplicationStateEvent.ApplicationResumed:
					ResetBadgeCount();
					break;
			}
		}
	}

	public void SetNotificationPermissions() {
		RegisterNotifications();
	}

	/// <summary>
	/// The delay is the gap from now to the target converted to local time, in whole seconds: a
	/// target three days ahead gives 259200. An id of 0 takes a fresh one from IdFactory.NextId.
	/// </summary>
	public void ScheduleNotification(DateTime time, string message, int id = 0) {
		if (!hasAskedForNotifications) {
			// Don't schedule notifications untill user asks for permission
			return;
		}

		if (!hasNotificationsLocal) {
			RegisterNotifications();
		}

		DateTime localTime = time.ToLocalTime();
		int notificationId = (id == 0) ? IdFactory.NextId : id;
		int inSecond = System.Convert.ToInt32((localTime - DateTime.Now).TotalSeconds);

		AndroidNotificationBuilder notification = new AndroidNotificationBuilder(notificationId, UnityEngine.Application.productName, message, inSecond);
		Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notification);
	}

	public void CancelNotification(int id) {
		if (!hasAskedForNotifications) {
			// Don't schedule notifications untill user asks for permission
			return;
		}

		if (!hasNotificationsLocal) {
			RegisterNotifications();
		}

		Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(id);
	}

	private void RegisterNotifications() {
		EnableAndroidLocalNotifications();
	}

	private void ResetBadgeCount() {
	}

	/// <summary>
	/// Each call sets all three flags and sends the acceptance analytics event again, even when
	/// notifications were already enabled.
	/// </summary>
	private void EnableAndroidLocalNotifications() {
		Account.Instance.HasAskedForPushNotifications = true;
		hasAskedForNotifications = true;
		hasNotificationsLocal = true;

		PlayerPrefsX.SetBool(NotificationLocal, true);

		AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptsNotificationsEventName,
			new Dictionary<string, object> {
				{ "notificationsEnabled", true },
			});
	}
}
