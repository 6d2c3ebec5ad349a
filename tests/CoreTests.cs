using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A state that writes down each callback: enter, exit, a loop set to 1 s, a one-shot set
        /// to 1.5 s and the bound Go event with its number.
        /// </summary>
        private class Recording : AState
        {
            private readonly string _name;
            public readonly List<string> Calls = new List<string>();
            public override string StateName => _name;

            public Recording(string name)
            {
                _name = name;
                AddEnter(() => Calls.Add("enter"));
                AddExit(() => Calls.Add("exit"));
                AddLoop(() => Calls.Add("loop"), 1f);
                AddOne(() => Calls.Add("one"), 1.5f);
                Bind<int>("Go", n => Calls.Add("go" + n));
            }
        }

        [Fact]
        public void FsmRunsOnlyTheCurrentStateAndRestartsItsTimersOnEnter()
        {
            var fsm = new FSM();
            var a = new Recording("A");
            var b = new Recording("B");
            fsm.Add(a);
            fsm.Add(b);
            fsm.Start("A");
            for (var i = 0; i < 4; i++) fsm.DoUpdate(0.5f);
            fsm.Invoke("Go", 1);
            // Four half-second updates give this order, and Go reaches A because A is current.
            Assert.Equal(new[] { "enter", "loop", "loop", "one", "loop", "go1" }, a.Calls);

            fsm.Change("B");
            fsm.Invoke("Go", 2);
            // Changing to an unknown state name leaves B current and runs no exit.
            fsm.Change("Missing");
            Assert.Same(b, fsm.Current);
            fsm.Change("A");
            fsm.DoUpdate(0.5f);
            Assert.Equal(new[] { "enter", "go2", "exit" }, b.Calls);
            // A exits and enters again, and its very first half-second update runs the loop at
            // once, as it did after the first enter.
            Assert.Equal(new[] { "enter", "loop", "loop", "one", "loop", "go1", "exit", "enter", "loop" }, a.Calls);
        }

        [Fact]
        public void ModelRaisesChangesOnlyForNewValuesAndConvertsNumbers()
        {
            var model = new GameModel(new Dictionary<string, object> { { "Count", 5 } });
            var seen = new List<object>();
            model.EventManager.Bind<long>("OnCountChanged", v => seen.Add(v));
            model.EventManager.Bind("OnCountChanged", () => seen.Add("plain"));

            // Setting 5 over the initial 5 raises nothing; only the change to 7 does.
            model.Set("Count", 5);
            model.Set("Count", 7);
            model.Refresh("Count");
            // Both handlers run for the change and again for Refresh, and the typed handler gets
            // the int 7 as 7L.
            Assert.Equal(new object[] { 7L, "plain", 7L, "plain" }, seen);
            Assert.Equal(7L, model.GetLong("Count"));
            Assert.Equal("x", model.GetString("Missing", "x"));
        }

        [Fact]
        public void EventManagerHandsEachHandlerTheArgumentsItTakesUntilUnbound()
        {
            var events = new EventManager();
            var seen = new List<string>();
            void None() => seen.Add("0");
            void One(int a) => seen.Add($"1:{a}");
            void Two(int a, string b) => seen.Add($"2:{a}{b}");
            void Three(int a, string b, bool c) => seen.Add($"3:{a}{b}{c}");
            events.Bind("E", None);
            events.Bind<int>("E", One);
            events.Bind<int, string>("E", Two);
            events.Bind<int, string, bool>("E", Three);

            // Each handler takes the leading arguments it needs; the fourth argument, extra,
            // reaches none of them.
            events.Invoke("E", 1, "x", true, "extra");
            events.UnBind("E", None);
            events.UnBind<int, string, bool>("E", Three);
            // With one argument, Two still runs and its string arrives empty, giving 2:2; the
            // unbound None and Three stay silent.
            events.Invoke("E", 2);
            Assert.Equal(new[] { "0", "1:1", "2:1x", "3:1xTrue", "1:2", "2:2" }, seen);
        }

        [Fact]
        public void PathWaitsThenActsCarryingLeftOverTime()
        {
            var steps = new List<string>();
            var path = CPath.Create().Action(() => steps.Add("a")).Wait(1).Action(() => steps.Add("b")).Wait(0.5f).Action(() => steps.Add("c"));
            // The first action runs at once; 0.6 s of the 1 s wait has passed.
            path.DoUpdate(0.6f);
            Assert.Equal(new[] { "a" }, steps);
            // At 1.2 s the wait ends and b runs; the extra 0.2 s counts toward the 0.5 s wait.
            path.DoUpdate(0.6f);
            Assert.Equal(new[] { "a", "b" }, steps);
            Assert.True(path.IsPlaying);
            // 0.2 plus 0.3 completes the second wait, so c runs and the path ends.
            path.DoUpdate(0.3f);
            Assert.Equal(new[] { "a", "b", "c" }, steps);
            Assert.False(path.IsPlaying);
        }
    }
}
