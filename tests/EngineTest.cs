using System;
using System.Threading;
using org.ElvoMex.Core.Model;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts on a fresh engine stand-in with an empty game model.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            Engine.Reset();
            Engine.Output = _ => { };
            org.ElvoMex.Core.Settings.Model.Instance = new DynamicModel();
        }

        public virtual void Dispose()
        {
            Engine.Reset();
        }

        protected static void Frames(int count, float deltaTime = 0.1f)
        {
            for (var i = 0; i < count; i++) Engine.Frame(deltaTime);
        }

        /// <summary>
        /// Runs frames of real time until done, false when it is not done in time.
        /// </summary>
        protected static bool RunUntil(Func<bool> done, float seconds = 5, float deltaTime = 0.02f, int sleepMs = -1)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Engine.Frame(deltaTime);
                if (done()) return true;
                Thread.Sleep(sleepMs < 0 ? (int)(deltaTime * 1000) : sleepMs);
            }
            return false;
        }

        /// <summary>
        /// Adds a component with its serialized fields set before it wakes, as a scene does.
        /// </summary>
        protected static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component, new()
        {
            var active = go.activeSelf;
            go.SetActive(false);
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields) Engine.Set(component, field, value);
            go.SetActive(active);
            return component;
        }
    }
}
