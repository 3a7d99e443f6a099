/*
 * Two leaderboard kinds, and default(LeaderboardType) is Global, value 0.
 */
namespace Evrivik.RCTM.Social {
    public enum LeaderboardType {
        Global,
        Local
    }
}
