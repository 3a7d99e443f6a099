/*
 * Runs a park session from opening through loading, reloading and leaving. OpenPark disposes any
 * previous manager and builds a new one. That manager checks language, hardware, internet access
 * and storage permission, then waits for the player save from the social platform.
 * LoadSystemsAndWorld then loads databases and player data, RunLoadWorld loads the "Park" scene
 * asynchronously, and Initialize restores entities, starts simulation and peeps and advances the
 * loading view. While the park is open, the instance reacts to editor, terraform, UI and
 * game-state events by saving, queueing reloads or deleting coaster data on the server. The two
 * static fields hold the current park and manager, and CleanAndGoToScene disposes both along with
 * the shared singletons before switching scene.
 */
using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Cardulum;	// CardInventory
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Analytic;

public class ParkManager : IEventObserver
{
	/// <summary>
	/// World built around worldGround in the constructor; both are disposed in Dispose.
	/// </summary>
	private World worldObject;

	private DemoPeepController peepController;
	private ParkEditor parkEditor;
	private GameDialog dialog;

	WorldGround worldGround;

	/// <summary>
	/// Set through SetPark and read by Initialize without a null check, so SetPark must run before
	/// the "Park" scene finishes loading; Dispose disposes and clears it.
	/// </summary>
	public static Park currentPark;
	/// <summary>
	/// Replaced by OpenPark and cleared by CleanAndGoToScene, so it holds at most one manager at a
	/// time.
	/// </summary>
	public static ParkManager currentParkManager;

	public bool LoadedParkEntities => loadedParkEntities;

	/// <summary>
	/// Registered in the constructor and unregistered in Dispose. ApplicationStateEvent is left out
	/// and only registered while the player has been sent to the app settings screen.
	/// </summary>
	private System.Type[] eventTypes = new System.Type[]
	{
		typeof(ParkEditorEvent),
		typeof(GameStateEvent),
		typeof(UIEvent),
		typeof(TerraformEditorEvent)
	};

	public bool startTutorial;

	/// <summary>
	/// True between OpenPackPressed and OpenPackEnded; a reload requested in that window waits
	/// until the flag clears.
	/// </summary>
	private bool delayReload;
	private bool loadedParkEntities = false;

	/// <summary>
	/// Set when a save reset restarts loading, so the second pass of LoadSystemsAndWorld skips
	/// database setup and the tutorial check; cleared once loading proceeds.
	/// </summary>
	private bool isAlreadyLoading;
	/// <summary>
	/// One instance is reused by every iteration of the fence wait in Initialize.
	/// </summary>
	private WaitForSeconds loadingWaitFor1Second = new WaitForSeconds(1f);

	/// <summary>
	/// Step sizes handed to the interstitial loading view's UpdateView at each stage of loading.
	/// </summary>
	const float LOADING_BAR_UPDATE_SIZE_XSMALL = 0.01f;
	const float LOADING_BAR_UPDATE_SIZE_SMALL = 0.05f;
	const float LOADING_BAR_UPDATE_SIZE_MEDIUM = 0.1f;
	const float LOADING_BAR_UPDATE_SIZE_LARGE = 0.3f;
	const float LOADING_BAR_UPDATE_SIZE_XLARGE = 0.6f;
	const float LOADING_BAR_UPDATE_SIZE_COMPLETE = 1.0f;

	/// <summary>
	/// Only OpenPark constructs this. Event registration happens here, so events can arrive before
	/// loading has finished.
	/// </summary>
	private ParkManager()
	{
		worldGround = new WorldGround();
		worldObject = new World(worldGround);

		delayReload = false;

		EventSystem.Register(this, eventTypes);
	}

	/// <summary>
	/// The first yield defers work by one frame. On a first pass the code waits for localization,
	/// then initializes databases in a fixed order; the card database must load before
	/// PeepsThoughtsDisplayManager reads level requirements from cards. Player data loads next,
	/// with the card inventory before the account that receives it. The remaining managers are
	/// spread over several frames before the scene load starts.
	/// </summary>
	private IEnumerator LoadSystemsAndWorld()
	{
		yield return null;

		if (!isAlreadyLoading)
		{
			Localization loc = Localization.Instance;
			loc.Initialize();
			while (loc.isLoadingLanguage)
			{
				yield return null;
			}
			SocialInventoryManager.Instance.Initialize();

            PeepsThoughtsDisplayManager.Initialize();

			CardDatabase.InitializeDatabase();
            PeepsThoughtsDisplayManager.Instance.LoadLevelRequirementsFromCards();
            ParkDatabase.InitParkDatabase();
			CoasterDatabase.InitializeDatabase();
			CardPack.LoadCardPackDatabase();
			Evrivik.RCTM.Player.PlayerLevel.LoadPlayerLevelDatabase();
			Evrivik.RCTM.Player.PlayerLevel.LoadPlayerLevelRelatedDatabases();
			DefaultProfilesDistribution.Initialize();
			SimulationParameters.Initialize();
            yield return null;
		}

		// The card inventory is loaded before LoadAccount because the account takes it as an
		// argument.
		CardInventory cardInventoryInstance = CardInventory.Instance;
		cardInventoryInstance.Load();
		Wallet.Instance.Load();
		Account accountInstance = Account.Instance;
		accountInstance.LoadAccount(cardInventoryInstance);
		bool needRestart = false;

		if (!isAlreadyLoading)
		{
			// A restart is needed only below player level 2 with tutorial sequence 1 unfinished.
			// For example, level 1 with sequence 1 unfinished gives needRestart true, while level
			// 3 with sequence 1 unfinished gives false and the sequence is forced complete.
			bool firstTutoSeqNotDone = !TutorialManager.IsSequence1Completed();
			needRestart =
				(accountInstance.PlayerLevel >= 2) ? false : firstTutoSeqNotDone;

			if (!needRestart)
			{
				if (firstTutoSeqNotDone)
				{
					TutorialManager.ForceCompleteSequence1();
				}
			}
		}

		if (needRestart)
		{
			// All saves are reset with LoadWorld as the callback, which reruns this coroutine.
			// With isAlreadyLoading true, that second run skips the tutorial check, so needRestart
			// stays false.
			isAlreadyLoading = true;
			SocialPlatformsManager.Instance.ResetAllSaves(LoadWorld);
		}
		else
		{
			AchievementManager.Instance.Load();
			MarketingCampaignsManager.Instance.Load();
			BaseCoasterData.ComputeAllCoasterStats(Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.None);
			yield return null;
			MissionManager.Instance.Load();
			ChallengeManager.Instance.Initialize();
			TutorialManager.Instance.Load();
			Shop.Instance.Initialize();
			yield return null;
			ResourceLoader.RegisterResources();
			PlayerNotificationPopupManager.Instance.Initialize();
			yield return null;
			AnnouncementManager.Instance.Initialize();
			LeaderboardsManager.Instance.Initialize();
			RewardVideosBehaviour.Instance.Initialize();
			FenceResourceManager.InitializeInstance();
			// Cleared before the scene load so a later pass runs the full initialization again.
			isAlreadyLoading = false;
			CoroutineRunner.RunCoroutine(RunLoadWorld());
		}

	}

	~ParkManager()
	{

	}

	/// <summary>
	/// InitializePark only starts a coroutine, so this returns before loading is done and input is
	/// enabled immediately.
	/// </summary>
	public static void OpenPark()
	{
		if (currentParkManager != null)
		{
			currentParkManager.Dispose();
			currentParkManager = null;
		}

		currentParkManager = new ParkManager();
		currentParkManager.InitializePark();

		InputSystem.EnableAllDispatch();
	}

	/// <summary>
	/// The main menu view is added after PrepareToExitPark has removed all views, so the menu is
	/// not removed with them.
	/// </summary>
	public static void ExitPark()
	{
		PrepareToExitPark();

		ViewManager.Instance.AddView(ViewID.MainMenu);
	}

	/// <summary>
	/// ParkExited is dispatched before CleanAndGoToScene, so listeners run while this manager is
	/// still registered and the park is not yet disposed.
	/// </summary>
	private static void PrepareToExitPark()
	{
		SocialPlatformsManager.Instance.ParkExited();
		EventSystem.Dispatch(GameStateEvent.ParkExited);

		CleanAndGoToScene("menu");

		ViewManager.Instance.RemoveAllViews(true);
	}

	/// <summary>
	/// Defers the reload while a card pack is being opened; otherwise reloads at once.
	/// </summary>
	private void ReloadPark()
	{
		if (delayReload)
		{
			CoroutineRunner.RunCoroutine(DelayReloadPark());
		}
		else
		{
			DoReloadPark();
		}
	}

	/// <summary>
	/// Polls every frame until OpenPackEnded clears delayReload.
	/// </summary>
	private IEnumerator DelayReloadPark()
	{
		while (delayReload)
		{
			yield return null;
		}

		DoReloadPark();
	}

	/// <summary>
	/// By the time OpenPark runs, PrepareToExitPark has disposed this instance, so OpenPark builds
	/// a fresh one. The loading view is added after all views were removed, so it stays up through
	/// the reload.
	/// </summary>
	private void DoReloadPark()
	{
		PrepareToExitPark();

		ViewManager.Instance.AddView(ViewID.InterstitialLoadingView);

		OpenPark();
	}

	/// <summary>
	/// Disposes the current manager, the simulation and the shared singletons, removes views, then
	/// requests the scene. The icon marker managers are disposed after the scene change is
	/// requested.
	/// </summary>
	public static void CleanAndGoToScene(string newSceneName)
	{
		currentParkManager.Dispose();
		currentParkManager = null;

		SimulationManager.Instance.Dispose();

		CardInventory.Instance.Dispose();
		MissionManager.Instance.Dispose();
		ChallengeManager.Instance.Dispose();
		Wallet.Instance.Dispose();
		Account.Instance.Dispose();
		Shop.Instance.Dispose();
		TutorialManager.Instance.Dispose();
		SeasonalManager.Instance.Dispose();
		FenceResourceManager.Dispose();
		MarketingCampaignsManager.Instance.Dispose();
		AnnouncementManager.Instance.Dispose();

		ViewManager.Instance.RemoveAllViews(true);

		SceneManager.LoadScene(newSceneName);

		ParkEntitiesIconMarkerManager.Instance.Dispose();
		ParkExpansionIconMarkerManager.Instance.Dispose();
		TrainStationIconMarkerManager.Instance.Dispose();
	}

	public static void SetPark(Park park)
	{
		currentPark = park;
	}

	/// <summary>
	/// Dispatches on the enum type of the event; enum values with no case here are ignored.
	/// </summary>
	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is ApplicationStateEvent)
		{
			ApplicationStateEvent appEvent = (ApplicationStateEvent)gameEvent;
			switch (appEvent)
			{
				case ApplicationStateEvent.ApplicationResumed:
					// This event is registered only after the player was sent to the settings
					// screen. On resume the handler unregisters it and asks for the permission
					// again, and the result reaches HandleActionPermissionsRequestCompleted.
					EventSystem.Unregister(this, new Type[] { typeof(ApplicationStateEvent) });
					PermissionsManager.Instance.RequestPermissions(AN_Permission.WRITE_EXTERNAL_STORAGE);
					break;
			}
		}
		else if (gameEvent is ParkEditorEvent)
		{
			switch ((ParkEditorEvent)gameEvent)
			{
				case ParkEditorEvent.ParkChanged:
					// Handled in a coroutine so the save happens a frame later.
					CoroutineRunner.RunCoroutine(OnParkChanged(data));
					break;
				case ParkEditorEvent.CoasterDeleted:
                    // Builds save data from the deleted entity and resets it before asking the
                    // server to delete it; a payload that is not a ParkEntity is ignored.
                    if (data is ParkEntity)
					{
						CoasterSaveData coasterSaveData = new CoasterSaveData((ParkEntity)data);
						coasterSaveData.ResetSaveData();
						SocialPlatformsManager.Instance.DeleteCoasterDataFromServer(coasterSaveData);
					}
					break;
			}
		}
		else if (gameEvent is TerraformEditorEvent)
		{
			switch ((TerraformEditorEvent)gameEvent)
			{
				case TerraformEditorEvent.WorldChanged:
					worldObject.SaveWorld();
					break;
			}
		}
		else if (gameEvent is UIEvent)
		{
			switch ((UIEvent)gameEvent)
			{
				case UIEvent.OpenPackPressed:
					delayReload = true;
					break;
				case UIEvent.OpenPackEnded:
					delayReload = false;
					break;
			}
		}
		else if (gameEvent is GameStateEvent)
		{
			switch ((GameStateEvent)gameEvent)
			{
				case GameStateEvent.ShouldReloadPark:
					ReloadPark();
					break;
            }
		}
	}

	/// <summary>
	/// Accepts two payload shapes. A ParkChangedEventParameter saves the changed coaster's data, if
	/// one is given, and takes its server-save flag, but never saves the world. A bool drives both
	/// the world save and the server save; for example, true leads to SavePark, SaveWorld,
	/// SaveCardInventory and DoServerSave. Any other payload only saves the park and the card
	/// inventory.
	/// </summary>
	IEnumerator OnParkChanged(object data)
	{
		yield return null;

		bool shouldSaveWorld = false;
		bool shouldDoServerSave = false;
		if (data is ParkChangedEventParameter)
		{
			ParkChangedEventParameter eventParam = (ParkChangedEventParameter)data;
			if (eventParam.parkEntiyChanged != null)
			{
				CoasterSaveData coasterSaveData = new CoasterSaveData(eventParam.parkEntiyChanged);
				coasterSaveData.FillSaveDataObject(eventParam.parkEntiyChanged);
				coasterSaveData.Save();
			}

			shouldDoServerSave = eventParam.shouldCauseServerSave;
		}
		else if (data is bool)
		{
			shouldSaveWorld = (bool)data;
			shouldDoServerSave = shouldSaveWorld;
		}

		SaveEntirePark(shouldSaveWorld);

		if (shouldDoServerSave)
		{
			SocialPlatformsManager.Instance.DoServerSave();
		}
	}

	/// <summary>
	/// With both strings null or empty the app quits immediately. Otherwise the text is message, a
	/// blank line, the generic error text, a blank line and info; for example, "A" and "B" give
	/// "A\n\nerror\n\nB". The close button is disabled, so the only way out is accept, which quits.
	/// </summary>
	public void CloseGame(string message = "", string info = "")
	{
		if ((message != null && message.Length > 0) || (info != null && info.Length > 0))
		{
			Localization loc = Localization.Instance;
			string fullMessage = loc.GetLocalizedString("generic__error_message");

			if (message != null && message != string.Empty)
			{
				fullMessage = message + "\n\n" + fullMessage;
			}

			if (info != null && info != string.Empty)
			{
				fullMessage = fullMessage + "\n\n" + info;
			}

			GameDialog popup = new GameDialog(fullMessage);
			popup.title = loc.GetLocalizedString("generic__error");
			popup.acceptButtonString = loc.GetLocalizedString("generic__ok");
			popup.acceptButtonCallback = AppQuit;
			popup.acceptButtonCallbackData = new object[]{ message, info };
			popup.closeButtonEnabled = false;

			ViewManager.Instance.AddView(ViewID.GameDialogView, popup);
        }
		else
		{
			AppQuit();
		}
	}

	/// <summary>
	/// Takes an unused object so it fits dialog button callbacks.
	/// </summary>
	private static void AppQuit(object data = null)
	{
		Application.Quit();
	}

	void InitializePark()
	{
		CoroutineRunner.RunCoroutine(InternetConnectionCheck());
	}

	/// <summary>
	/// Localization is awaited first so the popups shown later are localized. The connection check
	/// is polled every two seconds. It then either closes the game when offline, asks for the
	/// storage permission, or goes on loading.
	/// </summary>
	IEnumerator InternetConnectionCheck()
	{
		Localization loc = Localization.Instance;
		loc.Initialize();
		while (loc.isLoadingLanguage)
		{
			yield return null;
		}

		DisplaySufficientHardwarePopup();

		ConnectionManager.StartCheckForInternetConnection(string.Empty);

		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(2.0f);
		while (!ConnectionManager.checkingDone)
		{
			yield return waitForSecondsInstance;
		}

		if (!ConnectionManager.hasInternetConnection)
		{
			CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "ParkManager:InternetConnectionCheck");
		}
		else if (!PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE))
		{
			// Subscribed before the dialog is shown and kept across retries until a usable
			// permission result arrives.
			PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;

			RequestPermissionsAndContinueLoading();
		}
		else
		{
			ContinueLoading();
		}
	}
	/// <summary>
	/// The save-loaded handler is subscribed before the social platform initializes, so it receives
	/// the event even when Initialize raises it.
	/// </summary>
	void ContinueLoading()
	{
		TimeManager.Instance.Initialize();
		SocialEventManager.OnPlayerSaveGameLoaded += OnPlayerSaveGameLoaded;
		SocialPlatformsManager.Instance.Initialize();
	}

	/// <summary>
	/// Lookups run inside try/finally; the finally block substitutes English text when a lookup
	/// returns null, an empty string or the key itself. An exception still propagates after the
	/// fallbacks are set. Accept leads to the permission request and close quits the app.
	/// </summary>
	void RequestPermissionsAndContinueLoading()
	{
		string message = null;
		string title = null;
		string okButtonText = null;

		try
		{
			Localization loc = Localization.Instance;
			message = loc.GetLocalizedString("android_permissions_check__message");
			title = loc.GetLocalizedString("android_permissions_check__title");
			okButtonText = loc.GetLocalizedString("generic__ok");
		}
		finally
		{
			if (message == null || message.Length == 0 || message == "android_permissions_check__message")
			{
				message = "To save your game RCT Touch needs the permission to read and write data on your external storage, please accept when prompted.";
			}
			if (title == null || title.Length == 0 || title == "android_permissions_check__title")
			{
				title = "Android Permissions";
			}
			if (okButtonText == null || okButtonText.Length == 0 || okButtonText == "generic__ok")
			{
				okButtonText = "OK";
			}
		}

		GameDialog permissionDialog = new GameDialog(message);
		permissionDialog.title = title;
		permissionDialog.acceptButtonString = okButtonText;
		permissionDialog.acceptButtonCallback = OnRequestPermissionDialogDismissed;
		permissionDialog.closeButtonEnabled = true;
		permissionDialog.closeButtonCallback = AppQuit;

		ViewManager.Instance.AddView(ViewID.GameDialogView, permissionDialog);
	}

	/// <summary>
	/// Makes the first dismissal always trigger the system request, whatever
	/// ShouldShowRequestPermission returns.
	/// </summary>
	private bool firstTimeLaunched = true;

	/// <summary>
	/// When the system prompt can no longer be shown, the player is sent to the app settings. The
	/// resume event is registered so the request is retried on return.
	/// </summary>
	void OnRequestPermissionDialogDismissed(object data = null)
	{
		if (firstTimeLaunched || PermissionsManager.ShouldShowRequestPermission(AN_Permission.WRITE_EXTERNAL_STORAGE))
		{
			firstTimeLaunched = false;
			PermissionsManager.Instance.RequestPermissions(AN_Permission.WRITE_EXTERNAL_STORAGE);
		}
		else
		{
			EventSystem.Register(this, new Type[] { typeof(ApplicationStateEvent) });
			HandleGoToAppSettings();
		}
	}

	/// <summary>
	/// Uses JNI to build an application-details settings intent for this package and start it from
	/// the current activity.
	/// </summary>
	void HandleGoToAppSettings()
	{
		var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		var packageName = currentActivity.Call<string>("getPackageName");

		var uriClass = new AndroidJavaClass("android.net.Uri");
		var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null);

		var intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject);
		intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
		intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);

		currentActivity.Call("startActivity", intentObject);
	}

	void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
	{
		AN_PermissionState state;
		// A missing entry is mapped to -1 so it is treated like a failed request.
		if (!res.RequestedPermissionsState.TryGetValue(AN_Permission.WRITE_EXTERNAL_STORAGE, out state))
		{
			state = (AN_PermissionState)(-1);
		}

		// A failed or missing result shows the explanation dialog again; the handler stays
		// subscribed for the next attempt.
		if (res.IsFailed || state == (AN_PermissionState)(-1))
		{
			RequestPermissionsAndContinueLoading();
			return;
		}

		PermissionsManager.ActionPermissionsRequestCompleted -= HandleActionPermissionsRequestCompleted;

		ContinueLoading();
	}

	/// <summary>
	/// Unity reports systemMemorySize in megabytes, so the warning shows below 512 MB. The dialog
	/// is kept in a field so UI_ClosePopup can tell whether it is open.
	/// </summary>
	private void DisplaySufficientHardwarePopup()
	{
		bool showHardwareWarning = false;

		if (SystemInfo.systemMemorySize < 512)
		{
			showHardwareWarning = true;
		}

		if (showHardwareWarning)
		{
			Localization loc = Localization.Instance;
			dialog = new GameDialog(loc.GetLocalizedString("popup__low_end_device__message"));
			dialog.title = loc.GetLocalizedString("popup__low_end_device__title");
			dialog.acceptButtonString = loc.GetLocalizedString("generic__ok");
			dialog.acceptButtonCallback = UI_ClosePopup;
			dialog.acceptButtonCallbackData = null;
			dialog.closeButtonEnabled = false;

			ViewManager.Instance.AddView(ViewID.SufficientHardwarePopup, dialog);
		}
	}

	/// <summary>
	/// Does nothing when no hardware popup was shown.
	/// </summary>
	public void UI_ClosePopup(object data)
	{
		if (dialog != null)
		{
			ViewManager.Instance.RemoveView(ViewID.SufficientHardwarePopup, null, false);
			dialog = null;
		}
	}

	/// <summary>
	/// One-shot: unsubscribes before acting. A failed save load ends the game through CloseGame.
	/// </summary>
	void OnPlayerSaveGameLoaded(bool success)
	{
		SocialEventManager.OnPlayerSaveGameLoaded -= OnPlayerSaveGameLoaded;
		if (success)
		{
			LoadWorld();
		}
		else
		{
			
			CloseGame(Localization.Instance.GetLocalizedString("error_load_problem"), "ParkManager:OnPlayerSaveGameLoaded");
		}
	}

	void LoadWorld()
	{
		// IMPORTANT BEGIN
		CoroutineRunner.RunCoroutine(LoadSystemsAndWorld());
		// IMPORTANT END
	}

	/// <summary>
	/// Subscribes to sceneLoaded before starting the load. Progress is scaled by 0.05, and only the
	/// change since the last update is sent; for example, 0.5 then 0.9 sends 0.025, then 0.02.
	/// Yielding the AsyncOperation resumes the coroutine once the load has completed.
	/// </summary>
	private IEnumerator RunLoadWorld()
	{
		SceneManager.sceneLoaded += OnSceneLoadComplete;

		AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("Park");

		float currentLoadingValue = 0;

		while (!asyncOperation.isDone)
		{
			float updatedLoadingValue = asyncOperation.progress * LOADING_BAR_UPDATE_SIZE_SMALL;
			ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, updatedLoadingValue - currentLoadingValue);
			currentLoadingValue = updatedLoadingValue;

			yield return asyncOperation;
		}
	}

	void OnSceneLoadComplete(Scene scene, LoadSceneMode loadSceneMode)
	{
		// Other scene loads are ignored, so the menu scene does not trigger initialization.
		if (scene.name == "Park")
		{
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Park/ParkScene"));
			CoroutineRunner.RunCoroutine(Initialize());
		}
	}

	/// <summary>
	/// Sets camera bounds from the world, waits for fences and builds tiles before the editor that
	/// uses them. It then restores a saved park or sets up a new one, and starts simulation and
	/// peep spawning. Finally it waits for the simulation, turns off visualizing mode, backs up the
	/// save and enters the park.
	/// </summary>
	private IEnumerator Initialize()
	{
		UnityEngine.Object.FindObjectOfType<ParkCamera>().SetBB2D(worldObject.GetWorldBounds());

		ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_SMALL);

		yield return null;

		while (!FenceResourceManager.Instance.AreAllFencesLoaded())
		{
			yield return loadingWaitFor1Second;
		}

		worldObject.InitializeParkTilesAndProps();

		parkEditor = new ParkEditor(worldObject);

		startTutorial = false;
		loadedParkEntities = false;

		// LoadPark returning null selects the new-park branch.
		ParkSaveData loadedParkSaveData = currentPark.LoadPark();
		if (loadedParkSaveData != null)
		{
			// SaveData loaded from file
			loadedParkSaveData.CompileLoadedData();

			ParkEntitySaveData[] loadedParkEntitiesSaveData = loadedParkSaveData.parkEntitiesSaveData;
			ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_MEDIUM);

			yield return null;

			if (loadedParkEntitiesSaveData != null)
			{
				// Entity loading runs as its own coroutine and is polled each frame.
				// loadedParkEntities becomes true only when the save holds an entity array.
				CoroutineRunner.RunCoroutine(parkEditor.LoadParkEntities(loadedParkEntitiesSaveData));
				while (parkEditor.isLoadingParkEntities)
				{
					yield return null;
				}

				currentPark.PeepSpawner.CalculateInitialPeepsInPark();

				loadedParkEntities = true;
			}

			currentPark.GetParkEntrance().InitializeParkEntrance(loadedParkSaveData.parkEntranceSaveData);
			ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_MEDIUM);

			yield return null;
		}
		else
		{
			// New Park has not yet been played
			startTutorial = true;

			// A new park is saved at once, so the next launch takes the saved-data branch.
			AnalyticsWrapper.IsFirstRun = true;

			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				HelpshiftHelper.Instance.InstallHelpshiftSDK();
			}
			SeasonalManager.Instance.DisableSeasonalForThisSession();
			currentPark.GetParkEntrance().InitializeParkEntranceForNewPark();
			currentPark.SavePark();

			ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, 0.2f);

			yield return null;
		}

		EventSystem.Dispatch(LoadingEvents.ShouldShowTips);
		// Receives true when no entities were loaded.
		SimulationManager.Instance.Initialize(!loadedParkEntities);

		parkEditor.SynchWithParkExpansionManager();

		parkEditor.shouldLoadCoasterTracks = true;

		if (loadedParkEntities)
		{
			ParkEntityNamingManager.Instance.InitializeFromCurrentParkEntities();

			AchievementManager.Instance.InitializeAchievementLists();
		}

		// IMPORTANT BEGIN
		worldGround.UpdateCombinedGroundMesh();
		// IMPORTANT END

		InfluenceSystem.Instance.InitializeInfluenceSubsystems();

		ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_XSMALL);

		yield return null;

		// The spawner runs alongside the simulation warm-up that the loop below waits for.
		currentPark.PeepSpawner.ShouldStopSpawningInitialPeepsInPark = false;

		CoroutineRunner.RunCoroutine(currentPark.PeepSpawner.SpawnInitialPeepsOnPark());
		SoundManager.Instance.SetSettingsFromPrefs();
		ParkSettingsManager.Instance.EnableShadows();

		ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_MEDIUM);

		yield return null;

		SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.ParkBGM);
		RetentionNotificationsScheduler.Schedule();

		float pourcentageLoadingValue = 0.0f;
		// Adds 0.01 per frame but stops updating once the counter reaches 0.6, so this loop moves
		// the bar by at most about 0.6 over roughly 60 frames, however long the simulation takes.
		while (!SimulationManager.Instance.IsSimulationProcessDoneOrTimedOut())
		{
			pourcentageLoadingValue += LOADING_BAR_UPDATE_SIZE_XSMALL;
			if (pourcentageLoadingValue < LOADING_BAR_UPDATE_SIZE_XLARGE)
				ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_XSMALL);

			yield return null;
		}

		// Asks the spawner to stop, then waits until it confirms it has stopped.
		currentPark.PeepSpawner.ShouldStopSpawningInitialPeepsInPark = true;

		while (!currentPark.PeepSpawner.HasStoppedSpawningInitialPeepsInPark)
		{
			yield return null;
		}

		// VISUALIZING MODE
		List<ParkEntity> parkEntities = currentPark.GetParkEntitiesAsList();
		// Yields after indices 20, 40 and so on, so the first frame handles 21 entities and each
		// later frame handles 20.
		int parkEntitiesCount = parkEntities.Count;
		for (int parkEntitiesIndex = 0; parkEntitiesIndex < parkEntitiesCount; ++parkEntitiesIndex)
		{
			parkEntities[parkEntitiesIndex].SetVisualizingMode(false);
			if (parkEntitiesIndex > 0 && parkEntitiesIndex % 20 == 0) { yield return null; }
		}

		SaveManager.BackupGameSave();

		ViewManager.Instance.UpdateView(ViewID.InterstitialLoadingView, LOADING_BAR_UPDATE_SIZE_COMPLETE);

		yield return null;

		MemoryCleaner.CleanMemory();
		ViewManager.Instance.RemoveView(ViewID.InterstitialLoadingView);

		// Unsubscribed here so later scene loads do not rerun Initialize on this instance.
		SceneManager.sceneLoaded -= OnSceneLoadComplete;

		currentPark.mechanicBoothCoverageDirty = true;

		currentPark.UnloadAssetBundlesPostLoad();
		currentPark.EnterPark();
	}

	/// <summary>
	/// Requires Initialize to have created the park editor.
	/// </summary>
	public float GetParkExpansionsValue()
	{
		return parkEditor.GetParkExpansionsValue();
	}

	/// <summary>
	/// Disposes everything this manager owns, plus the static currentPark.
	/// </summary>
	void Dispose()
	{
		EventSystem.Unregister(this, eventTypes);

		if (worldObject != null)
		{
			worldObject.Dispose();
			worldObject = null;
		}
		if (worldGround != null)
		{
			worldGround.Dispose();
			worldObject = null;
		}

		if (peepController != null)
		{
			peepController.Dispose();
			peepController = null;
		}

		if (parkEditor != null)
		{
			parkEditor.Dispose();
			parkEditor = null;
		}


		if (currentPark != null)
		{
			currentPark.Dispose();
			currentPark = null;
		}
	}

	public World GetWorld()
	{
		return worldObject;
	}

	/// <summary>
	/// The park and the card inventory are always saved; the world is saved only when the flag is
	/// set.
	/// </summary>
	void SaveEntirePark(bool shouldSaveWorld)
	{
		currentPark.SavePark();
		if (shouldSaveWorld)
		{
			worldObject.SaveWorld();
		}

		CardInventory.Instance.SaveCardInventory();
	}

	/// <summary>
	/// Returns Vector3.zero until Initialize has created the editor, and again after Dispose.
	/// </summary>
	public Vector3 CalculatePlacementPosition(Point gridPosition, Point peSize)
	{
		if (parkEditor != null)
		{
			return parkEditor.CalculatePlacementPosition(gridPosition, peSize);
		}

		return Vector3.zero;
	}
}
