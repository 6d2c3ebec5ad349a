/*
 * Errors a client raises: TcpException carries an ETcpExceptionType beside its message, and
 * GameTcpException carries a server status of any type, placed before the description, so status S
 * with description D reads "S: D".
 */
using System;

namespace org.ElvoMex.Tools.Internal
{
    public enum ETcpExceptionType
    {
        DisposeClient,
        RequestIsNull,
        ResponseIsNull,
    }

    public class TcpException : Exception
    {
        public ETcpExceptionType Type { get; }

        public TcpException(ETcpExceptionType type, string message) : base(message)
        {
            Type = type;
        }
    }

    /// <summary>
    /// The server answered with a status other than OK.
    /// </summary>
    public class GameTcpException<T> : Exception
    {
        public T Status { get; }

        public GameTcpException(T status, string description) : base($"{status}: {description}")
        {
            Status = status;
        }
    }
}
