using System;
using SolreTec.Common.Internal.Middleware;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// The game's side of the main client: server pushes, the request after each connect, and
    /// what the game adds to a logged response.
    /// </summary>
    public interface IGameClientHandler
    {
        void ResponseHandle(MwResponse clientResponse);
        IObservable<MwResponse> RequestReconnect();
        string LogResponse(MwResponse res);
    }
}
