using System;
using SolreTec.Common.Internal.Middleware;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// Sends one kind of game request through the main client, wrapped in an MwRequest.
    /// </summary>
    public interface IGameClientRequester<in T>
    {
        IObservable<MwResponse> Request(T request, MwRequest mwRequest = null, bool addConnection = false, int place = 0, bool forceSubscribe = false);
    }
}
