/*
 * Two save-game key kinds, and default(PlayerSaveGameKeyType) is Timestamp, value 0.
 */
namespace Evrivik.RCTM.Social {
    public enum PlayerSaveGameKeyType {
        Timestamp,
        Checksum
    }
}
