using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID;
using EVREREN.SecurID.Hardware;
using EVREREN.SecurID.Hardware.DS100;
using EVREREN.SecurID.Hardware.DS100.Bootloader;
using EVREREN.SecurID.FidoUtils;
using EVREREN.SecurID.Pipes;
using Xunit;

namespace PrivoDor.Tests
{
    public class HardwareTests
    {
        private static readonly ILoggerFactory Loggers = new LoggerFactory(() => new EmptyLogger());
        private static readonly byte[] Cid = { 0x11, 0x22, 0x33, 0x44 };

        // PipeServer's own stream needs a Windows pipe ACL (PipeSecurity throws on Linux), so the
        // helper's side is a plain named pipe here, served by PipeServer's connection handler.
        private static Task ServeOneRequest(string pipeName)
        {
            var serverStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return Task.Run(async () =>
            {
                using (serverStream)
                {
                    await serverStream.WaitForConnectionAsync();
                    PipeServer.ProcessConnection(Loggers, serverStream, PipeMessageDispatcher.DispatchMessage);
                }
            });
        }

        [Fact]
        public void ProxyRequestCrossesThePipeToTheDispatcherAndBack()
        {
            string pipeName = "privodor-" + Guid.NewGuid().ToString("N");
            var deviceInfo = new AuthDeviceInfo { DevicePath = "ds100-path", DeviceType = AuthDeviceType.DS100AuthDevice };

            Task served = ServeOneRequest(pipeName);
            DS100FirmwareUpdateStatus status = new DS100AuthDeviceProxy(Loggers, deviceInfo, pipeName).GetFirmwareUpdateStatus();
            served.Wait();

            Assert.Equal(DS100FirmwareUpdateState.Inactive, status.State);
        }

        [Fact]
        public void UnknownRequestTypeComesBackAsAnError()
        {
            string pipeName = "privodor-" + Guid.NewGuid().ToString("N");

            Task served = ServeOneRequest(pipeName);
            var ex = Assert.Throws<AuthDeviceException>(() => new FakeAuthDeviceCollectionProxy(Loggers, pipeName).GetAuthDevicesInfo());
            served.Wait();

            Assert.Equal(-999, ex.ErrorCode);
        }

        [Fact]
        public void LongTokenMessageIsSplitIntoPacketsAndJoinedBack()
        {
            byte[] seed = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
            TokenMessage request = TokenMessage.CreateSetSeedMessage(seed);

            var message = new CtapHidMessage(Cid, (byte)CtapHidCommand.CTAPHID_MSG, request.GetBytes());
            Assert.Equal(4, message.Packets.Length); // 212 bytes = 57 + 59 + 59 + 37

            var reports = new Queue<byte[]>(message.Packets.Select(p => p.GetBytes()));
            TokenMessage joined = CtapHidMessage.ReadCtapHidMessage(reports.Dequeue).GetTokenMessage();

            Assert.Equal(FunctionId.SetSeed, joined.FunctionId);
            Assert.Equal(Operation.Set, joined.Op);
            Assert.Equal(seed, joined.Value);
        }

        private static Func<byte[]> DeviceReply(Status status, byte[] value)
        {
            var reply = new TokenMessage(Target.Token, Modifier.Response, Operation.Get, FunctionId.GetOtp, status, value);
            var reports = new Queue<byte[]>(new CtapHidMessage(Cid, (byte)CtapHidCommand.CTAPHID_MSG, reply.GetBytes()).Packets.Select(p => p.GetBytes()));
            return reports.Dequeue;
        }

        [Fact]
        public void OtpReplyIsParsedAndErrorStatusBecomesStatusException()
        {
            TokenMessage reply = DS100AuthDeviceImpl.ReadTokenMessage(DeviceReply(Status.Ok, BitConverter.GetBytes(42u)));
            Assert.Equal("000042", new GetOtpResponse(reply).Otp);

            var ex = Assert.Throws<StatusException>(() => DS100AuthDeviceImpl.ReadTokenMessage(DeviceReply(Status.ErrGetOtp, null)));
            Assert.Equal(Status.ErrGetOtp, ex.Status);
        }

        /// <summary>
        /// A bootloader that accepts every command and records it.
        /// </summary>
        private class RecordingBootloader : ICommunicationData
        {
            public readonly List<byte[]> Commands = new List<byte[]>();
            private byte[] _reply;

            public int MaxTransferSize => 64;
            public HostReturnCode OpenConnection() => HostReturnCode.CYRET_SUCCESS;
            public HostReturnCode CloseConnection() => HostReturnCode.CYRET_SUCCESS;

            public HostReturnCode WriteData(byte[] dataBuf, uint numBytes)
            {
                byte[] command = dataBuf.Take((int)numBytes).ToArray();
                Commands.Add(command);
                // Enter bootloader: silicon ID 0x12345678, revision 0, version 1.0.0; verify: valid.
                byte[] data = command[1] == 0x38 ? new byte[] { 0x78, 0x56, 0x34, 0x12, 0, 1, 0, 0 } : command[1] == 0x31 ? new byte[] { 1 } : new byte[0];
                var reply = new List<byte> { 0x01, 0x00, (byte)data.Length, 0 };
                reply.AddRange(data);
                ushort sum = (ushort)(1 + ~reply.Aggregate(0, (s, b) => s + b));
                reply.AddRange(new byte[] { (byte)sum, (byte)(sum >> 8), 0x17 });
                _reply = reply.ToArray();
                return HostReturnCode.CYRET_SUCCESS;
            }

            public HostReturnCode ReadData(byte[] dataBuf, uint numBytes)
            {
                _reply.CopyTo(dataBuf, 0);
                return HostReturnCode.CYRET_SUCCESS;
            }
        }

        [Fact]
        public void FirmwareImageIsReadAndProgrammedRowByRow()
        {
            // Header: format 1, silicon ID 0x12345678, revision 0, sum checksum, app 1, product 0x01020304.
            string cyacd2 = "017856341200000104030201\n@APPINFO:0x10000000,0x200\n:00000010AABBCCDD\n";
            var bootloader = new RecordingBootloader();
            var percents = new List<int>();

            HostReturnCode result = BootloaderAPI.Program(Encoding.ASCII.GetBytes(cyacd2), bootloader, new SyncProgress(percents), CancellationToken.None);

            Assert.Equal(HostReturnCode.CYRET_SUCCESS, result);
            Assert.Equal(new byte[] { 0x38, 0x4C, 0x49, 0x31, 0x3B }, bootloader.Commands.Select(c => c[1]).ToArray());
            // Metadata: app 1, start 0x10000000, size 0x200.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0x10, 0, 2, 0, 0 }, bootloader.Commands[1].Skip(4).Take(9).ToArray());
            // Program data: address 0x10000000, CRC-32C, then the row.
            byte[] program = bootloader.Commands[2];
            Assert.Equal(new byte[] { 0, 0, 0, 0x10 }, program.Skip(4).Take(4).ToArray());
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, program.Skip(12).Take(4).ToArray());
            Assert.Equal(new[] { 100 }, percents);
        }

        [Fact]
        public void FirmwareImageWithoutAppInfoIsSizedFromItsRowsAndProgrammedWhole()
        {
            // No @APPINFO line, so start and size come from the rows; an empty line between them.
            string cyacd2 = "017856341200000104030201\n:00010010AABBCCDD\n\n:00000010EEFF\n";
            var bootloader = new RecordingBootloader();

            HostReturnCode result = BootloaderAPI.Program(Encoding.ASCII.GetBytes(cyacd2), bootloader, null, CancellationToken.None);

            Assert.Equal(HostReturnCode.CYRET_SUCCESS, result);
            Assert.Equal(new byte[] { 0x38, 0x4C, 0x49, 0x49, 0x31, 0x3B }, bootloader.Commands.Select(c => c[1]).ToArray());
            // Metadata: app 1, start 0x10000000 (the lower row), size 6 (both rows).
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0x10, 6, 0, 0, 0 }, bootloader.Commands[1].Skip(4).Take(9).ToArray());
            Assert.Equal(new byte[] { 0, 1, 0, 0x10 }, bootloader.Commands[2].Skip(4).Take(4).ToArray());
            Assert.Equal(new byte[] { 0, 0, 0, 0x10 }, bootloader.Commands[3].Skip(4).Take(4).ToArray());
        }

        [Fact]
        public void CoseKeyWithAnUnknownLabelIsRead()
        {
            byte[] x = Enumerable.Repeat((byte)1, 32).ToArray();
            byte[] y = Enumerable.Repeat((byte)2, 32).ToArray();
            var writer = new CborWriter();
            writer.WriteStartMap(6);
            writer.WriteInt32(1); writer.WriteInt32(2);   // kty: EC2
            writer.WriteInt32(3); writer.WriteInt32(-7);  // alg: ES256
            writer.WriteInt32(-1); writer.WriteInt32(1);  // crv: P-256
            writer.WriteInt32(2); writer.WriteByteString(new byte[] { 9, 9 }); // kid, not read
            writer.WriteInt32(-2); writer.WriteByteString(x);
            writer.WriteInt32(-3); writer.WriteByteString(y);
            writer.WriteEndMap();

            var key = new PublicKey(writer.Encode());

            Assert.Equal(CoseCurve.P256, key.Curve);
            Assert.Equal(x, key.X);
            Assert.Equal(y, key.Y);
        }

        private class SyncProgress : IProgress<int>
        {
            private readonly List<int> _values;
            public SyncProgress(List<int> values) { _values = values; }
            public void Report(int value) => _values.Add(value);
        }
    }
}
