/*
 * Keeps the game clock on server time. The time fetched from a PlayFab cloud script is stored
 * alongside a stopwatch, and the current time is that value plus elapsed seconds multiplied by
 * timeFactor. Fetching waits for a connection check and PlayFab authentication, retries on failure
 * and closes the game when retries run out. While paused, the live clock is dropped and a snapshot
 * is kept; when a later fetch shows too much time has passed, a park reload is requested.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Copper.Utils;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.DeLorean {
	public class TimeManager : MonoBehaviour {

		private static readonly string ErrorTitle = "error_title_data_problem";
		private static readonly string ErrorMessage = "TimeManager:GetDateTimeFromPlayfab";

		/// <summary>
		/// Game-clock seconds per real second: 1 is real time and 0 stops the clock.
		/// </summary>
		private float timeFactor = 1.0f;
		private int amountOfRetries = 3;

		/// <summary>
		/// Server time at the moment chrono started; null while offline or awaiting a reply.
		/// </summary>
		private System.DateTime? dateTime;
		/// <summary>
		/// Snapshot taken at the first pause. GetDateTime returns it while offline, and
		/// ResultDateTime clears it after the reload check.
		/// </summary>
		private System.DateTime? previousDateTime;
		private System.Diagnostics.Stopwatch chrono;
		private System.Diagnostics.Stopwatch ping;

		private bool online;

		private bool isPaused;

        private static TimeManager instance;

        public static TimeManager Instance {
            get {
                if( instance == null ) {
                    Time.timeScale = 1;
                    GameObject go = new GameObject( "TimeManager", new System.Type[] { typeof( RectTransform ) } );
                    instance = go.AddComponent<TimeManager>();
                    DontDestroyOnLoad( go );
                }

                return instance;
            }
        }

		public void Awake() {            
			RequestDateTimeServer(true);
		}

		public void Initialize() {
		}

		void OnApplicationFocus(bool focusStatus) {
			OnApplicationPause( !focusStatus );
		}

		void OnApplicationPause(bool pauseStatus) {
			if( pauseStatus ) {
				// Kept from the first pause, so a second pause or focus loss before the next
				// server reply does not overwrite it.
				if( previousDateTime == null ) {
					previousDateTime = GetDateTimeDirectly();
				}
				online = false;
				dateTime = null;
			}
			else {
				RequestDateTimeServer();
			}
		}

		void RequestDateTimeServer( bool bypassInternetConnectionCheck = false) {
			// Clearing first makes GetDateTimeDirectly return null until the reply arrives.
			SetServerDateTime( null );

			CoroutineRunner.RunCoroutine(RunRequestDateTimeServer(bypassInternetConnectionCheck));
		}

		IEnumerator RunRequestDateTimeServer(bool bypassInternetConnectionCheck)
		{
			// Awake skips the connection check. Resumes wait for it, polling once a second, and
			// stop without fetching if there is no internet.
			if (bypassInternetConnectionCheck)
			{
				CheckPlayfabConnectionAndContinue();
				yield break;
			}
			else
			{
				// First, check for internet connection.
				ConnectionManager.StartCheckForInternetConnection("popup__social__retry_connection__message");
				WaitForSeconds seconds = new WaitForSeconds(1);
				while (!ConnectionManager.checkingDone)
					yield return seconds;

				if (ConnectionManager.hasInternetConnection)
					CheckPlayfabConnectionAndContinue();
			}
		}

		void CheckPlayfabConnectionAndContinue() {
			if(SocialPlatformsManager.Instance.IsPlayfabConnected()) {
				// When already authenticated, it drops any subscription left by an earlier attempt
				// and fetches now. Otherwise it fetches once authentication reports in.
				SocialEventManager.OnPlayfabAuthenticated -= OnPlayfabAuthenticated;
				OnPlayfabAuthenticated( true );
			}
			else {
				SocialEventManager.OnPlayfabAuthenticated += OnPlayfabAuthenticated;
			}
		}

		void OnPlayfabAuthenticated( bool success ) {
			if( success ) {
				GetDateTimeWithRetries(amountOfRetries);
				ping = Stopwatch.StartNew();
			}
		}

		/// <summary>
		/// Each failure calls back with retries decremented, going 3 → 2 → 1 → 0, so three failed
		/// requests end in CloseGame. A success passes no callback and stops the chain.
		/// </summary>
		private void GetDateTimeWithRetries( int retries ) {
			if( retries > 0 ) {
				System.Action UntilNoRetriesAction = () => { GetDateTimeWithRetries( --retries ); };
				GetDateTimeFromPlayfab( null, UntilNoRetriesAction );
			} else {
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
			}
		}

		public void GetDateTimeFromPlayfab( System.Action OnSuccessAction = null, System.Action OnFailAction = null ) {
			try {
				PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest() {
					FunctionName = "GetDateTime"
				};

				PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (result) => {
					ResultDateTime(result);
					if( OnSuccessAction != null ) {
						OnSuccessAction();
					}
				}, ( error ) => {
                    ResultDateTimeError(error);
					if( OnFailAction != null ) {
						OnFailAction();
					}
				}, null);
			} catch(System.Exception) {
				// An exception while sending counts as a failure and takes the same retry path.
				if( OnFailAction != null ) {
					OnFailAction();
				}
			}
		}

        private void ResultDateTimeError(PlayFab.PlayFabError error) {
        }

        private void ResultDateTime( PlayFab.ClientModels.ExecuteCloudScriptResult result ) {

            // A missing or unparsable result restarts with the full retry count rather than using
            // up the current one.
            PlayFab.Json.JsonObject jsonResult = ( PlayFab.Json.JsonObject ) result.FunctionResult;
			if(jsonResult == null) {
				GetDateTimeWithRetries(amountOfRetries);
				return;
			}
			ping.Stop();
			object messageValue;
			jsonResult.TryGetValue( "messageValue", out messageValue ); // note how "messageValue" directly corresponds to the JSON values set in Cloud Script

			string messageString = (string) messageValue;
			double value;
			if (double.TryParse(messageString, out value)) {
				   
				// messageValue holds milliseconds since the Unix epoch in UTC; for example,
				// 86,400,000 adds exactly one day.
				System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
				time = time.AddMilliseconds(value);

				SetServerDateTime(time);
				online = true;

				if( dateTime != null ) {
					// LastDateTime is written only when LastDateTimeLock is off and no object
					// tagged ParkSettingsView exists.
					if( !PlayerPrefsX.GetBool( "LastDateTimeLock" ) ) {
						GameObject root = GameObject.FindGameObjectWithTag( "ParkSettingsView" );
						if( root == null ) {
							PlayerPrefs.SetString( "LastDateTime", JsonUtilityX.DateTime2String( dateTime ) );
						}
					}

					if( previousDateTime != null ) {
						// Requests a reload if more than the force-reload minutes passed between
						// the pause snapshot and the new time. The snapshot is then cleared, so
						// the check runs once per pause.
						if( IsTimeOver( SimulationParameters.GetForceReloadDeltaTimeInMinutes(), previousDateTime ) ) {
							EventSystem.Dispatch( GameStateEvent.ReloadParkRequested );
						}

						previousDateTime = null;
					}
				}
			} else {

				GetDateTimeWithRetries(amountOfRetries);
			}
        }	

		private void SetServerDateTime( System.DateTime? dateTime ) {
			if( dateTime != null ) {
				chrono = Stopwatch.StartNew();
			}
			else {
				chrono = null;
			}

			this.dateTime = dateTime;
		}

		void RefreshTimeScale() {
			// Factors 0, 0.5 and 1 map directly. Any other factor is compressed logarithmically as
			// ln(f) / ln(86400) * 100 + 1, clamped to 0..100. For example, f = 60 gives about 37,
			// and f = 86400 gives 101, which is clamped to 100.
			if( timeFactor == 0.0f ) {
				Time.timeScale = 0.0f;
			}
			else if( timeFactor == 0.5f ) {
				Time.timeScale = 0.5f;
			}
			else if( timeFactor == 1.0f ) {
				Time.timeScale = 1.0f;
			}
			else {
				Time.timeScale = Mathf.Clamp( Mathf.Log( timeFactor ) / Mathf.Log( ( float ) ( 24 * 60 * 60 ) ) * 100.0f + 1.0f, 0.0f, 100.0f );
			}
		}

		private System.DateTime? GetDateTimeDirectly() {
			if( dateTime != null && chrono != null ) {
				// For example, factor 60 with 10 real seconds elapsed gives the stored time plus
				// 600 seconds.
				return dateTime.Value.AddSeconds( chrono.Elapsed.TotalSeconds * timeFactor );
			}
			else {
				return null;
			}
		}

		public void ForceDateTime( string datetime ) {
			System.DateTime parsedDateTime;
			if( System.DateTime.TryParse( datetime, out parsedDateTime ) ) {
				ForceDateTime( parsedDateTime );
			}
		}

		public void ForceDateTime( System.DateTime datetime ) {
			SetServerDateTime( datetime );
		}

		public void ForceRequestDateTime() {
			RequestDateTimeServer();
		}

		public void SetTimeFactor( float factor ) {
			// Rebases on the current game time before changing the factor, so time already elapsed
			// stays counted at the old rate.
			SetServerDateTime( GetDateTimeDirectly() );

			timeFactor = factor;

			RefreshTimeScale();
		}

		public float GetTimeFactor() {
			return timeFactor;
		}

		public System.DateTime? GetDateTime() {
			// Offline it falls back to the pause snapshot, which is null if none was taken.
			if( online ) {
				return GetDateTimeDirectly();
			}
			else {
				return previousDateTime;
			}
		}

		/// <summary>
		/// Returns minutes since lastTime and moves lastTime to now. A null lastTime is only seeded
		/// and gives 0; an unknown current time gives 0 and leaves lastTime unchanged.
		/// </summary>
		public double GetDeltaTime( ref System.DateTime? lastTime ) {
			System.DateTime? time = GetDateTime();

			if( time != null ) {
				System.TimeSpan? diff = null;
				if( lastTime != null ) {
					diff = time.Value.Subtract( lastTime.Value );
				}

				lastTime = time;

				if( diff != null ) {
					return diff.Value.TotalMinutes;
				}
			}

			return 0;
		}

		/// <summary>
		/// Same difference without side effects. It is 0 if either time is null and negative if
		/// time is earlier.
		/// </summary>
		public double GetDeltaTime( System.DateTime? time, System.DateTime? lastTime ) {
			if( time != null ) {
				System.TimeSpan? diff = null;
				if( lastTime != null ) {
					diff = time.Value.Subtract( lastTime.Value );
				}

				if( diff != null ) {
					return diff.Value.TotalMinutes;
				}
			}

			return 0;
		}

		/// <summary>
		/// True only when strictly more than waitTimeInMinute has passed, and then lastTime resets
		/// to now; for example, a wait of 5 with 6 minutes elapsed returns true. A null lastTime is
		/// seeded and returns false.
		/// </summary>
		public bool GetTimeOver( float waitTimeInMinute, ref System.DateTime? lastTime ) {
			System.DateTime? time = GetDateTime();

			if( time != null ) {
				System.TimeSpan? diff = null;
				if( lastTime != null ) {
					diff = time.Value.Subtract( lastTime.Value );
				}

				if( diff != null ) {
					if( diff.Value.TotalMinutes > waitTimeInMinute ) {
						lastTime = time;

						return true;
					}
				}

				if( lastTime == null ) {
					lastTime = time;
				}
			}

			return false;
		}

		public bool IsTimeOver( float waitTimeInMinute, System.DateTime? lastTime ) {
			if( lastTime != null ) {
				System.DateTime? time = GetDateTime();

				if( time != null ) {
					System.TimeSpan? diff = diff = time.Value.Subtract( lastTime.Value );

					if( diff != null ) {
						if( diff.Value.TotalMinutes > waitTimeInMinute ) {
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A zero wait returns startTime or, without one, now. Otherwise it returns startTime or
		/// now plus the wait, and null if now is unknown.
		/// </summary>
		public System.DateTime? GetDateTimeForWaitTime( float waitTimeInMinute, System.DateTime? startTime = null ) {
			if( startTime == null && waitTimeInMinute == 0.0f ) {
				return GetDateTime();
			}
			else if( waitTimeInMinute == 0.0f ) {
				return startTime;
			}

			return startTime == null ? GetDateTime()?.AddMinutes(( double )waitTimeInMinute) : startTime.Value.AddMinutes( ( double ) waitTimeInMinute );						
		}

		public bool IsDateTimeInTheFuture( System.DateTime? timeToCheck, System.DateTime? timeBase = null ) {
			if( timeBase == null ) {
				timeBase = GetDateTime();
			}

			if( timeBase.HasValue && timeToCheck.HasValue && System.DateTime.Compare( timeToCheck.Value, timeBase.Value ) > 0 ) {
				return true;
			}

			return false;
		}

		public System.DateTime? GetLastKnownDateTime() {
            // Returns the stored server time without the stopwatch's elapsed time, or the pause
            // snapshot if there is none.
            return dateTime ?? previousDateTime;
		}


		/// <summary>
		/// Steps down 1 → 0.5 → 0, and 0 stays 0. Above 1 it subtracts 60 with a floor of 1, for
		/// example 120 → 60 → 1.
		/// </summary>
		private void Slower() {
			if( GetTimeFactor() == 1.0f ) {
				SetTimeFactor( 0.5f );
			}
			else if( GetTimeFactor() == 0.5f ) {
				SetTimeFactor( 0.0f );
			}
			else if( GetTimeFactor() == 0.0f ) {
				SetTimeFactor( 0.0f );
			}
			else {
				SetTimeFactor( Mathf.Max( GetTimeFactor() - 60.0f, 1.0f ) );
			}
		}

		/// <summary>
		/// Steps up 0 → 0.5 → 1 → 60, then adds 60 each time, for example 60 → 120.
		/// </summary>
		private void Faster() {
			if( GetTimeFactor() == 0.0f ) {
				SetTimeFactor( 0.5f );
			}
			else if( GetTimeFactor() == 0.5f ) {
				SetTimeFactor( 1.0f );
			}
			else if( GetTimeFactor() == 1.0f ) {
				SetTimeFactor( Mathf.Max( GetTimeFactor() + 60.0f - 1, 1.0f ) );
			}
			else {
				SetTimeFactor( Mathf.Max( GetTimeFactor() + 60.0f, 1.0f ) );
			}
		}

		public void OpenCloseTimeManagementUi() {
		}

		public void CloseTimeManagementUi() {
		}
	}
}
