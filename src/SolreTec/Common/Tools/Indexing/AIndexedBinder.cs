using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Common.Tools.Indexing
{
    /// <summary>
    /// A component of one seat, named by its index: it binds the seat's events at start and
    /// unbinds them when destroyed.
    /// </summary>
    public abstract class AIndexedBinder : Binder
    {
        [SerializeField] private int _index;

        public int Index => _index;

        protected AIndexedBinder()
        {
            AddStart(Bind);
            AddDestroy(Unbind);
        }

        /// <summary>
        /// This seat's event: "WinShow" gives "OnP1WinShow" for seat 1.
        /// </summary>
        protected string Event(string name)
        {
            return $"OnP{_index}{name}";
        }

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
        }
    }
}
