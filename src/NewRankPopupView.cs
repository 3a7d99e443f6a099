/*
 * Popup announcing the player's new leaderboard rank. UpdateView takes a NewRankLeaderboardData
 * and picks a title, a message and a rank image for first, second, third or any lower rank. The
 * message names either the local or the global leaderboard. Leaving the view marks the leaderboard
 * popup as shown. Closing it dispatches the normal game state and may open the title news popup.
 */
using Copper.Module.ViewManagerSystem;
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class NewRankPopupView : BaseView
    {
        static readonly string GlobalRanking = "view__leaderboard_global";
        static readonly string LocalRanking = "view__leaderboard_local";

        [SerializeField] Text rankedText;
        [SerializeField] Text messageText;
        [SerializeField] Image[] rankImages;
        /// <summary>
        /// This array and rankMessageLocalization share one slot order: 0 to 2 for ranks one to
        /// three, and 3 for every other rank.
        /// </summary>
        string[] rankTitleLocalization = new string[]
        {
            "view__leaderboard_pop_up__first",
            "view__leaderboard_pop_up__second",
            "view__leaderboard_pop_up__third",
            "view__leaderboard_pop_up__ten",
        };

        string[] rankMessageLocalization = new string[]
        {
            "view__leaderboard_pop_up__first_message",
            "view__leaderboard_pop_up__second_message",
            "view__leaderboard_pop_up__third_message",
            "view__leaderboard_pop_up__ten_message",
        };

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // Assigned with =, which replaces any earlier back-button handler instead of adding to
            // it.
            OnBackButtonPressed = UI_CloseView;
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            LeaderboardsManager.Instance.DoesPopupHasBeenShown = true;
            base.TransitionOut(onOutComplete);
        }

        public override void UpdateView(object data)
        {
            // Any other data type is ignored, and the previous texts stay in place.
            if (data is NewRankLeaderboardData)
                SetRankedData(data as NewRankLeaderboardData);
            
        }
        
        void SetRankedData(NewRankLeaderboardData data)
        {
            // Rank 1 maps to slot 0, rank 3 to slot 2, and rank 7 to slot 3. data.rank is expected
            // to be 1 or more, since rank 0 would give slot -1.
            int rank = data.rank <= 3 ? data.rank - 1 : 3;

            rankedText.text = Localization.Instance.GetLocalizedString(rankTitleLocalization[rank]);

            string ranking = Localization.Instance.GetLocalizedString(data.type == LeaderboardType.Local ? LocalRanking : GlobalRanking);
            // The localized message gets the player's name as argument 0 and the localized
            // leaderboard label as argument 1.
            messageText.text = string.Format(Localization.Instance.GetLocalizedString(rankMessageLocalization[rank]), data.name, ranking);

            // Only the image at the chosen slot stays active, so rankImages must follow the same
            // slot order as the localization arrays.
            for (int i = 0, imax = rankImages.Length; i < imax; ++i)
                rankImages[i].gameObject.SetActive(i == rank);
        }

        #region BUTTON CALLBACKS

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView(ViewID.NewRankPopupView);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);

            // Checked after this popup is removed and the normal state is dispatched. The current
            // title news is passed as the new popup's data.
            if (SocialPlatformsManager.Instance.ShouldShowTitleNews())
                ViewManager.Instance.AddView(ViewID.PlayfabNewsPopupView, SocialPlatformsManager.Instance.TitleNews);
        }

        #endregion
    }
}
