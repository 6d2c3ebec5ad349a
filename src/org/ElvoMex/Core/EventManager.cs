/*
 * Registers handlers under an event name and calls them in bind order on Invoke, with a lock
 * guarding the handler table. ValueConverter reads an object as a requested type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using org.ElvoMex.Core.FiniteStateMachine;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Named events. Each handler is called with as many of the invoked arguments as it takes, so a
    /// handler without arguments and a typed one can listen to the same event.
    /// </summary>
    public class EventManager
    {
        /// <summary>
        /// One list per name. Duplicates are allowed, so a handler bound twice runs twice per
        /// Invoke.
        /// </summary>
        private readonly Dictionary<string, List<Event>> _events = new Dictionary<string, List<Event>>();

        public void Bind(string name, Action handler) => Add(Event.Create(name, handler));
        public void Bind<T>(string name, Action<T> handler) => Add(Event.Create(name, handler));
        public void Bind<T1, T2>(string name, Action<T1, T2> handler) => Add(Event.Create(name, handler));
        public void Bind<T1, T2, T3>(string name, Action<T1, T2, T3> handler) => Add(Event.Create(name, handler));

        public void UnBind(string name, Action handler) => Remove(name, handler);
        public void UnBind<T>(string name, Action<T> handler) => Remove(name, handler);
        public void UnBind<T1, T2>(string name, Action<T1, T2> handler) => Remove(name, handler);
        public void UnBind<T1, T2, T3>(string name, Action<T1, T2, T3> handler) => Remove(name, handler);

        public void Invoke(string name, params object[] args)
        {
            Event[] bound;
            lock (_events)
            {
                if (!_events.TryGetValue(name, out var list) || list.Count == 0) return;
                // A copy is taken under the lock and the handlers run outside it, so a handler can
                // bind or unbind during the call without disturbing this loop; such changes take
                // effect on the next Invoke.
                bound = list.ToArray();
            }
            foreach (var e in bound)
            {
                e.Call(args);
            }
        }

        private void Add(Event e)
        {
            lock (_events)
            {
                if (!_events.TryGetValue(e.Name, out var list))
                {
                    _events[e.Name] = list = new List<Event>();
                }
                list.Add(e);
            }
        }

        private void Remove(string name, Delegate handler)
        {
            lock (_events)
            {
                if (!_events.TryGetValue(name, out var list)) return;
                // Only the first matching entry is removed, so a handler bound twice needs two
                // unbinds; the match uses delegate equality.
                var index = list.FindIndex(e => e.Handler.Equals(handler));
                if (index >= 0) list.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Reads a stored or passed value as the type asked for: numbers convert between widths, an
    /// enum from its number; anything else that does not fit gives the default.
    /// </summary>
    internal static class ValueConverter
    {
        public static bool TryConvert<T>(object value, out T result)
        {
            if (value is T t)
            {
                result = t;
                return true;
            }
            result = default;
            // Values that are not IConvertible, null included, fail here and leave the default.
            if (value is not IConvertible) return false;
            try
            {
                // Nullable targets convert to their underlying type, so an int can fill an int?.
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                {
                    // Enum.ToObject also accepts a number outside the defined values, which gives
                    // an enum value with no name.
                    result = (T)Enum.ToObject(type, value);
                    return true;
                }
                if (!typeof(IConvertible).IsAssignableFrom(type)) return false;
                // Overflow and bad formats throw inside ChangeType and are caught as a failed
                // conversion; for example, a long 5 read as int gives 5.
                result = (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static T Arg<T>(object[] args, int index)
        {
            // A missing or unconvertible argument gives default(T), so asking for index 2 of a
            // two-item array as int yields 0.
            return args != null && index < args.Length && TryConvert<T>(args[index], out var value) ? value : default;
        }
    }
}
