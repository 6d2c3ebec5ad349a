/*
 * Decides, while the rocket game is in the Play state, whether to show an idle UFO animation. An
 * enable flag and a ';'-separated config string come from GlobalModel events. Each round gets at
 * most one attempt, reset by the bet and lose statuses. An attempt needs enough time since the
 * last UFO, a Kf at or above a threshold and no accepted player bets. It then rolls a percent
 * chance and derives the reward from the smallest bet, the player count and a random multiplier.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Translation;
using RocketGame.UI.State;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketGame.PilotCommon.Game.CommunityJackpot
{
    public class IdleUFOController : ARocketStateBehaviour
    {
        /// <summary>
        /// Kept in GlobalModel rather than on this component; 0 means no time has been recorded
        /// yet.
        /// </summary>
        private long LastUFOTime
        {
            get => GlobalModel.GetLong("IdleUfoLastTime", 0);
            set => GlobalModel.Set("IdleUfoLastTime", value);
        }

        private float _minMult;
        private float DEFAULT_MIN_MULT;
        /// <summary>
        /// The index constants give each field's position in the config string:
        /// minMult;maxMult;timeBetween;minKf;chance.
        /// </summary>
        private int MIN_MULT_INDEX = 0;
        private float _maxMult;
        private float DEFAULT_MAX_MULT;
        private int MAX_MULT_INDEX = 1;

        private bool _idleUFOEnabled = false;
        private long _timeBetweenUfo = 3600;
        private long DEFAULT_TIME_BETWEEN_UFO = 3600;
        private int TIME_BETWEEN_UFO_INDEX = 2;
        private long _minKFForUFO = 400;
        private long DEFAULT_MIN_KF = 400;
        private int MIN_KF_INDEX = 3;
        private int _idleUfoChance = 30;
        private int DEFAULT_UFO_CHANCE = 30;
        private int UFO_CHANCE_INDEX = 4;
        private bool _wasUFOTriedThisRound = false;

        public IdleUFOController()
        {
            AddDestroy(OnDestroyUFOController);
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();
            GlobalModel.EventManager.Bind<bool>("OnIdleUfoEnableChanged", OnIdleUfoEnableChanged);
            // Reads the current values right after binding, so the controller doesn't wait for the
            // first change event.
            OnIdleUfoEnableChanged(GlobalModel.GetBool("IdleUfoEnable", false));
            
            GlobalModel.EventManager.Bind<string>("OnIdleUfoConfigChanged", OnIdleUfoConfigChanged);
            OnIdleUfoConfigChanged(GlobalModel.GetString("IdleUfoConfig", ""));
        }

        private void OnIdleUfoEnableChanged(bool value)
        {
            _idleUFOEnabled = value;
            org.ElvoMex.Core.Log.Info($"Idle UFO turned: value = {value}");
        }

        /// <summary>
        /// Example: "0.5;2;1800;300;40" gives multipliers 0.5–2, a gap of 1800, a min Kf of 300 and
        /// a chance of 40. Each missing or unparsable field falls back to its default. An empty
        /// string keeps all the current values.
        /// </summary>
        private void OnIdleUfoConfigChanged(string configString)
        {
            if (string.IsNullOrEmpty(configString))
            {
                return;
            }
            string[] arr = configString.Split(';');
            // Floats are parsed with the invariant culture, so '.' is the decimal separator
            // whatever the device locale.
            if (arr.Length > MIN_MULT_INDEX && float.TryParse(arr[MIN_MULT_INDEX], NumberStyles.Float, CultureInfo.InvariantCulture, out var minMult))
            {
                _minMult = minMult;
            }
            else
            {
                _minMult = DEFAULT_MIN_MULT;
            }
            if (arr.Length > MAX_MULT_INDEX && float.TryParse(arr[MAX_MULT_INDEX], NumberStyles.Float, CultureInfo.InvariantCulture, out var maxMult))
            {
                _maxMult = maxMult;
            }
            else
            {
                _maxMult = DEFAULT_MAX_MULT;
            }
            if (arr.Length > TIME_BETWEEN_UFO_INDEX && long.TryParse(arr[TIME_BETWEEN_UFO_INDEX], out var timeBetweenUfo))
            {
                _timeBetweenUfo = timeBetweenUfo;
            }
            else
            {
                _timeBetweenUfo = DEFAULT_TIME_BETWEEN_UFO;
            }
            if (arr.Length > MIN_KF_INDEX && long.TryParse(arr[MIN_KF_INDEX], out var minKFForUFO))
            {
                _minKFForUFO = minKFForUFO;
            }
            else
            {
                _minKFForUFO = DEFAULT_MIN_KF;
            }
            if (arr.Length > UFO_CHANCE_INDEX && int.TryParse(arr[UFO_CHANCE_INDEX], out var ufoChance))
            {
                _idleUfoChance = ufoChance;
            }
            else
            {
                _idleUfoChance = DEFAULT_UFO_CHANCE;
            }
        }

        protected override void ApplyState(MwGameState state)
        {
            if (!_idleUFOEnabled)
            {
                return;
            }
            
            if (state == null || state.Status != PEventGameState.Play)
            {
                return;
            }

            if (_wasUFOTriedThisRound)
            {
                return;
            }
            
            long lastUfoTime = LastUFOTime;
            // The first time through, the controller only records the current time and uses up the
            // round, so the first UFO can come no sooner than _timeBetweenUfo later.
            if (lastUfoTime == 0)
            {
                lastUfoTime = state.CurrentTime;
                LastUFOTime = lastUfoTime;
                _wasUFOTriedThisRound = true;
                org.ElvoMex.Core.Log.Info($"Idle UFO: set lastUfoTime = {lastUfoTime}");
                return;
            }
            // Example: last 1000, current 4000 and a gap of 3600 give 3000 < 3600, so the attempt
            // is declined and the round is marked as tried.
            if (state.CurrentTime - lastUfoTime < _timeBetweenUfo)
            {
                org.ElvoMex.Core.Log.Info($"Idle UFO declined: lastUfoTime = {lastUfoTime}, currentTime = {state.CurrentTime}, _timeBetweenUfo = {_timeBetweenUfo}");
                _wasUFOTriedThisRound = true;
                return;
            }
            // Returns without marking the round, so later states in the same round can still try
            // once Kf reaches the threshold.
            if (state.KfValue < _minKFForUFO)
            {
                return;
            }
            var playerBets = Model.Get<List<MwBet>>("PilotPlayerBets", new List<MwBet>());
            // A null list counts as zero bets; like the Kf check, an accepted bet doesn't use up
            // the round.
            var betsCount = playerBets?.Count(x => x.Status == MwBetStatus.Accept) ?? 0;
            if (betsCount > 0)
            {
                return;
            }

            // Marked before the roll, so a failed roll also uses up this round's attempt.
            _wasUFOTriedThisRound = true;
            
            // The integer Random.Range excludes its upper bound, giving 0..99; a chance of 30
            // passes for 30 of the 100 values, 100 or more always passes, and 0 or less never
            // does.
            if (Random.Range(0, 100) < _idleUfoChance)
            {
                long rewardToShow = 0;
                // With a min multiplier of 0 or below, the animation is shown with a reward of 0.
                if (_minMult > 0)
                {
                    var players = GlobalModel.GetInt("PlayersCount", 0);

                    // Example: BetArray {10,20,50}, 4 players and a rolled multiplier of 1.5 give
                    // 10 × 4 × 1.5 = 60; a missing BetArray defaults to {1}.
                    rewardToShow = (long)(Model.Get<int[]>("BetArray", new[] { 1 }).Min() * players *
                                          Random.Range(_minMult, _maxMult));
                }

                // The time is updated only when the UFO is actually shown.
                LastUFOTime = state.CurrentTime;
                
                // lastUfoTime here is the previous value, held in the local variable.
                org.ElvoMex.Core.Log.Info($"Show Idle UFO: lastUfoTime = {lastUfoTime}, Kf = {state.KfValue}, rewardToShow = {rewardToShow}");
                Model.EventManager.Invoke("ShowIdleUfoAnimation", rewardToShow);
            }
        }

        protected override void SetBetStatus()
        {
            // A new bet phase reopens the attempt for the next round.
            _wasUFOTriedThisRound = false;
        }

        protected override void SetLoseStatus()
        {
            _wasUFOTriedThisRound = false;
        }

        protected override void SetPlayStatus()
        {
        }

        private void OnDestroyUFOController()
        {
            GlobalModel.EventManager.UnBind<bool>("OnIdleUfoEnableChanged", OnIdleUfoEnableChanged);
            GlobalModel.EventManager.UnBind<string>("OnIdleUfoConfigChanged", OnIdleUfoConfigChanged);
        }
    }
}
