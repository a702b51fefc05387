// A stand-in for the 8OD target board, not its bootloader: it speaks the serial protocol that
// EodIsp speaks over a pseudo-terminal, and keeps its flash in memory, so the program can run on
// a machine without the board.
//
// Usage: mono EodTarget.exe <link path, for example /dev/ttyACM9> [--locked]
// --locked starts it with the boot block locked. A line on standard input is the manual reset.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace EodTarget {
    static class Program {
        const byte CMD_RESET = 1;
        const byte CMD_BOOT = 2;
        const byte CMD_READ_PARAMS = 3;
        const byte CMD_READ = 4;
        const byte CMD_ERASE = 5;
        const byte CMD_WRITE_PAGE = 6;
        const byte CMD_LOCK_BOOT = 7;
        const byte CMD_UNLOCK_BOOT = 8;
        const byte CMD_LOAD_AND_READ = 9;

        const int ProtocolVersion = 1;
        const int FlashTotalSize = 0x80000;
        const int FlashEraseSize = 0x1000;
        const int FlashPageSize = 0x100;
        const int FlashBootOffset = 0x40000;
        const int LoadAndReadLength = 0x20000;

        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;
        const int TCSANOW = 0;

        [DllImport("libc", SetLastError = true)]
        static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)]
        static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)]
        static extern int unlockpt(int fd);
        [DllImport("libc")]
        static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)]
        static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)]
        static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)]
        static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        static extern int symlink(string target, string link);
        [DllImport("libc")]
        static extern int unlink(string path);
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        static readonly object _sync = new object();
        static readonly byte[] _flash = Enumerable.Repeat((byte)0xFF, FlashTotalSize).ToArray();
        static int _master;
        static bool _bootLocked;
        static bool _handshaking;
        static bool _booted;

        static int Main(string[] args) {
            if (args.Length < 1) {
                Console.Error.WriteLine("Usage: mono EodTarget.exe <link path> [--locked]");
                return 2;
            }
            var link = args[0];
            _bootLocked = args.Contains("--locked");

            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0) {
                Console.Error.WriteLine("Can't create a pseudo-terminal (errno {0})", Marshal.GetLastWin32Error());
                return 1;
            }
            var slaveName = Marshal.PtrToStringAnsi(ptsname(_master));
            // The slave side stays open for the whole run, so the port can be closed and opened
            // again by the program without the master seeing a hang-up.
            var slave = open(slaveName, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            if (slave < 0 || tcgetattr(slave, termios) != 0) {
                Console.Error.WriteLine("Can't open {0} (errno {1})", slaveName, Marshal.GetLastWin32Error());
                return 1;
            }
            cfmakeraw(termios);
            tcsetattr(slave, TCSANOW, termios);

            unlink(link);
            if (symlink(slaveName, link) != 0) {
                Console.Error.WriteLine("Can't link {0} to {1} (errno {2})", link, slaveName, Marshal.GetLastWin32Error());
                return 1;
            }
            Console.CancelKeyPress += (sender, e) => unlink(link);

            Restart();
            Console.WriteLine("8OD target stand-in on {0} ({1}), boot block {2}; a line on standard input resets it",
                link, slaveName, _bootLocked ? "locked" : "unlocked");

            var manualReset = new Thread(() => {
                while (Console.ReadLine() != null) {
                    Restart();
                }
            });
            manualReset.IsBackground = true;
            manualReset.Start();

            while (true) {
                var cmd = Receive(1)[0];
                lock (_sync) {
                    if (_booted) {
                        continue;
                    }
                    if (_handshaking) {
                        if (cmd == 0x01) {
                            _handshaking = false;
                            Send(new byte[] { 0x01 });
                        }
                        continue;
                    }
                }
                Execute(cmd);
            }
        }

        /// <summary>
        /// Starts the bootloader again: it announces itself and waits for the handshake.
        /// </summary>
        static void Restart() {
            lock (_sync) {
                _booted = false;
                _handshaking = true;
                Send(new byte[] { (byte)'8', (byte)'O', (byte)'D' });
            }
        }

        static void Execute(byte cmd) {
            switch (cmd) {
                case CMD_RESET:
                    Reply(cmd, true);
                    Restart();
                    break;

                case CMD_BOOT:
                    Reply(cmd, true);
                    lock (_sync) {
                        _booted = true;
                    }
                    break;

                case CMD_READ_PARAMS:
                    Send(new[] { ProtocolVersion, FlashTotalSize, FlashEraseSize, FlashPageSize, FlashBootOffset, _bootLocked ? 1 : 0 }
                        .SelectMany(v => BitConverter.GetBytes((uint)v)).ToArray());
                    Reply(cmd, true);
                    break;

                case CMD_READ: {
                    var address = ReceiveUInt32();
                    var length = ReceiveUInt32();
                    if (!InFlash(address, length)) {
                        Reply(cmd, false);
                        break;
                    }
                    Send(_flash.Skip((int)address).Take((int)length).ToArray());
                    Reply(cmd, true);
                    break;
                }

                case CMD_ERASE: {
                    var address = ReceiveUInt32();
                    var size = ReceiveUInt32();
                    var allowed = MayChange(address, size);
                    if (allowed) {
                        for (var i = 0; i < size; i++) {
                            _flash[address + i] = 0xFF;
                        }
                    }
                    Reply(cmd, allowed);
                    break;
                }

                case CMD_WRITE_PAGE: {
                    var address = ReceiveUInt32();
                    var length = BitConverter.ToUInt16(Receive(2), 0);
                    var data = Receive(length);
                    var allowed = MayChange(address, length);
                    if (allowed) {
                        // Programming flash can only clear bits; only an erase sets them again.
                        for (var i = 0; i < length; i++) {
                            _flash[address + i] &= data[i];
                        }
                    }
                    Reply(cmd, allowed);
                    break;
                }

                case CMD_LOCK_BOOT:
                case CMD_UNLOCK_BOOT:
                    _bootLocked = cmd == CMD_LOCK_BOOT;
                    Reply(cmd, true);
                    break;

                case CMD_LOAD_AND_READ:
                    Send(_flash.Skip(FlashBootOffset).Take(LoadAndReadLength).ToArray());
                    Reply(cmd, true);
                    break;

                default:
                    Reply(cmd, false);
                    break;
            }
        }

        static bool InFlash(uint address, uint length) {
            return (long)address + length <= FlashTotalSize;
        }

        /// <summary>
        /// An erase or write must stay inside the flash, and may not reach the boot area while it
        /// is locked.
        /// </summary>
        static bool MayChange(uint address, uint length) {
            return InFlash(address, length) && !(_bootLocked && (long)address + length > FlashBootOffset);
        }

        static void Reply(byte cmd, bool success) {
            Send(new byte[] { cmd, (byte)(success ? 1 : 0) });
        }

        static uint ReceiveUInt32() {
            return BitConverter.ToUInt32(Receive(4), 0);
        }

        static byte[] Receive(int len) {
            var buffer = new byte[len];
            var received = 0;
            var one = new byte[1];
            while (received < len) {
                if ((long)read(_master, one, (IntPtr)1) != 1) {
                    Environment.Exit(1);
                }
                buffer[received++] = one[0];
            }
            return buffer;
        }

        static void Send(byte[] data) {
            lock (_sync) {
                var sent = 0;
                while (sent < data.Length) {
                    var chunk = data.Skip(sent).ToArray();
                    var n = (long)write(_master, chunk, (IntPtr)chunk.Length);
                    if (n < 0) {
                        Environment.Exit(1);
                    }
                    sent += (int)n;
                }
            }
        }
    }
}
