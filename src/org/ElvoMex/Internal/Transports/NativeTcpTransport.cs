/*
 * Sends and receives length-prefixed binary frames over a TcpClient and keeps the link up with
 * timed reconnects. TryConnect hands the blocking connect to a thread-pool worker. On success that
 * worker starts a background reader thread. The reader buffers bytes in a CircularBuffer, cuts
 * them into whole frames and raises OnReceive on its own thread. The caller must call Update
 * repeatedly: it starts backoff reconnects, reports a reader that has died, and runs a health
 * check every 30 s. _clientLock guards swapping and closing the client and stream, and _sendLock
 * serialises Send. Init must come first, because connecting reads Config.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using org.ElvoMex.Tools.Internal;

namespace org.ElvoMex.Internal.Transports
{
    public class NativeTcpTransport : ATcpTransport
    {
        private TcpClient _client;
        private NetworkStream _stream;
        private Thread _readerThread;
        private CancellationTokenSource _cancellationTokenSource;
        
        private readonly object _clientLock = new object();
        private readonly object _sendLock = new object();
        
        /// <summary>
        /// Connect, Disconnect and Dispose set _userDisconnected and _shouldBeConnected together.
        /// Update, Send, TryConnect and the reader loop all stop while the user has disconnected.
        /// </summary>
        private volatile bool _disposed = false;
        private volatile bool _userDisconnected = false;
        private volatile bool _shouldBeConnected = false;
        
        /// <summary>
        /// Counts failed connect attempts since the last success and selects the backoff delay. A
        /// successful connect or an explicit Connect resets it to 0.
        /// </summary>
        private int _reconnectAttempts = 0;
        /// <summary>
        /// Stays true from TryConnect until ConnectWorker's finally block, so TryConnect queues no
        /// second connect worker while one is running.
        /// </summary>
        private volatile bool _isReconnecting = false;
        private DateTime _lastReconnectAttempt = DateTime.MinValue;
        /// <summary>
        /// Backoff delays in milliseconds, indexed by attempt count. Past the end of the table the
        /// last value, 1000, repeats.
        /// </summary>
        private static readonly int[] RECONNECT_BASE_DELAYS = { 50, 100, 200, 500, 1000 };
        private readonly Random _jitterRandom = new Random();
        
        /// <summary>
        /// Holds received bytes until a whole frame is present. It grows on demand, so a burst
        /// larger than 16 KB is kept rather than overwritten.
        /// </summary>
        private readonly CircularBuffer _messageBuffer = new CircularBuffer(16 * 1024);
        private readonly byte[] _readBuffer = new byte[8 * 1024];
        /// <summary>
        /// Scratch buffer for one outgoing frame: a 4-byte length prefix plus the payload, sized
        /// for the largest payload Send accepts.
        /// </summary>
        private byte[] _sendBuffer = new byte[4 + MAX_MESSAGE_SIZE];
        
        private const int CONNECTION_TIMEOUT_MS = 5000;
        private const int THREAD_JOIN_TIMEOUT_MS = 2000;
        private const int READER_SLEEP_MS = 0;
        private const int KEEPALIVE_INTERVAL_MS = 30000;
        private const int POLL_TIMEOUT_MICROSECONDS = 100;
        /// <summary>
        /// Largest payload in bytes. Send returns without sending anything larger, and
        /// ProcessMessages clears the receive buffer when a prefix announces more than this.
        /// </summary>
        private const int MAX_MESSAGE_SIZE = 8 * 1024;
        private DateTime _lastKeepaliveCheck = DateTime.Now;

        /// <summary>
        /// Init also starts the first connect attempt, so the config's host, port and timeouts must
        /// be filled in before it is called.
        /// </summary>
        public override void Init(TcpConfig config, Action connect, Action disconnect, Action<ArraySegment<byte>> receive)
        {
            base.Init(config, connect, disconnect, receive);

            _cancellationTokenSource = new CancellationTokenSource();
            _userDisconnected = false;
            _shouldBeConnected = true;
            
            TryConnect();
        }

        public override void Connect()
        {
            _userDisconnected = false;
            _shouldBeConnected = true;
            // Resetting the count makes the first retry after an explicit Connect use the shortest
            // delay, 50 ms.
            _reconnectAttempts = 0;
            
            TryConnect();
        }

        /// <summary>
        /// The time argument is not used; the timing comes from DateTime.Now. Update does nothing
        /// after Disconnect or Dispose, so no reconnect happens until Connect is called.
        /// </summary>
        public override void Update(float time)
        {
            if (_disposed || _userDisconnected) return;

            var now = DateTime.Now;
            
            if (_shouldBeConnected && !IsConnected() && !_isReconnecting)
            {
                CheckAndTriggerReconnect();
            }
            
            // HandleConnectionLost calls CloseConnection, which sets _readerThread to null. This
            // branch therefore fires at most once for a given dead reader thread.
            if (_shouldBeConnected && _readerThread != null && !_readerThread.IsAlive && !_isReconnecting)
            {
                HandleConnectionLost();
            }
            
            if (IsConnected())
            {
                // The health check runs at most once every 30 s while connected. ConnectWorker
                // resets the timer on each connect.
                if ((now - _lastKeepaliveCheck).TotalMilliseconds > KEEPALIVE_INTERVAL_MS)
                {
                    _lastKeepaliveCheck = now;
                    if (!IsConnectionHealthy())
                    {
                        HandleConnectionLost();
                    }
                }
            }
        }

        /// <summary>
        /// The disconnect is marked as requested by the user before anything is closed. That makes
        /// the reader's finally block and HandleConnectionLost skip OnDisconnected, so this call
        /// raises no disconnect callback.
        /// </summary>
        public override void Disconnect()
        {
            _userDisconnected = true;
            _shouldBeConnected = false;
            
            _cancellationTokenSource?.Cancel();
            
            CloseConnection();
        }

        /// <summary>
        /// Writes one frame synchronously on the caller's thread: a 4-byte little-endian length,
        /// then the payload. For example, a 300-byte payload goes out as 2C 01 00 00 followed by
        /// the 300 bytes, 304 bytes in all. The method returns without sending for an empty or
        /// oversized payload, when not connected, or when the write throws. The caller gets no
        /// result either way.
        /// </summary>
        public override void Send(ArraySegment<byte> data)
        {
            if (_disposed || _userDisconnected) return;
            if (data.Array == null || data.Count == 0) return;
            if (data.Count > MAX_MESSAGE_SIZE)
            {
                return;
            }

            lock (_sendLock)
            {
                var packageSize = data.Count + 4;
                
                if (_sendBuffer.Length < packageSize)
                {
                    int newSize = System.Math.Max(packageSize, _sendBuffer.Length * 2);
                    _sendBuffer = new byte[newSize];
                }
                
                // This lock is taken inside _sendLock and held for the whole write, so
                // CloseConnection cannot close the stream partway through a frame.
                lock (_clientLock)
                {
                    if (_stream == null || !IsConnected()) return;
                    
                    try
                    {
                        int messageLength = data.Count;

                        _sendBuffer[0] = (byte)(messageLength & 0xFF);
                        _sendBuffer[1] = (byte)((messageLength >> 8) & 0xFF);
                        _sendBuffer[2] = (byte)((messageLength >> 16) & 0xFF);
                        _sendBuffer[3] = (byte)((messageLength >> 24) & 0xFF);
                        
                        Buffer.BlockCopy(data.Array, data.Offset, _sendBuffer, 4, messageLength);
                        
                        _stream.Write(_sendBuffer, 0, 4 + messageLength);
                        _stream.Flush();
                    }
                    catch (Exception err)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reports false after Disconnect or Dispose even if the socket is still open. Otherwise it
        /// needs the client and its socket both to report connected and a stream to exist.
        /// Socket.Connected reflects the last I/O operation, so a peer that has gone away can still
        /// read as connected here until IsConnectionHealthy or a read notices.
        /// </summary>
        public override bool IsConnected()
        {
            if (_disposed || _userDisconnected || _client == null) return false;
            
            try
            {
                return _client.Connected && 
                       _stream != null && 
                       _client.Client != null && 
                       _client.Client.Connected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnect sets _userDisconnected and Connect clears it again. The result is a close
        /// followed by a fresh queued connect attempt, with no disconnect callback raised.
        /// </summary>
        public override void Reconnect()
        {
            Disconnect();
            Connect();
        }
        
        /// <summary>
        /// A socket that polls readable but has zero bytes available is treated as closed by the
        /// peer, because an orderly shutdown shows up as a zero-byte read. An error state reported
        /// by the SelectError poll also counts as unhealthy.
        /// </summary>
        private bool IsConnectionHealthy()
        {
            if (!IsConnected()) return false;
            
            try
            {
                var socket = _client?.Client;
                if (socket == null) return false;
                
                bool readable = socket.Poll(0, SelectMode.SelectRead);
                bool shutdown = socket.Poll(0, SelectMode.SelectError);
                
                return !shutdown && !(readable && socket.Available == 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A retry is due once enough time has passed since the last attempt: the table delay plus
        /// up to ±25% jitter, never below 10 ms. Example: after two failures _reconnectAttempts is
        /// 2, so the base is 200 ms and the jitter is -50 to +50, giving a wait of 150 to 250 ms.
        /// </summary>
        private void CheckAndTriggerReconnect()
        {
            var now = DateTime.Now;
            var delayIndex = Math.Min(_reconnectAttempts, RECONNECT_BASE_DELAYS.Length - 1);
            var baseDelay = RECONNECT_BASE_DELAYS[delayIndex];
            
            var jitter = (int)(baseDelay * 0.25 * (_jitterRandom.NextDouble() * 2 - 1));
            var actualDelay = TimeSpan.FromMilliseconds(Math.Max(baseDelay + jitter, 10));
            
            if (now - _lastReconnectAttempt >= actualDelay)
            {
                TryConnect();
            }
        }

        /// <summary>
        /// Called from Update or from the reader thread's finally block. When called from the
        /// reader thread, the disconnect callback runs on that thread. The next Update sees no
        /// connection and schedules a reconnect.
        /// </summary>
        private void HandleConnectionLost()
        {
            if (_userDisconnected || _disposed) return;
            
            CloseConnection();
            OnDisconnected();
            
        }

        /// <summary>
        /// When already connected this only resets the attempt count. Otherwise it stamps the
        /// attempt time, which CheckAndTriggerReconnect measures the backoff from, and queues the
        /// blocking connect on the thread pool.
        /// </summary>
        private void TryConnect()
        {
            if (_disposed || _userDisconnected || !_shouldBeConnected || _isReconnecting) return;
            if (IsConnected())
            {
                _reconnectAttempts = 0;
                return;
            }
            
            _lastReconnectAttempt = DateTime.Now;
            _isReconnecting = true;
            
            ThreadPool.QueueUserWorkItem(_ => ConnectWorker());
        }

        /// <summary>
        /// Runs on a pool thread. Each failure path increments _reconnectAttempts, which lengthens
        /// the next backoff delay. The finally block clears _isReconnecting so Update can queue
        /// another attempt.
        /// </summary>
        private void ConnectWorker()
        {
            try
            {
                CloseConnection();
                _client = new TcpClient
                {
                    NoDelay = true,
                    SendTimeout = Config.SendTimeoutMs,
                    ReceiveTimeout = Config.ReadTimeoutMs,
                };
                
                // TCP keepalive lets the operating system detect a dead peer during idle periods.
                // NoDelay sends small frames immediately instead of batching them.
                _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
                
                var connectResult = _client.BeginConnect(Config.Host, Config.Port, null, null);
                // BeginConnect with a bounded wait caps the connect at 5 s. On timeout the pending
                // connect is abandoned by closing the client.
                bool connectSuccess = connectResult.AsyncWaitHandle.WaitOne(CONNECTION_TIMEOUT_MS);
                
                if (!connectSuccess)
                {
                    _reconnectAttempts++;
                    CloseConnection();
                    return;
                }
                
                // EndConnect throws if the connect failed, and the catch below counts that as a
                // failed attempt.
                _client.EndConnect(connectResult);
                
                // A Disconnect made while this worker was connecting keeps the link closed.
                if (_userDisconnected)
                {
                    CloseConnection();
                    return;
                }
                
                // The stream is published under _clientLock with its timeouts already set, so Send
                // and the reader never see it half set up.
                lock (_clientLock)
                {
                    _stream = _client.GetStream();
                    _stream.ReadTimeout = Config.ReadTimeoutMs;
                    _stream.WriteTimeout = Config.SendTimeoutMs;
                }
                
                // Bytes left over from an earlier connection are discarded, so the first frame
                // parsed starts at a fresh length prefix.
                _messageBuffer.Clear();
                
                _readerThread = new Thread(ReaderWorker)
                {
                    Name = $"NativeTcp-Reader-{_reconnectAttempts + 1}",
                    IsBackground = true
                };
                _readerThread.Start();
                
                _reconnectAttempts = 0;
                _lastKeepaliveCheck = DateTime.Now;
                
                // The reader has already started at this point, so frames can reach OnReceive on
                // the reader thread before or while the connect callback runs here.
                OnConnected();
                
            }
            catch (Exception err)
            {
                _reconnectAttempts++;
                CloseConnection();
            }
            finally
            {
                _isReconnecting = false;
            }
        }

        /// <summary>
        /// Each pass polls the socket for up to 100 µs. It then reads whatever is available into
        /// the circular buffer and dispatches complete frames, so OnReceive callbacks run on this
        /// thread. Any exception or sign of closure ends the loop.
        /// </summary>
        private void ReaderWorker()
        {
            try
            {
                while (!_disposed && !_userDisconnected && _shouldBeConnected)
                {
                    try
                    {
                        if (!IsConnected())
                        {
                            break;
                        }
                        
                        NetworkStream currentStream;
                        lock (_clientLock)
                        {
                            currentStream = _stream;
                        }
                        
                        if (currentStream == null) break;
                        
                        var socket = _client?.Client;
                        if (socket == null) break;
                        
                        // A readable socket with nothing available, or a read returning 0 bytes,
                        // means the peer has closed the connection.
                        if (socket.Poll(POLL_TIMEOUT_MICROSECONDS, SelectMode.SelectRead))
                        {
                            if (socket.Available > 0)
                            {
                                int bytesRead = currentStream.Read(_readBuffer, 0, _readBuffer.Length);
                                if (bytesRead > 0)
                                {
                                    _messageBuffer.Write(_readBuffer, 0, bytesRead);
                                    ProcessMessages();
                                }
                                else
                                {
                                    break; 
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // On idle polls the health check runs, which ends the loop if the
                            // socket reports an error or closure.
                            if (!IsConnectionHealthy()) break;
                        }
                        
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (IOException)
                    {
                        break;
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    catch (Exception err)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Only an unplanned end reports the loss. After Disconnect or Dispose these flags
                // stop OnDisconnected from firing a second time.
                if (!_disposed && !_userDisconnected && _shouldBeConnected)
                {
                    HandleConnectionLost();
                }
            }
        }

        /// <summary>
        /// Extracts as many whole frames as are buffered. The length prefix is peeked rather than
        /// read, so a partial frame stays in place until more bytes arrive. Example: with 0A 00 00
        /// 00 and 6 payload bytes buffered, 14 bytes are needed but only 10 are present, so it
        /// waits. Once 14 are buffered, it skips the prefix, reads 10 bytes and raises OnReceive.
        /// </summary>
        private void ProcessMessages()
        {
            while (true)
            {
                if (_messageBuffer.AvailableToRead < 4) break;
                
                var lengthBytes = new byte[4];
                _messageBuffer.Peek(lengthBytes, 0, 4);
                
                int packageLength = BitConverter.ToInt32(lengthBytes, 0);
                
                // After an out-of-range length no frame boundary can be trusted, so all buffered
                // bytes are dropped instead of being parsed.
                if (packageLength < 0 || packageLength > MAX_MESSAGE_SIZE)
                {
                    _messageBuffer.Clear();
                    return;
                }
                
                var totalPackageSize = 4 + packageLength;
                
                if (_messageBuffer.AvailableToRead < totalPackageSize) break;
                
                _messageBuffer.Skip(4);

                // Each frame gets its own array, so a receiver may keep the segment after the
                // callback returns.
                var package = new byte[packageLength];
                _messageBuffer.Read(package, 0, packageLength);

                OnReceive(new ArraySegment<byte>(package));
            }
        }

        /// <summary>
        /// Can be called when nothing is open: the null-conditional calls skip objects that are
        /// missing, and exceptions while closing are swallowed.
        /// </summary>
        private void CloseConnection()
        {
            Thread readerThread;
            lock (_clientLock)
            {
                try
                {
                    _stream?.Close();
                    _stream?.Dispose();
                    _stream = null;
                    
                    _client?.Close();
                    _client?.Dispose();
                    _client = null;
                }
                catch (Exception err)
                {
                }
                readerThread = _readerThread;
                _readerThread = null;
            }
            
            // Joined outside _clientLock, which the reader takes, and never by the reader itself.
            // The timeout means a reader blocked in Read cannot hang shutdown for more than 2 s.
            if (readerThread != null && readerThread != Thread.CurrentThread && readerThread.IsAlive)
            {
                readerThread.Join(THREAD_JOIN_TIMEOUT_MS);
            }
        }

        /// <summary>
        /// The _disposed check makes repeated calls do nothing. base.Dispose drops the callbacks
        /// first, then the flags block further connects and keep the reader from reporting a loss.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed) return;
            
            _disposed = true;
            base.Dispose();
            
            _shouldBeConnected = false;
            _userDisconnected = true;
            
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            
            CloseConnection();
        }
    }
    
    
    /// <summary>
    /// Growable byte ring buffer with a single lock. _count tells a full buffer from an empty one
    /// when _readPos equals _writePos.
    /// </summary>
    internal class CircularBuffer
    {
        private byte[] _buffer;
        private int _capacity;
        private int _readPos;
        private int _writePos;
        private int _count;
        private readonly object _lock = new object();

        public CircularBuffer(int initialCapacity)
        {
            _capacity = initialCapacity;
            _buffer = new byte[initialCapacity];
        }

        public int AvailableToRead 
        { 
            get { lock (_lock) return _count; }
        }

        public int AvailableToWrite 
        { 
            get { lock (_lock) return _capacity - _count; }
        }

        public void Write(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0) return;

            lock (_lock)
            {
                // The buffer grows instead of overwriting unread bytes. Example: capacity 16384
                // with 10000 bytes unread and 8192 incoming gives ExpandBuffer(8192), and the new
                // capacity is max(32768, 24576) = 32768.
                if (count > AvailableToWrite)
                {
                    ExpandBuffer(count);
                }

                // Wrap example: with capacity 10, _writePos 8 and 5 bytes to write, 2 bytes go to
                // positions 8 and 9, 3 bytes go to positions 0 to 2, and _writePos becomes 3.
                if (_writePos + count <= _capacity)
                {
                    Buffer.BlockCopy(data, offset, _buffer, _writePos, count);
                    _writePos = (_writePos + count) % _capacity;
                }
                else
                {
                    int firstPart = _capacity - _writePos;
                    Buffer.BlockCopy(data, offset, _buffer, _writePos, firstPart);
                    Buffer.BlockCopy(data, offset + firstPart, _buffer, 0, count - firstPart);
                    _writePos = count - firstPart;
                }

                _count += count;
            }
        }

        public int Read(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0) return 0;

            lock (_lock)
            {
                // Returns fewer bytes than requested when less is buffered, and 0 when the buffer
                // is empty.
                int actualCount = Math.Min(count, _count);
                
                if (_readPos + actualCount <= _capacity)
                {
                    Buffer.BlockCopy(_buffer, _readPos, data, offset, actualCount);
                    _readPos = (_readPos + actualCount) % _capacity;
                }
                else
                {
                    int firstPart = _capacity - _readPos;
                    Buffer.BlockCopy(_buffer, _readPos, data, offset, firstPart);
                    Buffer.BlockCopy(_buffer, 0, data, offset + firstPart, actualCount - firstPart);
                    _readPos = actualCount - firstPart;
                }

                _count -= actualCount;
                return actualCount;
            }
        }

        /// <summary>
        /// Copies up to count bytes without moving _readPos or changing _count. Nothing reports how
        /// many bytes were copied, so callers check AvailableToRead first.
        /// </summary>
        public void Peek(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0) return;

            lock (_lock)
            {
                int actualCount = Math.Min(count, _count);
                int tempReadPos = _readPos;
                
                if (tempReadPos + actualCount <= _capacity)
                {
                    Buffer.BlockCopy(_buffer, tempReadPos, data, offset, actualCount);
                }
                else
                {
                    int firstPart = _capacity - tempReadPos;
                    Buffer.BlockCopy(_buffer, tempReadPos, data, offset, firstPart);
                    Buffer.BlockCopy(_buffer, 0, data, offset + firstPart, actualCount - firstPart);
                }
            }
        }

        /// <summary>
        /// Skipping more than is buffered empties the buffer and does not throw.
        /// </summary>
        public void Skip(int count)
        {
            lock (_lock)
            {
                int actualSkip = Math.Min(count, _count);
                _readPos = (_readPos + actualSkip) % _capacity;
                _count -= actualSkip;
            }
        }

        /// <summary>
        /// Only the positions and count are reset. The old bytes stay in the array but can no
        /// longer be read.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _readPos = 0;
                _writePos = 0;
                _count = 0;
            }
        }

        /// <summary>
        /// Called only from Write, under _lock. The unread bytes are unwrapped to the start of the
        /// new array, which is why _readPos becomes 0 and _writePos becomes _count.
        /// </summary>
        private void ExpandBuffer(int additionalCapacity)
        {
            int newCapacity = Math.Max(_capacity * 2, _capacity + additionalCapacity);
            var newBuffer = new byte[newCapacity];

            if (_count > 0)
            {
                if (_readPos + _count <= _capacity)
                {
                    Buffer.BlockCopy(_buffer, _readPos, newBuffer, 0, _count);
                }
                else
                {
                    int firstPart = _capacity - _readPos;
                    Buffer.BlockCopy(_buffer, _readPos, newBuffer, 0, firstPart);
                    Buffer.BlockCopy(_buffer, 0, newBuffer, firstPart, _count - firstPart);
                }
            }

            _buffer = newBuffer;
            _capacity = newCapacity;
            _readPos = 0;
            _writePos = _count;
        }
    }
}
