using System;
using System.Collections.Generic;

namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Serves as middleman in event publishing: keeps track of IEventObservers that are listening in on game events and dispatches new game events to them.
    /// </summary>
    public class EventSystem
    {
        #region Private Variables ---------------------------------------------------------------------

        /// <summary>
        /// Keyed by the enum type of the event, so dispatch finds observers through the event
        /// value's runtime type. Only enum types are ever added as keys.
        /// </summary>
        private Dictionary<Type, List<IEventObserver>> registeredObservers;
        private List<IEventObserver> activeObservers;
        private struct GameEventData
        {
            public IComparable gameEvent;
            public object data;
            public GameEventData(IComparable dispatchedEvent, object eventData)
            {
                gameEvent = dispatchedEvent;
                data = eventData;
            }
        };
        /// <summary>
        /// Events waiting to be delivered, in FIFO order. Events dispatched from inside a handler
        /// are appended here and picked up by the loop that is already running, rather than
        /// delivered at once.
        /// </summary>
        private Queue<GameEventData> gameEvents;
        /// <summary>
        /// True only while DispatchNextEvent is looping. It stops a nested Dispatch from starting a
        /// second loop, which would deliver events out of order.
        /// </summary>
        private bool processingEvents;
        /// <summary>
        /// Both log delegates stay null until SetDebugFunctions is called, so every use checks for
        /// null first.
        /// </summary>
        private System.Action<string> LogWarning;
        private System.Action<string> LogError;

        #endregion ------------------------------------------------------------------------------------

        // EventSystem SINGLETON

        #region Singleton -----------------------------------------------------------------------------

        private static EventSystem instance;
        private EventSystem()
        {
            registeredObservers = new Dictionary<Type, List<IEventObserver>>();
            gameEvents = new Queue<GameEventData>();
            processingEvents = false;
        }


        private static EventSystem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EventSystem();
                }

                return instance;
            }
        }

        #endregion ------------------------------------------------------------------------------------

        // PUBLIC

        #region Functions -----------------------------------------------------------------------------

        /// <summary>
        /// For early initialization and setting debug messagina functionality.
        /// This must be called before the first Register call because at the time of a Register function-call, it checks if
        /// a given event type is legit (it's an enum). If it's not and we have no Log functions as UnityEngine is not available yet
        /// it will cause NullReference.
        /// </summary>
        /// <param name="logWarning">Function that prints out a warning message.</param>
        /// <param name="logError">function that prints out an error message.</param>
        public static void SetDebugFunctions(System.Action<string> logWarning, System.Action<string> logError)
        {
            Instance.LogWarning = logWarning;
            Instance.LogError = logError;
        }


        /// <summary>
        /// Used by classes that need to handle certain GameEvents. Checks if observer is already registered to that event first. If observer is already
        /// registered, it skips the registration process.
        /// </summary>
        /// <param name="observer">GameObject which is registering himself on listening of specified game event named <b>eventType</b></param>
        /// <param name="eventTypes">Type of game events that the observer listens to</param>
        public static void Register(IEventObserver observer, params Type[] eventTypes)
        {
            Instance.RegisterInternal(observer, eventTypes);
        }

        /// <summary>
        /// Used by classes that wish to remove their registration to certain GameEvent types.
        /// </summary>
        /// <param name="observer">Observer whose registration shoud be removed</param>
        /// <param name="eventTypes">GameEvent types to remove observers registrations from.</param>
        public static void Unregister(IEventObserver observer, params Type[] eventTypes)
        {
            Instance.UnregisterInternal(observer, eventTypes);
        }

        /// <summary>
        /// Removes the observer from all registered observers list, effectively preventing them from receiving any GameEvents.
        /// </summary>
        /// <param name="observer">Observer to remove.</param>
        public static void UnregisterFromAll(IEventObserver observer)
        {
            Instance.UnregisterFromAllInternal(observer);
        }

        /// <summary>
        /// Used by classes which wish to dispatch certain game events to all it's registered observers.
        /// If observers are currently being dispached then this event is appended to list of event to be dispatched after this dispatch have finished.
        /// </summary>
        /// <typeparam name="T">Type of the event to be dispatched, potention a class object.</typeparam>
        /// <param name="gameEvent">GameEvent to dispatch to all it's registered observers.</param>
        /// <param name="data">Event metadata, data describing the event and used for processing it.</param>
        public static void Dispatch<T>(T gameEvent, object data = null) where T : IComparable
        {
            Instance.DispatchInternal(gameEvent, data);
        }

        public static void Dispatch<T>(T gameEvent, params object[] data) where T : IComparable
        {
            Instance.DispatchInternal(gameEvent, data);
        }

        #endregion ------------------------------------------------------------------------------------

        // PRIVATE

        #region Private Functions ---------------------------------------------------------------------

        /// <summary>
        /// Used by classes that need to handle certain GameEvents. Checks if observer is already registered to that event first. If observer is already
        /// registered, it skips the registration process.
        /// </summary>
        /// <param name="observer">GameObject which is registering himself on listening of specified game event named <b>eventType</b></param>
        /// <param name="eventTypes">Type of game events that the observer listens to</param>
        private void RegisterInternal(IEventObserver observer, Type[] eventTypes)
        {
            // Null observers and empty type lists are ignored without logging anything.
            if (observer == null || eventTypes == null || eventTypes.Length == 0) return;

            for (int i = 0; i < eventTypes.Length; ++i)
            {
                // A non-enum type is logged and skipped. The remaining types in the same call are
                // still registered.
                if (!eventTypes[i].IsEnum)
                {
                    if (LogError != null)
                    {
                        LogError(string.Format("GameEvent of type {0} is not an enum. Game Events be enums", eventTypes[i].Name));
                    }
                    continue;
                }

                // The list is created on first registration and is kept even after unregistering
                // empties it.
                if (!registeredObservers.ContainsKey(eventTypes[i]))
                {
                    // Create new list of observers belonging to this event type
                    registeredObservers[eventTypes[i]] = new List<IEventObserver>();
                }
                // Duplicates are rejected so an observer receives each event only once per type.
                if (registeredObservers[eventTypes[i]].Contains(observer))
                {
                    // Observer already registered to this event type. Emit a warning.
                    if (LogWarning != null)
                    {
                        LogWarning(string.Format("Attempted to register {0} to GameEvents of type {1} more than once. Observers can only be registered to a specific type once.", observer.ToString(), eventTypes[i].Name));
                    }

                    continue;
                }

                // Add new observer to this event
                registeredObservers[eventTypes[i]].Add(observer);
            }
        }

        /// <summary>
        /// Used by classes that wish to remove their registration to certain GameEvent types.
        /// </summary>
        /// <param name="observer">Observer whose registration shoud be removed</param>
        /// <param name="eventTypes">GameEvent types to remove observers registrations from.</param>
        private void UnregisterInternal(IEventObserver observer, Type[] eventTypes)
        {
            if (observer == null || eventTypes == null || eventTypes.Length == 0) return;

            for (int i = 0; i < eventTypes.Length; ++i)
            {
                if (!eventTypes[i].IsEnum)
                {
                    if (LogError != null)
                    {
                        LogError(string.Format("GameEvent of type {0} is not an enum. Game Events be enums", eventTypes[i].Name));
                    }
                    continue;
                }

                // Check if event type exists in dictionary
                if (registeredObservers.ContainsKey(eventTypes[i]) && registeredObservers[eventTypes[i]] != null && registeredObservers[eventTypes[i]].Contains(observer))
                {
                    // Register prevents duplicates, so removing the first match removes the
                    // observer completely.
                    registeredObservers[eventTypes[i]].Remove(observer);
                }
            }
        }

        /// <summary>
        /// Removes the observer from all registered observers list, effectively preventing them from receiving any GameEvents.
        /// </summary>
        /// <param name="observer">Observer to remove.</param>
        private void UnregisterFromAllInternal(IEventObserver observer)
        {
            if (observer == null) return;

            // Only the lists' contents change here, never the dictionary's keys, so this
            // enumeration is not invalidated.
            foreach (KeyValuePair<Type, List<IEventObserver>> pair in registeredObservers)
            {
                if (pair.Value.Contains(observer))
                {
                    pair.Value.Remove(observer);
                }
            }
        }

        /// <summary>
        /// Used by classes which wish to dispatch certain game events to all it's registered observers.
        /// If observers are currently being dispached then this event is appended to list of event to be dispatched after this dispatch have finished.
        /// </summary>
        /// <typeparam name="T">Type of the event to be dispatched, potention a class object.</typeparam>
        /// <param name="gameEvent">GameEvent to dispatch to all it's registered observers.</param>
        /// <param name="data">Event metadata, data describing the event and used for processing it.</param>
        private void DispatchInternal<T>(T gameEvent, object data) where T : IComparable
        {
            // Queue all events that are dispatched mid dispatching, after this dispatching 
            // have ended, start dispatching them
            gameEvents.Enqueue(new GameEventData(gameEvent, data));

            // If we're not in the middle of event-dispatching execute it immediatelly
            if (!processingEvents)
            {
                // Inside a handler processingEvents is true. The event then just waits in the
                // queue until the current event has reached all its observers.
                DispatchNextEvent();
            }
        }

        /// <summary>
        /// Dispatch next event if there is any, setting processing event to false when there are no more events to dispatch.
        /// </summary>
        private void DispatchNextEvent()
        {
            // The finally block resets the flag even if a handler throws. Otherwise every later
            // Dispatch would only queue. Events still queued after an exception are delivered at
            // the start of the next Dispatch.
            processingEvents = true;
            try
            {
            while (gameEvents.Count > 0)
            {
                // Get next event to dispatch
                GameEventData eventData = gameEvents.Dequeue();

                // Dispatch it to all it's listeners
                if (registeredObservers.ContainsKey(eventData.gameEvent.GetType()))
                {
                    // Dispatching to a copy list, because some listeners might close while receiving event, assigning event dispatching and
                    // modifying the list before an event is dispatcher there
                    activeObservers = new List<IEventObserver>(registeredObservers[eventData.gameEvent.GetType()]);
                    // This list is a snapshot. Observers added during dispatch miss the current
                    // event, and observers removed during it still receive it.
                    for (int i = 0; i < activeObservers.Count; ++i)
                    {
                        // Handle any potential Unity null objects waiting in the list
                        if (activeObservers[i] != null)
                        {
                            activeObservers[i].HandleEvent(eventData.gameEvent, eventData.data);
                        }
                    }
                }
            }
            }
            finally
            {
                processingEvents = false;
            }
        }
        #endregion ------------------------------------------------------------------------------------
    }
}
