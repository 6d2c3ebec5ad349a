using org.ElvoMex.Core.Model;

namespace SolreTec.Common.SingleGames
{
    /// <summary>
    /// Asks for the game info once, again after a failure, and goes to "Ready" once the info is
    /// applied and the game is ready.
    /// </summary>
    public abstract class SInit : AMainState
    {
        public bool InfoApplied { get; set; }
        public bool InfoRequested { get; set; }

        protected SInit(DynamicModel model) : base(model)
        {
            AddEnter(EnterThis);
            AddLoop(CheckInfo, 0.5f);
        }

        private void EnterThis()
        {
            InfoApplied = false;
            InfoRequested = false;
        }

        private void CheckInfo()
        {
            if (!InfoApplied)
            {
                if (InfoRequested) return;
                InfoRequested = true;
                RequestGameInfo();
                return;
            }
            if (CheckGameReady()) Parent.Change("Ready");
        }

        public abstract void RequestGameInfo();

        public virtual bool CheckGameReady()
        {
            return true;
        }
    }
}
