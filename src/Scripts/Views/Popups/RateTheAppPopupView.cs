/*
 * Asks the player to rate the app with stars and routes the answer. A score of 3 or more opens the
 * store review page on iPhone or Android, and a lower score opens the FAQ. The player must pick a
 * star through UI_SelectStar before UI_OnRateClicked goes on; the deactivatedRate image shown on
 * entry marks that nothing has been picked yet. Every exit button sends the UserRatesAppEventName
 * event with the answer and star count, sets HasDismissedRatePopup and removes the view. Its
 * TransitionOut then frees memory, re-adds the menu background views and clears
 * IsShowingRatePopup.
 */
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using System;

namespace Evrivik.RCTM.Views
{
    public class RateTheAppPopupView : BaseView
    {
        [SerializeField]
        private Image[] stars;

        [SerializeField]
        private Image deactivatedRate;

        /// <summary>
        /// Becomes true on the first star selection and is not reset anywhere in this class.
        /// </summary>
        private bool hasRated = false;
        /// <summary>
        /// Holds the last index passed to UI_SelectStar, and is 0 until a star is picked.
        /// </summary>
        private int rateScore = 0;

        private const string IOSRatePage = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=YOUR_APP_STORE_ID&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software";
        private const string AndroidRatePage = "market://details?id=YOUR_ANDROID_PACKAGE_ID";

        /// <summary>
        /// Lowest score that sends the player to the store; scores below it go to the FAQ instead.
        /// </summary>
        private const int AdmissibleRateScore = 3;
        private const int DefaultStarCount = 0;

        private const string HelpshiftBaseLink = "https://support.example/a/rctm/";
        private const string HelpshiftPlatformParameterMarker = "p=";
        private const string HelpshiftPlatformiOSValue = "ios";
        private const string HelpshiftPlatformAndroidValue = "android";
        private const string LinkParameterMarker = "?";

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The back button counts as Later, so HasDismissedRatePopup ends up false.
            OnBackButtonPressed = UI_OnLaterClicked;

            PlayerNotificationPopupManager.Instance.IsShowingRatePopup = true;
            // Shown on each entry and hidden by the first UI_SelectStar call, which is the only
            // place hasRated is set.
            deactivatedRate.gameObject.SetActive(true);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            MemoryCleaner.CleanMemory();

            ViewManager.Instance.AddView((int)ViewID.Menu_Background, null);
            ViewManager.Instance.AddView((int)ViewID.Menu_BackgroundTransition, null);
            ViewManager.Instance.AddView((int)ViewID.Menu_HeaderTransition, null);

            PlayerNotificationPopupManager.Instance.IsShowingRatePopup = false;
            base.TransitionOut(onOutComplete);
        }

        #region Button Events
        public void UI_OnRateClicked()
        {
            if (!hasRated)
            {
                // Avoids stacking a second toast if one is already visible.
                if (!ViewManager.Instance.IsActiveView((int)ViewID.ToastMessage))
                {
                    ViewManager.Instance.AddView((int)ViewID.ToastMessage, L10N.Localization.Instance.GetLocalizedString("popup__rating__error"));
                }
                
                return;
            }

            if (rateScore >= AdmissibleRateScore)
            {
                // On any other platform a high score opens nothing, but the event is still sent
                // and the popup still closes.
                if (Application.platform == RuntimePlatform.IPhonePlayer
                    || Application.platform == RuntimePlatform.Android)
                {
                    string platformLink = (Application.platform == RuntimePlatform.IPhonePlayer) ? IOSRatePage : AndroidRatePage;
                    Application.OpenURL(platformLink);
                }
            }
            else
            {
                GoToFAQ();
            }

            // Set whether the store page or the FAQ was opened.
            PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = true;

            string eventName = AnalyticsConstants.UserRatesAppEventName;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("rateAppAnswer", "Yes");
            parameters.Add("rateAppStarCount", rateScore);

            AnalyticsWrapper.SendEvent(eventName, parameters);
            UI_CloseView();
        }

        public void UI_OnLaterClicked()
        {
            // False here, unlike Rate and Close, which set it to true.
            PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = false;

            string eventName = AnalyticsConstants.UserRatesAppEventName;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("rateAppAnswer", "Later");
            parameters.Add("rateAppStarCount", DefaultStarCount);

            AnalyticsWrapper.SendEvent(eventName, parameters);
            UI_CloseView();
        }
        public void UI_OnCloseClicked()
        {
            PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = true;

            string eventName = AnalyticsConstants.UserRatesAppEventName;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("rateAppAnswer", "No");
            parameters.Add("rateAppStarCount", DefaultStarCount);

            AnalyticsWrapper.SendEvent(eventName, parameters);
            UI_CloseView();
        }

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView((int)ViewID.RateTheAppPopupView, null);
        }

        public void UI_SelectStar(int index)
        {
            for (int i = 0; i < stars.Length; i++)
            {
                // Stars below the chosen index are hidden and the rest shown. With five stars and
                // index 3, stars 0 to 2 are hidden and stars 3 and 4 are shown.
                if (i <= index - 1)
                {
                    stars[i].gameObject.SetActive(false);
                }
                else
                {
                    stars[i].gameObject.SetActive(true);
                }
            }

            if (deactivatedRate.gameObject.activeSelf == true)
            {
                deactivatedRate.gameObject.SetActive(false);
                hasRated = true;
            }
            // The index itself is stored as the score, so index 3 gives a score of 3, which
            // reaches AdmissibleRateScore.
            rateScore = index;
        }
        #endregion

        #region Support
        private void GoToFAQ()
        {
            try
            {
                // Any exception from the Helpshift call falls back to opening the FAQ link through
                // Application.OpenURL.
                HelpshiftHelper.Instance.OpenFAQ();
            }
            catch (Exception)
            {
                string platformParameter = string.Empty;
                platformParameter = HelpshiftPlatformParameterMarker + HelpshiftPlatformAndroidValue;

                string globalFAQLink = HelpshiftBaseLink;

                if (platformParameter.Length > 0)
                {
                    // The resulting link is HelpshiftBaseLink followed by "?p=android".
                    globalFAQLink += LinkParameterMarker + platformParameter;
                }

                Application.OpenURL(globalFAQLink);
            }
        }
        #endregion
    }
}
