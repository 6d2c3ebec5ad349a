using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;

namespace FruitSlots._SRC.Field {
    /// <summary>
    /// The lucky stars that fly from the stop sector to each lucky sector.
    /// </summary>
    public class ReelsLuckyStarPool : MonoBehaviourTool {
        [SerializeField] private List<ReelsLuckyStar> _stars;

        /// <summary>
        /// A star not in flight, or the first one when all are flying.
        /// </summary>
        public ReelsLuckyStar GetItem() {
            return _stars.FirstOrDefault(s => !s.IsPlaying) ?? _stars[0];
        }
    }
}
