/*
 * Checks at startup that the installed build is still allowed, then keeps the locally cached data
 * files in step with title data on the PlayFab server. LoadMinVersion fetches the minimum-version,
 * database-version and seasonal keys in one request. If the build passes the check, it chains into
 * LoadVersioningInfo, which compares local and server file versions and, when needed, calls
 * ClientGetTitleData to download only the changed packets. The caller's successCallback is passed
 * down this chain and runs only at its end. Any request failure or malformed answer ends in
 * CloseGame instead of a callback.
 */
using System;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Events;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Social {
	public class TitleDataManager {
		/// <summary>
		/// Created lazily on the first read of Instance and shared from then on.
		/// </summary>
		static TitleDataManager instance;

		public static TitleDataManager Instance {
			get {
				if (instance == null) {
					instance = new TitleDataManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// Stripped from the front of title-data keys by SocialPlatformsUtil.MergeDownloadedPackets
		/// when it reassembles non-save-game data.
		/// </summary>
		public const string prefix = "";
		private const string androidMinVersionKey = "androidMinVersion";
		private const string iosMinVersionKey = "iosMinVersion";
		private const string databaseVersionKey = "DatabaseVersion";
		private const string seasonalKey = "Seasonal";

		/// <summary>
		/// Versions of the files already on disk, filled from localFileVersionsSaveData in
		/// LoadVersioningInfo and replaced by the server set after a successful download.
		/// </summary>
		private VersionInfo localFileVersions = new VersionInfo();
		/// <summary>
		/// Versions and packet counts read from the server's version-info entry; its FilePackets
		/// tells ClientGetTitleData how many packets make up each file.
		/// </summary>
		private VersionInfo serverFileVersions = new VersionInfo();
		private VersionInfoSaveData localFileVersionsSaveData = new VersionInfoSaveData();

		/// <summary>
		/// Both stay empty unless the matching key is present in the LoadMinVersion response.
		/// </summary>
		public string DatabaseVersion = string.Empty;
		public string SeasonalValue = string.Empty;

		private string GetMinVersionKey()
		{
			// Only an iOS player uses the iOS key; every other platform, the editor included,
			// reads the Android one.
			return Application.platform == RuntimePlatform.IPhonePlayer ?
			iosMinVersionKey :
			androidMinVersionKey;
		}

		private string GetDatabaseVersionKey()
		{
			return databaseVersionKey;
		}

		private string GetSeasonalKey()
		{
			return seasonalKey;
		}

		/// <summary>
		/// All three keys go into a single GetTitleData request, so one round trip returns version,
		/// database and seasonal values together.
		/// </summary>
		private List<string> GetInformationKeys()
		{
			var ret = new List<string>();
			ret.Add(GetMinVersionKey());
			ret.Add(GetDatabaseVersionKey());
			ret.Add(GetSeasonalKey());

			return ret;
		}

		public void LoadMinVersion(Action successCallback = null)
		{
			var request = new GetTitleDataRequest() {Keys = GetInformationKeys()};
			PlayFabClientAPI.GetTitleData(
				request,
				(GetTitleDataResult result) =>
				{
					// A missing or empty Data dictionary is treated like a request error and
					// closes the game.
					if (result.Data != null && result.Data.Count > 0)
					{
						if (result.Data.ContainsKey(GetSeasonalKey()) == true)
						{
							SeasonalValue = result.Data[GetSeasonalKey()];
						}

						if (result.Data.ContainsKey(GetDatabaseVersionKey()) == true)
						{
							DatabaseVersion = result.Data[GetDatabaseVersionKey()];
						}

						// The minimum version is checked only after the seasonal and database
						// values are stored, so those two are set even when the build is rejected.
						if (Evrivik.RCTM.Utils.GameVersionUtils.IsCurrentVersionValid(result.Data[GetMinVersionKey()]))
						{
							LoadVersioningInfo(successCallback);
						}
						else
						{
							var localizer = Localization.Instance;
							var dialogData = new GameDialog(localizer.GetLocalizedString("popup__min_version__message"));
							dialogData.title = localizer.GetLocalizedString("popup__min_version__title");
							dialogData.acceptButtonString = localizer.GetLocalizedString("popup__min_version__get_latest");
							dialogData.acceptButtonCallback = UI_GetLatestButtonPressed;
							dialogData.acceptButtonCallbackData = null;
							// With the close button disabled and the dialog not dismissing on
							// click, the player's only way out is the accept button, which opens
							// the store and closes the game.
							dialogData.closeButtonEnabled = false;
							dialogData.shouldDismissOnButtonClicked = false;
							ViewManager.Instance.AddView(759887295, dialogData);
						}
					}
					else
					{
						ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
						                                         "TitleDataManager:LoadMinVersion");

					}
				},
				(PlayFabError error) =>
				{
					Log("Got error getting Version info: " + error.ErrorMessage);
					SocialPlatformsUtil.displayPlayfabErrorMessage(error);
					ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
					                                         "TitleDataManager:LoadMinVersion");
				});
		}

		public void UI_GetLatestButtonPressed(object data)
		{
			// An iOS player gets the App Store link and every other platform gets the Android
			// market link.
			var storeLink = Application.platform != RuntimePlatform.IPhonePlayer ?
			"market://details?id=com.example.parkgame" :
			"itms-apps://itunes.apple.com/app/id0000000000";

			Application.OpenURL(storeLink);
			ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_need_reload"),
			                                         "TitleDataManager:UI_GetLatestButtonPressed");
		}

		public void LoadVersioningInfo(Action successCallback = null){
			// Dispatched before the settings check, so listeners see the downloading event even
			// when the server database is not used.
			Events.EventSystem.Dispatch(LoadingEvents.GameAssetsDownloading);
			
			if(RCTM.Data.Settings.Instance.UserSettingsData.ShouldUseDbFromServer()){
				localFileVersionsSaveData.Load();

				for (int i = 0; i < localFileVersionsSaveData.fileNames.Count; i++) {
					// The local save keeps no packet counts here, so each file is given one
					// packet; only the versions matter for the ShouldBeReplaced comparison.
					localFileVersions.Add(localFileVersionsSaveData.fileNames[i], localFileVersionsSaveData.versions[i], 1);
				}

				var request = new GetTitleDataRequest() {Keys = localFileVersions.VersionInfoKey};
				PlayFabClientAPI.GetTitleData(
					request,
					(GetTitleDataResult result) => {
						// VersionInfoKey holds one key, the version-info save path, which is the
						// only key this request asks for.
						if (result.Data.ContainsKey(localFileVersions.VersionInfoKey[0])) {
							try{
								VersionInfoSaveData serverVersionsSaveData = new VersionInfoSaveData();

								JsonUtility.FromJsonOverwrite(result.Data[localFileVersions.VersionInfoKey[0]], serverVersionsSaveData);

								serverFileVersions.CompileLoadedData(serverVersionsSaveData);

								var keysToUpdate = new List<string>();
								foreach (var fileVersions in serverFileVersions.FileVersions) {
									// A file is queued when the local set lacks it or has a lower
									// version, for example a server version of 2 against a local
									// 1.
									if (localFileVersions.ShouldBeReplaced(fileVersions.Key, fileVersions.Value)) {
										// Each packet is a separate title-data key made of the
										// file name followed by its index, so a file with 3
										// packets queues keys ending in 0, 1 and 2.
										for (int k = 0; k < serverFileVersions.FilePackets[fileVersions.Key]; k++) {
											keysToUpdate.Add(fileVersions.Key + k);
										}
									}
								}

								// When nothing is newer, no download happens and the callback runs
								// at once.
								if (keysToUpdate.Count > 0) {
									ClientGetTitleData(keysToUpdate,successCallback);
								} else if (successCallback != null) {
									successCallback();
								}

							}catch{
								ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
								                                         "TitleDataManager:LoadVersioningInfo");
							}

						} else {
							ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
							                                         "TitleDataManager:LoadVersioningInfo");

						}
					},
					(PlayFabError error) => {
						Log("Got error getting Version info: " + error.ErrorMessage);
						SocialPlatformsUtil.displayPlayfabErrorMessage(error);
						ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
						                                         "TitleDataManager:LoadVersioningInfo");

					});

			}else if (successCallback != null) {
					successCallback();
			}


		}

		public void ClientGetTitleData(List<string> keys,Action successCallback = null) {
			var request = new GetTitleDataRequest() {Keys = keys};
			PlayFabClientAPI.GetTitleData(
				request,
				(GetTitleDataResult result) => {
					try{
						Log("Got the following titleData:");

						// Passing FilePackets makes the merge take packet counts from the server
						// version data rather than from the first character of each value;
						// SaveToDisk writes every reassembled file.
						SocialPlatformsUtil.MergeDownloadedPackets(result.Data, SaveToDisk, serverFileVersions.FilePackets, false);

						// Only after the merge succeeds do the server versions become the local
						// ones and get saved, so on the next launch these files compare as up to
						// date.
						localFileVersions = serverFileVersions;
						localFileVersionsSaveData.Save(localFileVersions);

						if (successCallback != null) {
							successCallback();
						}				

					}catch{
						ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
						                                         "TitleDataManager:ClientGetTitleData");

					}
				},
				(PlayFabError error) => {
					Log("Got error getting titleData: " + error.ErrorMessage);
					SocialPlatformsUtil.displayPlayfabErrorMessage(error);
					ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"),
					                                         "TitleDataManager:ClientGetTitleData");

				});
		}

		/// <summary>
		/// Used as the save action for each merged file, passing the text first and the key second
		/// to GameDataManager.Save.
		/// </summary>
		void SaveToDisk(string key, string value) {
			GameDataManager.Save(value, key, true);
		}

		void Log(object message) {
		}
	}

}
