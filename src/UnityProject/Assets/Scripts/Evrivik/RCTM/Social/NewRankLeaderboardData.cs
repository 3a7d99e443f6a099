/*
 * Carries a player's name and new rank on one leaderboard type.
 */
namespace Evrivik.RCTM.Social
{
    public class NewRankLeaderboardData
    {
        public int rank;
        public string name;
        public LeaderboardType type;
    }
}
