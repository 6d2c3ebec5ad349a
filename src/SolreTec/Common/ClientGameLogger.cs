/*
 * Tracks server balances, jackpots and per-player local balances, and writes one combined GAME_LOG
 * entry whenever any of them changes. Model events call the update methods, which compare incoming
 * data with the stored copy and set a shared dirty flag on any difference. A repeating loop reads
 * that flag, logs all three snapshots together with the current ping, and then clears it. Several
 * changes between two ticks therefore produce a single entry.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common
{
    public class ClientGameLogger : Binder
    {
        /// <summary>
        /// Last server balance list seen, compared by Place against each new list from the model.
        /// </summary>
        private List<PBalance> _balances = new();
        private List<PEventJackpot> _jackpots = new();
        /// <summary>
        /// Latest balance for each player key from OnLocalBalanceChange. Entries are added or
        /// overwritten but never removed.
        /// </summary>
        private Dictionary<int, long> _localBalance = new();
        
        public ClientGameLogger()
        {
            // Registers LogGameData as a repeating loop, so changes collected between ticks are
            // written out together in one entry.
            AddLoop(LogGameData, 0.2f, -1);
        }
        
        /// <summary>
        /// Dirty flag set by the three update methods and cleared on every LogGameData tick.
        /// </summary>
        private bool IsNeedLog { get; set; }

        protected override void BindOnStart()
        {
            base.BindOnStart();

            AutoBind("OnAllServerBalancesChanged", UpdateServerBalances);
            AutoBind("OnJackpotsChanged", UpdateJackpots);
            // еще нужно биндимся на обновление баланса в самом client 
            AutoBind<int, long>("OnLocalBalanceChange", UpdateLocalBalances);
            
            // Initial read. The stored lists start empty, so any non-empty model data here sets
            // the dirty flag and produces a first log.
            UpdateServerBalances();
            UpdateJackpots();
        }

        /// <summary>
        /// Метод обновления данных
        /// </summary>
        public void UpdateServerBalances()
        {
            var balances = Model.GetList<PBalance>("AllServerBalances", new List<PBalance>());
            // An empty or missing list returns before the snapshot is replaced, so the previous
            // balances stay and no log is triggered.
            if (balances == null || balances.Count == 0) return;

            // Dirty when the count differs, a shared Place has a different Value, or a Place
            // exists on only one side. Example: old [P1:100, P2:50] and new [P1:100, P2:60] match
            // in count and places, but P2's value differs, so the second clause fires.
            if (_balances == null || _balances.Count != balances.Count ||
                _balances.Any(oldBalance => balances.Any(newBalance =>
                    oldBalance.Place == newBalance.Place && oldBalance.Value != newBalance.Value))
                || _balances.Any(oldBalance => balances.All(newBalance =>
                    oldBalance.Place != newBalance.Place)) ||
                balances.Any(newBalance => _balances.All(oldBalance =>
                    newBalance.Place != oldBalance.Place)))
            {
                IsNeedLog = true;
            }

            // Copies into a separate list, so the next comparison runs against this snapshot and
            // not against the model's list instance.
            _balances = new List<PBalance>(balances);
        }

        public void UpdateLocalBalances(int player, long balance)
        {
            // A player seen for the first time, or a balance that differs from the stored one,
            // triggers a log. Repeating the same value does not.
            if (!_localBalance.ContainsKey(player) || _localBalance[player] != balance)
            {
                IsNeedLog = true;
            }
            
            // TryAdd fails for an existing key, which is then overwritten, so the dictionary
            // always holds the latest value.
            if (!_localBalance.TryAdd(player, balance))
            {
                _localBalance[player] = balance;
            }
        }
        
        /// <summary>
        /// Метод обновления данных
        /// </summary>
        public void UpdateJackpots()
        {
            var jackpots = Model.GetList<PEventJackpot>("Jackpots", new List<PEventJackpot>());
            if (jackpots == null || jackpots.Count == 0) return;

            // Same change test as for balances, keyed by JackpotId and comparing Accumulate.
            if (_jackpots == null || _jackpots.Count != jackpots.Count ||
                _jackpots.Any(oldJackpot => jackpots.Any(newJackpot =>
                    oldJackpot.JackpotId == newJackpot.JackpotId && oldJackpot.Accumulate != newJackpot.Accumulate))
                || _jackpots.Any(oldJackpot => jackpots.All(newJackpot =>
                    oldJackpot.JackpotId != newJackpot.JackpotId)) ||
                jackpots.Any(newJackpot => _jackpots.All(oldJackpot =>
                    newJackpot.JackpotId != oldJackpot.JackpotId)))
            {
                IsNeedLog = true;
            }

            _jackpots = new List<PEventJackpot>(jackpots);
        }

        public void LogGameData()
        {
            if (IsNeedLog)
            {
                var ping = Model.GetInt("Ping");
                Log.Info($"GAME_LOG:\n{GetBalanceLog()}\n{GetLocalBalanceLog()}\n{GetJackpotsLog()}\nPing:{ping}");
            }
            // Cleared on every tick whether or not a log was written, so each change is logged
            // once.
            IsNeedLog = false;
        }

        private string GetJackpotsLog()
        {
            return $"Jackpots: {string.Join(", ", _jackpots.Select(j => $"ID_{j.JackpotId}:V_{j.Accumulate}"))}";
        }

        private string GetBalanceLog()
        {
            return $"Server Balances: {string.Join(", ", _balances.Select(b => $"P_{b.Place}:V_{b.Value}"))}";
        }

        private string GetLocalBalanceLog()
        {
            return $"Local Balances: {string.Join(", ", _localBalance.Select(b => $"P_{b.Key}:V_{b.Value}"))}";
        }
    }
}
