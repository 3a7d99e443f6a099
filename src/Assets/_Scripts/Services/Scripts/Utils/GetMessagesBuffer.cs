/*
 * Delegate type for a callback that takes no arguments and returns nothing.
 */
namespace Evrivik.RCTM.Utils {
    public delegate void GetMessagesBuffer();
}
