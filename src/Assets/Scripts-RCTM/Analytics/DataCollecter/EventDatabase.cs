/*
 * Loads the analytics switches from the game database. The trackingEvents rows become a map from
 * event name to active flag, and trackingSampling supplies the rate that ShouldSendEvent compares
 * against. Both fields stay null or zero until InitializeEventDatabase runs.
 */
using System.Collections.Generic;

using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Analytic {
	
	public class EventDatabase {
		public static Dictionary<string, bool> TrackingEvents;
		public static float SamplingRate;
				
		public static void InitializeEventDatabase() {
			List<TrackingEventsData> trackingEvents = GameDataManager.GetListFromDatabase<TrackingEventsData>("trackingEvents");
			TrackingEvents = new Dictionary<string, bool>();
			
			for (int i = 0; i < trackingEvents.Count; i++) {
				// Uses indexer assignment, so a repeated event name keeps the last row's value
				// instead of throwing.
				TrackingEvents[trackingEvents[i].eventName] = trackingEvents[i].eventActive;
			}
			
			SamplingRate = GameDataManager.GetInstanceFromDatabase<TrackingSamplingData>("trackingSampling").samplingPercentage;
		}
		
	}
	
}
