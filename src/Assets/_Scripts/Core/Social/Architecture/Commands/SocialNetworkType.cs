/*
 * Two network kinds, and an unassigned field of this type reads GamingNetwork.
 */
namespace Evrivik.RCTM.Social {
    public enum SocialNetworkType {
        GamingNetwork,
        Facebook
    }
}
