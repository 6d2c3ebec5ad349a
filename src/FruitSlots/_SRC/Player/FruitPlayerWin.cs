/*
 * Plays the win presentation for a player when a WinShow event brings a PInstantFruitSlotBet. The
 * total appears at once as "+" plus the formatted value, and a CPath then runs the fader, sum and
 * per-symbol animations and the coin burst in timed steps. UpdateThis advances that path by frame
 * time multiplied by _currentSpeed. WinStop speeds up the path and all animations, and WinHardStop
 * replaces a running path so its pending steps never run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FruitSlots._SRC.FSM_PlayerFruit;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Player
{
    public class FruitPlayerWin : AIndexedBinder
    {
        [SerializeField] private AxAnim _faderAnim;
        [SerializeField] private AxAnim _winSumAnim;
        [SerializeField] private TMP_Text _winSum;
        [SerializeField] private List<FruitWinSectorSum> _sumSectorsData;
        /// <summary>
        /// Speed multiplier applied by WinStop.
        /// </summary>
        [SerializeField] private float _fastSpeed = 3;
        [SerializeField] private ParticleSystem _coinsEffect;

        [SerializeField] private float _showWinDelay = 0.75f;
        [SerializeField] private float _showWinTime = 0.5f;

        private long _currentWin;

        /// <summary>
        /// Built in StartThis from _sumSectorsData and keyed by Symbol, so each symbol must be
        /// unique or ToDictionary throws.
        /// </summary>
        private Dictionary<int, FruitWinSectorSum> SumSectors { get; set; }
        
        private CPath _path;
        private float _currentSpeed = 1;

        public FruitPlayerWin()
        {
            AddStart(StartThis);
            AddUpdate(UpdateThis);
        }

        private void StartThis()
        {
            SumSectors = _sumSectorsData.ToDictionary(s => s.Symbol, s => s);
        }

        protected void UpdateThis()
        {
            // At speed 3, the 0.75 wait passes in 0.25 s of real time.
            _path?.DoUpdate(Time.deltaTime * _currentSpeed);
        }

        protected override void Bind()
        {
            base.Bind();
            Model.EventManager.Bind<PInstantFruitSlotBet>(Event("WinShow"), OnShowWin);
            Model.EventManager.Bind(Event("WinHardStop"), OnWinHardStop);
            Model.EventManager.Bind(Event("WinStop"), OnWinStop);
        }

        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind<PInstantFruitSlotBet>(Event("WinShow"), OnShowWin);
            Model.EventManager.UnBind(Event("WinHardStop"), OnWinHardStop);
            Model.EventManager.UnBind(Event("WinStop"), OnWinStop);
        }

        private void TestShowWin()
        {
            // Builds a fixed sample bet with three winning places and passes it to OnShowWin.
            var bet = new PInstantFruitSlotBet()
            {
                TotalBet = 100,
                TotalWin = 1000
            };
            bet.Places.Add(new PInstantFruitSlotBetPlace[]
            {
                new PInstantFruitSlotBetPlace()
                {
                    Symbol = 2,
                    Win = 100
                },
                new PInstantFruitSlotBetPlace()
                {
                    Symbol = 4,
                    Win = 200
                },
                new PInstantFruitSlotBetPlace()
                {
                    Symbol = 1,
                    Win = 500
                }
            });
            OnShowWin(bet);
        }

        private void OnShowWin(PInstantFruitSlotBet win)
        {
            // Resets the speed to 1, since an earlier WinStop may have left it fast.
            UpdateSpeeds(1f);
            SetWin((long)win.TotalWin);

            _path = CPath.Create().Wait(_showWinDelay).Action(() =>
            {
                _faderAnim.Play();
                Model.EventManager.Invoke("OnSoundManagerPlay", "sum_appear");
                _winSumAnim.Play();
                // Only places with a positive win and a configured symbol get a sum animation.
                // Other symbols are skipped without error.
                foreach (var place in win.Places.Where(p => p.Win > 0 && SumSectors.ContainsKey(p.Symbol)))
                    SumSectors[place.Symbol].Play((long)place.Win);
            }).Wait(_showWinTime).Action(() =>
            {
                _faderAnim.Stop();
                _winSumAnim.Stop();
                Model.EventManager.Invoke("OnSoundManagerPlay", "coins");
                _coinsEffect.Play();
            });
        }

        private void OnWinHardStop()
        {
            // The fader and sum stop only while a path is playing. An empty path replaces the old
            // one, so its remaining actions are dropped.
            if (_path is { IsPlaying: true })
            {
                _faderAnim.Stop();
                _winSumAnim.Stop();
                _path = CPath.Create();
            }
        }

        private void OnWinStop()
        {
            UpdateSpeeds(_fastSpeed);
        }

        private void UpdateSpeeds(float speed)
        {
            // Updates the path multiplier, both animations, every sector sum and the coin particle
            // simulation speed together, so all parts stay in step.
            _currentSpeed = speed;
            _faderAnim.SpeedRate = speed;
            _winSumAnim.SpeedRate = speed;
            _sumSectorsData.ForEach(s => s.UpdateSpeed(speed));
            var mainModule = _coinsEffect.main;
            mainModule.simulationSpeed = speed;
        }

        private void HardSet(long value)
        {
            // Clears the base Path, stops the balance_count sound and writes the value straight to
            // the text.
            Path = null;
            Model.EventManager.Invoke("OnSoundManagerStop", "balance_count");
            SetWin(value);
        }

        private void SetWin(long value)
        {
            _currentWin = value;
            // The total is shown as "+" followed by the formatted value.
            _winSum.text = "+" + _currentWin.FormatValue();
        }
    }
}
