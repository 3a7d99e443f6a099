using System;

namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// A game event received as IComparable, read back as its own enum type.
    /// </summary>
    public static class GameEventExtensions
    {
        public static T As<T>(this IComparable gameEvent)
        {
            return (T)gameEvent;
        }
    }
}
