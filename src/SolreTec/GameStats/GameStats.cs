namespace SolreTec.GameStats
{
    /// <summary>
    /// A seat's play statistics, kept in the game model across its states.
    /// </summary>
    public class GameStats
    {
    }
}
