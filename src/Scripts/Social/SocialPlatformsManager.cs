/*
 * Runs the game's online account flow as a lazily created singleton. It connects a gaming network
 * (or an editor emulation of one), then Facebook, then logs into PlayFab with a custom id taken
 * from whichever network is active, falling back to a device id kept in PlayerPrefs. After login
 * it links accounts and reads checksum, timestamp and version keys from PlayFab user data.
 * LoadUserData compares these with their PlayerPrefs copies to either keep local saves or download
 * and replace them. Uploads go through SocialManager or through batched PlayFab writes, and every
 * write passes SetPlayfabUserData, whose isUploadingData flag lets only one request run at a time.
 * Game state events toggle IsInLoadingScreen, which gates saving, and switching Facebook on or off
 * uploads local data before the PlayFab identity changes.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Player;
using System.Collections.Generic;
using Evrivik.RCTM.GameState;
using System.Text;
using System;
using System.Linq;

using Evrivik.RCTM.Events;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.IAP;

using PlayFab;
using PlayFab.ClientModels;
using Evrivik.RCTM.Social;
using System.Collections;

namespace Evrivik.RCTM.Social
{

	/// <summary>
	/// Receives GameStateEvent notifications through HandleEvent; the private constructor registers
	/// for them, so they start on the first access to Instance.
	/// </summary>
	public class SocialPlatformsManager :  IEventObserver
	{
		/// <summary>
		/// Upper bound on a batch's estimated size in UploadInBatchesAsynch, where each value
		/// counts as two bytes per character and keys are not counted; a batch is sent before
		/// adding an entry would reach this total.
		/// </summary>
		public static readonly int MAX_PACKAGE_SIZE = 299900;
		/// <summary>
		/// Written to PlayFab together with the checksum and timestamp keys, and read back by
		/// RetrievePlayerSaveGameInfo into GameVersionUtils.
		/// </summary>
		private static readonly string PLAYER_SAVE_GAME_VERSION_KEY = "000GameVersionSaved";
		/// <summary>
		/// PlayFab user data key holding a comma separated list of earlier PlayFab ids tied to the
		/// current account, maintained by TrackPlayfabIdChanges.
		/// </summary>
		private static readonly string PLAYFAB_ASSOCIATED_IDS_KEY = "000KnownPlayfabIds";
		/// <summary>
		/// PlayerPrefs key for the custom id used when no social network is active; it is filled
		/// once from the device identifier and then reused.
		/// </summary>
		private static readonly string PLAYER_LOCAL_ID_KEY = "PlayerLocalID";
		/// <summary>
		/// PlayerPrefs record of which PlayFab id the local saves were last checksummed for;
		/// LoadUserData treats a different non-empty id as invalid local data.
		/// </summary>
		private static readonly string PLAYER_SAVE_GAME_PLAYER_ID_KEY = "SaveGamePlayerId";
		/// <summary>
		/// Used both as a PlayerPrefs key and as a PlayFab user data key, so the local and server
		/// copies of the last save time can be compared.
		/// </summary>
		private static readonly string PLAYER_SAVE_GAME_TIMESTAMP_KEY = "SaveGameTimestamp";
		/// <summary>
		/// Like the timestamp key, stored locally and on the server; equality with a freshly
		/// calculated checksum is what lets local saves win.
		/// </summary>
		private static readonly string PLAYER_SAVE_GAME_CHECKSUM_KEY = "SaveGameChecksum";
		private const string PrefabPath = "Social/SocialManager";
		private static readonly string FacebookAppPackageName = "com.facebook.katana";
		/// <summary>
		/// Static field initializers run in textual order, so this is read before the next field is
		/// computed; changing it later at runtime does not turn emulation on.
		/// </summary>
		private static bool emulationOn = false; // Flag for testing Gaming Network in editor
		/// <summary>
		/// True only inside the editor with emulationOn set; every emulation check in this class
		/// reads this value.
		/// </summary>
		private static bool emulateGamingNetworkInEditor = UnityEngine.Application.isEditor && emulationOn;
		/// <summary>
		/// Chooses the emulated result in EmulateLinkToGamingNetwork: connected when true, failed
		/// connection when false.
		/// </summary>
		private static bool willConnectToGamingNetwork = true;
		private static bool gamingNetworkConnected = false;
		public static bool displayErrorMessages = false;
		public static bool displayImportantErrorMessages = false;
		/// <summary>
		/// Time.unscaledTime of the last GetUserData request; each coroutine that reads user data
		/// waits until waitBetweenGetUserDataCalled seconds have passed since then.
		/// </summary>
		private static float lastTimeGetUserDataCalled = 0;
		/// <summary>
		/// Minimum spacing in seconds between GetUserData requests. Example: last call at 10.5, now
		/// 11.2, elapsed 0.7 is at most 2, so the coroutine waits 1.3 seconds before sending.
		/// </summary>
		private static float waitBetweenGetUserDataCalled = 2f;

		/// <summary>
		/// Creates the single instance on first read; that first access is also when GameStateEvent
		/// registration and the PlayfabId change subscription happen.
		/// </summary>
		public static SocialPlatformsManager Instance {
			get {
				if (instance == null) {
					instance = new SocialPlatformsManager ();
				}
				return instance;
			}
		}

		private static SocialPlatformsManager instance;

		// PLAYER BASIC INFO
		private Dictionary<PlayerSaveGameKeyType, string> playerSaveGameInfo = new Dictionary<PlayerSaveGameKeyType, string> ();
		/// <summary>
		/// The active player's summary; changing its PlayfabId raises OnPlayfabIdChanged, which
		/// records the old id on the server.
		/// </summary>
		public PlayerBasicInfo PlayerBasicInfo = new PlayerBasicInfo();
		/// <summary>
		/// Holds the other account's summary during an identity switch;
		/// TakeLocalSaveGameOnFacebookConnected and SetPlayerBasicInfo copy it into PlayerBasicInfo
		/// and then replace it with a fresh instance.
		/// </summary>
		public PlayerBasicInfo OnlinePlayerBasicInfo = new PlayerBasicInfo();

		// Local game data right before Facebook connection.
		private Dictionary<StringBuilder, StringBuilder> localUserSavegame = new Dictionary<StringBuilder, StringBuilder>();

		// Player keys and data.
		public List<string> userSaveGameKeys = new List<string>();

		// Save game upload try attempts.
		private int maxNumberOfRetries = 1;
		/// <summary>
		/// Gates SaveGame and CanSaveGame; it is cleared while the PlayFab identity is changing and
		/// set again once the kept save data is in place.
		/// </summary>
		public bool AllowSaving = true;

		/// <summary>
		/// Starts true and is flipped by HandleEvent; while true, SaveGame drops data unless
		/// overridden and DoToggleFacebookConnectionStatus does nothing.
		/// </summary>
		public bool IsInLoadingScreen = true;
		/// <summary>
		/// Cleared while a Facebook connect or disconnect is in progress and restored at the end of
		/// each completion path.
		/// </summary>
		private bool canManageFacebookConnection = true;

		// Social Data objects.
		SocialManager socialManager;
		private List<FriendInfo> friendsList = new List<FriendInfo> ();
		/// <summary>
		/// Counts Facebook relink attempts after friend list errors; with maxNumberOfRetries at 1
		/// the &lt;= test allows two attempts before it resets to 0 and the cycle can start again.
		/// </summary>
		private int numberOfFacebookTries = 0;
		private int numberOfGaminNetworkTries = 0;
		/// <summary>
		/// Set when the PlayFab identity is about to change; LoginToPlayfabAndLoadPlayerData then
		/// inspects the target account before adopting its id instead of linking straight away.
		/// </summary>
		private bool SwitchPlayfabIDs = false;
		/// <summary>
		/// Set on ParkEntered; afterwards the HUD is cleared when the save choice popup opens, and
		/// a Facebook name change is passed on to SetPlayerName.
		/// </summary>
		private bool hasEnteredPark = false;
		/// <summary>
		/// Set after the first ParkBeingEntered; later Initialize calls skip network connection and
		/// go straight to linking, and StartAnalytics sends its one-time events only before it is
		/// set.
		/// </summary>
		private bool HasLoadedAtLeastOnce = false;
		/// <summary>
		/// Set by the reset and batch upload coroutines; UploadInBatches returns at once while it
		/// is true, without calling its callback.
		/// </summary>
		private bool isInUploadingProcess = false;

		/// <summary>
		/// Set by OnAuthFacebook when the SDK reports a login and cleared by DisconnectFacebook; it
		/// has first priority in GetPlayfabLoginCredentials and GetPlayerName.
		/// </summary>
		public bool IsFacebookConnectionActive = false;
		/// <summary>
		/// Set after the first OnAuthFacebook; it stops OnInitFacebook from forcing a logout and
		/// login again on a later SDK initialization.
		/// </summary>
		private bool facebookAuthenticatedEarlier = false;

		private DateTime? LastPlayDateTime = null;
		/// <summary>
		/// Newest title news item from PlayFab, or null when none was returned.
		/// </summary>
		private TitleNewsItem titleNews = null;
		/// <summary>
		/// Guards AsyncResetAllSaves; a second reset started while one runs ends immediately.
		/// </summary>
		public bool isResettingAllSaves = false;
		/// <summary>
		/// Read only when the running reset finishes, so a second ResetAllSaves call during a reset
		/// replaces it and that later callback is the one invoked.
		/// </summary>
		private Action ResetAllSavesCallbackAction = null;
		/// <summary>
		/// True from the moment SetPlayfabUserData sends a request until its success or error
		/// callback; coroutines wait for it to clear before writing, because a write made while it
		/// is set is refused.
		/// </summary>
		private bool isUploadingData=false;


		private SocialPlatformsManager () {
			
			EventSystem.Register (this, typeof(GameStateEvent));
			PlayerBasicInfo.OnPlayfabIdChanged += OnPlayfabIdChanged;
		}

		/// <summary>
		/// Saving needs the park to be loaded, saving to be allowed and a PlayFab login.
		/// </summary>
		public bool CanSaveGame () {
			return !IsInLoadingScreen && AllowSaving && IsPlayfabConnected ();
		}

		/// <summary>
		/// Unlike CanSaveGame this ignores AllowSaving, but needs the SocialManager created in
		/// Initialize.
		/// </summary>
		public bool CanUploadData (bool overrideLoadingScreen) {
			return (socialManager != null && ( overrideLoadingScreen || !IsInLoadingScreen) && IsPlayfabConnected ());
		}

		public bool CanManageFacebookConnection {
			get { return canManageFacebookConnection; }
			set { canManageFacebookConnection = value; }
		}

		/// <summary>
		/// The emulated flag counts only during editor emulation; otherwise the gaming service
		/// itself is asked.
		/// </summary>
		public bool IsGamingNetworkConnected () {
			return((emulateGamingNetworkInEditor == true) && gamingNetworkConnected) || UM_GameServiceManager.Instance.IsConnected;
		}

		/// <summary>
		/// Returns the live list, not a copy, so friend retrieval and CleanFriendsList change what
		/// callers hold.
		/// </summary>
		public List<FriendInfo> GetFriendsList () {

			return friendsList;
		}

		/// <summary>
		/// Undoes the subscriptions made in the constructor and StartAnalytics.
		/// </summary>
		~SocialPlatformsManager () {
			
			SocialEventManager.OnFriendsRetrieved -= SendFriendsAnalytics;
			SocialEventManager.OnFacebookAuthenticated -= SendFacebookConnectionAnalytics;
			SocialEventManager.OnGamingCenterAuthenticated -= SendGameCenterConnectionAnalytics;
			socialManager = null;
			EventSystem.Unregister (this, typeof(GameStateEvent));
			PlayerBasicInfo.OnPlayfabIdChanged -= OnPlayfabIdChanged;
		}

		public PlayFab.ClientModels.TitleNewsItem TitleNews{
			get{ return titleNews; }
		}

		/// <summary>
		/// True when the player is above level 1, news exists, and the stored seen id differs; the
		/// empty default means news shows until this item's NewsId is stored under TitleNewsId.
		/// </summary>
		public bool ShouldShowTitleNews () {
			return ((Evrivik.RCTM.Player.Account.Instance.PlayerLevel > 1) && 
				(titleNews != null) && 
				(PlayerPrefs.GetString(TitleNewsId, string.Empty) != titleNews.NewsId));
		}

		public static readonly string TitleNewsId = "TitleNewsId";

		public string GetPlayerName () {
			// Precedence: Facebook first name, then the emulated name, then the gaming network
			// name, then a fixed default.
			return (IsFacebookConnectionActive && SPFacebook.Instance.userInfo != null) ? SPFacebook.Instance.userInfo.FirstName : ((emulateGamingNetworkInEditor == true) && gamingNetworkConnected) ? "EmulatedPlayer" : IsGamingNetworkConnected() ? UM_GameServiceManager.Instance.Player.Name : "Player";
		}

		/// <summary>
		/// Entry point of the account flow. It creates the SocialManager once and keeps it across
		/// scene loads, then picks a route: reload links directly, mobile or emulation tries the
		/// gaming network first, and other platforms go straight to Facebook or PlayFab.
		/// </summary>
		public void Initialize()
		{
			EventSystem.Dispatch<LoadingEvents>(LoadingEvents.GameDataChecking, null);
			if (socialManager == null) {

				GameObject instance = GameObject.Instantiate(Resources.Load<GameObject>(PrefabPath));
				this.socialManager = instance.GetComponent<SocialManager>();
				GameObject.DontDestroyOnLoad(this.socialManager);
			}

			// After the first park load the PlayFab login already exists, so only linking and save
			// loading are rerun.
			if (HasLoadedAtLeastOnce == true) {

				SocialAccountLinkingManager.LinkAllSocialAccounts (CompleteInitialization);

			} else if (emulateGamingNetworkInEditor || (Application.platform == RuntimePlatform.IPhonePlayer) || (Application.platform == RuntimePlatform.Android)) {

				// First of all, try to connect to gaming network
				if (emulateGamingNetworkInEditor == true) {

					EmulateLinkToGamingNetwork ();
					
				} else {

					// Handlers are registered before Connect so neither outcome is missed;
					// GamingNetworkPostConnectionHandling removes them once either fires.
					RegisterGamingNetworkEvents ();
					UM_GameServiceManager.Instance.Connect ();
				}

			} else {
				AttemptFacebookInit ();
			}
		}

		public void ParkExited () {
			if (socialManager != null) {
				socialManager.ParkExited ();
			}
		}

		private void EmulateLinkToGamingNetwork () {

			if (willConnectToGamingNetwork == true) {
				OnGamingNetworkPlayerConnected ();
			} else {
				OnGamingNetworkPlayerFailedConnection ();
			}
		}

		/// <summary>
		/// Completion callback of account linking. It clears SwitchPlayfabIDs, connects the store
		/// and analytics, and after the minimum version loads it continues to the save info check.
		/// </summary>
		public void CompleteInitialization () {
			SwitchPlayfabIDs = false;
			InAppPurchaseManager.Instance.ConnectToStore ();
			AnalyticsWrapper.InitializeSDKs ();
			TitleDataManager.Instance.LoadMinVersion (ContinuePlayerSaveGameLoading);
		}

		private void ContinuePlayerSaveGameLoading () {
			// Success and failure both lead to LoadUserData; on failure the server checksum and
			// timestamp stay empty, so LoadUserData decides from local data alone.
			CoroutineRunner.RunCoroutine (RetrievePlayerSaveGameInfo (LoadUserData, LoadUserData));
		}

		/// <summary>
		/// Facebook is only re-initialized when settings say it was authenticated; otherwise
		/// PlayFab login uses the gaming network id or the device id.
		/// </summary>
		private void AttemptFacebookInit () {
			if (Settings.Instance.UserSettingsData.facebookAuthenticated) {
				InitFacebook ();
			} else {
				LoginToPlayfabAndLoadPlayerData ();
			}
		}

		// Gaming Network Player connected
		private void OnGamingNetworkPlayerConnected () {

			// Shared continuation: unregister the gaming network handlers, go on to Facebook or
			// PlayFab, then report the gaming center result.
			Action GamingNetworkPostConnection = delegate() {
				GamingNetworkPostConnectionHandling ();
				// Authenticated does not mean a successful user authentication...
				SocialEventManager.DispatchGamingCenterAuthenticated(true);
			};

			gamingNetworkConnected = true;

			// Facebook method has precedence
			if (!Settings.Instance.UserSettingsData.facebookAuthenticated && !Settings.Instance.UserSettingsData.gamingNetworkAuthenticatedLastSession) {
				// Facebook has not been used - look for stored data - if it is the first time login, there will be no data
				Settings.Instance.UserSettingsData.gamingNetworkAuthenticatedLastSession = true;
				// Persisting the flag makes later sessions skip this reconciliation branch.
				Settings.Instance.SaveSettings(Settings.Instance.UserSettingsData);

				CopyPlayerBasicInfoFromUserSave();

				localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves ();
				if (localUserSavegame.Count == 0) {
					// With no local saves there is nothing to reconcile, so the normal
					// continuation runs.
					GamingNetworkPostConnection ();
				} else {
					// Makes the coming PlayFab login compare these local saves with the gaming
					// network account's server data before adopting its id; when PlayFab is not
					// yet logged in, ForceLocalGameUpload runs the continuation at once.
					SwitchPlayfabIDs = true;
					if (socialManager != null) {
						ForceLocalGameUpload (GamingNetworkPostConnection);
					}
					// Saving stays off until the player's data choice is settled in
					// TakeLocalSaveGameOnFacebookConnected or the server save path.
					AllowSaving = false;
				}

			} else {
				GamingNetworkPostConnection ();
			}
		}

		/// <summary>
		/// A failed or dropped connection clears the remembered session, so the next successful
		/// connection goes through the reconciliation branch again.
		/// </summary>
		private void OnGamingNetworkPlayerFailedConnection () {

			gamingNetworkConnected = false;
			Settings.Instance.UserSettingsData.gamingNetworkAuthenticatedLastSession = false;
			Settings.Instance.SaveSettings(Settings.Instance.UserSettingsData);

			GamingNetworkPostConnectionHandling ();
			SocialEventManager.DispatchGamingCenterAuthenticated (false);
		}

		private void GamingNetworkPostConnectionHandling () {

			UnregisterGamingNetworkEvents ();
			AttemptFacebookInit ();
		}

		private void RegisterGamingNetworkEvents () {
			UM_GameServiceManager.OnPlayerConnected += OnGamingNetworkPlayerConnected;
			UM_GameServiceManager.OnPlayerDisconnected += OnGamingNetworkPlayerFailedConnection;
		}

		private void UnregisterGamingNetworkEvents () {

			UM_GameServiceManager.OnPlayerConnected -= OnGamingNetworkPlayerConnected;
			UM_GameServiceManager.OnPlayerDisconnected -= OnGamingNetworkPlayerFailedConnection;
		}

		public bool IsPlayfabConnected () {
			bool success;
			// Any exception from the login check is treated as not logged in.
			try { success = PlayFabClientAPI.IsClientLoggedIn(); }
			catch(Exception ex) { success=false; }
			return success;
		}

		/// <summary>
		/// Chooses the PlayFab custom id: Facebook user id first, then the gaming network player
		/// id, then a device id kept in PlayerPrefs.
		/// </summary>
		public string GetPlayfabLoginCredentials () {

			string credentials = null;

			if (IsFacebookConnectionActive) {

				credentials = SPFacebook.Instance.UserId;

			} else if (IsGamingNetworkConnected ()) {

				credentials = UM_GameServiceManager.Instance.Player.PlayerId;

			} else {
				// Game credentials - do not share with any of the networks
				// - Make sure the user local Id is loaded and saved in the device local storage
				credentials = PlayerPrefs.GetString (PLAYER_LOCAL_ID_KEY);
				// On the first run without networks the preference is empty, so the device
				// identifier is stored and every later session reuses the same id and reaches the
				// same PlayFab account.
				if (credentials == null || credentials.Length == 0) {
					credentials = SystemInfo.deviceUniqueIdentifier;
					PlayerPrefs.SetString (PLAYER_LOCAL_ID_KEY, credentials);
				}
			}

			return credentials;
		}

		/// <summary>
		/// Runs after PlayFab has been logged in again without Facebook; it re-enables saving and
		/// uploads the current local saves to that account, so play continues with the same
		/// progress.
		/// </summary>
		private void UploadLocalDataOnDisconnectFromFacebook () {
			canManageFacebookConnection = false;

			AllowSaving = true;
			localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();
			ForceLocalGameUpload (OnFinishedDisconnectFromFacebook);
		}

		private void OnFinishedDisconnectFromFacebook () {
			canManageFacebookConnection = true;
		}

		/// <summary>
		/// CreateAccount is true, so an unknown custom id makes a new PlayFab account. With
		/// shouldSwitchPlayerId the new id is adopted, which triggers OnPlayfabIdChanged, and the
		/// store reconnects; only the switching case closes the game on error.
		/// </summary>
		public void LoginToPlayfab (Action onSuccessAction = null, bool shouldSwitchPlayerId = false) {

			string userPlayfabID = GetPlayfabLoginCredentials ();
			var request = new LoginWithCustomIDRequest { TitleId = PlayFabSettings.TitleId, CreateAccount = true, CustomId = userPlayfabID};
			try {

				PlayFabClientAPI.LoginWithCustomID(request, (result) => {

					if (shouldSwitchPlayerId) {
						PlayerBasicInfo.PlayfabId = result.PlayFabId;
						SwitchPlayfabIDs = false;
						InAppPurchaseManager.Instance.ConnectToStore();
					}
					if (onSuccessAction != null) {
						onSuccessAction ();
					}

				}, (error) => {
					if (shouldSwitchPlayerId) {
						SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
						ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginToPlayfab");
					}
				});
			} catch(Exception ex) { 
			}
		}

		/// <summary>
		/// Main post-authentication login. It logs into PlayFab with the current credentials, then
		/// either inspects the target account during a switch or adopts the id and continues
		/// through linking to save loading.
		/// </summary>
		public void LoginToPlayfabAndLoadPlayerData () {

			string userPlayfabID = GetPlayfabLoginCredentials ();
			var request = new LoginWithCustomIDRequest { TitleId = PlayFabSettings.TitleId, CreateAccount = true, CustomId = userPlayfabID};
			try {
				PlayFabClientAPI.LoginWithCustomID(request, (result) => {

					if (SwitchPlayfabIDs) {
						// During a switch with an active network, only the basic info of the
						// target account is fetched, and PlayerBasicInfo.PlayfabId is not changed
						// yet so the player can choose which data to keep.
						if (IsFacebookConnectionActive || gamingNetworkConnected) {
							CoroutineRunner.RunCoroutine (GetPlayfabBasicUserInformaton(result.PlayFabId));
						} else {
							// No network is active, so there is no other account to compare with;
							// the id is adopted directly.
							SwitchPlayfabIDs = false;
							PlayerBasicInfo.PlayfabId = result.PlayFabId;
							SocialAccountLinkingManager.LinkAllSocialAccounts (CompleteInitialization);
						}
					} else {
						PlayerBasicInfo.PlayfabId = result.PlayFabId;
						SocialAccountLinkingManager.LinkAllSocialAccounts (CompleteInitialization);
					}
					// Reported for every successful login, whichever branch ran.
					SocialEventManager.DispatchPlayfabAuthenticated (true);


					// Analytics event recording the app version on each successful login; its
					// result is ignored.
					var eventData = new Dictionary<string, object> { { "GameVersion", Application.version } };

					var request2 = new WriteClientPlayerEventRequest() { 
						EventName = "player_loaded_game", 
						Body = eventData
					};
					try {
						PlayFabClientAPI.WritePlayerEvent(request2, (eventResult) => {
						}, (eventError) => {
						});
					} catch(Exception ex) { 
					}
				}, (error) => {
					// A failed login ends any pending Facebook status change and closes the game
					// with a data error message.
					SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
					SocialEventManager.DispatchPlayfabAuthenticated(false);

					ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginToPlayfabAndLoadPlayerData");
				});

			} catch(Exception ex) { 

				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginToPlayfabAndLoadPlayerData");
			}
		}

		/// <summary>
		/// Runs only with a PlayFab login. On success it drops all Facebook and GamingNetwork
		/// friends and rebuilds the list from the result, tagging every entry as Facebook and
		/// starting its user data and profile image loads.
		/// </summary>
		public void StartPlayfabFriendsRetrieval () {
			if (IsPlayfabConnected()) {
				var request = new GetFriendsListRequest { IncludeFacebookFriends = true};
				try {
					PlayFabClientAPI.GetFriendsList(request, (result) =>
						{
							CleanFriendsList (SocialNetworkType.Facebook);
							CleanFriendsList (SocialNetworkType.GamingNetwork);

							for (int i = 0; i < result.Friends.Count; i++)
							{
								var loopInfo = result.Friends[i];
								var friend = new FriendInfo();

								friend.Name = loopInfo.FacebookInfo.FullName;
								friend.PlayfabInfo = loopInfo;

								friend.SocialNetworkOrigin = SocialNetworkType.Facebook;
								friend.GetPlayfabUserData(null, 3);
								friend.LoadProfileImage();

								friendsList.Add(friend);
							}

							SocialEventManager.DispatchFriendsRetrieved();

						},(error) => { 

							// A Facebook API error triggers an unlink followed by a relink,
							// limited by numberOfFacebookTries.
							if (error.Error == PlayFabErrorCode.FacebookAPIError) { // Facebook
								if (numberOfFacebookTries <= maxNumberOfRetries) {
									numberOfFacebookTries++;
									SocialAccountLinkingManager.UnLinkFacebookAccountToPlayfab(() => {
											SocialAccountLinkingManager.LinkFacebookAccountToPlayfab();
										});
								} else {
									numberOfFacebookTries = 0;
								}
							}
							// Same unlink and relink retry for an invalid Google token, counted
							// separately in numberOfGaminNetworkTries.
							if (error.Error == PlayFabErrorCode.InvalidGoogleToken) { // Game Center / Google
								if (numberOfGaminNetworkTries <= maxNumberOfRetries) {
									numberOfGaminNetworkTries++;
									SocialAccountLinkingManager.UnLinkGoogleAccountToPlayfab(() => {
											SocialAccountLinkingManager.StartLinkingGooglePlayToPlayfab();
										});
								} else {
									numberOfGaminNetworkTries = 0;
								}
							} 
							
						});
				} catch(Exception ex) { 
				}
			}
		}

		/// <summary>
		/// Queues one key and value in SocialManager. It is dropped silently while loading (unless
		/// overridden), while saving is disallowed, or before Initialize created the SocialManager;
		/// PlayFab login is not checked here.
		/// </summary>
		public void SaveGame (StringBuilder userKey, StringBuilder userData, bool IsPrivate = false, bool overrideLoadingScreen = false) {
			
			if (overrideLoadingScreen || !IsInLoadingScreen) {
				if (AllowSaving && socialManager != null) {
					socialManager.PrepareToSaveGame (userKey, userData, IsPrivate);
				}
			}
		}

		/// <summary>
		/// Queues every entry of the localUserSavegame snapshot, private unless SocialPlatformsUtil
		/// marks the key public, then asks SocialManager to save with the callback. If uploading is
		/// impossible, the callback runs at once so the calling flow continues.
		/// </summary>
		private void ForceLocalGameUpload (Action OnSuccessAction, bool overrideLoadingScreen = false) {
			if (CanUploadData(overrideLoadingScreen)) {
				int keyValuePairsCount = localUserSavegame.Count;
				for (int i = 0; i < keyValuePairsCount; i++) {
					KeyValuePair<StringBuilder, StringBuilder> loopPair = localUserSavegame.ElementAt(i);
					// SaveGame still applies its own checks per entry, so while AllowSaving is
					// false the entries are skipped even though socialManager.SaveGame below runs.
					SaveGame (loopPair.Key, loopPair.Value, !SocialPlatformsUtil.keyIsPublic (loopPair.Key.ToString()), overrideLoadingScreen);
				}
				socialManager.SaveGame (OnSuccessAction);
			} else if (OnSuccessAction != null) {
				OnSuccessAction ();
			}
		}

		/// <summary>
		/// Stores the callback and starts the reset coroutine; see ResetAllSavesCallbackAction for
		/// overlapping calls.
		/// </summary>
		public void ResetAllSaves (Action CallbackAction = null) {
			ResetAllSavesCallbackAction = CallbackAction;
			CoroutineRunner.RunCoroutine (AsyncResetAllSaves());
		}

		/// <summary>
		/// Clears the local checksum and timestamp first so no later comparison favours the deleted
		/// saves. With a login it gathers every save key, wipes SocialManager's buffer and local
		/// saves, then deletes the keys on the server in chunks. Without a login only local saves
		/// are wiped.
		/// </summary>
		private System.Collections.IEnumerator AsyncResetAllSaves() {
			if (isResettingAllSaves == false) {
				isInUploadingProcess = true;
				isResettingAllSaves = true;
				PlayerPrefs.SetString (PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
				PlayerPrefs.SetString (PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);
				if (IsPlayfabConnected()) {
					// Keys are collected only when none are pending, then the checksum and
					// timestamp keys are added so the server copies are removed too.
					if (userSaveGameKeys == null || userSaveGameKeys.Count == 0) { //Making sure that there's no user keys collected to be deleted
						userSaveGameKeys = new List<string>();
						SaveManager.SaveManager.GetAllSaveGameNames(userSaveGameKeys, "0");
					}

					userSaveGameKeys.Add(PLAYER_SAVE_GAME_CHECKSUM_KEY);
					userSaveGameKeys.Add(PLAYER_SAVE_GAME_TIMESTAMP_KEY);

					if (socialManager != null) {
						socialManager.ClearSaveData();
					}

					SaveManager.SaveManager.ResetAllSaves();

					List<List<string>> sublist = SocialPlatformsUtil.splitList(userSaveGameKeys, SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED);
					for (int i = 0; i < sublist.Count; i++) {
						// Each chunk waits for the write slot, because SetPlayfabUserData refuses
						// a request while another is in flight.
						while (isUploadingData==true)
							yield return null;
						SetPlayfabUserData (null, sublist[ i ]);
					}

					// Emptied so the next reset gathers keys afresh.
					userSaveGameKeys.Clear();

				} else {
					SaveManager.SaveManager.ResetAllSaves();
				}

				if (ResetAllSavesCallbackAction != null) {
					// The callback waits for the last deletion request to finish.
					while (isUploadingData==true)
						yield return null;
					ResetAllSavesCallbackAction ();
				}
				ResetAllSavesCallbackAction = null;
				isResettingAllSaves = false;
				isInUploadingProcess = false;
			}
		}

		/// <summary>
		/// Ignored while another batch upload or a reset is running; the callback is then never
		/// called.
		/// </summary>
		public void UploadInBatches(Dictionary<bool, Dictionary<string, string>> saveDictionaryByPrivacy, Action callbackAction = null){
			if (isInUploadingProcess){
				return;
			}
			CoroutineRunner.RunCoroutine (UploadInBatchesAsynch(saveDictionaryByPrivacy, callbackAction));
		}

		/// <summary>
		/// Stores a fresh checksum and timestamp locally and starts publishing them, then packs
		/// each privacy group (key true means private) into batches limited by MAX_PACKAGE_SIZE and
		/// SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED. Each batch waits for the write slot before
		/// sending.
		/// </summary>
		private System.Collections.IEnumerator UploadInBatchesAsynch(Dictionary<bool, Dictionary<string, string>> saveDictionaryByPrivacy, Action callbackAction = null){
			isInUploadingProcess = true;

			string checksum = null;
			string timestamp = null;
			CalculatePlayerSaveGameInfo (out checksum, out timestamp);
			// Runs as its own coroutine and competes for the write slot with the batches; it gets
			// the values just calculated, so it only recalculates if the timestamp was empty.
			CoroutineRunner.RunCoroutine (CalculateAndSetPlayerSaveGameInfo (checksum, timestamp));

			int privacyIndex = 0;
			while (privacyIndex < saveDictionaryByPrivacy.Count) {
				var playfabPackage = new Dictionary<string, string>();
				int currentPacketsNumber = 0;
				int currentSize = 0;
				int amountOfRetries = 3;

				var entry = saveDictionaryByPrivacy.ElementAt (privacyIndex);
				bool isPrivate = entry.Key;
				var saveDictionary = entry.Value;

				for (int i = 0; i < saveDictionary.Count; i++) {
					var keypair = saveDictionary.ElementAt (i);
					// Size estimate of two bytes per character. Example: two values of 100000
					// characters count 200000 each; the first fits, and the second would total
					// 400000, so the first batch is sent and the second starts a new one.
					int elementSize = keypair.Value.Length * 2;
					if (currentSize + elementSize < MAX_PACKAGE_SIZE) {
						playfabPackage.Add(keypair.Key, keypair.Value);

						currentSize += elementSize;
						currentPacketsNumber++;
						// A batch is also sent when it reaches the maximum entry count, even if it
						// is below the size limit.
						if (currentPacketsNumber == SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED) {
							while (isUploadingData==true)
								yield return null;
							UploadDataWithRetries(playfabPackage, isPrivate, amountOfRetries);
							currentSize = 0;
							playfabPackage.Clear();
							currentPacketsNumber = 0;
						}
					} else {
						while (isUploadingData==true)
							yield return null;
						UploadDataWithRetries(playfabPackage, isPrivate, amountOfRetries);
						currentSize = 0;
						playfabPackage.Clear();

						playfabPackage.Add(keypair.Key, keypair.Value);
						currentSize += elementSize;
						currentPacketsNumber = 1;
					}
				}

				// Sends the remainder of this privacy group.
				if (currentSize > 0) {
					while (isUploadingData==true)
						yield return null;
					UploadDataWithRetries(playfabPackage, isPrivate, amountOfRetries);
				}
				privacyIndex++;
			}

			// The callback runs only after the last write has answered.
			while (isUploadingData==true)
				yield return null;
			
			if (callbackAction != null) {
				callbackAction ();
			}

			isInUploadingProcess = false;
		}

		/// <summary>
		/// Copies the package because the caller clears its dictionary right after this call. Each
		/// failure retries with one fewer and shows the Wi-Fi warning. Example with 3: up to three
		/// sends, and a third failure reaches 0, which shows the warning without sending.
		/// </summary>
		private void UploadDataWithRetries (Dictionary<string, string> playfabPackage, bool IsPrivate, int retries) {
			if (retries > 0) {
				playfabPackage = new Dictionary<string, string>(playfabPackage);
				Action UploadAgain = delegate {
					UploadDataWithRetries(playfabPackage, IsPrivate, retries - 1);
					CoroutineRunner.RunCoroutine(ShowWifiWarning());
				};
				SetPlayfabUserData (playfabPackage, null, null, UploadAgain, IsPrivate);
			} else {
				CoroutineRunner.RunCoroutine(ShowWifiWarning());
			}
		}

		//BASIC SAVE UPLOADS USED ON DATA SWITCHES OR FIRST TIME LOADS - WITH RETRIES
		private bool SetPlayfabUserData (Dictionary<string, string> playfabData, List<string> keysToRemove = null, Action OnSuccessAction = null, Action OnFailAction = null, bool IsPrivate = false) {
			
			if(isUploadingData==true)
			{
				return false;
			}
			if(!IsPlayfabConnected() || ((playfabData==null || playfabData.Count==0) && (keysToRemove==null || keysToRemove.Count==0))){
				return false;
			}

			isUploadingData = true;
			UpdateUserDataRequest request = null;
			if (keysToRemove != null) {
				// Inputs are copied into the request, so the caller may change or clear its
				// collections afterwards.
				request = new UpdateUserDataRequest {KeysToRemove = new List<string>(keysToRemove)};
			} else {
				request = new UpdateUserDataRequest {Data = new Dictionary<string, string> (playfabData), Permission = !IsPrivate ? UserDataPermission.Public : UserDataPermission.Private };
			}

			try {
				PlayFabClientAPI.UpdateUserData (request, (result) => {
					// The flag is cleared before the callback so the callback itself can start the
					// next write.
					isUploadingData = false;
					if (OnSuccessAction != null) {
						OnSuccessAction ();
					}
				}, (error) => {
					isUploadingData = false;
					if (OnFailAction != null) {
						OnFailAction ();
					}
				});
			} catch(Exception ex) { 
				isUploadingData = false;
			}
			return true;
		}

		/// <summary>
		/// Decides between local saves and server data. Local wins when settings force it, or when
		/// the local player id matches, the current save checksum equals the stored local checksum
		/// (or the save comes from an older game version), and, if the server has save info, the
		/// local timestamp is not older. Otherwise all data is downloaded.
		/// </summary>
		private void LoadUserData () {

			EventSystem.Dispatch <LoadingEvents>(LoadingEvents.SaveGameLoading, null);

			// Starts from the local timestamp and is replaced by the server timestamp when server
			// data is downloaded.
			LastPlayDateTime = JsonUtilityX.String2DateTime(PlayerPrefs.GetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY));

			bool shouldLoadPlayerData = true;
			bool invalidLocalData = false;

			// Check if all server data and local data info is consistent - else load data.
			if(Settings.Instance.UserSettingsData.ShouldUseLocalSaves ()) {

				shouldLoadPlayerData = false;

			} else {

				string localPlayfabId = PlayerPrefs.GetString (PLAYER_SAVE_GAME_PLAYER_ID_KEY);
				// An empty stored id (never recorded) is accepted; only a non-empty id belonging
				// to another PlayFab account marks local data invalid.
				if (localPlayfabId == null || (localPlayfabId != null && localPlayfabId.Length > 0 && localPlayfabId != PlayerBasicInfo.PlayfabId)) {
					invalidLocalData = true;
				}

				string currentSaveGameChecksum = SaveManager.SaveManager.CalculateSaveGameChecksum ();

				// Needs both server values; after a failed RetrievePlayerSaveGameInfo both are
				// empty and this comparison is skipped.
				if (!invalidLocalData && playerSaveGameInfo [PlayerSaveGameKeyType.Checksum].Length > 0 && playerSaveGameInfo [PlayerSaveGameKeyType.Timestamp].Length > 0) {

					string localChecksum = PlayerPrefs.GetString (PLAYER_SAVE_GAME_CHECKSUM_KEY);
					string localTimestamp = PlayerPrefs.GetString (PLAYER_SAVE_GAME_TIMESTAMP_KEY);

					// Without a local checksum the server checksum is used, so local saves win
					// only if the current files match what the server last recorded.
					if (localChecksum == null || localChecksum.Length == 0) {
						localChecksum = playerSaveGameInfo [PlayerSaveGameKeyType.Checksum];
					}

					if (localTimestamp != null && localTimestamp.Length > 0) {

						DateTime? timeStampServer = JsonUtilityX.String2DateTime (playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp]);
						DateTime? localTimestampDateTime = JsonUtilityX.String2DateTime (localTimestamp);

						// Example: server timestamp T1, local timestamp T2 not earlier than T1,
						// and current checksum equal to the stored one, so local saves are kept;
						// if the files changed since that checksum was stored, the server copy is
						// loaded.
						if (localTimestampDateTime.HasValue && timeStampServer.HasValue && DateTime.Compare(localTimestampDateTime.Value, timeStampServer.Value) >= 0) {
							// Local timestamp is newer than server data
							if (currentSaveGameChecksum.Length > 0) {
								
								if (currentSaveGameChecksum == localChecksum ||
										GameVersionUtils.IsSavedGameFromOlderVersion ()) {
									// Local saves are being used
									shouldLoadPlayerData = false;
								}

							} // Otherwise, evaluation is finished. NO local savegame was available to choose based on checksum - going to server data
						}

						// The decision is final once both timestamps were present, so the
						// local-only check below is skipped.
						invalidLocalData = true;

					} // If local timestamp was not valid - will considered this as corrupted info and trigger server load
				}

				// Reached when the server has no save info (a new account) or the local timestamp
				// is empty; local saves are then kept only if the stored checksum matches the
				// current files.
				if (shouldLoadPlayerData == true && invalidLocalData == false) {

					string localChecksum = PlayerPrefs.GetString (PLAYER_SAVE_GAME_CHECKSUM_KEY);

					if (localChecksum != null && localChecksum.Length > 0) {
						if (currentSaveGameChecksum.Length > 0) {
							if (currentSaveGameChecksum == localChecksum || 
									GameVersionUtils.IsSavedGameFromOlderVersion ()) {
								// Local saves are being used
								shouldLoadPlayerData = false;
							}
						}
					}
				}
			}

			if (shouldLoadPlayerData == true) {

				// Last save timestamp - fix it for future iterations.
				LastPlayDateTime = JsonUtilityX.String2DateTime (playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp]);

				// Downloads every key of the account with three retries.
				CoroutineRunner.RunCoroutine(GetPlayfabUserData(null, 3));
			} else {

				// Keeping local data: the player summary is read from the local save and saving
				// resumes right away.
				CopyPlayerBasicInfoFromUserSave ();
				AllowSaving = true;
				
				SocialEventManager.DispatchPlayerSaveGameLoaded (true);
			}

			// Ends any Facebook status change indicator, whichever source was chosen.
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			GetTitleNews ();
		}

		/// <summary>
		/// Used during an identity switch. It fetches only the basic info key of the target account
		/// (userPlayfabID, before PlayerBasicInfo.PlayfabId changes), throttled like other reads.
		/// An empty account takes the local progress; otherwise the player is asked to choose.
		/// </summary>
		private IEnumerator GetPlayfabBasicUserInformaton (string userPlayfabID = null) {
			if (IsPlayfabConnected() == false) {
				yield return null;
			}

			var playerBasicInfoKeys = new List<string>(); 
			playerBasicInfoKeys.Add(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab);

			var request = new GetUserDataRequest {
				PlayFabId = !string.IsNullOrEmpty(userPlayfabID) ? userPlayfabID : PlayerBasicInfo.PlayfabId,
				Keys = playerBasicInfoKeys
			};

			var currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			if (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
				yield return new WaitForSeconds (waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
			}
			lastTimeGetUserDataCalled = Time.unscaledTime;
			
			try {
				PlayFabClientAPI.GetUserData(request, (result) =>
					{
						if (result.Data == null || result.Data.Count == 0) {
							//Account created with no user save yet
							OnlinePlayerBasicInfo = new PlayerBasicInfo();
							OnlinePlayerBasicInfo.PlayfabId = request.PlayFabId;
							SwitchPlayfabIDs = false;

							TakeLocalSaveGameOnFacebookConnected();
						} else {
							PlayerBasicInfoSaveData playerBasicInfoSaveData = new PlayerBasicInfoSaveData();
							// The first character of the stored value is dropped before
							// decompression, and the rest is parsed over a fresh
							// PlayerBasicInfoSaveData.
							string userData = result.Data[playerBasicInfoKeys[0]].Value.Substring(1);
							JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(userData), playerBasicInfoSaveData);

							OnlinePlayerBasicInfo.PlayfabId = request.PlayFabId;
							OnlinePlayerBasicInfo.Level = playerBasicInfoSaveData.playerLevel;
							OnlinePlayerBasicInfo.ParkValue = playerBasicInfoSaveData.parkValue;
							OnlinePlayerBasicInfo.Coins = playerBasicInfoSaveData.coins;
							OnlinePlayerBasicInfo.Tickets = playerBasicInfoSaveData.tickets;
							OnlinePlayerBasicInfo.SetPlayerName (playerBasicInfoSaveData.playerName, false);

							SwitchPlayfabIDs = false;

							if (ViewManager.Instance.IsActiveView (ViewID.ConnectionViewID)) {
								ViewManager.Instance.RemoveView (ViewID.ConnectionViewID);
							}
							// The popup receives whether Facebook is active; the choice leads to
							// TakeLocalSaveGameOnFacebookConnected or
							// TakeServerSaveGameOnFacebookConnected.
							ViewManager.Instance.AddView (ViewID.ChooseSaveGamePopupView, IsFacebookConnectionActive);

							if (hasEnteredPark) {
								MainHUDView.ClearScreen ();
							}
						}
					},(failureResult) => {
						// Failing to read the target account ends the switch and closes the game.
						SwitchPlayfabIDs = false;
						SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
						ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:GetPlayfabBasicUserInformaton");
					});
			}
			catch(Exception ex) { 
			}
		}

		/// <summary>
		/// Downloads all keys of the account (Keys is null), merges packets into whole saves,
		/// replaces every local save, refreshes the player summary and republishes save info. Empty
		/// server data leaves local saves untouched but still reports success.
		/// </summary>
		private IEnumerator GetPlayfabUserData (string userPlayfabID = null, int numberOfTries = 3) {
			if (IsPlayfabConnected() == false) {
				yield return null;
			}
			var currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			if (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
				yield return new WaitForSeconds (waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
			}
			lastTimeGetUserDataCalled = Time.unscaledTime;

			var request = new GetUserDataRequest {PlayFabId = !string.IsNullOrEmpty(userPlayfabID) ? userPlayfabID : PlayerBasicInfo.PlayfabId, Keys = null};
			
			try {
				PlayFabClientAPI.GetUserData(request, (result) =>
					{
						if (result.Data == null || result.Data.Count == 0) {
							//Account created with no user save yet
						} else {
							//Load pieces of that puzzle... inefficient but works :/
							try {
								// Any exception while merging or replacing reports a failed load
								// and leaves AllowSaving unchanged.
								Dictionary<string,string> serverSaveData = new Dictionary<string,string> (SocialPlatformsUtil.MergeDownloadedPackets(result.Data));
								SaveManager.SaveManager.ReplaceAllLocalSaves(serverSaveData);
								CopyPlayerBasicInfoFromUserSave();

								CoroutineRunner.RunCoroutine(CalculateAndSetPlayerSaveGameInfo());
							} catch (Exception ex) {
								SocialEventManager.DispatchPlayerSaveGameLoaded (false);
								return;
							}
						}
						AllowSaving = true;
						SocialEventManager.DispatchPlayerSaveGameLoaded (true);
					},(failureResult) => {
							// The captured count is decremented before each retry; starting from 3
							// this allows four requests, and after the last failure saving resumes
							// and a failed load is reported.
							if (numberOfTries > 0) {
								CoroutineRunner.RunCoroutine(GetPlayfabUserData(userPlayfabID, --numberOfTries));
							} else {
								AllowSaving = true;
								SocialEventManager.DispatchPlayerSaveGameLoaded (false);
							}
						});

			} catch (Exception ex) {
				if (numberOfTries > 0) {
					CoroutineRunner.RunCoroutine (GetPlayfabUserData (userPlayfabID, --numberOfTries));
				} else {
					AllowSaving = true;
					SocialEventManager.DispatchPlayerSaveGameLoaded (false);
				}
			}



		}

		/// <summary>
		/// Reads the local basic info save as plain JSON, unlike the compressed server copy; an
		/// empty result leaves PlayerBasicInfo unchanged.
		/// </summary>
		private void CopyPlayerBasicInfoFromUserSave() {
			PlayerBasicInfoSaveData playerBasicInfoSaveData = new PlayerBasicInfoSaveData();
			string userData = SaveManager.SaveManager.LoadBySaveDataName(PlayerBasicInfo.PlayerBasicInfoSaveKey);
			if(userData.Length > 0) {
				JsonUtility.FromJsonOverwrite(userData, playerBasicInfoSaveData);

				PlayerBasicInfo.Level = playerBasicInfoSaveData.playerLevel;
				PlayerBasicInfo.ParkValue = playerBasicInfoSaveData.parkValue;
				PlayerBasicInfo.Coins = playerBasicInfoSaveData.coins;
				PlayerBasicInfo.Tickets = playerBasicInfoSaveData.tickets;
				PlayerBasicInfo.SetPlayerName(playerBasicInfoSaveData.playerName, false);
			}
		}

		/// <summary>
		/// Requires both an initialized Facebook SDK and an active connection; analytics and
		/// leaderboard requests depend on it.
		/// </summary>
		public bool IsFacebookConnected() {
			return SPFacebook.Instance.IsInited && IsFacebookConnectionActive;
		}

		/// <summary>
		/// Disconnecting asks for confirmation first; connecting goes straight to the internet
		/// check.
		/// </summary>
		public void ToggleFacebookConnectionStatus () {

			if (IsFacebookConnectionActive) {
				var dialog = new GameDialog (Localization.Instance.GetLocalizedString ("popup__facebook_disconnect__message")); 
				dialog.title = Localization.Instance.GetLocalizedString ("popup__facebook_disconnect__title");
				dialog.acceptButtonCallback = AcceptToggleFacebookConnectionStatus;
				dialog.acceptButtonString = Localization.Instance.GetLocalizedString ("generic__yes");
				dialog.closeButtonCallback = RefuseToggleFacebookConnectionStatus;
				ViewManager.Instance.AddView (ViewID.FBDisconnectionWarningViewID, dialog);
			} else {
				CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleFacebookConnectionStatus());
			}
		}

		private void AcceptToggleFacebookConnectionStatus (System.Object data) {
			ViewManager.Instance.RemoveView (ViewID.FBDisconnectionWarningViewID);
			CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleFacebookConnectionStatus());
		}

		private void RefuseToggleFacebookConnectionStatus (System.Object data) {
			ViewManager.Instance.RemoveView (ViewID.FBDisconnectionWarningViewID);
		}

		/// <summary>
		/// Polls the connection check once per second; without internet the game closes instead of
		/// switching.
		/// </summary>
		private IEnumerator CheckInternetConnectionAndToggleFacebookConnectionStatus () {
			ConnectionManager.StartCheckForInternetConnection (string.Empty);
			WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1f);
			while (!ConnectionManager.checkingDone) {
				yield return waitForSecondsInstance;
			}
			if (!ConnectionManager.hasInternetConnection) {
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString ("error_no_internet_connection"), "SocialPlatformsManager:CheckInternetConnectionAndToggleFacebookConnectionStatus");
			} else {
				DoToggleFacebookConnectionStatus ();
			}
		}

		/// <summary>
		/// Order matters: the player summary is saved and local saves are uploaded to the current
		/// account first, and only the upload's completion changes identity. Saving is turned off
		/// inside the task so nothing is written mid-switch.
		/// </summary>
		private void DoToggleFacebookConnectionStatus () {
			if (IsInLoadingScreen) {
				// No connection changes allowed on loading sceens
				return;
			}

			canManageFacebookConnection = false;
			SocialEventManager.DispatchFacebookStatusChangeInitiated (true);

			// Will swith the local player to facebook player and load proper data - or vice versa
			SwitchPlayfabIDs = true;

			Action ConnectionTask = delegate {
				AllowSaving = false;
				if (IsFacebookConnectionActive)
				{
					// With Facebook cleared, the credentials fall back to the gaming network or
					// device id, so the login below reaches that account and the local saves are
					// uploaded there.
					DisconnectFacebook();
					LoginToPlayfab(UploadLocalDataOnDisconnectFromFacebook, true);
				} else {
					// Connecting leads through OnAuthFacebook to LoginToPlayfabAndLoadPlayerData
					// with SwitchPlayfabIDs set.
					InitFacebook ();
				}
			};

			SavePlayerBasicInfo ();
			localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves ();
			if (socialManager != null) {
				ForceLocalGameUpload (ConnectionTask);
			} else {
				ConnectionTask ();
			}
		}

		/// <summary>
		/// Clears only the local state and persisted setting; the Facebook SDK session stays logged
		/// in, which OnInitFacebook handles on a later initialization.
		/// </summary>
		public void DisconnectFacebook () {
			
			IsFacebookConnectionActive = false;
			Settings.Instance.UserSettingsData.facebookAuthenticated = false;
			Settings.Instance.SaveSettings(Settings.Instance.UserSettingsData);
			CleanFriendsList (SocialNetworkType.Facebook);

			SocialEventManager.DispatchFacebookAuthenticated (false);
		}

		/// <summary>
		/// Handles three SDK states: not initialized (initialize, then OnInitFacebook), initialized
		/// but logged out (log in), and logged in (continue with a null result). Each handler
		/// unsubscribes itself.
		/// </summary>
		public void InitFacebook () {

			if (!SPFacebook.Instance.IsInited) {
				SPFacebook.OnInitCompleteAction += OnInitFacebook;
				SPFacebook.Instance.Init ();
			} else if (!SPFacebook.Instance.IsLoggedIn) {
				SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
				SPFacebook.Instance.Login ();
			} else {
				OnAuthFacebook(null);
			}
		}

		private void OnInitFacebook () {

			SPFacebook.OnInitCompleteAction -= OnInitFacebook;
			bool facebookLoggedIn = SPFacebook.Instance.IsLoggedIn;
			
			if (!facebookLoggedIn) {
				SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
				SPFacebook.Instance.Login ();
			} else if (Settings.Instance.UserSettingsData.facebookAuthenticated == false && !facebookAuthenticatedEarlier) {
				// In this case, Facebook is authenticated in device - user disconnected by using our button
				// To make sure that playfabId will switch, Facebook session will be forced to logout.
				// When we call this method, it is assumed that all savegame info is up to date
				SPFacebook.Instance.Logout();
				SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
				SPFacebook.Instance.Login();
			} else {
				OnAuthFacebook(null);
			}
		}

		/// <summary>
		/// Records the login outcome, persists it, fetches the user's name when logged in, and
		/// always continues to the PlayFab login with whatever credentials are now active.
		/// </summary>
		private void OnAuthFacebook (FB_Result result) {

			SPFacebook.OnAuthCompleteAction -= OnAuthFacebook;
			bool facebookLoggedIn = SPFacebook.Instance.IsLoggedIn;

			if (facebookLoggedIn) {
				IsFacebookConnectionActive = true;
				GetFacebookUserData();
			} 

			// A null result means no login was attempted here; a cancelled or failed login during
			// a switch clears SwitchPlayfabIDs, so the old credentials log in without a data
			// choice.
			if (SwitchPlayfabIDs == true && (result != null)) {
				// Is null when it is the case of the game root evaluating potential active Facebook sessions on device.
				if (((FB_LoginResult)result).IsCanceled || result.IsFailed) {
					SwitchPlayfabIDs = false;
				}
			}

			facebookAuthenticatedEarlier = true;

			Settings.Instance.UserSettingsData.facebookAuthenticated = facebookLoggedIn;
			Settings.Instance.SaveSettings(Settings.Instance.UserSettingsData);

			SocialEventManager.DispatchFacebookAuthenticated (facebookLoggedIn);
			if (!facebookLoggedIn) {
				// If we succeeded to authenticate, the process is deferred to as soon as we get some basic user data.
				canManageFacebookConnection = true;
			}

			LoginToPlayfabAndLoadPlayerData ();
		}
			
		/// <summary>
		/// The handler unsubscribes itself after one result.
		/// </summary>
		public void GetFacebookUserData() {
			SPFacebook.OnUserDataRequestCompleteAction += OnUserDataLoaded;
			SPFacebook.Instance.LoadUserData ();
		}

		private void OnUserDataLoaded (FB_Result result) {

			SPFacebook.OnUserDataRequestCompleteAction -= OnUserDataLoaded;
			
			// On failure the player name and picture stay unchanged.
			if (result.IsSucceeded) {
				SPFacebook.Instance.userInfo.LoadProfileImage(FB_ProfileImageSize.small);
				SPFacebook.Instance.userInfo.OnProfileImageLoaded += OnProfilePictureLoaded;

				// hasEnteredPark is passed as the second argument, so the rename is treated
				// differently before and after entering the park.
				PlayerBasicInfo.SetPlayerName(SPFacebook.Instance.userInfo.FirstName, hasEnteredPark);
			} 
		}

		private void OnProfilePictureLoaded(FB_UserInfo userInfo) {
			SPFacebook.Instance.userInfo.OnProfileImageLoaded -= OnProfilePictureLoaded;
			var texture = userInfo.GetProfileImage(FB_ProfileImageSize.small);

			if (texture != null) {
				// Listeners receive the picture only when the small image exists.
				SocialEventManager.DispatchPlayerProfileLoaded (texture);
			}
		}

		/// <summary>
		/// Builds a new sprite over the whole small profile texture, pivot centred, on every call;
		/// null when there is no Facebook user info or image.
		/// </summary>
		public Sprite GetPlayerProfilePicture() {
			Sprite userSprite = null;
			if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null) {
				Texture2D userImageTexture = SPFacebook.Instance.userInfo.GetProfileImage (FB_ProfileImageSize.small);
				if (userImageTexture != null) {
					Rect rect = new Rect (0, 0, userImageTexture.width, userImageTexture.height);
					userSprite = Sprite.Create (userImageTexture, rect, new Vector2 (0.5f, 0.5f));
				}
			}
			return userSprite;
		}

		public void OnFacebookLikeButtonPressed () {
			// Opens the page in the Facebook app when its package is installed, otherwise in the
			// browser.
			if(CheckIfPackageAppIsPresent(FacebookAppPackageName)) {
				Application.OpenURL("fb://page/000000000000000");
			} else {
				Application.OpenURL("https://www.facebook.com/000000000000000");
			}
		}

		/// <summary>
		/// Lists installed packages through the Android PackageManager by JNI and compares each
		/// package name with the given one.
		/// </summary>
		private bool CheckIfPackageAppIsPresent(string package) {

			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity"); 
			AndroidJavaObject PackageManager = currentActivity.Call<AndroidJavaObject> ("getPackageManager");

			AndroidJavaObject appList = PackageManager.Call<AndroidJavaObject> ("getInstalledPackages", 0);

			int appCount = appList.Call<int> ("size");
			for (int i = 0; i < appCount; i++) {
				AndroidJavaObject appInfo = appList.Call<AndroidJavaObject> ("get", i);
				string currentPackage = appInfo.Get<string>("packageName");

				if (currentPackage.CompareTo(package) == 0) {
					return true;
				} 
			} 
			return false;
		}

		/// <summary>
		/// Iterates a copy because removing from friendsList while indexing it would skip the
		/// element after each removal.
		/// </summary>
		private void CleanFriendsList (SocialNetworkType socialNetworkLost) {
			List<FriendInfo> friendsListCopy = new List<FriendInfo>(friendsList);

			for (int i = 0; i < friendsListCopy.Count; i++) {
				if (socialNetworkLost == friendsListCopy[i].SocialNetworkOrigin) {
					friendsList.Remove (friendsListCopy[i]);
				}
			}
		}

		/// <summary>
		/// ParkLoading blocks local and cloud saving; ParkBeingEntered reopens both, uploads local
		/// saves and starts analytics before marking the first load, so first-session events are
		/// still sent.
		/// </summary>
		public void HandleEvent (IComparable gameEvent, object data)
		{
			if (gameEvent is GameStateEvent) {
				switch ((GameStateEvent)gameEvent) {
				case GameStateEvent.ParkLoading:
					SaveManager.SaveManager.isAllowedToSave = false;
					IsInLoadingScreen = true;
					break;
				case GameStateEvent.ParkBeingEntered:
					SaveManager.SaveManager.isAllowedToSave = true;
					IsInLoadingScreen = false;
					HandleUploadSavesOnParkEntered ();
					StartAnalytics ();
					HasLoadedAtLeastOnce = true;
					break;
				case GameStateEvent.ParkEntered:
					hasEnteredPark = true;
					break;
				}
			}
		}

		/// <summary>
		/// Event sending starts on every park entry, but friend and connection events are sent and
		/// subscribed once, on the first entry.
		/// </summary>
		private void StartAnalytics () {

			AnalyticsWrapper.StartSendingEvents ();
			// Only send event if it is new session
			if (HasLoadedAtLeastOnce) {
				return;
			}

			// Sends the friend count now if friends arrived before the park, and again on every
			// later retrieval.
			if (friendsList.Count > 0) {
				SendFriendsAnalytics ();
			}
			SocialEventManager.OnFriendsRetrieved += SendFriendsAnalytics;

			OnAccountFinishedLoading ();
			SocialEventManager.OnFacebookAuthenticated += SendFacebookConnectionAnalytics;
			SocialEventManager.OnGamingCenterAuthenticated += SendGameCenterConnectionAnalytics;
		}

		/// <summary>
		/// StartAnalytics calls this before HasLoadedAtLeastOnce is set, so each connection event
		/// is sent once per session start.
		/// </summary>
		public void OnAccountFinishedLoading () {

			if (HasLoadedAtLeastOnce) { // Dont need this event again
				return;
			}
			SendGameCenterConnectionAnalytics (true);
			SendFacebookConnectionAnalytics (true);
		}

		public void SendGameCenterConnectionAnalytics (bool success) {
			if (IsGamingNetworkConnected ()) {
				// First time is judged from the account flag, which is set afterwards; iOS sends
				// it as text, Android as a bool, and other platforms send nothing but still set
				// the flag.
				bool isFirstTime = !Account.Instance.HasConnectedToGamingNetwork;
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					AnalyticsWrapper.SendEvent (AnalyticsConstants.GamingCenterConnectedEventName, 
						new Dictionary<string, object> () { 
							{ "gCConnectFirstTime", isFirstTime.ToString () }
						}
					);
				} else if (Application.platform == RuntimePlatform.Android) {
					AnalyticsWrapper.SendEvent (AnalyticsConstants.GooglePlayConnectedEventName, 
						new Dictionary<string, object> () { 
							{ "gPConnectFirstTime", isFirstTime }
						}
					);
				}
				Account.Instance.HasConnectedToGamingNetwork = true;
			}
		}

		public void SendFacebookConnectionAnalytics (bool isFbLoggedIn) {
			if (IsFacebookConnected ()) {	
				// Includes the friend count known at send time, which may be 0 if friends have not
				// arrived yet.
				bool isFirstTime = !Account.Instance.HasConnectedToFacebook;
				AnalyticsWrapper.SendEvent (AnalyticsConstants.FacebookConnectedEventName, 
					new Dictionary<string, object> () { 
						{ "fBConnectFirstTime", isFirstTime }, 
						{ "fBFriendCount", friendsList.Count }
					}
				);
				Account.Instance.HasConnectedToFacebook = true;
			}
		}

		private void SendFriendsAnalytics () {

			AnalyticsWrapper.SendEvent (AnalyticsConstants.SocialFriendsEventName, 
				new Dictionary<string, object> () { 
					{ "friendCount", friendsList.Count }
				}
			);
		}

		/// <summary>
		/// Runs after IsInLoadingScreen is cleared, so CanUploadData can pass; local saves are
		/// checked, snapshotted and uploaded without a callback.
		/// </summary>
		private void HandleUploadSavesOnParkEntered () {
			SaveManager.SaveManager.CheckLocalSavesBeforeUpload();
			localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();
			ForceLocalGameUpload(null);
		}

		public void SavePlayerBasicInfo () {
			PlayerBasicInfo.Save ();
		}

		/// <summary>
		/// Keeps local progress on the newly selected account: its id and summary are adopted,
		/// saving is re-enabled, and all local saves are uploaded. Then linking reruns
		/// CompleteInitialization, which reloads save info, and leaderboards and the rank popup are
		/// refreshed.
		/// </summary>
		public void TakeLocalSaveGameOnFacebookConnected (bool overrideLoadingScreen = false) {

			Action OnFinishedBackUp = delegate {
				
				SocialAccountLinkingManager.LinkAllSocialAccounts (CompleteInitialization);
                                
				canManageFacebookConnection = true;

				// End of connection process.
				LeaderboardsManager.Instance.UpdateUserLeaderboardStatistics ();
				// Set before the request so ShowNewRankPopup waits until the rank data has been
				// handled.
				LeaderboardsManager.Instance.IsRetrievingPlayerRankData = true;
				LeaderboardsManager.Instance.RequestCurrentUserLeaderboards (IsFacebookConnected());
	                                                                
				CoroutineRunner.RunCoroutine (ShowNewRankPopup ()); 
			};

			canManageFacebookConnection = false;
			AllowSaving = true;
			PlayerBasicInfo.Copy (OnlinePlayerBasicInfo);
			OnlinePlayerBasicInfo = new PlayerBasicInfo ();
			localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves ();
			ForceLocalGameUpload (OnFinishedBackUp, overrideLoadingScreen);
		}

		IEnumerator ShowNewRankPopup () {
			while (LeaderboardsManager.Instance.IsRetrievingPlayerRankData == true) {
				yield return null;
			}

			if (LeaderboardsManager.Instance.ShouldShowNewRankPopup()) {
				ViewManager.Instance.AddView (ViewID.NewRankPopupView, LeaderboardsManager.Instance.NewRankData);
			}
		}

		/// <summary>
		/// Drops local progress for the server copy. With local saves and the stored checksum and
		/// timestamp cleared, the next LoadUserData downloads server data unless settings force
		/// local saves; the park reload request starts that.
		/// </summary>
		public void TakeServerSaveGameOnFacebookConnected () {
			
			// Remove savegames
			SaveManager.SaveManager.ResetAllSaves ();
			PlayerPrefs.SetString (PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
			PlayerPrefs.SetString (PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);

			// When local savegames are reloaded with player changed, do not save server files
			// Player changed login - no cloud saves will be made
			AllowSaving = false;
			canManageFacebookConnection = true;
			SetPlayerBasicInfo ();

			EventSystem.Dispatch(GameStateEvent.ReloadParkRequested, null); // Save game loaded is true
		}

		/// <summary>
		/// Adopts the online account's summary and resets the holder; saving stays off until the
		/// loaded data is in place.
		/// </summary>
		public void SetPlayerBasicInfo () {
			AllowSaving = false;
			PlayerBasicInfo.Copy (OnlinePlayerBasicInfo);
			OnlinePlayerBasicInfo = new PlayerBasicInfo ();
		}

		/// <summary>
		/// Clears any earlier news first, then keeps the last item of the returned list; an error
		/// leaves it null.
		/// </summary>
		private void GetTitleNews () {
			var request = new GetTitleNewsRequest();
			titleNews = null;
			try { 
				PlayFabClientAPI.GetTitleNews(request, (result) => {
						if (result.News.Count > 0) {
							titleNews = result.News[result.News.Count - 1];
						}
					}, (error) => {
						
					});
			}
			catch(Exception ex) { 
			}
		}

		/// <summary>
		/// Resets the server checksum and timestamp to empty, then reads the checksum, timestamp
		/// and version keys; missing keys stay empty. Both callbacks receive control, including
		/// when the request throws.
		/// </summary>
		private IEnumerator RetrievePlayerSaveGameInfo (Action successCallback = null, Action errorCallback = null) {
			EventSystem.Dispatch<LoadingEvents> (LoadingEvents.AccountLoading, null);
			playerSaveGameInfo [PlayerSaveGameKeyType.Timestamp] = string.Empty;
			playerSaveGameInfo [PlayerSaveGameKeyType.Checksum] = string.Empty;

			var request = new GetUserDataRequest { PlayFabId = PlayerBasicInfo.PlayfabId, Keys = new List<string>{PLAYER_SAVE_GAME_TIMESTAMP_KEY, PLAYER_SAVE_GAME_CHECKSUM_KEY, PLAYER_SAVE_GAME_VERSION_KEY} };

			var currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			if (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
				yield return new WaitForSeconds (waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
			}
			lastTimeGetUserDataCalled = Time.unscaledTime;
			
			try {
				PlayFabClientAPI.GetUserData(request, (result) =>
					{
						if (result.Data != null && result.Data.Count > 0) {
							if (result.Data.ContainsKey(PLAYER_SAVE_GAME_CHECKSUM_KEY)) {
								var savedKeyInfo = result.Data[PLAYER_SAVE_GAME_CHECKSUM_KEY];
								if (savedKeyInfo != null && savedKeyInfo.Value != null) {
									playerSaveGameInfo[PlayerSaveGameKeyType.Checksum] = savedKeyInfo.Value;
								}
							}
							if (result.Data.ContainsKey(PLAYER_SAVE_GAME_TIMESTAMP_KEY)) {
								var savedKeyInfo = result.Data[PLAYER_SAVE_GAME_TIMESTAMP_KEY];
								if (savedKeyInfo != null && savedKeyInfo.Value != null) {
									playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp] = savedKeyInfo.Value;
								}
							}
							if (result.Data.ContainsKey(PLAYER_SAVE_GAME_VERSION_KEY)) {
								var savedKeyInfo = result.Data[PLAYER_SAVE_GAME_VERSION_KEY];
								if (savedKeyInfo != null && savedKeyInfo.Value != null) {
									GameVersionUtils.SetCurrentSaveGameValues (savedKeyInfo.Value);
								}
							}
						}
						if (successCallback != null) {
							successCallback ();
						}
					},(failureResult) => {
						if (errorCallback != null) {
							errorCallback ();
						}
					});
			}
			catch(Exception ex) { 
				if (errorCallback != null) {
					errorCallback ();
				}
			}
		}

		/// <summary>
		/// The timestamp is the time manager's last known time; when it is empty the checksum is
		/// left empty and the stored values are not changed.
		/// </summary>
		private void CalculatePlayerSaveGameInfo (out string checksum, out string timestamp) {
			
			timestamp = JsonUtilityX.DateTime2String(TimeManager.Instance.GetLastKnownDateTime());
			if (timestamp.Length > 0) {
				checksum = SaveManager.SaveManager.CalculateSaveGameChecksum();
				PlayerPrefs.SetString (PLAYER_SAVE_GAME_CHECKSUM_KEY, checksum);
				PlayerPrefs.SetString (PLAYER_SAVE_GAME_TIMESTAMP_KEY, timestamp);
			} else {
				checksum = string.Empty;
			}

			string playfabId = PlayerBasicInfo.PlayfabId;
			// Records whose save this is for LoadUserData, skipping a null or unknown id.
			if (playfabId != null && playfabId != PlayerBasicInfo.UnknownPlayerId) {
				PlayerPrefs.SetString (PLAYER_SAVE_GAME_PLAYER_ID_KEY, playfabId);
				// Local last update info completed
			}
			PlayerPrefs.Save ();

			GameVersionUtils.SetCurrentSaveGameValues (null);
		}

		/// <summary>
		/// Recalculates when either value is missing, then writes checksum, timestamp and version
		/// as private data once the write slot is free; a refused write is not retried.
		/// </summary>
		private IEnumerator CalculateAndSetPlayerSaveGameInfo(string checksum = null, string timestamp = null) {

			if (checksum == null || checksum.Length == 0 || timestamp == null || timestamp.Length == 0) {
				CalculatePlayerSaveGameInfo (out checksum, out timestamp);
			}

			Dictionary<string,string> dataToSave = new Dictionary<string,string>();
			dataToSave[PLAYER_SAVE_GAME_CHECKSUM_KEY] = checksum;
			dataToSave[PLAYER_SAVE_GAME_TIMESTAMP_KEY] = timestamp;
			dataToSave[PLAYER_SAVE_GAME_VERSION_KEY] = GameVersionUtils.GetGameVersionValueToSave();

			while (isUploadingData==true)
				yield return null;
			
			SetPlayfabUserData (dataToSave, null, null, null, true);
		}

		/// <summary>
		/// Removes every possible packet key of a coaster: the path with each index from 0 to
		/// MAX_NUM_PACKAGES_SUPPORTED minus 1 appended, then drops the path from the public key
		/// list and republishes save info.
		/// </summary>
		public void DeleteCoasterDataFromServer(CoasterSaveData coasterSaveData) {
			string coasterKeyPath = coasterSaveData.SAVE_PATH;
			if (coasterKeyPath != null && coasterKeyPath.Length > 0) {

				var keysToRemove = new List<string>();
				var saveKey = new StringBuilder(coasterKeyPath);
				int saveKeyLength = saveKey.Length;
				for (int i = 0; i < SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED; i++) {
					keysToRemove.Add(saveKey.Append(i).ToString());
					// Trims back to the bare path so the next index is not appended after the
					// previous one. Example: path P gives P0, P1, P2 for a limit of 3.
					saveKey.Remove(saveKeyLength, saveKey.Length - saveKeyLength);
				}

				SetPlayfabUserData (null, keysToRemove);
				SocialPlatformsUtil.RemovePublicKey (coasterKeyPath);
				CoroutineRunner.RunCoroutine(CalculateAndSetPlayerSaveGameInfo());
			}
		}

		private void OnPlayfabIdChanged (string oldValue, string newValue) {
			CoroutineRunner.RunCoroutine (TrackPlayfabIdChanges (oldValue, newValue));
		}

		/// <summary>
		/// Adds the previous PlayFab id to the new account's list of associated ids. Either id
		/// being the unknown placeholder skips it. The wait loop re-checks the spacing because
		/// another read may have moved lastTimeGetUserDataCalled while this one waited.
		/// </summary>
		private IEnumerator TrackPlayfabIdChanges (string oldValue, string newValue) {
			if (oldValue != PlayerBasicInfo.UnknownPlayerId && newValue != PlayerBasicInfo.UnknownPlayerId) {

				var currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
				while (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
					yield return new WaitForSeconds (waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
					currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
				}
				lastTimeGetUserDataCalled = Time.unscaledTime;

				var playerIdsKey = new List<string> { PLAYFAB_ASSOCIATED_IDS_KEY };
				var request = new GetUserDataRequest { PlayFabId = newValue, Keys = playerIdsKey };

				try {
					PlayFabClientAPI.GetUserData(request, (result) => {
						string previousPlayerIds = null;

						if (result.Data != null && result.Data.Count > 0) {
							previousPlayerIds = result.Data [PLAYFAB_ASSOCIATED_IDS_KEY].Value;
						}
						// Without a stored list the old id alone is written.
						if (previousPlayerIds == null) {
							previousPlayerIds = oldValue;
						} else {
							// Verify if ID is already there
							bool didFind = false;
							string[] pieces = previousPlayerIds.Split (',');
							if (pieces != null && pieces.Length > 0) {
								for (int i = 0, piecesLength = pieces.Length; i < piecesLength; i++) {
									if (oldValue == pieces[i]) {
										didFind = true;
										break;
									}
								}
								// Example: stored "a,b" with old id "c" becomes "a,b,c"; an old id
								// of "b" is already there, so nothing is written.
								if (!didFind) {
									previousPlayerIds += ',' + oldValue;
								} else {
									previousPlayerIds = null;
								}
							} else {
								previousPlayerIds = oldValue;
							}
						}

						if (previousPlayerIds != null) {
							CoroutineRunner.RunCoroutine (FinishTrackPlayfabIdChanges(previousPlayerIds));
						}
					}, (failureResult) => { });
				} catch (System.Exception ex) {
				}
			}
		}

		/// <summary>
		/// Writes the updated id list as private data once the write slot is free.
		/// </summary>
		private IEnumerator FinishTrackPlayfabIdChanges (string payload) {
			var newLinkedPlayerIds = new Dictionary<string, string>();
			newLinkedPlayerIds[PLAYFAB_ASSOCIATED_IDS_KEY] = payload;

			while (isUploadingData==true)
				yield return null;

			SetPlayfabUserData (newLinkedPlayerIds, null, null, null, true);
		}

		/// <summary>
		/// Flushes whatever SocialManager has queued, with no callback; Initialize must have
		/// created the SocialManager first.
		/// </summary>
		public void DoServerSave () {
			socialManager.SaveGame(null);
		}

		/// <summary>
		/// Shows the Wi-Fi warning for two seconds of scaled game time, then removes it.
		/// </summary>
		private IEnumerator ShowWifiWarning () {
			ViewManager.Instance.AddView(ViewID.WifiWarningViewID);
			yield return new WaitForSeconds (2f);
			ViewManager.Instance.RemoveView (ViewID.WifiWarningViewID);
		}

		/// <summary>
		/// Null until LoadUserData sets it from the local or server timestamp.
		/// </summary>
		public DateTime? GetLastPlayedDateTime () {
			return LastPlayDateTime;
		}
	}
}
