using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Windows.ApplicationModel.Background;
using EVREREN.SecurID.Hardware;
using EVREREN.SecurID.Pipes;
using PrivoDor.Logging;
using PrivoDorHelper;

namespace BackgroundTasks
{
    /// <summary>
    /// The work of both background tasks: under the task's deferral, starts PrivoDorHelper.exe in
    /// its background form ("BackgroundTaskHelper", then the handles of the pipe it reads from and
    /// the pipe it writes to), sends it one request and hands its reply on. A failure, e.g. the
    /// helper closing its pipe without an answer, is logged.
    /// </summary>
    internal static class PrivoDorHelperRequest
    {
        private static readonly IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        internal static void Send(IBackgroundTaskInstance taskInstance, string command, byte[] payload, Action<PipeMessage> onReply = null)
        {
            using var ctx = new PrivoDorLogContext(_logger, typeof(PrivoDorHelperRequest));
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            try
            {
                using var toHelper = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
                using var fromHelper = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);

                var startInfo = new ProcessStartInfo(Path.Combine(HardwareService.GetPrivoDorHelperWorkingDirectory(), "PrivoDorHelper.exe"))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                startInfo.ArgumentList.Add("BackgroundTaskHelper");
                startInfo.ArgumentList.Add(toHelper.GetClientHandleAsString());
                startInfo.ArgumentList.Add(fromHelper.GetClientHandleAsString());

                using (Process.Start(startInfo))
                {
                    toHelper.DisposeLocalCopyOfClientHandle();
                    fromHelper.DisposeLocalCopyOfClientHandle();

                    PipeClient.WriteMessage(toHelper, new PipeMessage { Command = command, Payload = payload }.GetSerializedBytes());
                    PipeMessage reply = PipeMessage.Deserialize(PipeClient.ReadMessage(fromHelper));
                    onReply?.Invoke(reply);
                }
            }
            catch (Exception ex)
            {
                ctx.LogError($"{command} failed: {ex}");
            }
            finally
            {
                deferral.Complete();
            }
        }
    }
}
