/*
 * Schedules a fixed series of retention notifications at one, three, seven, fourteen and
 * twenty-eight days after the current time. A coroutine polls TimeManager once per frame until it
 * returns a time. Then, for each entry, it cancels and reschedules using an id taken from the
 * message key's hash.
 */
using System.Collections;
using Copper.Utils;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;

public struct RetentionNotification {
	public string messageKey;
	public float time;

	public RetentionNotification(string messageKey, float time) {
		this.messageKey = messageKey;
		this.time = time;
	}
}

public static class RetentionNotificationsScheduler {
	private static RetentionNotification[] notifications = new [] {
		// Schedules for: 
		//D1 - D3 - D7 - D14 - D28
		new RetentionNotification("pushnotes__d1", 1.0f),
		new RetentionNotification("pushnotes__d3", 3.0f),
		new RetentionNotification("pushnotes__d7", 7.0f),
		new RetentionNotification("pushnotes__d14", 14.0f),
		new RetentionNotification("pushnotes__d28", 28.0f)
	};

	public static void Schedule() {
		CoroutineRunner.RunCoroutine(DelayedSchedule());
	}

	static IEnumerator DelayedSchedule() {
		var currentTime = TimeManager.Instance.GetDateTime();
		while (currentTime == null) {
			yield return null;
			currentTime = TimeManager.Instance.GetDateTime();
		}

		for (int i = 0; i < notifications.Length; i++) {
			var messageKey = notifications[i].messageKey;
			// A hash of 0 would make ScheduleNotification assign a fresh id instead of this one.
			var notificationId = messageKey.GetHashCode();
			NotificationsManager.Instance.CancelNotification(notificationId);
			NotificationsManager.Instance.ScheduleNotification(currentTime.Value.AddDays(notifications[i].time), Localization.Instance.GetLocalizedString(messageKey), notificationId);
		}
	}
}
