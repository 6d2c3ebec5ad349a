using System.Collections.Generic;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Field {
    /// <summary>
    /// One sector of the ring: its fruit and pay, a light, a win effect and a mark per seat that
    /// bets on its fruit, each a child object switched on and off.
    /// </summary>
    public class ReelSector : MonoBehaviourTool {
        private const float LightTime = 0.1f;

        [SerializeField] private GameObject _light;
        [SerializeField] private GameObject _winEffect;
        [SerializeField] private GameObject[] _playerMarks;
        [SerializeField] private TMP_Text _payText;

        private readonly HashSet<int> _players = new HashSet<int>();

        public EFruitsType CurrentType { get; private set; }

        public void Initialize(EFruitsType type, int pay) {
            CurrentType = type;
            if (_payText != null) _payText.text = pay > 0 ? "x" + pay : "";
        }

        public void AddPlayer(int id) {
            _players.Add(id);
            ChangePlayerVisible();
        }

        public void RemovePlayer(int id) {
            _players.Remove(id);
            ChangePlayerVisible();
        }

        /// <summary>
        /// Shows the mark of each seat (1 to 5) that bets here.
        /// </summary>
        public void ChangePlayerVisible() {
            for (var i = 0; i < _playerMarks.Length; i++) {
                _playerMarks[i].SetActive(_players.Contains(i + 1));
            }
        }

        public void ResetThis() {
            Path = null;
            _light.SetActive(false);
            _winEffect.SetActive(false);
        }

        public void PlayLight() {
            Flash(LightTime);
        }

        /// <summary>
        /// The light comes up over the open time and goes down over the close time.
        /// </summary>
        public void PlayIdleLight(float open, float close) {
            Flash(open + close);
        }

        public void PlayWinEffect() {
            Path = null;
            _light.SetActive(true);
            _winEffect.SetActive(true);
        }

        private void Flash(float time) {
            _light.SetActive(true);
            Path = CPath.Create().Wait(time).Action(() => _light.SetActive(false));
        }
    }
}
