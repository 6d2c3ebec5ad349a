using System;
using Google.Protobuf;
using SolreTec.Common.Internal.Middleware;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// The one connection to the game server that every game request goes through.
    /// </summary>
    public interface IGameClientMainRequester
    {
        string Token { get; }
        bool Connected { get; }
        IGameClientHandler ClientHandler { get; set; }
        int GetPlayerCount();
        IObservable<MwResponse> Request(MwRequest request, ByteString trx = null);
    }
}
