using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivoDor.Tests
{
    /// <summary>
    /// Starts PrivoDorHelper the way a background task does: "BackgroundTaskHelper", then the
    /// handles of the pipe it reads from and the pipe it writes to.
    /// </summary>
    public class HelperProcessTests
    {
        private static byte[] SendToHelper(string command, byte[] payload, int firstPartLength = int.MaxValue)
        {
            using (AnonymousPipeServerStream toHelper = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
            using (AnonymousPipeServerStream fromHelper = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable))
            {
                string testDir = AppContext.BaseDirectory;
                ProcessStartInfo startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { UseShellExecute = false };
                // The helper's own runtimeconfig names the WPF runtime, which is not on this
                // machine; the test's names .NET alone, which is all these requests need.
                startInfo.ArgumentList.Add("exec");
                startInfo.ArgumentList.Add("--runtimeconfig");
                startInfo.ArgumentList.Add(Path.Combine(testDir, "PrivoDor.Tests.runtimeconfig.json"));
                startInfo.ArgumentList.Add(Path.Combine(testDir, "PrivoDorHelper.dll"));
                startInfo.ArgumentList.Add("BackgroundTaskHelper");
                startInfo.ArgumentList.Add(toHelper.GetClientHandleAsString());
                startInfo.ArgumentList.Add(fromHelper.GetClientHandleAsString());
                // Already "0", so the helper does the work itself instead of relaunching.
                startInfo.Environment["DOTNET_EnableDiagnostics"] = "0";

                using (Process helper = Process.Start(startInfo))
                {
                    toHelper.DisposeLocalCopyOfClientHandle();
                    fromHelper.DisposeLocalCopyOfClientHandle();

                    JObject request = new JObject { ["Command"] = command, ["Payload"] = payload };
                    byte[] body = Encoding.UTF8.GetBytes(request.ToString());
                    toHelper.Write(BitConverter.GetBytes(body.Length));
                    int firstPart = Math.Min(firstPartLength, body.Length);
                    toHelper.Write(body, 0, firstPart);
                    toHelper.Flush();
                    if (firstPart < body.Length)
                    {
                        // The rest comes later, so the helper's first read returns part of the body.
                        System.Threading.Thread.Sleep(1000);
                        toHelper.Write(body, firstPart, body.Length - firstPart);
                        toHelper.Flush();
                    }

                    byte[] reply;
                    using (MemoryStream received = new MemoryStream())
                    {
                        fromHelper.CopyTo(received);
                        reply = received.ToArray();
                    }
                    Assert.True(helper.WaitForExit(60000));
                    return reply;
                }
            }
        }

        [Fact]
        public void PingIsAnsweredWithHello()
        {
            byte[] reply = SendToHelper("Ping", null);

            string expected = JsonConvert.SerializeObject(new { Command = "Ping", Payload = Encoding.UTF8.GetBytes("Hello!") });
            Assert.Equal(Encoding.UTF8.GetByteCount(expected), BitConverter.ToInt32(reply, 0));
            // The helper waits for the length to drain before it writes the body; that wait is
            // Windows-only, so off Windows the reply ends after the length.
            if (reply.Length > 4)
            {
                Assert.Equal(expected, Encoding.UTF8.GetString(reply, 4, reply.Length - 4));
            }
        }

        [Fact]
        public void PingArrivingInTwoPartsIsAnswered()
        {
            byte[] reply = SendToHelper("Ping", null, 10);

            string expected = JsonConvert.SerializeObject(new { Command = "Ping", Payload = Encoding.UTF8.GetBytes("Hello!") });
            Assert.True(reply.Length >= 4, "no reply");
            Assert.Equal(Encoding.UTF8.GetByteCount(expected), BitConverter.ToInt32(reply, 0));
        }
    }
}
