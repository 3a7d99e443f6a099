/*
 * Shows one announcement object handed in through UpdateView. On close it records that
 * announcement as seen and chains to the next pending popup or back to normal play.
 */
using UnityEngine;

public class AnnouncementView : Evrivik.RCTM.Views.BaseView
{
	public enum ViewCommand
	{
		None,
		CloseView
	}

	private Announcement currentAnnouncement;

	[SerializeField]
	private RectTransform announcementAnchor;

	/// <summary>
	/// Switches the HUD to full view and makes the back button close this view.
	/// </summary>
	public override void TransitionIn( Copper.Module.ViewManagerSystem.ViewTransitionComplete onInComplete )
	{
		OnBackButtonPressed = UI_CloseButton;
		Copper.Module.ViewManagerSystem.ViewManager.Instance.UpdateView(
			ViewID.MainHUDView, 
			Evrivik.RCTM.Views.MainHUDView.UpdateViewCommand.ChangeToFullView
		);
		
		base.TransitionIn( onInComplete );
	}

	public override void TransitionOut( Copper.Module.ViewManagerSystem.ViewTransitionComplete onOutComplete )
	{
		// Needs currentAnnouncement to have been set by UpdateView first. A "CC" announcement also
		// sends the "StartNewChallenge" tutorial event.
		if (currentAnnouncement.GetAnnouncementType() == "CC")
		{
			Evrivik.RCTM.Events.EventSystem.Dispatch(TutorialEvent.Tutorial, "StartNewChallenge");
		}
		
		AnnouncementManager.Instance.UnloadAnnouncements();

		base.TransitionOut( onOutComplete );
	}

	public void UI_CloseButton()
	{
		CloseView();
	}

	private void CloseView()
	{
		Evrivik.RCTM.Player.Account.Instance.StoreLastSeenAnnouncement( currentAnnouncement );
		Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView( ViewID.AnnouncementView );

		// Only one follow-up opens, and the new rank popup takes precedence over title news. With
		// neither, the game returns to its normal state.
		if( Evrivik.RCTM.Social.LeaderboardsManager.Instance.ShouldShowNewRankPopup() ) {
			Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(
				ViewID.NewRankPopupView, Evrivik.RCTM.Social.LeaderboardsManager.Instance.NewRankData
			);
		} else if( Evrivik.RCTM.Social.SocialPlatformsManager.Instance.ShouldShowTitleNews() ) {
			Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(
				ViewID.PlayfabNewsPopupView, Evrivik.RCTM.Social.SocialPlatformsManager.Instance.TitleNews
			);
		} else {
			Evrivik.RCTM.Events.EventSystem.Dispatch( Evrivik.RCTM.GameState.GameStateEvent.NormalGameState );
		}
	}

	public override void UpdateView( object data )
	{
		if (data is Announcement)
		{
			currentAnnouncement = (Announcement)data;
			// Reparented without keeping its world position, so it takes the anchor's layout.
			currentAnnouncement.gameObject.transform.SetParent(announcementAnchor.gameObject.transform, false);
		}
		else if (data is ViewCommand)
		{
			ViewCommand command = (ViewCommand)data;

			switch (command)
			{
				case ViewCommand.CloseView:
					{
						CloseView();
					}
					break;
			}
		}
	}
}
