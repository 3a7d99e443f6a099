// Stand-in for Stan's Assets Android Native local notifications: scheduled notifications are recorded in a list and
// logged; nothing is shown.
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class AndroidNotificationBuilder
{
    public AndroidNotificationBuilder(int id, string title, string message, int time)
    {
        Id = id;
        Title = title;
        Message = message;
        Time = time;
    }

    public int Id { get; }
    public string Title { get; }
    public string Message { get; }

    /// <summary>Seconds from scheduling until it is shown.</summary>
    public int Time { get; }
}

public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
    readonly List<AndroidNotificationBuilder> scheduled = new List<AndroidNotificationBuilder>();

    /// <summary>Stand-in only (not an SDK member): the notifications scheduled and not cancelled.</summary>

    public void ScheduleLocalNotification(AndroidNotificationBuilder builder)
    {
        scheduled.RemoveAll(n => n.Id == builder.Id);
        scheduled.Add(builder);
        Debug.Log("[Android Native stand-in] ScheduleLocalNotification " + builder.Id + " in " + builder.Time + " s: " + builder.Title + ": " + builder.Message);
    }

    public void CancelLocalNotification(int id)
    {
        scheduled.RemoveAll(n => n.Id == id);
        Debug.Log("[Android Native stand-in] CancelLocalNotification " + id);
    }
}
