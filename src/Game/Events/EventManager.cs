/*
 * Maps each event id to its listeners in one static table. Add files one listener under several
 * ids, creating a list the first time an id is seen, and Remove takes the listener out of every
 * list. EventId does not override Equals, so ids are keys by reference: two EventIds with the same
 * name are different events.
 */
using System.Collections.Generic;

namespace Game.Events
{
    /// <summary>
    /// Identifies a game event that listeners register for.
    /// </summary>
    public class EventId
    {
        private readonly string _name;

        public EventId(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public static class EventIdGame
    {
        public static readonly EventId InputDownBoard = new EventId("InputDownBoard");
        public static readonly EventId DragCancelBoard = new EventId("DragCancelBoard");
    }

    /// <summary>
    /// Keeps, per event, the listeners registered for it.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<EventId, List<object>> _listeners = new Dictionary<EventId, List<object>>();

        public static void Add(List<EventId> ids, object listener)
        {
            foreach (EventId id in ids)
            {
                List<object> listeners;
                if (!_listeners.TryGetValue(id, out listeners))
                {
                    listeners = new List<object>();
                    _listeners.Add(id, listeners);
                }
                // Adding the same listener twice under an id keeps both entries, and List.Remove
                // drops only one of them per call.
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// A list stays in the table after its last listener is removed.
        /// </summary>
        public static void Remove(object listener)
        {
            foreach (List<object> listeners in _listeners.Values)
            {
                listeners.Remove(listener);
            }
        }
    }
}
