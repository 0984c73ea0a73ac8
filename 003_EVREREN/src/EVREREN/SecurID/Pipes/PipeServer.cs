using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID.Pipes
{
    /// <summary>
    /// Server side of a named pipe, run by the elevated helper: answers one request per
    /// connection, one connection at a time, until disposed. Each request is handed to the
    /// dispatcher, whose answer is written back.
    /// </summary>
    internal class PipeServer : LoggableObject, IDisposable
    {
        private readonly string _pipeName;
        private readonly Func<ILoggerFactory, string, string> _dispatcher;
        private readonly PipeSecurity _pipeSecurity;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly Task _serverTask;

        /// <summary>
        /// Creates the pipe before returning, so a client told that the server is up finds it.
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pipeName">name of the pipe to serve</param>
        /// <param name="dispatcher">turns a serialized request into a serialized response</param>
        internal PipeServer(ILoggerFactory loggerFactory, string pipeName, Func<ILoggerFactory, string, string> dispatcher) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, typeof(PipeServer));

            _pipeName = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _pipeSecurity = CreatePipeSecurity();

            var serverStream = CreateServerStream();
            _serverTask = Task.Run(() => ServeAsync(serverStream, _cancellationTokenSource.Token));
        }

        /// <summary>
        /// Stops serving and closes the pipe.
        /// </summary>
        public void Dispose()
        {
            using var logContext = new LogContext(Logger, typeof(PipeServer));

            _cancellationTokenSource.Cancel();
            _serverTask.Wait();
            _cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Reads one request from the connected stream, dispatches it and writes the response.
        /// </summary>
        internal static void ProcessConnection(ILoggerFactory loggerFactory, Stream stream, Func<ILoggerFactory, string, string> dispatcher)
        {
            string request = Encoding.UTF8.GetString(PipeClient.ReadMessage(stream));

            string response = dispatcher(loggerFactory, request);

            PipeClient.WriteMessage(stream, Encoding.UTF8.GetBytes(response));
        }

        private async Task ServeAsync(NamedPipeServerStream serverStream, CancellationToken cancellationToken)
        {
            using var logContext = new LogContext(Logger, typeof(PipeServer));

            while (true)
            {
                try
                {
                    await serverStream.WaitForConnectionAsync(cancellationToken);
                    ProcessConnection(LoggerFactory, serverStream, _dispatcher);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // A failed connection does not stop the server; the client sees the pipe
                    // close without an answer.
                    logContext.LogError($"Exception caught: {ex}");
                }
                finally
                {
                    serverStream.Dispose();
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                serverStream = CreateServerStream();
            }
        }

        private NamedPipeServerStream CreateServerStream()
        {
            return NamedPipeServerStreamAcl.Create(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _pipeSecurity);
        }

        /// <summary>
        /// The helper runs elevated while its parent does not, so by default the parent could
        /// only read the pipe. Authenticated users may read and write it; the helper's own account
        /// keeps full control, which it needs to create the next instance.
        /// </summary>
        private static PipeSecurity CreatePipeSecurity()
        {
            var pipeSecurity = new PipeSecurity();

            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));

            return pipeSecurity;
        }
    }
}
