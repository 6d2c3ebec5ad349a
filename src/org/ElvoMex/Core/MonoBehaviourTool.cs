/*
 * Lets subclasses register lifecycle work as lists of actions, which Unity's Awake, Start,
 * OnEnable, OnDestroy and Update messages run in registration order. Each Update runs the update
 * actions, then ticks every loop with the frame time, then advances Path if one is set. An action
 * registered after its message has fired waits until that message fires again.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// A component whose subclasses register their Awake, Start, Update, OnEnable and OnDestroy
    /// work and their timed loops in the constructor; the current Path runs every frame.
    /// </summary>
    public class MonoBehaviourTool : MonoBehaviour
    {
        private readonly List<Action> _awake = new List<Action>();
        private readonly List<Action> _start = new List<Action>();
        private readonly List<Action> _update = new List<Action>();
        private readonly List<Action> _enable = new List<Action>();
        private readonly List<Action> _destroy = new List<Action>();
        private readonly List<Loop> _loops = new List<Loop>();

        public CPath Path { get; set; }

        protected void AddAwake(Action action) => _awake.Add(action);
        protected void AddStart(Action action) => _start.Add(action);
        protected void AddUpdate(Action action) => _update.Add(action);
        protected void AddEnable(Action action) => _enable.Add(action);
        protected void AddDestroy(Action action) => _destroy.Add(action);

        protected void AddLoop(Action action, float interval, float delay = 0)
        {
            _loops.Add(new Loop(action, interval, delay, false));
        }

        private void Awake() => _awake.ForEach(a => a());
        private void Start() => _start.ForEach(a => a());
        private void OnEnable() => _enable.ForEach(a => a());
        private void OnDestroy() => _destroy.ForEach(a => a());

        private void Update()
        {
            var deltaTime = Time.deltaTime;
            // Iterates over copies, so an action that registers another update or loop during this
            // frame doesn't break the loop; the new one first runs on the next frame.
            foreach (var action in _update.ToArray()) action();
            foreach (var loop in _loops.ToArray()) loop.Tick(deltaTime);
            Path?.DoUpdate(deltaTime);
        }
    }
}
