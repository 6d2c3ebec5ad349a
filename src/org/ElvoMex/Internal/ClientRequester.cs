/*
 * Sends protobuf requests over a TCP transport, matches the replies to them, pings when idle and
 * reconnects with growing delays. ObservableSend registers a request with the response processor
 * and queues it on subscription; SyncSend, started by the first DoUpdate, drains the queue, packs
 * each request into a PHTTPPacket and writes it. Incoming data is unpacked into a response: one
 * with a transaction id completes its request through the processor, and one without goes to
 * OnReceive. Init must run before DoUpdate or any send, since it creates the processor and gives
 * the transport its callbacks.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Internal.Transports;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Internal.Proto;
using org.ElvoMex.Tools.Internal.Proto.PHttp;
using Google.Protobuf;
using UniRx;
using System.Threading.Tasks;
using log4net;
using UnityEngine;

namespace org.ElvoMex.Internal
{
    /// <summary>
    /// Pairs a prepared request with the holder that will receive its reply, as kept in the send
    /// queue.
    /// </summary>
    public class SecureOrderSendData<RQ, RS> 
        where RQ : IMessage<RQ>
        where RS : IMessage<RS>, new()
    {
        public RQ Request { get; }
        public ResponseHolder<RS> Holder { get; }

        public SecureOrderSendData(RQ request, ResponseHolder<RS> holder)
        {
            Request = request;
            Holder = holder;
        }
    }
    
    public abstract partial class ClientRequester<RQ, RS> : SimpleBehaviourTool where RQ : IMessage<RQ>
        where RS : IMessage<RS>, new()
    {
        private ClientResponseProcessor<RQ, RS> _responseProcessor;
        private ATcpTransport _transport;
        private TcpConfig _config;
        
        /// <summary>
        /// Filled by ObservableSend on subscription and drained by SyncSend; the Queue itself has
        /// no locking.
        /// </summary>
        private readonly Queue<SecureOrderSendData<RQ, RS>> _requestsQueue = new Queue<SecureOrderSendData<RQ, RS>>();
        private IDisposable _requestsQueueProcessor;
        
        private CompositeDisposable _reconnectDisposables = new CompositeDisposable();
        private long _responseOrderCurrent = 0;
        /// <summary>
        /// Current reconnect delay in milliseconds, doubled after each attempt up to MaxBackoffMs
        /// and reset on connect.
        /// </summary>
        private int _backoffMs = 0;
        /// <summary>
        /// When the next reconnect attempt is due; null means none is scheduled.
        /// </summary>
        private DateTime? _nextReconnectAt;
        /// <summary>
        /// Time of the most recent send of any request; the ping loop sends only after
        /// PingTimeLoopMs of silence.
        /// </summary>
        private DateTime _lastRequestSend;
        
        /// <summary>
        /// Cleared by Dispose so that disconnects stop scheduling reconnects.
        /// </summary>
        private bool _shouldReconnect = true;
        
        protected abstract ByteString GetTrx(RQ request);
        protected abstract ByteString GetTrx(RS response);
        protected abstract void SetExpiredStatus(RS response);
        protected abstract RQ PingRequest { get; }
        
        protected ILog Log { get; private set; }
        public int ClientRequestCollectionPending => _responseProcessor?.PendingCount ?? 0;
        public int RequestsQueueCount => _requestsQueue?.Count ?? 0;
        
        public TcpStats TcpStats { get; }
        /// <summary>
        /// Receives pushes, meaning responses without a transaction id.
        /// </summary>
        public Action<RS> OnReceive { private get; set; }
        public string TcpIp => _transport.Ip;
        
        public bool IsFirstRequestAfterConnect { get; set; }
        
        protected ClientRequester()
        {
            TcpStats = new TcpStats(100, 30);
            // Checks for a ping every 0.3 s; the negative delay makes the first check wait one
            // interval instead of running at once.
            AddLoop(PingSendLoop, 0.3f, -1f, "");
            _transport = new NativeTcpTransport();
        }
        
        public void Init(TcpConfig config, ILog logger)
        {
            _config = config;
            Log = logger;

            // The timeout is passed in seconds, so a SendTimeoutMs of 5000 becomes 5; requests and
            // replies are matched by the id GetTrx reads from each.
            _responseProcessor = new ClientResponseProcessor<RQ, RS>(SetExpiredStatus, _config.SendTimeoutMs / 1000f, TcpStats)
            {
                GetRequestId = GetTrx,
                GetResponseId = GetTrx,
            };
            
            IsFirstRequestAfterConnect = true;
            _shouldReconnect  = true;
            // Kept at least 1 ms so doubling always grows it; with a ReconnectDelayMls of 0 the
            // backoff would otherwise stay at 0.
            _backoffMs        = Mathf.Max(1, _config.ReconnectDelayMls);
            // Schedules the first attempt that ReconnectProcess makes if the transport is still
            // not connected once this delay has passed.
            _nextReconnectAt  = DateTime.Now.AddMilliseconds(_config.ReconnectDelayMls);
            
            _transport.Init(config, OnConnected, OnDisconnected, OnDataReceived);
        }
        public bool IsConnected()
        {
            return _transport.IsConnected();
        }
        
        public void Reconnect()
        {
            _transport.Reconnect();
        }
        
        public void Dispose()
        {
            // Cleared first so the disconnect below schedules no new attempt; the processor's
            // Dispose fails every request still pending.
            _shouldReconnect = false;
            
            _reconnectDisposables.Dispose();
            _responseProcessor.Dispose();
            
            _transport.Disconnect();
            _transport.Dispose();
        }

        #region ReConnect
        
        private void OnConnected()
        {
            IsFirstRequestAfterConnect = true;
            
            // A successful connect resets the backoff and cancels the scheduled attempt, so the
            // next drop starts again from the base delay.
            _reconnectDisposables.Clear();
            _backoffMs = Mathf.Max(1, _config.ReconnectDelayMls);
            _nextReconnectAt = null;
        }
        private void OnDisconnected()
        {
            if (!_shouldReconnect) return;

            // Keeps an already scheduled time, so repeated disconnect callbacks don't push the
            // attempt later.
            if (_nextReconnectAt == null)
                _nextReconnectAt = DateTime.Now.AddMilliseconds(_backoffMs);
        }

        /// <summary>
        /// Called on every DoUpdate: while reconnecting is wanted and the link is down, it connects
        /// once the due time has passed and then always schedules the next try, even if Connect
        /// throws.
        /// </summary>
        private void ReconnectProcess()
        {
            if (_shouldReconnect && !_transport.IsConnected())
            {
                if (_nextReconnectAt != null)
                {
                    var now = DateTime.Now;
                    if (now >= _nextReconnectAt)
                    {
                        try
                        {
                            Log.Warn("FastReconnect...");
                            _transport.Connect();
                        }
                        finally
                        {
                            // Jitter ranges up to a third of the delay before doubling: with a
                            // 1000 ms backoff and a MaxBackoffMs of 30000, the next try comes
                            // after 2000 ms plus 0 to 333 ms.
                            var jitter = UnityEngine.Random.Range(0, (_backoffMs / 3) + 1);
                            _backoffMs = Mathf.Min(_config.MaxBackoffMs, _backoffMs * 2);
                            _nextReconnectAt = DateTime.Now.AddMilliseconds(_backoffMs + jitter);
                        }
                    }
                }
            }
            else
            {
                // Connected or disposed: drop any schedule so that a later disconnect sets a fresh
                // one.
                _nextReconnectAt = null;
            }
        }
        

        #endregion

        #region Client Ping
        
        private void PingSendLoop()
        {
            if (!IsConnected()) return;
            // Skips the ping while other requests keep the link busy; _lastRequestSend starts at
            // DateTime's minimum, so the first check after connecting always pings.
            if (DateTime.Now.Subtract(_lastRequestSend).TotalMilliseconds < _config.PingTimeLoopMs) return;

            // The reply itself is ignored; only errors are logged, on the main thread.
            ObservableSend(PingRequest)
                .ObserveOnMainThread()
                .Subscribe(_ => { },
                    err =>
                    {
                        Log.Warn(err);
                    });
        }

        #endregion
        
        /// <summary>
        /// Prepare and GetTrx run once, at call time, but nothing is registered or queued until
        /// subscription, and each subscription registers and queues the same prepared request
        /// again.
        /// </summary>
        public IObservable<RS> ObservableSend(RQ request)
        {
            var prepared = Prepare(request);
            var trx = GetTrx(prepared);
            
            return Observable.Create<RS>(observer =>
            {
                var holder = _responseProcessor.Register(prepared);
                holder.Observer = observer;
                
                _requestsQueue.Enqueue(new SecureOrderSendData<RQ, RS>(prepared, holder));
                
                // Unsubscribing reports an error for this id; once a reply has completed it, the
                // id is gone and ProcessError does nothing.
                return Disposable.Create(() =>
                {
                    _responseProcessor.ProcessError(trx,
                        new TcpException(ETcpExceptionType.DisposeClient, "Client disposed"));
                });
            });
        }
        
        protected virtual PHTTPPacket CryptoEncode(PHTTPPacket pck) { return pck; }
        
        protected virtual PHTTPPacket CryptoDecode(PHTTPPacket pck) { return pck; }
        
        private ArraySegment<byte> Pack(RQ request)
        {
            var pck = new PHTTPPacket { Payload = request.ToByteString() };
            // Compresses only when compression is enabled and the payload exceeds
            // CompressionFromSize bytes, before CryptoEncode sees the packet.
            if (_config.Compression && pck.Payload.Length > _config.CompressionFromSize)
            {
                pck.Compression = PHTTPCompressionType.Gzip;
                pck.Payload = ByteString.CopyFrom(InternalUtils.Compress(pck.Payload));
            }

            var crypted = CryptoEncode(pck);

            // Serializes into a buffer of exactly the packet's calculated size, so the segment
            // covers the whole array.
            var totalSize = crypted.CalculateSize();
            var bytes = new byte[totalSize];
            
            crypted.WriteTo(bytes);
            return new ArraySegment<byte>(bytes, 0, totalSize);
        }

        /// <summary>
        /// Subclass hooks that alter a request before its id is read and a response after
        /// unpacking; by default they return their input.
        /// </summary>
        protected virtual RQ Prepare(RQ request)
        {
            return request;
        }

        protected virtual RS Prepare(RS response)
        {
            return response;
        }
        
        private void OnDataReceived(ArraySegment<byte> data)
        {
            try
            {
                var response = Prepare(Unpack(data));
                
                var trx = GetTrx(response);
                // A missing or empty transaction id marks a push rather than a reply.
                if (trx == null || trx.Length == 0)
                {
                    LogResponse(response, "#b0b0d9", false);
                    OnReceive?.Invoke(response);
                }
                else
                {
                    LogResponse(response, "white", true);
                    _responseProcessor.ProcessResponse(response);
                }
            }
            catch (Exception err)
            {
                // A message that fails to unpack or handle is logged and dropped; later messages
                // are still processed.
                Log.Warn($"Receive error: {err.Message}\n{err.StackTrace}"); 
            }
        }

        /// <summary>
        /// Runs forever once started: it polls every 100 ms while disconnected, yields while the
        /// queue is empty, and otherwise sends everything queued in one pass. An exception is
        /// logged and the loop continues, but the request already dequeued is not sent again, and
        /// its holder waits until the processor expires it.
        /// </summary>
        private async void SyncSend()
        {
            while (true)
            {
                try
                {
                    if (!_transport.IsConnected())
                    {
                        await Task.Delay(100);
                        continue;
                    }

                    if (_requestsQueue.Count == 0)
                    {
                        await Task.Yield();
                        continue;
                    }

                    while (true)
                    {
                        if (_requestsQueue.Count == 0) break;
                        
                        var sendData = _requestsQueue.Dequeue();
                        var requestData = Pack(sendData.Request);
                        
                        // Feeds the idle check in PingSendLoop.
                        _lastRequestSend = DateTime.Now;
                        
                        _transport.Send(requestData);
                        IsFirstRequestAfterConnect = false;
                        
                        TcpStats.LogOutbound(sendData.Request.GetType().Name, requestData.Count);
                        LogRequest(sendData.Request);
                    }
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }
        
        private RS Unpack(ArraySegment<byte> data)
        {
            // Parses only the segment's own range of the array, then lets CryptoDecode undo any
            // encoding before the payload is read.
            var packet = CryptoDecode(PHTTPPacket.Parser.ParseFrom(data.Array, data.Offset, data.Count));

            var response = new RS();
            // Decompresses first when the packet is marked Gzip, then merges the payload into a
            // new RS.
            if (packet.Compression == PHTTPCompressionType.Gzip)
                response.MergeFrom(InternalUtils.Decompress(packet.Payload));
            else
                response.MergeFrom(packet.Payload);
            return response;
        }
    }
}
