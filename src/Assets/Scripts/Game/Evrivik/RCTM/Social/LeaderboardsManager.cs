/*
 * Keeps the player's PlayFab park-value statistics up to date and reads leaderboards for display.
 * Park changes, entering a park and returning from the store upload the park value. GetLeaderboard
 * fetches the top entries and then, one at a time, each player's stored basic info. GetUserRank
 * fetches the current player's own position. Each public call first waits on an internet check in
 * a coroutine and closes the game if offline; the PlayFab calls then run only with both PlayFab
 * and Facebook connected. Results go into shared lists and cached stats that views read after
 * SocialEventManager events fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.SaveManager;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Evrivik.RCTM.Social
{
	public class LeaderboardsManager : IEventObserver
	{
		#region Variables

		/// <summary>
		/// Localization key for the offline error title; ErrorMessage below is passed to CloseGame
		/// as it is, without localization.
		/// </summary>
		private static readonly string ErrorTitle = "error_no_internet_connection";
		private static readonly string ErrorMessage = "LeaderboardsManager: InternetConnectionCheck";

		public static readonly string ParkValueStatistic = "ParkValue";
		/// <summary>
		/// Per-level statistic name, so level 7 gives "Level7ParkValue". ParkValue is the global
		/// board, and any other statistic name is cached as the local board.
		/// </summary>
		public static readonly string LevelParkValueStatistic = "Level{0}ParkValue";

		/// <summary>
		/// Raw leaderboard values above this are counted in numberOfCheaters and left out of the
		/// list.
		/// </summary>
		private const float ParkValueMax = 10000000;
		/// <summary>
		/// Up to 100 entries are requested, but GetPlayersUserData stops once 50 are accepted, so
		/// filtered entries are replaced from the rest.
		/// </summary>
		private const int NumberOfRequestedEntries = 100;
		private const int NumberOfPlayerEntries = 50;
		/// <summary>
		/// Scale between the in-game park value and the stored statistic; see GetFormatedParkValue.
		/// </summary>
		private const int ParkValueMultiplier = 1000;

		/// <summary>
		/// Below this player level the uploaded park value is -1 and the new-rank popup is not
		/// offered.
		/// </summary>
		public const int UnlockLeaderboardLevel = 5;

		public const int FirstPosition = 1;
		public const int SecondPosition = 2;
		public const int ThirdPosition = 3;
		public const int TopTenPosition = 10;

		private static LeaderboardsManager instance = null;
		/// <summary>
		/// Raw entries from the last leaderboard or around-player response; both responses clear
		/// and reuse this list.
		/// </summary>
		private List<PlayerLeaderboardEntry> playerEntries = new List<PlayerLeaderboardEntry>();
		/// <summary>
		/// Display list built by GetPlayersUserData, with ranks renumbered after filtering.
		/// </summary>
		private List<LeaderboardPlayerInfo> leaderboardPlayersInfo = new List<LeaderboardPlayerInfo>();
		/// <summary>
		/// Reused buffer for one upload; UpdatePlayerStatistics sends a copy of it.
		/// </summary>
		private List<StatisticUpdate> statisticsToUpdate = new List<StatisticUpdate>();
	
		private LeaderboardPlayerInfo currentPlayerLocalStatistics = null;
		private LeaderboardPlayerInfo currentPlayerGlobalStatistics = null;

		/// <summary>
		/// Set by OnCurrentPlayerDataRetrieved when a new rank enters the top ten or reaches one of
		/// the top three places.
		/// </summary>
		private bool hasMovedInGlobalLeaderboard = false;
		private bool hasMovedInLocalLeaderboard = false;
		private bool doesPopupHasBeenShown = false;

		private NewRankLeaderboardData newRankData = null;

		private int numberOfCheaters = 0;

		/// <summary>
		/// One shared one-second wait, reused by every connection-polling loop.
		/// </summary>
		private WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1);

		#endregion

		#region Instance

		/// <summary>
		/// Created on first access; the constructor is private, so this is the only way to get a
		/// manager.
		/// </summary>
		public static LeaderboardsManager Instance
		{
			get 
			{
				if(LeaderboardsManager.instance == null)
				{
					LeaderboardsManager.instance = new LeaderboardsManager();
				}
				return LeaderboardsManager.instance;
			}
		}

		#endregion

		#region Getters

		public List<LeaderboardPlayerInfo> GetLeaderboardPlayersInfo()
		{
			return leaderboardPlayersInfo;
		}

		public LeaderboardPlayerInfo CurrentPlayerLocalStatistics
		{
			get
			{
				return currentPlayerLocalStatistics;
			}
		}

		public LeaderboardPlayerInfo CurrentPlayerGlobalStatistics
		{
			get
			{
				return currentPlayerGlobalStatistics;
			}
		}

		public bool DoesPopupHasBeenShown
		{
			get
			{
				return doesPopupHasBeenShown;
			}
			set
			{
				doesPopupHasBeenShown = value;
			}
		}

		public bool IsRetrievingPlayerRankData { get; set; }

		public NewRankLeaderboardData NewRankData
		{
			get
			{
				return newRankData;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Registers for the three event types that HandleEvent filters; the finalizer undoes this
		/// registration.
		/// </summary>
		private LeaderboardsManager()
		{
			EventSystem.Register(this, typeof(ParkEditorEvent), typeof(GameStateEvent), typeof(UIEvent));
		}
			
		~LeaderboardsManager()
		{
			EventSystem.Unregister(this, typeof(ParkEditorEvent), typeof(GameStateEvent), typeof(UIEvent));
		}

		#endregion

		#region Public

		/// <summary>
		/// Drops all cached data before asking for both ranks, so OnCurrentPlayerDataRetrieved
		/// compares only once both fresh results are back.
		/// </summary>
		public void Initialize()
		{
			playerEntries.Clear();
			leaderboardPlayersInfo.Clear();
			statisticsToUpdate.Clear();
			currentPlayerLocalStatistics = null;
			currentPlayerGlobalStatistics = null;

			RequestCurrentUserLeaderboards(SocialPlatformsManager.Instance.IsFacebookConnected());
		}
			
		/// <summary>
		/// The popup is offered only with Facebook connected, level at least 5, not shown yet, a
		/// recorded move on either board, and newRankData set. Callers set DoesPopupHasBeenShown to
		/// stop it repeating.
		/// </summary>
		public bool ShouldShowNewRankPopup()
		{	
			return SocialPlatformsManager.Instance.IsFacebookConnected() &&
				Account.Instance.PlayerLevel >= LeaderboardsManager.UnlockLeaderboardLevel
				&& !doesPopupHasBeenShown &&
				(hasMovedInGlobalLeaderboard || hasMovedInLocalLeaderboard) 
				&& newRankData != null; 
		}

		#endregion

		#region IEventObserver implementation

		/// <summary>
		/// Any of these three events triggers a fresh upload of the park-value statistics.
		/// </summary>
		public void HandleEvent(IComparable gameEvent, System.Object data)
		{	
			if((gameEvent is ParkEditorEvent && ((ParkEditorEvent)gameEvent) == ParkEditorEvent.ParkChanged) ||
				(gameEvent is GameStateEvent && ((GameStateEvent)gameEvent) == GameStateEvent.ParkEntered) ||
				(gameEvent is UIEvent && ((UIEvent)gameEvent) == UIEvent.onBackFromStore))
			{
				UpdateUserLeaderboardStatistics();
			}

		}

		#endregion

		public void UpdateUserLeaderboardStatistics()
		{	
			CoroutineRunner.RunCoroutine(CheckInternetConnectionAndUpdateStatistics());
		}

		/// <summary>
		/// Polls ConnectionManager once per second until its check finishes. When offline it closes
		/// the game with the localized error; when online it goes on to the upload.
		/// </summary>
		private IEnumerator CheckInternetConnectionAndUpdateStatistics()
		{
			ConnectionManager.StartCheckForInternetConnection(string.Empty);
			while(!ConnectionManager.checkingDone)
			{	
				yield return waitForSecondsInstance;
			} 

			if(!ConnectionManager.hasInternetConnection)
			{	
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
			}
			else
			{
				GetPlayerStatistics();
			}
		}

		/// <summary>
		/// Reads all of the player's statistics, then rewrites them. Every other non-negative
		/// statistic is set to -1, while ParkValue and the current level's statistic take the
		/// current value.
		/// </summary>
		private void GetPlayerStatistics()
		{	
			if(!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				return;
			}
			
			var getPlayerStatisticsRequest = new GetPlayerStatisticsRequest();
			try
			{
				PlayFabClientAPI.GetPlayerStatistics(getPlayerStatisticsRequest, result => 
					{ 

						statisticsToUpdate.Clear();

						for (int i = 0, length=result.Statistics.Count; i < length; i++)
						{
							StatisticValue statistic = result.Statistics[i];

							// The current statistics are written below with the fresh value, so
							// they are skipped here rather than also queued as -1.
							if(statistic.StatisticName == ParkValueStatistic || statistic.StatisticName == string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel))
							{
								continue;
							}

							// Statistics that are already negative need no reset.
							if(statistic.Value < 0)
							{
								continue;
							}

							// A value of -1 hides an entry, because DoGetLeaderboard skips
							// negative values. For example, at level 7 a leftover Level6ParkValue
							// of 200 becomes -1, while ParkValue and Level7ParkValue take the new
							// value.
							StatisticUpdate newEntry = new StatisticUpdate
							{
								StatisticName = statistic.StatisticName,
								Value = -1
							};

							statisticsToUpdate.Add(newEntry);
						}

						// The value is divided by 1000 and rounded, so a park value of 2,500,400
						// uploads as 2500.
						int formatedParkValue = Mathf.RoundToInt(GetFormatedParkValue(SimulationManager.Instance.ParkValue, true));

						// Outside levels 5 to max the value is -1, which keeps the player off both
						// boards.
						if(Account.Instance.PlayerLevel < LeaderboardsManager.UnlockLeaderboardLevel || Account.Instance.PlayerLevel > PlayerLevel.GetMaxPlayerLevel())
						{
							formatedParkValue = -1;
						}

						StatisticUpdate finalEntry = new StatisticUpdate
						{
							StatisticName = ParkValueStatistic,
							Value = formatedParkValue
						};

						statisticsToUpdate.Add(finalEntry);	

						// Above the max level no per-level statistic is written; only ParkValue is
						// written, at -1.
						if(Account.Instance.PlayerLevel <= PlayerLevel.GetMaxPlayerLevel())
						{
							StatisticUpdate finalLevelParkValueEntry = new StatisticUpdate
							{
								StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel),
								Value = formatedParkValue
							};

							statisticsToUpdate.Add(finalLevelParkValueEntry);	
						}

						UpdatePlayerStatistics(statisticsToUpdate);
					}, 
					error => 
					{ 
						return;
					}
				);
			}
			catch(Exception e)
			{
				return;
			}
		}

		/// <summary>
		/// A copy of the list is sent, so later clearing of the shared buffer cannot change the
		/// request. The response is not read.
		/// </summary>
		private void UpdatePlayerStatistics(List<StatisticUpdate> statisticsToUpdate)
		{	
			if(!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				return;
			}

			var request = new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate>(statisticsToUpdate) };
			try
			{
				PlayFabClientAPI.UpdatePlayerStatistics(request, result => 
					{ 
						return;
					}, 
					error => 
					{ 
						return;
					}
				);
			}
			catch(Exception e)
			{
				return;
			}
		}

		public void GetLeaderboard(string statisticName)
		{	
			CoroutineRunner.RunCoroutine(CheckInternetConnectionAndGetLeaderboard(statisticName));
		}

		private IEnumerator CheckInternetConnectionAndGetLeaderboard(string statisticName)
		{
			ConnectionManager.StartCheckForInternetConnection(string.Empty);
			while(!ConnectionManager.checkingDone)
			{	
				yield return waitForSecondsInstance;
			} 

			if(!ConnectionManager.hasInternetConnection)
			{	
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
			}
			else
			{
				DoGetLeaderboard(statisticName);
			}
		}

		/// <summary>
		/// Shows the loading view, fetches the top 100 entries and keeps values from 0 to
		/// ParkValueMax. On error or exception it clears the display list, removes the view and
		/// still dispatches OnLeaderboardRetrieved, so listeners receive an empty result.
		/// </summary>
		private void DoGetLeaderboard(string statisticName)
		{	
			if(!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				return;
			}

			ViewManager.Instance.AddView(ViewID.InterstitialLoadingView, null);

			var request = new GetLeaderboardRequest { StatisticName = statisticName, MaxResultsCount = NumberOfRequestedEntries };
			try
			{
				PlayFabClientAPI.GetLeaderboard(request, result => 
					{ 	
						playerEntries.Clear();
						numberOfCheaters = 0;

						for (int i = 0; i < result.Leaderboard.Count; i++)
						{
							PlayerLeaderboardEntry playerEntry = result.Leaderboard[i];
							if(playerEntry.StatValue < 0)
							{
								continue;
							}

							// The raw stored value, which is in thousands, is compared with
							// 10,000,000.
							if(playerEntry.StatValue > ParkValueMax)
							{
								numberOfCheaters++;
							}
							else
							{
								playerEntries.Add(playerEntry);
							}
						}

						// The count is passed on so that the level check in GetPlayersUserData can
						// add to it.
						CoroutineRunner.RunCoroutine(GetPlayersUserData(statisticName, numberOfCheaters));
					}, 
					error => 
					{ 
						leaderboardPlayersInfo.Clear();
						ViewManager.Instance.RemoveView(ViewID.InterstitialLoadingView);
						SocialEventManager.DispatchOnLeaderboardRetrieved();
					}
				);
			}
			catch(Exception e)
			{
				leaderboardPlayersInfo.Clear();
				ViewManager.Instance.RemoveView(ViewID.InterstitialLoadingView);
				SocialEventManager.DispatchOnLeaderboardRetrieved();
			}
		}			 

		/// <summary>
		/// Requests each entry's stored basic info one at a time, waiting frame by frame until the
		/// callback or error clears isRequestingPlayerInfo. Only accepted players take a rank, so a
		/// removed entry moves everyone below it up one place.
		/// </summary>
		private IEnumerator GetPlayersUserData(string statisticName, int numberOfCheaters)
		{	
			bool isRequestingPlayerInfo = false;

			leaderboardPlayersInfo.Clear();

			int indexRank = 0;
			int currentPlayerIndexRank = 0;
			int i = 0;
			// Iterates over a copy, because a rank response can clear playerEntries while this
			// coroutine is waiting.
			List<PlayerLeaderboardEntry> entries = new List<PlayerLeaderboardEntry>(playerEntries);
			while(i < entries.Count)
			{
				PlayerLeaderboardEntry playerEntry = entries[i];
				var request = new GetUserDataRequest()
				{
					PlayFabId = playerEntry.PlayFabId,
					Keys = new List<string>(){PlayerBasicInfo.PlayerBasicInfoKeyPlayfab}
				};
				try
				{	
					isRequestingPlayerInfo = true;

					PlayFabClientAPI.GetUserData(request, result => 
						{   
							LeaderboardPlayerInfo playerInfo = new LeaderboardPlayerInfo();
							PlayerBasicInfoSaveData saveData = new PlayerBasicInfoSaveData();
							if(result.Data.ContainsKey(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab))
							{ 
								// Drops the first character of the stored value, decompresses it
								// and reads it as JSON into the save data. Players without this
								// key keep the defaults of a new LeaderboardPlayerInfo.
								string decoder = result.Data[PlayerBasicInfo.PlayerBasicInfoKeyPlayfab].Value.Substring(1);
								JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(decoder), saveData);
								playerInfo.Level = saveData.playerLevel;

								playerInfo.Name = string.IsNullOrEmpty(saveData.playerName)? "Player": saveData.playerName;
							}

							// A level above the max adds to the local numberOfCheaters and is
							// skipped without taking a rank.
							if(playerInfo.Level > PlayerLevel.GetMaxPlayerLevel())
							{
								numberOfCheaters++;
								isRequestingPlayerInfo = false;
								return;
							}

							indexRank++;

							// For the current player, the live park value is shown instead of the
							// server value, and the renumbered rank is kept for the correction
							// below.
							if(playerEntry.PlayFabId == SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId)
							{
								playerInfo.ParkValue = SimulationManager.Instance.ParkValue;
								currentPlayerIndexRank = indexRank;
							}
							else
							{
								// The stored thousands are turned back into a park value, so 2500
								// becomes 2,500,000.
								playerInfo.ParkValue = GetFormatedParkValue(playerEntry.StatValue, false);
							}

							playerInfo.Rank = indexRank;
							playerInfo.PlayfabID = playerEntry.PlayFabId;

							leaderboardPlayersInfo.Add(playerInfo);

							isRequestingPlayerInfo = false;
						}, 
						error => 
						{ 
							isRequestingPlayerInfo = false;
						}
					);
				}
				catch(Exception e)
				{
					isRequestingPlayerInfo = false;
				}

				while(isRequestingPlayerInfo) 
				{ 
					yield return null; 
				}

				if(leaderboardPlayersInfo.Count == NumberOfPlayerEntries)
				{
					break;
				}

				i++;
			}

			SocialEventManager.DispatchOnLeaderboardRetrieved();

			// When entries were removed, the current player's cached rank for this board is
			// corrected. It becomes the renumbered rank if the player was listed; otherwise it is
			// lowered by the removed count, so 60 with 3 removed becomes 57. Listeners are told
			// through the current-player event.
			if(numberOfCheaters > 0)
			{
				if(statisticName == ParkValueStatistic)
				{
					if(currentPlayerGlobalStatistics == null)
					{
						yield break;
					}
					currentPlayerGlobalStatistics.Rank = currentPlayerIndexRank != 0?currentPlayerIndexRank:(currentPlayerGlobalStatistics.Rank - numberOfCheaters);
				}
				else
				{
					if(currentPlayerLocalStatistics == null)
					{
						yield break;
					}
					currentPlayerLocalStatistics.Rank = currentPlayerIndexRank != 0?currentPlayerIndexRank:(currentPlayerLocalStatistics.Rank - numberOfCheaters);
				}

				SocialEventManager.DispatchOnLeaderboardCurrentPlayerDataRetrieved(statisticName);	
			}
		}

		public void GetUserRank(string statisticName, bool shouldSaveRank = false)
		{	
			CoroutineRunner.RunCoroutine(CheckInternetConnectionAndGetUserRank(statisticName, shouldSaveRank));
		}

		private IEnumerator CheckInternetConnectionAndGetUserRank(string statisticName, bool shouldSaveRank)
		{
			ConnectionManager.StartCheckForInternetConnection(string.Empty);
			while(!ConnectionManager.checkingDone)
			{	
				yield return waitForSecondsInstance;
			} 

			if(!ConnectionManager.hasInternetConnection)
			{	
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
			}
			else
			{
				GetCurrentUserStatsAndRank(statisticName, shouldSaveRank);
			}
		}

		/// <summary>
		/// Asks for a board of one entry around the player and builds the player's stats from the
		/// local name, level and park value plus the server position.
		/// </summary>
		private void GetCurrentUserStatsAndRank(string statisticName, bool shouldSaveRank)
		{	
			if(!SocialPlatformsManager.Instance.IsPlayfabConnected() || !SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				return;
			}

			var request = new GetLeaderboardAroundPlayerRequest { StatisticName = statisticName, MaxResultsCount = 1 };
			try
			{
				PlayFabClientAPI.GetLeaderboardAroundPlayer(request, result => 
					{ 		
						playerEntries.Clear();
						for (int i = 0; i < result.Leaderboard.Count; i++)
						{
							PlayerLeaderboardEntry playerEntry = result.Leaderboard[i];

							if(playerEntry.PlayFabId == SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId)
							{
								// Position is zero-based, so position 0 becomes rank 1.
								LeaderboardPlayerInfo currentPlayer = new LeaderboardPlayerInfo
								{
									Name = SocialPlatformsManager.Instance.GetPlayerName(),
									Level = Account.Instance.PlayerLevel,
									ParkValue = SimulationManager.Instance.ParkValue,
									Rank = playerEntry.Position + 1
								};

								if(statisticName == ParkValueStatistic)
								{
									currentPlayerGlobalStatistics = currentPlayer;
								}
								else
								{
									currentPlayerLocalStatistics = currentPlayer;
								}

								// The comparison runs before the dispatch, so listeners already
								// see the updated popup state.
								OnCurrentPlayerDataRetrieved(shouldSaveRank);
								SocialEventManager.DispatchOnLeaderboardCurrentPlayerDataRetrieved(statisticName);
								return;
							}
						}
					}, 
					error => 
					{ 
						return;
					}
				);
			}
			catch(Exception e)
			{
				return;
			}
		}
			
		/// <summary>
		/// Uploading divides by 1000 and downloading multiplies by 1000, so 2,500,000 maps to 2500
		/// and back.
		/// </summary>
		private float GetFormatedParkValue(float parkValue, bool isUploading)
		{
			return isUploading == false?(parkValue * ParkValueMultiplier):(parkValue/ParkValueMultiplier);
		}

		/// <summary>
		/// Requests the global rank and the current level's rank, both to be saved. The two
		/// responses arrive independently of each other.
		/// </summary>
		public void RequestCurrentUserLeaderboards(bool isConnectedToFacebook)
		{
			if(isConnectedToFacebook == false)
			{
				return;
			}	

			GetUserRank(ParkValueStatistic, true);
			GetUserRank(string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel), true);  
		}

		/// <summary>
		/// Acts only once both global and local stats are cached, comparing the ranks stored in
		/// Account with the new ones. A move counts when a rank enters the top ten from outside it:
		/// 15 to 9 counts, but 15 to 10 does not, because the check is strictly below 10. Reaching
		/// third, second or first from a lower place also counts, so 4 to 3 counts while 3 to 3
		/// does not.
		/// </summary>
		private void OnCurrentPlayerDataRetrieved(bool shouldSaveRank)
		{
			if(currentPlayerLocalStatistics != null && currentPlayerGlobalStatistics != null)
			{
				hasMovedInGlobalLeaderboard = false;
				hasMovedInLocalLeaderboard = false;

				int currentGlobalRank = Account.Instance.GlobalRank;
				int newGlobalRank = currentPlayerGlobalStatistics.Rank;
				if( (currentGlobalRank > TopTenPosition && newGlobalRank < TopTenPosition) ||
					(currentGlobalRank > ThirdPosition && newGlobalRank == ThirdPosition) ||
					(currentGlobalRank > SecondPosition && newGlobalRank == SecondPosition) ||
					(currentGlobalRank > FirstPosition && newGlobalRank == FirstPosition)
				)
				{
					hasMovedInGlobalLeaderboard = true;
				}

				int currentLocalRank = Account.Instance.LocalRank;
				int newLocalRank = currentPlayerLocalStatistics.Rank;
				if( (currentLocalRank > TopTenPosition && newLocalRank < TopTenPosition) ||
					(currentLocalRank > ThirdPosition && newLocalRank == ThirdPosition) ||
					(currentLocalRank > SecondPosition && newLocalRank == SecondPosition) ||
					(currentLocalRank > FirstPosition && newLocalRank == FirstPosition)
				)
				{
					hasMovedInLocalLeaderboard = true;
				}

				// Only a saving call stores the new ranks and sends analytics; otherwise the next
				// comparison still uses the old stored ranks.
				if(shouldSaveRank)
				{	
					Account.Instance.SetNewRank(newGlobalRank, newLocalRank);

					if(hasMovedInGlobalLeaderboard)
					{	
						AnalyticsWrapper.SendEvent(AnalyticsConstants.LeaderboardTopRankEventName, new Dictionary<string, object>() 
							{
								{ "leaderboardType", SocialViewFilters.GlobalLeaderboard.ToString()},
								{ "leaderboardRanking", newGlobalRank},
								{ "leaderboardPlayerLevel", Account.Instance.PlayerLevel}
							});
					}

					if(hasMovedInLocalLeaderboard)
					{	
						AnalyticsWrapper.SendEvent(AnalyticsConstants.LeaderboardTopRankEventName, new Dictionary<string, object>() 
							{
								{ "leaderboardType", SocialViewFilters.LocalLeaderboard.ToString()},
								{ "leaderboardRanking", newLocalRank},
								{ "leaderboardPlayerLevel", Account.Instance.PlayerLevel}
							});
					}

				}

				// A global move takes precedence over a local one for the popup data; with
				// neither, the previous newRankData stays.
				if(hasMovedInGlobalLeaderboard)
				{	
					newRankData = new NewRankLeaderboardData { name = currentPlayerGlobalStatistics.Name, rank = currentPlayerGlobalStatistics.Rank, type = LeaderboardType.Global};
				}
				else if(hasMovedInLocalLeaderboard)
				{
					newRankData = new NewRankLeaderboardData { name = currentPlayerLocalStatistics.Name, rank = currentPlayerLocalStatistics.Rank, type = LeaderboardType.Local};
				}

				// Cleared only here, so while either stat is still null the flag keeps its value.
				IsRetrievingPlayerRankData = false;
			}
		}
	}
}
