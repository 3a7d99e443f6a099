/*
 * Asks the player whether to allow push notifications and records the answer in Account flags and
 * an analytics event. Opening the popup marks it as showing and sets HasRescheduledNotifPopup.
 * Accept and No clear that flag again, while Later and the back button leave it set. Each answer
 * sends the PushNotePopupEventName event with pNPopupAnswer set to Accept, Later or No, then
 * removes the view. Removing the view runs TransitionOut, which re-adds the menu background views
 * and clears the showing flag.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Events;

public class PushNotificationsPopupView : BaseView
{
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        // The back button counts as Later, so it is logged that way and the rescheduled flag stays
        // true.
        OnBackButtonPressed = UI_LaterButton;

        PlayerNotificationPopupManager.Instance.IsShowingPushNotPopup = true;
        // Set before any answer; only UI_AcceptButton and UI_Close reset it.
        Account.Instance.HasRescheduledNotifPopup = true;

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        ViewManager.Instance.AddView((int)ViewID.Menu_Background, null);
        ViewManager.Instance.AddView((int)ViewID.Menu_BackgroundTransition, null);
        ViewManager.Instance.AddView((int)ViewID.Menu_HeaderTransition, null);

        MemoryCleaner.CleanMemory();

        // Cleared here rather than in the button handlers, so every removal of the view resets it.
        PlayerNotificationPopupManager.Instance.IsShowingPushNotPopup = false;

        base.TransitionOut(onOutComplete);
    }

    #region Button Events
    public void UI_AcceptButton()
    {
        NotificationsManager.Instance.SetNotificationPermissions();
        Account.Instance.HasRescheduledNotifPopup = false;

        string eventName = AnalyticsConstants.PushNotePopupEventName;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("pNPopupAnswer", "Accept");

        AnalyticsWrapper.SendEvent(eventName, parameters);
        ViewManager.Instance.RemoveView((int)ViewID.PushNotificationsPopupView, null);
    }

    public void UI_LaterButton()
    {
        string eventName = AnalyticsConstants.PushNotePopupEventName;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("pNPopupAnswer", "Later");

        AnalyticsWrapper.SendEvent(eventName, parameters);
        ViewManager.Instance.RemoveView((int)ViewID.PushNotificationsPopupView, null);
    }

    public void UI_Close()
    {
        // Unlike Later, No also marks notifications as dismissed.
        Account.Instance.HasDismissedNotifications = true;
        Account.Instance.HasRescheduledNotifPopup = false;

        string eventName = AnalyticsConstants.PushNotePopupEventName;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("pNPopupAnswer", "No");

        AnalyticsWrapper.SendEvent(eventName, parameters);
        ViewManager.Instance.RemoveView((int)ViewID.PushNotificationsPopupView, null);
    }
    #endregion
}
