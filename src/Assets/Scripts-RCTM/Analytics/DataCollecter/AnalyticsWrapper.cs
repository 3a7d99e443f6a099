/*
 * Sends the game's analytics to Unity Analytics, DeltaDNA and Tapjoy, and starts AppsFlyer and
 * DeltaDNA. InitializeSDKs must run first: it loads EventDatabase, whose TrackingEvents table
 * ShouldSendEvent reads, and it starts DeltaDNA under the player's PlayFab id. StartSendingEvents
 * then opens the static canSendEvents gate. It logs the first-run and park-launch events and
 * flushes corrupted-save reports that were queued before the gate opened. Every send goes through
 * ShouldSendEvent, which needs the name enabled in the table and the player's id inside the
 * sampling rate. Custom events then wait in a coroutine for a connection check before they reach
 * the SDKs.
 */
using System.Collections;
using System.Collections.Generic;

using Evrivik.RCTM.Social;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.L10N;

using TapjoyUnity;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

using Copper.Utils;

using DeltaDNA;

namespace Evrivik.RCTM.Analytic {
	
	public static class AnalyticsWrapper {		
		/// <summary>
		/// How many hex digits are sampled.
		/// </summary>
		private const int IdSamplingDigits = 2;
		
		#region Variables
		/// <summary>
		/// Stays false until StartSendingEvents runs. While it is false, ShouldSendEvent rejects
		/// everything and SendCorruptedSaveEvent queues instead of sending. Nothing in this class
		/// sets it back to false.
		/// </summary>
		private static bool canSendEvents = false;
		
		/// <summary>
		/// If true, logs the "Park Generation" event as soon as the SDK's started.
		/// </summary>
		private static bool isFirstRun = false;
		
		private static readonly string EnvironnementKey = "YOUR_DELTADNA_ENVIRONMENT_KEY";
		private static readonly string CollectURL = "https://collect.deltadna.example/collect/api";
		private static readonly string EngageURL = "https://engage.deltadna.example";
		private static readonly string AppsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";
		private static readonly string iOSAppId = "YOUR_IOS_APP_ID";
		private static readonly string AndroidAppId = "YOUR_ANDROID_APP_ID";
		
		/// <summary>
		/// Holds corrupted-save reports raised before sending starts, keyed by file id. Only the
		/// first case per file is kept, and the map is emptied once StartSendingEvents has sent
		/// them.
		/// </summary>
		private static Dictionary<string, string> corruptedSaveEvents = new Dictionary<string, string>();
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets the boolean that determines if we can send events through the SDK.
		/// </summary>
		/// <value><c>true</c> if we can send events, <c>false</c> otherwise.</value>
		public static bool CanSendEvents {
			get { return canSendEvents; }
		}
		
		/// <summary>
		/// Set to true if the Game hasn't been run on the device before.
		/// </summary>
		public static bool IsFirstRun {
			set { isFirstRun = value; }
		}
		#endregion
		
		public static void InitializeSDKs() {
			// Returns early only once sending has started. Calls made before that reload
			// EventDatabase and call StartSDK again each time.
			if (canSendEvents)
				return;
			
			EventDatabase.InitializeEventDatabase();
			
			/** Crucial Initializations and Parameters for each SDK**/
			
			//AppsFlyer
			AppsFlyer.setAppsFlyerKey(AppsFlyerKey);
			AppsFlyer.setAppID(AndroidAppId);

			//DeltaDNA
			Singleton<DDNA>.Instance.ClientVersion = Application.version;
			// The DeltaDNA user id is TrackingId(), the PlayFab id read at this moment. The same
			// id drives sampling in ShouldSendEvent.
			Singleton<DDNA>.Instance.StartSDK(EnvironnementKey, CollectURL, EngageURL, TrackingId());
		}
		
		public static void StartSendingEvents() {
			if (canSendEvents)
				return;
			
			// Set before the sends below, because ShouldSendEvent returns false while the flag is
			// false.
			canSendEvents = true;
			
			if (isFirstRun) {
				SendEvent(AnalyticsConstants.ParkGenerationEventName, null);
			}
			
			// For now, the park launch event is logged with its stats.
			string eventName = AnalyticsConstants.ParkLaunchEventName;
			Dictionary<string, object> eventPayload = new Dictionary<string, object>();
			
			eventPayload.Add("softCurrency", Wallet.Instance.SoftCurrency);
			eventPayload.Add("hardCurrency", Wallet.Instance.HardCurrency);
			eventPayload.Add("heartCurrency", Wallet.Instance.HeartCurrency);
			// Satisfaction and park value are sent as whole numbers. Mathf.Round sends halves to
			// the even neighbour, so 72.5 becomes 72 and 73.5 becomes 74.
			eventPayload.Add("happiness", (int)Mathf.Round(SimulationManager.Instance.GetPeepsSatisfaction(true)));
			eventPayload.Add("parkValue", (int)Mathf.Round(SimulationManager.Instance.ParkValue));
			eventPayload.Add("peepCount", ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps());
			eventPayload.Add("parkItemCount", ParkManager.currentPark.GetTotalParkEntitiesAmount());
			eventPayload.Add("emptySpace", ParkManager.currentParkManager.GetWorld().EmptyTilesAmount());
			
			SendEvent(eventName, eventPayload);	
			// Tapjoy gets its own event named ParkLaunch, carrying the player level as its value.
			// ShouldSendEvent looks up this exact name, so the table needs a ParkLaunch entry
			// separate from parkLaunch.
			SendTapjoyEvent("ParkLaunch", "PlayerLevel", null, Account.Instance.PlayerLevel);
			
			// Log the corrupted saves analytics.
			foreach(KeyValuePair<string, string> item in corruptedSaveEvents) {
				string corruptedEventName = AnalyticsConstants.CorruptedSaveEventName;
				Dictionary<string, object> corruptedEventPayload = new Dictionary<string, object>();
				
				corruptedEventPayload.Add("corruptedFileName", item.Key);
				corruptedEventPayload.Add("corruptedPlayerLevel", Account.Instance.PlayerLevel);
				corruptedEventPayload.Add("corruptedCase", item.Value);
				
				SendEvent(corruptedEventName, corruptedEventPayload);	
			}
			
			// Cleared after the loop, because removing entries while the dictionary is being
			// enumerated would throw.
			corruptedSaveEvents.Clear();
		}
		
		public static void SendEvent(string eventName, Dictionary<string, object> payload = null) {
			// Events that fail the filter are dropped, with no queue and no retry.
			if (ShouldSendEvent(eventName))
				CoroutineRunner.RunCoroutine(CheckInternetConnectionAndSendEvent(eventName, payload));
		}
		
		private static IEnumerator CheckInternetConnectionAndSendEvent(string eventName, Dictionary<string, object> payload) {
			// Each event starts its own connection check, then polls the shared
			// ConnectionManager.checkingDone flag once per second, reusing one WaitForSeconds
			// instance.
			ConnectionManager.StartCheckForInternetConnection(string.Empty);

			WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1.0f);

			while (!ConnectionManager.checkingDone) {
				yield return waitForSecondsInstance;
			}

			if (!ConnectionManager.hasInternetConnection) {
				// Without a connection the game is closed with a localized message, and the event
				// is not recorded anywhere.
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "AnalyticsWrapper:CheckInternetConnectionAndSendEvent");
			} else {
				// Both branches record to Unity Analytics and DeltaDNA and ask DeltaDNA to upload
				// at once; the only difference is whether the payload overloads are used.
				if (payload == null) {
					//Unity's Analytics system
					Analytics.CustomEvent(eventName);
					Singleton<DDNA>.Instance.RecordEvent(eventName);
					Singleton<DDNA>.Instance.Upload();
				} else {
					//Unity's Analytics system
					Analytics.CustomEvent(eventName, payload);
					Singleton<DDNA>.Instance.RecordEvent(eventName, payload);
					Singleton<DDNA>.Instance.Upload();
				}
			}
		}
		
		public static void SendTransactionEvent(string productId, double price, string currency, string receipt, string signature, string transactionId) {
			// Gated by PurchaseEventName alone. The Unity Analytics transaction, the DeltaDNA
			// Transaction and the Tapjoy purchase below go out immediately, while the closing
			// purchase custom event still waits for the connection check.
			if (ShouldSendEvent(AnalyticsConstants.PurchaseEventName)) {
				Analytics.Transaction(productId, (decimal)price, currency, receipt, signature);
				
				#pragma warning disable 618
				// The transaction records an empty product as received and the real-currency price
				// as spent, converted from decimal by Product.ConvertCurrency for the given
				// currency code.
				Transaction transactionEvent = new Transaction(AnalyticsConstants.TransactionEventName,
				                                               AnalyticsConstants.TransactionTypeEventValue,
				                                               new Product(),
				                                               new Product().SetRealCurrency(currency, Product.ConvertCurrency(currency, (decimal)price)));
				#pragma warning restore 618
				transactionEvent.SetProductId(productId);
				transactionEvent.SetReceipt(receipt);
				transactionEvent.SetServer(Application.platform == RuntimePlatform.Android ? AnalyticsConstants.TransactionServerEventGoogle : AnalyticsConstants.TransactionServerEventApple);
				
				// Android receipts carry a signature and iOS receipts a transaction id. Each is
				// added only when non-empty, and other platforms add neither.
				if (Application.platform == RuntimePlatform.Android && !string.IsNullOrEmpty(signature)) {
					transactionEvent.SetReceiptSignature(signature);
				} else if (Application.platform == RuntimePlatform.IPhonePlayer && !string.IsNullOrEmpty(transactionId)) {
					transactionEvent.SetTransactionId(transactionId);	
				}
				
				Singleton<DDNA>.Instance.RecordEvent(transactionEvent);
				Singleton<DDNA>.Instance.Upload();

				// Skipped when the Tapjoy SDK is not connected, while the other SDKs still get the
				// purchase.
				if (Tapjoy.IsConnected) {
					Tapjoy.TrackPurchase(productId, currency, price, null);
				}
				
				string eventName = AnalyticsConstants.PurchaseEventName;
				Dictionary<string, object> eventPayload = new Dictionary<string, object>();
				
				eventPayload.Add("purchaseProductID", productId);
				eventPayload.Add("purchaseCurrency", currency);
				eventPayload.Add("purchasePrice", (float)price);
				
				// Runs the coroutine directly instead of going through SendEvent, because
				// ShouldSendEvent has already passed for this same name.
				CoroutineRunner.RunCoroutine(CheckInternetConnectionAndSendEvent(eventName, eventPayload));
			}
		}
		
		public static void SendTapjoyEvent(string eventName, long value = 0) {
			// Checked before ShouldSendEvent, so a disconnected Tapjoy drops the event without
			// consulting the table.
			if (!Tapjoy.IsConnected)
				return;
			
			if (ShouldSendEvent(eventName)) {
				Tapjoy.TrackEvent(eventName, value);
			}
		}
		
		public static void SendTapjoyEvent(string eventName, string parameter1, string parameter2 = null, long value = 0) {
			if (!Tapjoy.IsConnected)
				return;
			
			if (ShouldSendEvent(eventName)) {
				// The first argument is passed as null. parameter2 and value default to null and
				// 0.
				Tapjoy.TrackEvent(null, eventName, parameter1, parameter2, value);
			}
		}
		
		public static void SendCorruptedSaveEvent(string fileId, string corruptedCase) {
			if (canSendEvents) {
				string eventName = AnalyticsConstants.CorruptedSaveEventName;
				Dictionary<string, object> eventPayload = new Dictionary<string, object>();
				
				eventPayload.Add("corruptedFileName", fileId);
				eventPayload.Add("corruptedPlayerLevel", Account.Instance.PlayerLevel);
				eventPayload.Add("corruptedCase", corruptedCase);
				
				SendEvent(eventName, eventPayload);	
			} else if (!corruptedSaveEvents.ContainsKey(fileId)) {
				corruptedSaveEvents.Add(fileId, corruptedCase);
			}
		}
		
		private static string TrackingId() {
			// This PlayFab id serves both as the DeltaDNA user id and as the source of the
			// sampling digits.
			return SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
		}
		
		private static bool ShouldSendEvent(string eventName) {
			if (!canSendEvents || !EventDatabase.TrackingEvents.ContainsKey(eventName))
				return false;
			
			// An entry that is present but set to false disables the event.
			if (EventDatabase.TrackingEvents[eventName] == false) {
				return false;
			}
			
			float samplingRate = EventDatabase.SamplingRate;
			string playerId = AnalyticsWrapper.TrackingId();

			// An empty id, or one shorter than two characters, is never sampled in.
			if (string.IsNullOrEmpty(playerId) || playerId.Length < AnalyticsWrapper.IdSamplingDigits) {
				return false;
			}

			// Example: an id ending in 80 parses as hex 128, and 128 / 16^2 = 0.5, so its events
			// go out when SamplingRate is at least 0.5. The largest suffix, FF, gives 255/256, so
			// a rate of 1 admits every id whose last two characters are hex. A non-hex suffix such
			// as zz fails TryParse and is never sent. The same id always gets the same answer, so
			// sampling keeps or drops whole players rather than single events.
			string hexString = playerId.Substring(playerId.Length - AnalyticsWrapper.IdSamplingDigits);
			
			int hexValue;
			bool wasTranslatedFromHex = int.TryParse(hexString, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out hexValue);
			
			bool shouldSend = wasTranslatedFromHex && (hexValue / Mathf.Pow(16, AnalyticsWrapper.IdSamplingDigits) <= samplingRate);
			
			return shouldSend;
		}
	}
}
