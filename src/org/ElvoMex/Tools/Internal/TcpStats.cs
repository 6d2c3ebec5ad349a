/*
 * Keeps two bounded queues, one of outbound sends and one of round-trip times, each capped at
 * maxSamples by dropping its oldest entries and each guarded by a lock on the queue itself.
 * ToString counts only the sends inside the time window but averages every stored round trip,
 * however old.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// The latest outbound messages and round trips, kept up to a count and summed over a window of
    /// seconds.
    /// </summary>
    public class TcpStats
    {
        private readonly int _maxSamples;
        private readonly TimeSpan _window;
        private readonly Queue<(DateTime time, int bytes)> _outbound = new Queue<(DateTime, int)>();
        private readonly Queue<double> _roundTrips = new Queue<double>();

        public TcpStats(int maxSamples, int windowSeconds)
        {
            _maxSamples = maxSamples;
            _window = TimeSpan.FromSeconds(windowSeconds);
        }

        /// <summary>
        /// The name is not stored; only the send time and the byte count are kept.
        /// </summary>
        public void LogOutbound(string name, int bytes)
        {
            lock (_outbound)
            {
                _outbound.Enqueue((DateTime.Now, bytes));
                while (_outbound.Count > _maxSamples) _outbound.Dequeue();
            }
        }

        public void LogRoundTrip(double milliseconds)
        {
            lock (_roundTrips)
            {
                _roundTrips.Enqueue(milliseconds);
                while (_roundTrips.Count > _maxSamples) _roundTrips.Dequeue();
            }
        }

        public override string ToString()
        {
            int count, bytes;
            lock (_outbound)
            {
                // The window is measured back from the moment ToString runs: with a 10 s window
                // and sends 3 s and 12 s ago, only the first is counted.
                var recent = _outbound.Where(o => DateTime.Now - o.time <= _window).ToList();
                count = recent.Count;
                bytes = recent.Sum(o => o.bytes);
            }
            double rtt;
            lock (_roundTrips)
            {
                // With no samples this gives 0 ms, because Average would throw on an empty queue.
                rtt = _roundTrips.Count > 0 ? _roundTrips.Average() : 0;
            }
            return $"{count} sent, {bytes} bytes in {_window.TotalSeconds:0} s; round trip {rtt:0} ms";
        }
    }
}
