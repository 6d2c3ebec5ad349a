/*
 * Keeps each sent request's ResponseHolder under its id until a reply, an error, expiry or
 * disposal removes it, then completes that holder's observer. Removal happens under the lock and
 * observers are called after it is released, so each holder is completed at most once. A timer
 * checks every 100 ms for holders older than the timeout and answers them with a new RS that the
 * setExpired callback marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// Matches replies to pending requests by id. A request left unanswered past the timeout gets a
    /// reply marked expired. Replies arrive on the reader thread, so every call takes the lock.
    /// </summary>
    public class ClientResponseProcessor<RQ, RS> : IDisposable where RS : new()
    {
        private const int ExpiryCheckMs = 100;

        private readonly Dictionary<ByteString, ResponseHolder<RS>> _pending = new Dictionary<ByteString, ResponseHolder<RS>>();
        private readonly Action<RS> _setExpired;
        private readonly TimeSpan _timeout;
        private readonly TcpStats _stats;
        private readonly Timer _expiryTimer;

        public Func<RQ, ByteString> GetRequestId { get; set; }
        public Func<RS, ByteString> GetResponseId { get; set; }

        public int PendingCount
        {
            get
            {
                lock (_pending) return _pending.Count;
            }
        }

        public ClientResponseProcessor(Action<RS> setExpired, float timeoutSeconds, TcpStats stats)
        {
            _setExpired = setExpired;
            _timeout = TimeSpan.FromSeconds(timeoutSeconds);
            _stats = stats;
            // The timer starts at construction, so expiry checks run on thread-pool threads from
            // then until Dispose.
            _expiryTimer = new Timer(_ => ExpireOld(), null, ExpiryCheckMs, ExpiryCheckMs);
        }

        public ResponseHolder<RS> Register(RQ request)
        {
            // Registering an id that is already pending replaces the earlier holder, which then
            // never completes.
            var holder = new ResponseHolder<RS>(GetRequestId(request));
            lock (_pending) _pending[holder.Id] = holder;
            return holder;
        }

        public void ProcessResponse(RS response)
        {
            // A reply with an unknown or already handled id is dropped.
            var holder = Take(GetResponseId(response));
            if (holder == null) return;
            _stats?.LogRoundTrip((DateTime.Now - holder.Registered).TotalMilliseconds);
            holder.Observer?.OnNext(response);
            holder.Observer?.OnCompleted();
        }

        /// <summary>
        /// An id already answered, expired or failed is passed over.
        /// </summary>
        public void ProcessError(ByteString id, Exception error)
        {
            Take(id)?.Observer?.OnError(error);
        }

        public void Dispose()
        {
            _expiryTimer.Dispose();
            List<ResponseHolder<RS>> left;
            lock (_pending)
            {
                left = _pending.Values.ToList();
                _pending.Clear();
            }
            left.ForEach(h => h.Observer?.OnError(new TcpException(ETcpExceptionType.DisposeClient, "Client disposed")));
        }

        private ResponseHolder<RS> Take(ByteString id)
        {
            if (id == null) return null;
            lock (_pending)
            {
                if (!_pending.Remove(id, out var holder)) return null;
                return holder;
            }
        }

        private void ExpireOld()
        {
            List<ResponseHolder<RS>> expired;
            lock (_pending)
            {
                // With a 5 s timeout, a holder registered 5 s ago is caught by the next 100 ms
                // check, so it expires up to 100 ms late.
                expired = _pending.Values.Where(h => DateTime.Now - h.Registered > _timeout).ToList();
                expired.ForEach(h => _pending.Remove(h.Id));
            }
            foreach (var holder in expired)
            {
                // Expiry is reported as a normal reply rather than an error, so subscribers see
                // only what setExpired marks on the response.
                var response = new RS();
                _setExpired(response);
                holder.Observer?.OnNext(response);
                holder.Observer?.OnCompleted();
            }
        }
    }
}
