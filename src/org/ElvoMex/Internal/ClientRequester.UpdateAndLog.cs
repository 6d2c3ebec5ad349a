namespace org.ElvoMex.Internal
{
    public abstract partial class ClientRequester<RQ, RS>
    {
        private bool _sendStarted;

        /// <summary>
        /// Ticked by the owner every frame on the main thread: the first tick starts the send
        /// queue there; each tick runs the ping loop, the reconnect schedule and the transport.
        /// </summary>
        public override void DoUpdate(float time)
        {
            if (!_sendStarted)
            {
                _sendStarted = true;
                SyncSend();
            }
            base.DoUpdate(time);
            ReconnectProcess();
            _transport.Update(time);
        }

        protected virtual void LogRequest(RQ request)
        {
            if (Log.IsDebugEnabled) Log.Debug($"RQ {request.GetType().Name}: {request}");
        }

        protected virtual void LogResponse(RS response, string color, bool isReply)
        {
            if (Log.IsDebugEnabled) Log.Debug($"<color={color}>RS {(isReply ? "reply" : "push")}: {Describe(response)}</color> [{TcpStats}]");
        }

        protected virtual string Describe(RS response)
        {
            return response.ToString();
        }
    }
}
