/*
 * Shows one symbol's win amount on the win screen by playing a scale and a move animation
 * together. Play resets their speed to 1 and schedules the scale to stop before the move ends.
 * FruitPlayerWin picks the instance by Symbol and changes the speed of both animations through
 * UpdateSpeed.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using org.ElvoMex.Tools;
using SolreTec;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Player
{
    public class FruitWinSectorSum : MonoBehaviourTool
    {
        [SerializeField] private AxAnim _scale;
        [SerializeField] private AxAnimBlend _move;
        [SerializeField] private TMP_Text _text;
        /// <summary>
        /// Matched against the Symbol of a bet place, and used as the key in FruitPlayerWin's
        /// lookup.
        /// </summary>
        [SerializeField] private int _symbol;

        public int Symbol => _symbol;

        public void Play(long sum)
        {
            UpdateSpeed(1f);
            _text.text = sum.FormatValue();
            _scale.Play();
            _move.Play();
            // The scale stops at 90% of the move's time plus delay. Example: time 1 and delay 0.2
            // give a stop at 1.08.
            Path = CPath.Create().Wait((_move.Time + _move.Delay) * 0.9f).
                Action(() =>
                    {
                        _scale.Stop();
                    }
                );
        }
        
        /// <summary>
        /// Changes only the animation speed rates, not the Path wait set up by Play.
        /// </summary>
        public void UpdateSpeed(float speed)
        {
            _scale.SpeedRate = speed;
            _move.SpeedRate = speed;
        }
    }
}
