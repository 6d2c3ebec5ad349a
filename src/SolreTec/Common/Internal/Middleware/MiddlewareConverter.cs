namespace SolreTec.Common.Internal.Middleware
{
    /// <summary>
    /// Converts between the middleware messages and a game's own; the fruit game needs no
    /// conversion of its own.
    /// </summary>
    public class MiddlewareConverter
    {
    }
}
