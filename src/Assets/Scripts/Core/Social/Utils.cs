/*
 * Static helpers for the social data layer: a registry of key fragments marked public, splitting
 * lists into fixed-size chunks, and rebuilding documents that were stored in pieces under numbered
 * keys. MergeDownloadedPackets serves both save games and title data, and for save games it also
 * records each key it consumed in SocialPlatformsManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;

using Analytics = Evrivik.RCTM.Analytic.AnalyticsWrapper;
using Debug = UnityEngine.Debug;
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Social {
	public class SocialPlatformsUtil {

		/// <summary>
		/// Shared by every caller for the lifetime of the process; AddPublicKey skips duplicates.
		/// </summary>
		static List<string> publicKeys = new List<string>();

		public static void AddPublicKey(string key) {
			if (!publicKeys.Contains(key)) {
				publicKeys.Add(key);
			}
		}

		public static void RemovePublicKey(string key) {
			if (publicKeys.Contains(key)) {
				publicKeys.Remove(key);
			}
		}

		/// <summary>
		/// Matches by substring, so a registered fragment counts as a match anywhere inside the
		/// key.
		/// </summary>
		public static bool keyIsPublic(string key) {
			for (int i = 0; i < publicKeys.Count; i++) {
				if (key.Contains(publicKeys[i])) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With nSize 10, a list of 25 items yields chunks of 10, 10 and 5.
		/// </summary>
		public static List<List<string>> splitList(List<string> locations, int nSize = 10) {
			var splittedList = new List<List<string>>();

			for (int i = 0; i < locations.Count; i += nSize) {
				splittedList.Add(locations.GetRange(i, Math.Min(nSize, locations.Count - i)));
			}

			return splittedList;
		}

		/// <summary>
		/// Flattens each record to its string value and then merges with the defaults: save-game
		/// mode, no save action, and packet counts read from the data.
		/// </summary>
		public static Dictionary<string, string> MergeDownloadedPackets(Dictionary<string, UserDataRecord> dataRecords) {
			Dictionary<string, string> formattedRecords = new Dictionary<string, string>();
			foreach (var record in dataRecords) {
				formattedRecords.Add(record.Key, record.Value.Value);
			}
			return MergeDownloadedPackets(formattedRecords);
		}

		public static Dictionary<string, string> MergeDownloadedPackets(Dictionary<string, string> dataRecords, Action<string,string> saveAction = null, Dictionary<string,int> packets = null, bool isSaveGame = true) {

			Dictionary<string, string> documents = new Dictionary<string, string>();

			string user_prefix = isSaveGame ? "" : TitleDataManager.prefix;

			int count = dataRecords.Count;
			for (int r = 0; r < count; r++) {
				KeyValuePair<string, string> data = dataRecords.ElementAt(r);

				string key = data.Key;
				string value = data.Value;

				// The last character of the key is the packet index; a non-digit gives -1, so such
				// keys are never treated as the first packet.
				int id = (int)char.GetNumericValue(key[key.Length - 1]);

				// é o primeiro pacote desse arquivo
				if (id == 0) {

					// Removes the prefix and the trailing index digit, turning a key ending in 0
					// into the bare file name.
					String dataRecordKey = key.Substring(user_prefix.Length, key.Length - 1 - user_prefix.Length);
					// Without a packets map, the first character of packet 0 holds the count, for
					// example a value of 3abc means three packets with data abc.
					int numberOfPackets = packets != null ? packets[user_prefix+dataRecordKey] : (int)char.GetNumericValue(value[0]);
					String packetStringData = packets != null ? value : value.Substring(1);

					if(isSaveGame){
						//save data kept track of to determine when a corrupted upload occurs
						SocialPlatformsManager.Instance.userSaveGameKeys.Add(key);
					}

					for (int j = 1; j < numberOfPackets; j++) {
						string nextPacket;

						//if the packet exists, concatenate it, otherwise report an error
						if (dataRecords.TryGetValue(user_prefix+dataRecordKey + j.ToString(), out nextPacket)) {
							packetStringData = packetStringData + nextPacket;

							if (isSaveGame) {
								SocialPlatformsManager.Instance.userSaveGameKeys.Add(user_prefix+dataRecordKey + j.ToString());
							}
						} else {
							// A missing packet is reported to analytics and the merge stops, but
							// the partial data is still stored below.
							AnalyticsWrapper.SendCorruptedSaveEvent(key, AnalyticsConstants.MergeMissingPartEventValue);
							break;
						}
					}

					documents[dataRecordKey] = packetStringData;
					
					if(saveAction != null){
						saveAction(dataRecordKey, documents[dataRecordKey]);
					}
				}

			}

			return documents;
		}


		public static void displayPlayfabErrorMessage(PlayFabError error) {
		}

	}

}
