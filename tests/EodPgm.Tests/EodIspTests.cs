using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace EodPgm.Tests {
    /// <summary>
    /// The serial jobs through EodIsp, against the target stand-in from stubs/ on a pseudo-terminal.
    /// The port is set up as the form sets it up. Run with the shim from stubs/ preloaded.
    /// </summary>
    public class EodIspTests : IDisposable {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        Process _target;
        SerialPort _port;
        EodIsp _isp;
        bool _success;
        string _failMessage;
        /// <summary>
        /// Auto-reset, so each wait consumes exactly one result; a result that arrives with no
        /// waiter stays signalled until the next WaitOne.
        /// </summary>
        readonly AutoResetEvent _done = new AutoResetEvent(false);

        void StartTarget(bool locked = false) {
            var link = Path.Combine(Path.GetTempPath(), "eodtarget-" + Guid.NewGuid().ToString("N"));
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EodTarget.exe");
            _target = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"{2}", exe, link, locked ? " --locked" : "")) {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // The stand-in writes its first line once it has sent '8','O','D'.
            Assert.NotNull(_target.StandardOutput.ReadLine());

            _port = new SerialPort(link) {
                BaudRate = 115200,
                Handshake = Handshake.None,
                DataBits = 8,
                StopBits = StopBits.One,
            };
            Connect();
        }

        void Connect() {
            StartConnect();
            WaitForResult();
        }

        void StartConnect() {
            // Each connect builds a new EodIsp on the same SerialPort, so reconnecting after a
            // reset or a boot starts a fresh handshake, with the handlers attached once to the new
            // object.
            _isp = new EodIsp(_port);
            _isp.Connected += Finished;
            _isp.OperationResult += Finished;
            _isp.Connect();
        }

        /// <summary>
        /// Shared by every job: success is true on a good result, and failMessage carries the text
        /// the tests compare, such as "Read failed".
        /// </summary>
        void Finished(bool success, string failMessage) {
            _success = success;
            _failMessage = failMessage;
            _done.Set();
        }

        void WaitForResult() {
            Assert.True(_done.WaitOne(Timeout), "no answer from the target");
            Assert.True(_success, _failMessage);
        }

        /// <summary>
        /// Read reports through OperationResult, so ReadData is only taken after WaitForResult has
        /// asserted success.
        /// </summary>
        byte[] ReadBack(int offset, int len) {
            _isp.Read(offset, len);
            WaitForResult();
            return _isp.ReadData;
        }

        /// <summary>
        /// Each byte is i*seed+seed cut to a byte, so seed 3 gives 3, 6, 9, ... and wraps after
        /// 255; different seeds keep an old write and a new write apart.
        /// </summary>
        static byte[] Pattern(int len, int seed) {
            return Enumerable.Range(0, len).Select(i => (byte)(i * seed + seed)).ToArray();
        }

        public void Dispose() {
            if (_port != null) {
                _port.Close();
            }
            if (_target != null && !_target.HasExited) {
                _target.Kill();
            }
        }

        [Fact]
        public void Connect_HandshakesAndReadsTargetParameters() {
            StartTarget();

            var parameters = _isp.TargetParameters;
            Assert.Equal(1, parameters.ProtocolVersion);
            Assert.Equal(0x80000, parameters.FlashTotalSize);
            Assert.Equal(0x1000, parameters.FlashEraseSize);
            Assert.Equal(0x100, parameters.FlashPageSize);
            Assert.Equal(0x40000, parameters.FlashBootOffset);
            Assert.False(parameters.BootBlockLocked);
        }

        [Fact]
        public void Connect_PortThatDoesNotExist_FailsWithTheReason() {
            // No target is started, so the path names nothing; the test requires Connect to report
            // the failure, with a message, through Connected instead of throwing.
            _port = new SerialPort(Path.Combine(Path.GetTempPath(), "eodtarget-missing-" + Guid.NewGuid().ToString("N")));
            StartConnect();

            Assert.True(_done.WaitOne(Timeout), "no answer from EodIsp");
            Assert.False(_success);
            Assert.NotNull(_failMessage);
        }

        [Fact]
        public void Write_MidBlockAcrossBlockBoundaryOverOldData_ReadsBackWhatWasWritten() {
            StartTarget();
            // Fills 0x1000–0x2FFF, two whole 0x1000 erase blocks, with data that differs from the
            // second write.
            _isp.Write(Pattern(0x2000, 3), 0x1000, 0x2000);
            WaitForResult();

            var data = Pattern(0x1000, 5);
            _isp.Write(data, 0x1800, data.Length);
            WaitForResult();

            Assert.Equal(data, ReadBack(0x1800, data.Length));
        }

        [Fact]
        public void Erase_LeavesTheRegionBlank() {
            StartTarget();
            _isp.Write(Pattern(0x300, 7), 0x3000, 0x300);
            WaitForResult();

            _isp.Erase(0x3000, 0x300);
            WaitForResult();

            Assert.All(ReadBack(0x3000, 0x300), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void HardResetAndBoot_TargetRestartsItsBootloader() {
            StartTarget();

            Assert.True(_isp.ResetTarget());
            _port.Close();
            Connect();

            Assert.True(_isp.BootTarget());
            _port.Close();
            // After a boot the target answers again only after a manual reset.
            _target.StandardInput.WriteLine();
            Connect();
        }

        [Fact]
        public void SetBootBlockLock_LocksAndUnlocks() {
            StartTarget();

            Assert.True(_isp.SetBootBlockLock(true));
            Assert.True(_isp.TargetParameters.BootBlockLocked);

            Assert.True(_isp.SetBootBlockLock(false));
            Assert.False(_isp.TargetParameters.BootBlockLocked);
        }

        [Fact]
        public void ProgramHexFileThenLoadAndRead_ReturnsTheImageFromTheBootArea() {
            StartTarget();
            // Image is the segmented form, not a flat binary. For one 16-byte record at 0000:0000
            // it is an 8-byte header, the 16 bytes and a 2-byte end marker, 26 bytes in all,
            // written as is at the boot offset 0x40000.
            var image = IntelHexTests.Process(
                IntelHexTests.Record(0, 0x0000, Pattern(16, 9)),
                IntelHexTests.Eof).Image;

            _isp.Write(image, _isp.TargetParameters.FlashBootOffset, image.Length);
            WaitForResult();
            _isp.LoadAndRead();
            WaitForResult();

            Assert.Equal(0x20000, _isp.ReadData.Length);
            Assert.Equal(image, _isp.ReadData.Take(image.Length));
            Assert.All(_isp.ReadData.Skip(image.Length), b => Assert.Equal(0xFF, b));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadAndLoadAndRead_PortClosedMidRead_Fail(bool loadAndRead) {
            StartTarget();
            // Closes the port on the first progress report, so the rest of the transfer fails and
            // the job must end with "Read failed" before Timeout runs out.
            _isp.OperationProgress += percent => _port.Close();

            if (loadAndRead) {
                _isp.LoadAndRead();
            } else {
                _isp.Read(0, 0x1000);
            }

            Assert.True(_done.WaitOne(Timeout), "no answer from EodIsp");
            Assert.False(_success);
            Assert.Equal("Read failed", _failMessage);
        }

        [Theory]
        [InlineData(false, 0x7FF00, "Requested write region is beyond extend of target device")]
        [InlineData(true, 0x3FF00, "Operation would overwrite boot block, but it is locked")]
        public void Write_RefusedRegion_FailsAtOnce(bool locked, int offset, string message) {
            // Unlocked, 0x7FF00 + 0x200 = 0x80100 runs past the 0x80000 flash; locked, 0x3FF00 +
            // 0x200 = 0x40100 reaches past the boot offset 0x40000.
            StartTarget(locked);
            Assert.Equal(locked, _isp.TargetParameters.BootBlockLocked);

            _isp.Write(new byte[0x200], offset, 0x200);

            // A zero wait: the failure must already have been raised during the Write call itself.
            Assert.True(_done.WaitOne(0));
            Assert.False(_success);
            Assert.Equal(message, _failMessage);
        }
    }
}
