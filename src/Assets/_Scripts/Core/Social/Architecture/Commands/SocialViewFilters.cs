/*
 * Social-view filters Friends, GlobalLeaderboard and LocalLeaderboard, implicitly numbered 0 to 2.
 */
namespace Evrivik.RCTM.Views {
    public enum SocialViewFilters {
        Friends,
        GlobalLeaderboard,
        LocalLeaderboard
    }
}
