// Stand-in for UniRx's main-thread scheduling: the rest of UniRx's types come from
// System.Reactive. Delivers on the engine stand-in's main thread.
using System;
using System.Reactive.Linq;
using UnityEngine;

namespace UniRx
{
    public static class MainThreadObservableExtensions
    {
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) =>
            source.ObserveOn(Engine.MainThread);
    }
}
