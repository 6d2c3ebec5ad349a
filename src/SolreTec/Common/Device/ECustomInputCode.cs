namespace SolreTec.Common.Device
{
    /// <summary>
    /// The cabinet buttons a seat has.
    /// </summary>
    public enum ECustomInputCode
    {
        ScrollMoveUp,
        ScrollMoveDown,
        Select,
        ESC,
    }
}
