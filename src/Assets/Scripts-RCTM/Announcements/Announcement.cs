/*
 * A component on each announcement prefab. AnnouncementManager checks its serialized type and
 * version number against the current season and the player's last seen announcement. Its button
 * handlers close the announcement view when it is active, or forward a Facebook like.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;

public class Announcement : MonoBehaviour {

	[SerializeField]
	private string announcementType;

	[SerializeField]
	private int announcementVersionNumber;

	#region GETs
	public string GetAnnouncementType() {
		return this.announcementType;
	}

	public int GetAnnouncementVersionNumber() {
		return this.announcementVersionNumber;
	}
	#endregion

	#region Buttons
	public void UI_Generic_Close_AnnouncementView_Function_Button(){
		if(ViewManager.Instance.IsActiveView((int)ViewID.AnnouncementView)){
			ViewManager.Instance.UpdateView((int)ViewID.AnnouncementView, AnnouncementView.ViewCommand.CloseView);
		}
	}

	public void UI_Facebook_LikeUs_Button(){
		SocialPlatformsManager.Instance.OnFacebookLikeButtonPressed();
	}
	#endregion
}
