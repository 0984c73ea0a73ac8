using System;
using System.IO;
using System.IO.Pipes;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID.Pipes
{
    /// <summary>
    /// Client side of a named pipe: connects, sends one request and reads its response. Each
    /// message on the pipe is a 4-byte little-endian length followed by that many bytes.
    /// </summary>
    internal class PipeClient : LoggableObject
    {
        /// <summary>
        /// How long to wait for the server to accept the connection.
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 10000;

        private readonly string _pipeName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeName">name of the server's pipe</param>
        internal PipeClient(ILoggerFactory loggerFactory, string pipeName) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, typeof(PipeClient));

            _pipeName = pipeName;
        }

        /// <summary>
        /// Sends the request and returns the response bytes.
        /// </summary>
        public byte[] SendRequest(byte[] request)
        {
            using var logContext = new LogContext(Logger, typeof(PipeClient));

            using var pipeClientStream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut);
            pipeClientStream.Connect(ConnectTimeoutMilliseconds);

            WriteMessage(pipeClientStream, request);

            return ReadMessage(pipeClientStream);
        }

        /// <summary>
        /// Writes one length-prefixed message.
        /// </summary>
        internal static void WriteMessage(Stream stream, byte[] message)
        {
            stream.Write(BitConverter.GetBytes(message.Length));
            stream.Write(message);
            stream.Flush();
        }

        /// <summary>
        /// Reads one length-prefixed message; throws EndOfStreamException if the other side
        /// closes first.
        /// </summary>
        internal static byte[] ReadMessage(Stream stream)
        {
            var lengthBytes = new byte[sizeof(int)];
            stream.ReadExactly(lengthBytes);

            var message = new byte[BitConverter.ToInt32(lengthBytes)];
            stream.ReadExactly(message);

            return message;
        }
    }
}
