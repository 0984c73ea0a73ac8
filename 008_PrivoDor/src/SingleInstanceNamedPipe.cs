using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PrivoDor.Logging;

namespace PrivoDor
{
    /// <summary>
    /// Hands values from a second instance of the app to the running one. The running instance
    /// listens on a named pipe of the current user (Start); a second instance sends each value over
    /// one connection (Send), and the listener raises OnRequest with it on its background thread.
    /// </summary>
    /// <typeparam name="T">Type of the value sent; it travels as JSON.</typeparam>
    public class SingleInstanceNamedPipe<T>
    {
        #region Private Variables
        /// <summary>
        /// How long Send waits for the running instance to accept the connection.
        /// </summary>
        private const int ConnectTimeoutInMilliseconds = 3000;
        private readonly IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        private readonly string _pipeName;
        private Thread _listenerThread;
        #endregion

        #region Public Properties
        /// <summary>
        /// The channels; each gets its own pipe.
        /// </summary>
        public enum NameTypes
        {
            PipeType1
        }

        /// <summary>
        /// Raised on the listener thread for every value received.
        /// </summary>
        public event Action<T> OnRequest;
        #endregion

        #region Constructor
        public SingleInstanceNamedPipe(NameTypes nameType)
        {
            _pipeName = GetPipeName(nameType);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts listening on a background thread; a second call does nothing.
        /// </summary>
        public void Start()
        {
            if (_listenerThread != null)
                return;

            _listenerThread = new Thread(Listen)
            {
                IsBackground = true,
                Name = nameof(SingleInstanceNamedPipe<T>)
            };
            _listenerThread.Start();
        }

        /// <summary>
        /// Sends one value to the running instance. Throws (TimeoutException, IOException) when no
        /// instance listens or the connection fails.
        /// </summary>
        public static void Send(NameTypes nameType, T value)
        {
            using (var client = new NamedPipeClientStream(".", GetPipeName(nameType), PipeDirection.Out))
            {
                client.Connect(ConnectTimeoutInMilliseconds);
                byte[] message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
                client.Write(message, 0, message.Length);
                client.Flush();
                client.WaitForPipeDrain();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The name carries the user's SID, so instances of other users on the same machine are
        /// neither reached nor disturbed.
        /// </summary>
        private static string GetPipeName(NameTypes nameType)
        {
            string userSid;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                userSid = identity.User?.Value ?? Environment.UserName;
            }
            return $"PrivoDor_{nameType}_{userSid}";
        }

        /// <summary>
        /// Accepts one connection at a time; each carries one value, read to its end. A failed
        /// connection is logged and the next one is awaited. The loop ends when the pipe cannot be
        /// created, for example because another instance already owns it.
        /// </summary>
        private void Listen()
        {
            while (true)
            {
                NamedPipeServerStream server;
                try
                {
                    server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte);
                }
                catch (Exception ex)
                {
                    using (var ctx = new PrivoDorLogContext(_logger, GetType()))
                    {
                        ctx.LogError("Single instance pipe could not be created: " + ex.Message);
                    }
                    return;
                }

                using (server)
                {
                    try
                    {
                        server.WaitForConnection();
                        string message;
                        using (var reader = new StreamReader(server, Encoding.UTF8))
                        {
                            message = reader.ReadToEnd();
                        }
                        if (!string.IsNullOrEmpty(message))
                        {
                            OnRequest?.Invoke(JsonConvert.DeserializeObject<T>(message));
                        }
                    }
                    catch (Exception ex)
                    {
                        using (var ctx = new PrivoDorLogContext(_logger, GetType()))
                        {
                            ctx.LogError("Single instance pipe request failed: " + ex.Message);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
