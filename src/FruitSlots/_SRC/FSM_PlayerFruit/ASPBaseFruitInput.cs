/*
 * Moves a player's selection through an ordered list of selectable sectors for the fruit-game
 * input states. SelectableSectors holds the order, CurrentSelectIndex points into it, and
 * CurrentSector is the sector at that index. Select is the single place where index, sector and
 * the shared SelectSector model value are updated together. MoveScroll turns scroll key releases
 * into Select calls, at most one every 200 ms. SetNewSelectableArray swaps the list while keeping
 * the same sector under the cursor when it can.
 */
using System;
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.Device;
using SolreTec.Common.Utils;
using UnityEngine;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public abstract class ASPBaseFruitInput : AStatePlayerBaseFruit
    {
        /// <summary>
        /// Sector number at CurrentSelectIndex, or -1 when the list is empty.
        /// </summary>
        protected int CurrentSector;
        protected int CurrentSelectIndex;
        protected int[] SelectableSectors = Array.Empty<int>();

        /// <summary>
        /// Time of the last accepted scroll step, read by CheckAvailableInput.
        /// </summary>
        private DateTime _lastInput = DateTime.Now;

        public ASPBaseFruitInput(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
        }

        /// <summary>
        /// With hard set, Select recomputes and republishes even when the index is unchanged.
        /// Example with SelectableSectors {1,2,3}: index 3 becomes 0 (sector 1), and index -1
        /// becomes 2 (sector 3).
        /// </summary>
        protected virtual void Select(int index, bool hard = false)
        {
            if (index == CurrentSelectIndex && !hard) return;

            // Wraps around: past the end goes to 0, below 0 goes to the last index, or to 0 when
            // there is none.
            CurrentSelectIndex = index >= SelectableSectors.Length
                ? 0
                : index < 0
                    ? Math.Max(SelectableSectors.Length - 1, 0)
                    : index;
            // An empty list leaves the index at 0, which is not below the length 0, so the sector
            // becomes -1.
            CurrentSector = CurrentSelectIndex >= SelectableSectors.Length
                ? -1
                : SelectableSectors[CurrentSelectIndex];

            SelectSector = CurrentSector;
        }

        protected void SelectBySector(int sector, int def = 0, bool hard = false)
        {
            Select(GetIndexBySector(sector, def), hard);
        }

        protected void SetActiveToSelected(int selected)
        {
            // Only positive sectors that are selectable and not yet active are switched on.
            if (selected > 0 && !ActiveSectors.Contains(selected) && SelectableSectors.Contains(selected))
            {
                ChangeSectorActive(selected, true);
            }
        }

        protected int GetIndexBySector(int sector, int def = 0)
        {
            // A sector missing from the list yields def instead of an index.
            if (!SelectableSectors.Contains(sector)) return def;

            return SelectableSectors.IndexOf(sector);
        }

        protected bool CheckAvailableInput(float mls)
        {
            return DateTime.Now.Subtract(_lastInput).TotalMilliseconds >= mls;
        }

        protected void SetInputTime()
        {
            _lastInput = DateTime.Now;
        }

        protected bool MoveScroll(ECustomInputCode key, bool value)
        {
            // Only key releases (value false) are handled, and only after 200 ms since the last
            // step. A true result means the key was used for scrolling.
            if (value || !CheckAvailableInput(200)) return false;

            if (key == ECustomInputCode.ScrollMoveDown)
            {
                _lastInput = DateTime.Now;
                // NewSelectIndexHandle may adjust the raw next index before Select wraps it.
                Select(NewSelectIndexHandle(CurrentSelectIndex + 1));
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                return true;
            }
            else if (key == ECustomInputCode.ScrollMoveUp)
            {
                _lastInput = DateTime.Now;
                Select(NewSelectIndexHandle(CurrentSelectIndex - 1));
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                return true;
            }

            return false;
        }

        protected void SetNewSelectableArray(int[] array)
        {
            // If the current sector is in both lists, the index moves to its position in the new
            // one. Example: {1,2,3} at sector 3 (index 2) becomes index 0 in {3,5}. Otherwise the
            // index is kept unchanged, and CurrentSector and SelectSector are not recomputed until
            // the next Select.
            if (SelectableSectors.Contains(CurrentSector) && array.Contains(CurrentSector))
                CurrentSelectIndex = array.IndexOf(CurrentSector);

            SelectableSectors = array;
        }

        /// <summary>
        /// Override hook for skipping or clamping indices. The base returns next unchanged, and
        /// Select then wraps it.
        /// </summary>
        protected virtual int NewSelectIndexHandle(int next)
        {
            return next;
        }
    }
}
