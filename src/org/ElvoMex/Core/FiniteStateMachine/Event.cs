/*
 * Binds an event name to a handler taking up to three typed arguments. Each Create overload wraps
 * the handler in an untyped call that reads arguments by position through ValueConverter.Arg, so
 * Call(args) passes args[0] as the first argument, args[1] as the second, and so on; any array
 * entries beyond the handler's arity are ignored.
 */
using System;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    /// <summary>
    /// One binding: an event name and the handler that takes its first arguments.
    /// </summary>
    public class Event
    {
        public string Name { get; }
        public Delegate Handler { get; }
        private readonly Action<object[]> _call;

        private Event(string name, Delegate handler, Action<object[]> call)
        {
            Name = name;
            Handler = handler;
            _call = call;
        }

        public void Call(object[] args)
        {
            _call(args);
        }

        public static Event Create(string name, Action handler) =>
            new Event(name, handler, _ => handler());

        public static Event Create<T>(string name, Action<T> handler) =>
            new Event(name, handler, a => handler(ValueConverter.Arg<T>(a, 0)));

        public static Event Create<T1, T2>(string name, Action<T1, T2> handler) =>
            new Event(name, handler, a => handler(ValueConverter.Arg<T1>(a, 0), ValueConverter.Arg<T2>(a, 1)));

        public static Event Create<T1, T2, T3>(string name, Action<T1, T2, T3> handler) =>
            new Event(name, handler, a => handler(ValueConverter.Arg<T1>(a, 0), ValueConverter.Arg<T2>(a, 1), ValueConverter.Arg<T3>(a, 2)));
    }
}
