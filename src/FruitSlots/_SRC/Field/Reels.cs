/*
 * Animates the ring of fruit sectors on the field. At start it gives each sector a fruit type and
 * pay value and subscribes to model events for spin start, stop targets, bet markers, game status,
 * win reset, idle state and player visibility. A spin lights sectors one after another in a
 * coroutine until OnReelsStop supplies server sector ids. It then slows onto the first target,
 * sends lucky stars to any further targets and reports OnFieldAnimationComplete to the main FSM.
 * Separately, an endless idle light show runs while FieldIdleActive is true.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using System;
using System.Collections;
using UnityEngine;

namespace FruitSlots._SRC.Field {
    public class Reels : Binder {
        /// <summary>
        /// Number of single steps lit just before the target; StopAnim starts this many sectors
        /// before it.
        /// </summary>
        [SerializeField] private int _stopThreshold;
        [SerializeField] private ReelSector[] _sectors;
        [SerializeField] private ReelsLuckyStarPool _stars;
        [SerializeField] private float _timeCyclePlay = 0.5f;
        [SerializeField] private float _idleCycleTime = 2.5f;

        /// <summary>
        /// Server sector ids of the result. They are null while spinning, and PlayRoundAnim keeps
        /// lapping until they are set.
        /// </summary>
        private uint[] _winSectors;
        private bool _isSpinning;
        private int _currentIdleAnimId;
        private bool _idleActive;

        public Reels() {
            AddStart(StartThis);
        }

        private void StartThis() {
            Initialize();
            AutoBind("OnReelsStart", OnReelsStart);
            AutoBind<uint[]>("OnReelsStop", OnReelsStop);
            AutoBind<int>("OnBetsClear", ClearBets);
            AutoBind<int, EFruitsType, int>("OnBetsChanged", BetsChanged);
            AutoBind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
            AutoBind("StopWinAnim", ResetAllSectors);
            AutoBind("OnFieldIdleActiveChanged", OnFieldIdleActiveChanged);
            AutoBind<int, bool>("OnChangePlayerVisible", OnChangePlayerVisible);
            OnFieldIdleActiveChanged();
        }

        private void Initialize() {
            var types = new[] {
                EFruitsType.Seven, EFruitsType.Bar, EFruitsType.Lemon,
                EFruitsType.Lemon, EFruitsType.Plum, EFruitsType.Plum,
                EFruitsType.Orange, EFruitsType.Pineapple, EFruitsType.Pineapple,
                EFruitsType.Watermelon, EFruitsType.Plum, EFruitsType.Seven,
                EFruitsType.Seven, EFruitsType.Bar, EFruitsType.Cherry,
                EFruitsType.Cherry, EFruitsType.Plum, EFruitsType.Orange,
                EFruitsType.Orange, EFruitsType.Grapes, EFruitsType.Grapes,
                EFruitsType.Double, EFruitsType.Plum, EFruitsType.Bar,
            };
            var pays = new[] {
                0, 0, 50, 0, 0, 3, 0, 0, 3, 0, 0, 3, 0, 0, 3, 0, 0, 3, 0, 3, 0, 0, 0, 3,
            };
            // Sector i gets types[i] and pays[i]; the loop covers all 24 table entries, so
            // _sectors needs at least 24 elements.
            for (var i = 0; i < types.Length; i++) {
                _sectors[i].Initialize(types[i], pays[i]);
            }
        }

        private void OnFieldIdleActiveChanged() {
            var idleActive = Model.GetBool("FieldIdleActive", false);
            // Reacting only to a change keeps a repeated true from starting a second idle
            // coroutine.
            if (idleActive == _idleActive) {
                return;
            }

            _idleActive = idleActive;
            if (idleActive) {
                StartCoroutine(PlayIdleFieldAnimation());
            } else {
                // This ends every coroutine started on this component, spin coroutines included.
                StopAllCoroutines();
            }
        }

        private void ClearBets(int id) {
            foreach (var sector in _sectors) {
                sector.RemovePlayer(id);
            }
        }

        private void BetsChanged(int id, EFruitsType type, int count) {
            _sectors.ForEach(sector => {
                // Only sectors of the changed fruit type are touched: a count of zero or less
                // removes the player's marker, and a positive count adds it.
                if (sector.CurrentType != type) {
                    return;
                }

                if (count <= 0) {
                    sector.RemovePlayer(id);
                    return;
                }

                sector.AddPlayer(id);
            });
        }

        private void OnChangePlayerVisible(int index, bool visible) {
            foreach (var sector in _sectors) {
                sector.ChangePlayerVisible();
            }
        }

        private void Play() {
            // A second start during a spin is ignored; ResetAllSectors and StopAnim clear the
            // flag.
            if (_isSpinning) {
                return;
            }

            // Clearing the old targets makes PlayRoundAnim keep lapping until the new stop
            // arrives.
            _winSectors = null;
            _isSpinning = true;
            Model.EventManager.Invoke("OnSoundManagerLoop", "round_spin");
            foreach (var sector in _sectors) {
                sector.ResetThis();
            }

            StartCoroutine(PlayRoundAnim(0));
        }

        private void OnGameStatusChanged(EFruitGameStatus status) {
            OnFieldIdleActiveChanged();
            // Every status change re-reads the idle flag first; only a change to Bet also resets
            // the sectors, for example when Win returns to Ready.
            if (status != EFruitGameStatus.Bet) {
                return;
            }

            ResetAllSectors();
        }

        private void ResetAllSectors() {
            _isSpinning = false;
            foreach (var sector in _sectors) {
                sector.ResetThis();
            }
        }

        private int TransformToSectorId(int serverSectorId) {
            // Server ids run the opposite way round the ring: with 24 sectors, server 0 is index
            // 23 and server 5 is index 18.
            return _sectors.Length - serverSectorId - 1;
        }

        private void OnReelsStart() {
            // Stops the idle show, and any spin still running, before a new spin starts.
            StopAllCoroutines();
            Play();
        }

        private void OnReelsStop(uint[] targetSectors) {
            // Only stores the targets; the running PlayRoundAnim picks them up when its current
            // lap ends.
            _winSectors = targetSectors;
        }

        private IEnumerator PlayRoundAnim(int startId) {
            // Each sector gets an equal share of one lap: 0.5 s over 24 sectors is about 0.021 s
            // per step.
            var timePerEach = _timeCyclePlay / _sectors.Length;
            // The first call passes 0, which maps to the last index, so it lights only that
            // sector. Each later lap passes the last index, which maps to 0, so it lights the
            // whole ring and ends at the last sector. A stop therefore always begins from index 0.
            for (var i = TransformToSectorId(startId); i < _sectors.Length; i++) {
                _sectors[i].PlayLight();
                yield return new WaitForSeconds(timePerEach);
            }

            StartCoroutine(_winSectors == null ? PlayRoundAnim(_sectors.Length - 1) : StopAnim());
        }

        private IEnumerator StopAnim() {
            _isSpinning = false;
            var timePerEach = _timeCyclePlay / _sectors.Length;
            var sectorToIndex = TransformToSectorId((int) _winSectors[0]);
            var sectorStartIndex = sectorToIndex;
            // The start point is the target minus _stopThreshold, wrapped round the ring: with 24
            // sectors and a threshold of 5, target 3 gives start 22 and target 10 gives start 5.
            if (sectorStartIndex < _stopThreshold) {
                sectorStartIndex = sectorToIndex - _stopThreshold;
                if (sectorStartIndex < 0) {
                    sectorStartIndex = _sectors.Length + sectorStartIndex;
                }
            } else {
                sectorStartIndex -= _stopThreshold;
            }

            // Finishes the lap from 0 up to the start point, for example lighting 0 to 21 for
            // start 22.
            for (var j = 0; j < sectorStartIndex; j++) {
                _sectors[j].PlayLight();
                yield return new WaitForSeconds(timePerEach);
            }

            // Takes exactly _stopThreshold wrapped steps, so the index lands on the target: from
            // 22 it lights 22, 23, 0, 1 and 2 and stops at 3.
            for (var j = 0; j < _stopThreshold; j++) {
                _sectors[sectorStartIndex].PlayLight();
                sectorStartIndex++;
                if (sectorStartIndex > _sectors.Length - 1) {
                    sectorStartIndex = 0;
                }

                yield return new WaitForSeconds(timePerEach);
            }

            _sectors[sectorStartIndex].PlayWinEffect();
            Model.EventManager.Invoke("OnSoundManagerStop", "round_spin");
            // Any extra ids are lucky wins: for each one, a star flies from the first win sector,
            // and the target's win effect plays after the star's animation time.
            if (_winSectors.Length > 1) {
                Model.EventManager.Invoke("OnSoundManagerPlay", "lucky_win");
                var sectorFrom = _sectors[TransformToSectorId((int) _winSectors[0])];
                for (var i = 1; i < _winSectors.Length; i++) {
                    sectorToIndex = TransformToSectorId((int) _winSectors[i]);
                    var star = _stars.GetItem();
                    Model.EventManager.Invoke("OnSoundManagerPlay", "lucky_sparkle");
                    star.Play(sectorFrom.transform.position, _sectors[sectorToIndex].transform.position);
                    yield return new WaitForSeconds(star.TimePlayAnim);
                    _sectors[sectorToIndex].PlayWinEffect();
                }
            }

            // SPlayStopFruit binds this event and moves to Win.
            Settings.Fsm.Invoke("OnFieldAnimationComplete");
        }

        private IEnumerator PlayIdleFieldAnimation() {
            // Range with int arguments excludes the upper bound, so the show starts at pattern 0,
            // 1 or 2 and then cycles through 0, 1 and 2.
            _currentIdleAnimId = UnityEngine.Random.Range(0, 3);
            _idleActive = true;
            var currentStartIndex = 0;
            // Each idle light opens for 40% of the cycle and closes for 60%: a 2.5 s cycle gives
            // 1.0 s and 1.5 s.
            var timeIdleOpen = _idleCycleTime * 0.4f;
            var timeIdleClose = _idleCycleTime * 0.6f;
            while (true) {
                currentStartIndex = 0;
                if (_currentIdleAnimId == 0) {
                    for (var i = 0; i < 24; i++) {
                        for (var j = 0; j < 4; j++) {
                            // Lights four sectors six apart: with 24 sectors, step 0 lights 0, 6,
                            // 12 and 18, and each 0.8 s step shifts them by one.
                            var activeSectorIndex = (currentStartIndex + j * 6) % _sectors.Length;
                            _sectors[activeSectorIndex].PlayIdleLight(timeIdleOpen, timeIdleClose);
                        }

                        yield return new WaitForSeconds(0.8f);
                        currentStartIndex = (currentStartIndex + 1) % _sectors.Length;
                    }

                    _currentIdleAnimId = (_currentIdleAnimId + 1);
                }

                if (_currentIdleAnimId == 1) {
                    for (var i = 0; i < 24; i++) {
                        for (var j = 0; j < 4; j++) {
                            // Lights pairs of neighbours six apart and shifts by two every 1.55 s.
                            // On a 24-sector ring, pattern 0's 24 steps leave the start at 0, so
                            // step 0 lights 0, 1, 6, 7, 12, 13, 18 and 19.
                            var activeSectorIndexFrom = (currentStartIndex + j * 6) % _sectors.Length;
                            var activeSectorIndexTo = (activeSectorIndexFrom + 1) % _sectors.Length;
                            _sectors[activeSectorIndexFrom].PlayIdleLight(timeIdleOpen, timeIdleClose);
                            _sectors[activeSectorIndexTo].PlayIdleLight(timeIdleOpen, timeIdleClose);
                        }

                        yield return new WaitForSeconds(1.55f);
                        currentStartIndex = (currentStartIndex + 2) % _sectors.Length;
                    }

                    _currentIdleAnimId = (_currentIdleAnimId + 1);
                }

                if (_currentIdleAnimId == 2) {
                    var even = true;
                    for (var i = 0; i < 24; i++) {
                        for (var j = 0; j < _sectors.Length; j++) {
                            // Lights all even-index or all odd-index sectors, switching between
                            // them every 2 s for 24 steps.
                            if (even && j % 2 == 0) {
                                _sectors[j].PlayIdleLight(timeIdleOpen, timeIdleClose);
                            }

                            if (!even && j % 2 != 0) {
                                _sectors[j].PlayIdleLight(timeIdleOpen, timeIdleClose);
                            }
                        }

                        yield return new WaitForSeconds(2.0f);
                        even = !even;
                    }

                    // Returns to pattern 0; the loop has no exit, so only StopAllCoroutines ends
                    // the show.
                    _currentIdleAnimId = 0;
                }
            }
        }
    }
}
