using System;
using System.Linq;
using Google.Protobuf;
using org.ElvoMex.Internal;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Middleware;
using UniRx;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// The connection to the game server: every request gets a trx to match its reply, pushes
    /// without one go to the handler on the main thread, and after each connect the handler's
    /// reconnect request runs once.
    /// </summary>
    public class MainGameClient : ClientRequester<MwRequest, MwResponse>, IGameClientMainRequester
    {
        private bool _wasConnected;

        public string Token { get; }
        public bool Connected => IsConnected();
        public IGameClientHandler ClientHandler { get; set; }

        public MainGameClient(string token)
        {
            Token = token;
            OnReceive = res => Observable.Return(res).ObserveOnMainThread().Subscribe(push => ClientHandler?.ResponseHandle(push));
        }

        protected override ByteString GetTrx(MwRequest request) => request.Trx;
        protected override ByteString GetTrx(MwResponse response) => response.Trx;
        protected override void SetExpiredStatus(MwResponse response) => response.IsExpired = true;
        protected override MwRequest PingRequest => new MwRequest();

        protected override MwRequest Prepare(MwRequest request)
        {
            request.Trx = InternalUtils.CheckAndGetTrx(request.Trx);
            return request;
        }

        public IObservable<MwResponse> Request(MwRequest request, ByteString trx = null)
        {
            if (trx != null) request.Trx = trx;
            return ObservableSend(request);
        }

        /// <summary>
        /// The seats of the current game that are in play.
        /// </summary>
        public int GetPlayerCount()
        {
            var model = org.ElvoMex.Core.Settings.Model.Instance;
            if (model == null) return 0;
            return Enumerable.Range(1, model.GetInt("MaxPlayerCount")).Count(i => model.GetBool($"P{i}PlayerActiveStatus"));
        }

        public override void DoUpdate(float time)
        {
            base.DoUpdate(time);
            var connected = IsConnected();
            if (connected && !_wasConnected && ClientHandler != null)
            {
                ClientHandler.RequestReconnect().Subscribe(_ => { }, err => Log.Warn($"Reconnect request failed: {err.Message}"));
            }
            _wasConnected = connected && ClientHandler != null;
        }

        protected override string Describe(MwResponse response)
        {
            return $"{response} {ClientHandler?.LogResponse(response)}";
        }
    }
}
