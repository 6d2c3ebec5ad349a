using SolreTec.Common.SingleGames;

namespace SolreTec.Common.Models
{
    public static class PlayerFields
    {
        /// <summary>
        /// The seat's model field: "Win" gives "P1Win" for seat 1.
        /// </summary>
        public static string Field(this AStatePlayerBase state, string name)
        {
            return $"P{state.PlayerIndex}{name}";
        }
    }
}
