/*
 * Decides whether a seasonal announcement prefab, or one of type CC, should pop up once the game
 * reaches its normal state, and shows it through ViewManager. On NormalGameState it fetches the
 * PlayFab inventory. A gift item opens the gift view; if that view is not active, a valid
 * announcement is shown. If neither view is up, a leaderboard rank popup or title news may follow.
 * Prefabs load from the AnnouncementViewList resource into a name-keyed map whenever a query finds
 * the map empty. Validity compares each prefab's type and version with the season and with the
 * last announcement recorded on the Account.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using PlayFab.ClientModels;
using UnityEngine;

public class AnnouncementManager : IEventObserver {
	private static AnnouncementManager instance;

	private Type[] eventsToListen = new Type[]{typeof(GameStateEvent)};
	
	private string ANNOUNCEMENT_PREFABS_PATH = "Announcements/";
	private string ANNOUNCEMENT_VIEW_LIST = "AnnouncementViewList";

	private Dictionary<string, GameObject> announcementPrefabs = new Dictionary<string, GameObject>();

	public AnnouncementManager() {
		// Registering here means the first access to Instance subscribes to GameStateEvent.
		// Dispose unregisters and drops the singleton, so the next access subscribes again.
		EventSystem.Register(this, eventsToListen);
	}

	~AnnouncementManager() {
		EventSystem.Unregister(this, eventsToListen);
	}

	public void Initialize() {
	}

	private void InitializeAnnouncementPrefabs(){
		announcementPrefabs.Clear();
		GameObject announcementViewListGameObject = Resources.Load<GameObject>(ANNOUNCEMENT_PREFABS_PATH + ANNOUNCEMENT_VIEW_LIST);
		AnnouncementViewList announcementViewList = announcementViewListGameObject.GetComponent<AnnouncementViewList>();
		for(int i = 0; i < announcementViewList.AnnouncementPrefabs.Count; i++){
			// Keyed by prefab name, so two prefabs with the same name make Dictionary.Add throw.
			announcementPrefabs.Add(announcementViewList.AnnouncementPrefabs[i].gameObject.name, announcementViewList.AnnouncementPrefabs[i].gameObject);
		}
	}

	public void UnloadAnnouncements(){
		MemoryCleaner.CleanMemory();
	}

	public bool HasAnnouncementToShow(){
		// An empty map triggers a load on every call, so a list with no prefabs is reloaded each
		// time.
		if(announcementPrefabs.Count == 0){
			InitializeAnnouncementPrefabs();
		}

		foreach(string key in announcementPrefabs.Keys){
			if(HasAnnouncementToShow(key)){
				return true;
			}
		}
		UnloadAnnouncements();
		return false;
	}

	public bool HasAnnouncementToShow(string announcementStr){
		if(announcementPrefabs.Count == 0){
			InitializeAnnouncementPrefabs();
		}
		// Indexing throws KeyNotFoundException for a name that is not in the list; the null check
		// only covers an entry whose prefab is missing.
		GameObject goOfAnnouncement = announcementPrefabs[announcementStr];
		if(goOfAnnouncement == null){
			return false;
		}
		Announcement announcement = goOfAnnouncement.GetComponent<Announcement>();
		if(!IsAnnouncementValid(announcement)){
			return false;
		}

		return true;
	}

	public bool ShowAnnouncement(string announcementStr){
		if(announcementPrefabs.Count == 0){
			InitializeAnnouncementPrefabs();
		}
		// The prefab is instantiated before it is validated; on rejection UnloadAnnouncements runs
		// and false is returned.
		GameObject goOfAnnouncement = UnityEngine.Object.Instantiate(announcementPrefabs[announcementStr]);
		Announcement announcement = goOfAnnouncement.GetComponent<Announcement>();
		if(!IsAnnouncementValid(announcement)){
			UnloadAnnouncements();
			return false;
		}
		// The Announcement component is the data handed to AnnouncementView.
		ViewManager.Instance.AddView((int)ViewID.AnnouncementView, announcement);
		return true;
	}

	public void HandleEvent(IComparable gameEvent, object data) {
		if(gameEvent is GameStateEvent) {
			switch((GameStateEvent)gameEvent) {
				case GameStateEvent.NormalGameState:
				// Only NormalGameState is handled, and the inventory result arrives in
				// OnSuccessAction.
				SocialInventoryManager.Instance.GetUserInventory(OnSuccessAction, null);
				break;
			}
		}
	}

	private void OnSuccessAction(List<ItemInstance> itemsInInventory){
		if(itemsInInventory != null && itemsInInventory.Count > 0){
			Log("Found some items in the inventory: " + itemsInInventory.Count);
			for (int i = 0; i < itemsInInventory.Count; ++i) {
				// The first item whose id contains Gift opens the gift view, with the whole
				// inventory list as its data; the break keeps it to one view.
				if (itemsInInventory[i].ItemId.Contains("Gift")) {
					SocialGiftView.SocialGiftUpdateViewData data = new SocialGiftView.SocialGiftUpdateViewData();

					data.command = SocialGiftView.SocialGiftUpdateViewCommand.InitializeSocialGiftView;
					data.data = itemsInInventory;
					
					ViewManager.Instance.AddView((int)ViewID.SocialGiftView, data);
					break;
				}
			}
		} else {
			Log("No item found in user inventory");
		}

		
		// The announcement is skipped while the gift view is open, so gifts take priority.
		if(!ViewManager.Instance.IsActiveView((int)ViewID.SocialGiftView) && HasAnnouncementToShow()) {
			ReadyToShowAnnouncement();
		}
		
		// The rank popup wins over title news, and both wait until neither the gift view nor the
		// announcement view is active.
		if (!ViewManager.Instance.IsActiveView((int)ViewID.SocialGiftView) && !ViewManager.Instance.IsActiveView((int)ViewID.AnnouncementView) && LeaderboardsManager.Instance.ShouldShowNewRankPopup()) {
			ViewManager.Instance.AddView((int)ViewID.NewRankPopupView, LeaderboardsManager.Instance.NewRankData);
		} else if (!ViewManager.Instance.IsActiveView((int)ViewID.SocialGiftView) && !ViewManager.Instance.IsActiveView((int)ViewID.AnnouncementView) && SocialPlatformsManager.Instance.ShouldShowTitleNews()) {
			ViewManager.Instance.AddView((int)ViewID.PlayfabNewsPopupView, SocialPlatformsManager.Instance.TitleNews);
		}
	}

	public void ReadyToShowAnnouncement(){
		if(announcementPrefabs.Count == 0){
			InitializeAnnouncementPrefabs();
		}
		// Shows the first valid prefab in dictionary enumeration order, then stops.
		foreach(string key in announcementPrefabs.Keys){
			if(HasAnnouncementToShow(key)){
				ShowAnnouncement(key);
				return;
			}
		}
		UnloadAnnouncements();
		// Reached only when no prefab is valid; NormalGameState then goes to every registered
		// observer, this manager included.
		EventSystem.Dispatch(GameStateEvent.NormalGameState);
	}

	public void Dispose() {
		EventSystem.Unregister(this, eventsToListen);
		// Clearing the field lets Instance build a fresh manager that registers again.
		instance = null;
	}

	#region Properties	
	public static AnnouncementManager Instance {
		get {
			if (instance == null) {
				instance = new AnnouncementManager();
			}
			return instance;
		}
	}
	#endregion

	#region Private Methods
	private bool IsAnnouncementValid(Announcement announcement){
		// Type CC skips the season and version checks. It also clears the challenge popup flag,
		// and it is valid only while the challenge state is New.
		if(announcement != null && announcement.GetAnnouncementType() == "CC") {
			PlayerNotificationPopupManager.needShowChallengePopup = false;
			return ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New;
		}
		else if (announcement == null || SeasonalManager.Instance.Seasonal != announcement.GetAnnouncementType() ||
			(Account.Instance.GetLastAnnouncementVersionSeen() >= announcement.GetAnnouncementVersionNumber() && 
			Account.Instance.GetLastAnnouncementTypeSeen() == announcement.GetAnnouncementType())
		){
			// Other types must match SeasonalManager's current seasonal value. If the last seen
			// type equals this type and was version 3, a version 3 prefab is hidden but version 4
			// is shown; a different last seen type shows it regardless of version.
			return false;
		}
		return true;
	}
	#endregion

	#region Logging
	private void Log(object message) {
	}
	#endregion
}
