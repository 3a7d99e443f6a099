/*
 * Tracks, for each friend ID, when this player last sent that friend a gift. It turns each stored
 * time into a cooldown delta from the current time and the configured gift timer in hours. Load
 * must run first: it fills the in-memory map from save data and blanks expired entries, and
 * AddPlayerGifted refuses to run before it. CanGiftPlayer, HasReachedGiftingLimit and the delta
 * getters all read the map through the private GetDelta. Load and CanGiftPlayer write any expired
 * entry they find back as an empty string and save.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Core;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;

using Evrivik.RCTM.DeLorean;

namespace Evrivik.RCTM.Social
{
    public class PlayerGiftingInfo
    {
        public const string PlayerGiftingInfoSaveKey = "PlayerGiftingInfoSaveData.gd";

        /// <summary>
        /// Cap on friends with a running cooldown; HasReachedGiftingLimit compares both the map
        /// size and the count of running cooldowns against it.
        /// </summary>
        public const int MaximumGiftedPlayers = 25;

        /// <summary>
        /// Scratch result for GetSmallestDelta, overwritten on each call that finds at least one
        /// timed entry.
        /// </summary>
        private TimeSpan smallestGiftedDelta;

        /// <summary>
        /// Set by Load; AddPlayerGifted closes the game while this is false, so nothing is saved
        /// from a map that was never filled.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Friend ID to the time of the last gift, as a string; an empty string means no running
        /// cooldown, and CanGiftPlayer treats a missing key the same way.
        /// </summary>
        public Dictionary<string, string> mappingPlayerIDToDateTime = new Dictionary<string, string>();

        /// <summary>
        /// Scratch list refilled by each GetSmallestDelta call.
        /// </summary>
        private List<TimeSpan> deltaToCompare = new List<TimeSpan>();

        public void Load()
        {
            // Set before reading, so the path where no save exists also counts as loaded.
            isLoaded = true;
            mappingPlayerIDToDateTime.Clear();
            
            var saveData = SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.LoadSaveData();

            // No save yet: write an empty one and leave the map empty.
            if (saveData == null)
            {
                saveData = new PlayerGiftingInfoSaveData();
                saveData.ForceSave();
                return;
            }

            var needToSave = false;

            // playerID and dateTimes are read as parallel lists by index; a repeated ID makes
            // Dictionary.Add throw.
            for(int i = 0, lenI = saveData.playerID.Count; i < lenI; i++)
            {
                var dateTimeString = saveData.dateTimes[i];

                if(dateTimeString != string.Empty)
                {
                    var delta = this.GetDelta(dateTimeString.String2DateTime());
                    // A delta of zero or below means the cooldown is over, so the entry is
                    // blanked; a null delta (no current time) keeps the stored string.
                    if(delta != null && delta.Value.TotalSeconds <= 0)
                    {
                        dateTimeString = string.Empty;
                        needToSave = true;
                    }
                }
                mappingPlayerIDToDateTime.Add(saveData.playerID[i], dateTimeString);
            }

            // All expired entries are persisted in one save after the loop rather than one save
            // per entry.
            if(needToSave)
            {
                var saveDataObject = SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(this);
                saveDataObject.Save();
            }
        }

        public void AddPlayerGifted(string playerID, DateTime? dateTime)
        {
            if (!this.isLoaded)
            {
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "PlayerGiftingInfo:AddPlayerGifted");
                return;
            }

            if (!mappingPlayerIDToDateTime.ContainsKey(playerID))
            {
                mappingPlayerIDToDateTime.Add(playerID, string.Empty);
            }

            // Overwrites any earlier time, which restarts that friend's cooldown, and saves at
            // once.
            mappingPlayerIDToDateTime[playerID] = dateTime.DateTime2String();

            var saveDataObject = SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(this);
            saveDataObject.Save();
        }

        public bool CanGiftPlayer(FriendInfo friendInfo)
        {
            // Without a usable friend ID the answer is false.
            if(friendInfo != null && friendInfo.PlayfabInfo != null && !string.IsNullOrEmpty(friendInfo.PlayfabInfo.FriendPlayFabId))
            {
                var id = friendInfo.PlayfabInfo.FriendPlayFabId;

                if(!mappingPlayerIDToDateTime.ContainsKey(id) || mappingPlayerIDToDateTime[id] == string.Empty)
                {
                    return true;
                }

                var dateTime = mappingPlayerIDToDateTime[id].String2DateTime();
                var delta = this.GetDelta(dateTime);

                // Example: gifted at 10:00 with a 24-hour timer and now 11:00 the next day gives
                // -1 h, so the entry is cleared and saved.
                if(delta != null && delta.Value.TotalSeconds <= 0)
                {
                    mappingPlayerIDToDateTime[id] = string.Empty;
                    var saveData = SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(this);
                    saveData.Save();
                }

            // True when the cooldown was just cleared, or when no current time is available (delta
            // null), so an unknown clock allows the gift.
            return delta == null || mappingPlayerIDToDateTime[id] == String.Empty;


            }

            return false;
        }

        public bool HasReachedGiftingLimit()
        {
            // With fewer stored IDs than the cap the limit cannot be reached, which skips all date
            // parsing.
            if(mappingPlayerIDToDateTime.Count < MaximumGiftedPlayers)
            {
                return false;
            }

            int giftedPlayersOnTimer = 0;

            foreach(var pair in mappingPlayerIDToDateTime)
            {
                // A null delta makes the ?. comparison false, so entries are not counted when the
                // current time is unknown; expired but uncleared entries are not counted either.
                if(pair.Value != string.Empty && this.GetDelta(pair.Value.String2DateTime())?.TotalSeconds > 0)
                {
                    giftedPlayersOnTimer++;
                }
            }

            if(giftedPlayersOnTimer < MaximumGiftedPlayers)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Time left on a cooldown: positive while running, zero or negative once over, and null
        /// when either time is missing.
        /// </summary>
        private TimeSpan? GetDelta(DateTime? dateTime)
        {
            TimeSpan? result = null;
            var currentDateTime = TimeManager.Instance.GetDateTime();

            if(currentDateTime != null && dateTime != null)
            {
                // Example: gift at 10:00, giftTimer 24, now 09:00 the next day gives 24 h minus 23
                // h, so +1 h remains.
                result = dateTime.Value.AddHours(SocialInventoryManager.Instance.giftingData.giftTimer).Subtract(currentDateTime.Value);
            }

            return result;
        }

        public TimeSpan? GetDelta(FriendInfo frendInfo)
        {
            if(frendInfo != null && frendInfo.PlayfabInfo != null && !string.IsNullOrEmpty(frendInfo.PlayfabInfo.FriendPlayFabId))
            {
                var id = frendInfo.PlayfabInfo.FriendPlayFabId;

                // Null for an unknown ID; for a known ID the stored string, even an empty one,
                // goes through String2DateTime, and that result decides the delta.
                return mappingPlayerIDToDateTime.ContainsKey(id) ? this.GetDelta(mappingPlayerIDToDateTime[id].String2DateTime()) : null;
            }

            return null;
        }

        /// <summary>
        /// Shortest remaining cooldown among non-empty entries; null if there are none, or as soon
        /// as one cannot be timed. Expired entries not yet cleared can make the result negative.
        /// </summary>
        public TimeSpan? GetSmallestDelta()
        {
            deltaToCompare.Clear();

            foreach(var pair in mappingPlayerIDToDateTime)
            {
                if(pair.Value != string.Empty)
                {
                    var delta = this.GetDelta(mappingPlayerIDToDateTime[pair.Key].String2DateTime());
                    if(delta == null)
                    {
                        return null;
                    }
                    deltaToCompare.Add(delta.Value);
                }
            }

            if(deltaToCompare.Count > 0)
            {
                smallestGiftedDelta = deltaToCompare[0];
                for(int i = 0, lenI = deltaToCompare.Count; i < lenI; i++)
                {
                    var delta = deltaToCompare[i];
                    if(delta.CompareTo(smallestGiftedDelta) < 0)
                    {
                        smallestGiftedDelta = delta;
                    }
                }

                return smallestGiftedDelta;
            }

            return null;
        }

        /// <summary>
        /// Full timer length, giftTimer hours expressed as minutes; for example 24 gives 1440
        /// minutes, one day. It does not depend on any player.
        /// </summary>
        public TimeSpan? GetTimerTotalTime()
        {
            return TimeSpan.FromMinutes(SocialInventoryManager.Instance.giftingData.giftTimer * 60);
        }
    }
}
