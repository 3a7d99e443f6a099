/*
 * Shows one news item in a popup. UpdateView takes a TitleNewsItem, keeps it and fills the title
 * and message texts. Closing the popup stores that item's NewsId in PlayerPrefsX under
 * SocialPlatformsManager.TitleNewsId. On the way out it frees memory and re-adds the menu
 * background, background transition and header transition views.
 */
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views
{
    public class PlayfabNewsPopupView : BaseView
    {
        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text messageText;

        /// <summary>
        /// Set only by UpdateView, and stays null until a TitleNewsItem is passed.
        /// </summary>
        private TitleNewsItem itemNews = null;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The back button closes the popup the same way as the close button, so the news id is
            // still recorded.
            OnBackButtonPressed = UI_CloseView;

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            MemoryCleaner.CleanMemory();

            ViewManager.Instance.AddView((int)ViewID.Menu_Background, null);
            ViewManager.Instance.AddView((int)ViewID.Menu_BackgroundTransition, null);
            ViewManager.Instance.AddView((int)ViewID.Menu_HeaderTransition, null);

            base.TransitionOut(onOutComplete);
        }

        public void UI_CloseView()
        {
            // The id is saved only when a news item was shown, so closing an empty popup leaves
            // the stored id unchanged.
            if (itemNews != null)
            {
                PlayerPrefsX.SetString(SocialPlatformsManager.TitleNewsId, itemNews.NewsId);
            }

            ViewManager.Instance.RemoveView((int)ViewID.PlayfabNewsPopupView, null);
        }

        public void UI_Facebook_LikeUs_Button()
        {
            SocialPlatformsManager.Instance.OnFacebookLikeButtonPressed();
        }

        #region Update View
        public override void UpdateView(object data)
        {
            if (data is TitleNewsItem)
            {
                // This local shadows the field, so the assignment below needs this. to reach the
                // field.
                TitleNewsItem itemNews = data as TitleNewsItem;
                if (itemNews != null)
                {
                    this.itemNews = itemNews;
                    // Title and Body are passed as localization keys, not shown as raw text.
                    titleText.text = Localization.Instance.GetLocalizedString(this.itemNews.Title);
                    messageText.text = Localization.Instance.GetLocalizedString(this.itemNews.Body);
                }
            }
        }
        #endregion
    }
}
