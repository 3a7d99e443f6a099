/*
 * Holds one leaderboard row. The constructor's -1 values and empty PlayFab ID mark fields not yet
 * filled from a leaderboard result.
 */
using UnityEngine;

namespace Evrivik.RCTM.Social
{
    public class LeaderboardPlayerInfo
    {
        public string Name { get; set; }
        public int Level { get; set; }
        public float ParkValue { get; set; }
        public int Rank { get; set; }
        public string PlayfabID { get; set; }

        public LeaderboardPlayerInfo()
        {
            Name = "Unknown";
            Level = -1;
            ParkValue = -1;
            Rank = -1;
            PlayfabID = string.Empty;
        }
    }
}
