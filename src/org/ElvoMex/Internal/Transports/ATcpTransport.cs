/*
 * Base for TCP transports. Init stores the config and three callbacks. Subclasses call
 * OnConnected, OnReceive and OnDisconnected, which update the public counters and forward to those
 * callbacks. After Dispose the callbacks are null, so events raised later reach no one.
 */
using System;
using org.ElvoMex.Tools.Internal;
using log4net;

namespace org.ElvoMex.Internal.Transports
{
    public abstract class ATcpTransport
    {
        protected readonly ILog Log = LogManager.GetLogger("TRANSPORT");
        /// <summary>
        /// Counts OnConnected calls over the object's life and is never reset, so after three
        /// successful reconnects it reads 4.
        /// </summary>
        public int TransportConnected { get; private set; }
        /// <summary>
        /// Counts OnDisconnected calls and, like TransportConnected, is never reset.
        /// </summary>
        public int TransportDisconnect { get; private set; }
        protected TcpConfig Config { get; private set; }
        
        private Action _onConnect;
        private Action _onDisconnect;
        private Action<ArraySegment<byte>> _onReceive;

        public virtual void Init(TcpConfig config, Action connect, Action disconnect, Action<ArraySegment<byte>> receive)
        {
            Config = config;
            _onConnect = connect;
            _onDisconnect = disconnect;
            _onReceive = receive;
        }
        
        /// <summary>
        /// Null until Init has set Config.
        /// </summary>
        public virtual string Ip => Config?.Host;

        public virtual void Dispose()
        {
            _onConnect = null;
            _onDisconnect = null;
            _onReceive = null;
        }
        
        public abstract void Update(float time);
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void Send(ArraySegment<byte> data);
        public abstract bool IsConnected();
        public abstract void Reconnect();

        protected virtual void OnConnected()
        {
            Log.Error("<color=green>Connected to server</color>");
            TransportConnected++;
            
            _onConnect?.Invoke();
        }

        protected virtual void OnReceive(ArraySegment<byte> data)
        {
            _onReceive?.Invoke(data);
        }
        
        protected virtual void OnDisconnected()
        {
            Log.Error("<color=red>Disconnected from server</color>");
            TransportDisconnect++;
            
            _onDisconnect?.Invoke();
        }
    }
}
