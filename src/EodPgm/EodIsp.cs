/*
 * Drives a bootloader on a target device over a serial port. Connect opens the port on a new
 * thread, waits for the bytes '8', 'O', 'D', answers 0x01 and expects 0x01 back, then reads a
 * 24-byte parameter block that later range checks and chunk sizes depend on. Write, Read, Erase
 * and LoadAndRead store their request in the shared fields _offset, _len and _data, then start a
 * worker thread that sends commands and reports through OperationChanged, OperationProgress and
 * OperationResult. Each command is answered by an echo of its command byte and a status byte,
 * where 1 means success. The operations share those fields and the port, so one should finish
 * before the next starts, and Connect must have succeeded first.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace EodPgm {
    /// <summary>
    /// Phase reported through OperationChanged: a write reports Erase and then Write, while both
    /// Read and LoadAndRead report Read.
    /// </summary>
    public enum OperationType {
        Write,
        Erase,
        Read,
    }

    /// <summary>
    /// Filled from the 24-byte reply to CMD_READ_PARAMS as six 32-bit words in field order, decoded
    /// by BitConverter in host byte order.
    /// </summary>
    public class TargetParameters {
        /// <summary>
        /// The version of the serial communication protocol the target is using
        /// </summary>
        public int ProtocolVersion;
        /// <summary>
        /// The size of the flash attached to the target
        /// </summary>
        public int FlashTotalSize;
        /// <summary>
        /// Block size for the flash erase command
        /// </summary>
        public int FlashEraseSize;
        /// <summary>
        /// Page size that the target can accept at once
        /// </summary>
        public int FlashPageSize;
        /// <summary>
        /// Offset of the active bootloader partition
        /// </summary>
        public int FlashBootOffset;
        /// <summary>
        /// Indicates if the boot block is locked
        /// </summary>
        public bool BootBlockLocked;
    }

    /// <summary>
    /// Events are raised on the worker threads started here, so a handler cannot assume it runs on
    /// the thread that called Connect, Write, Read, Erase or LoadAndRead.
    /// </summary>
    public class EodIsp {
        /// <summary>
        /// failMessage is null on success, and also on failure when the handshake stops because the
        /// port was closed.
        /// </summary>
        public delegate void ConnectedCallback(bool success, string failMessage);
        public delegate void OperationProgressCallback(int percent);
        public delegate void OperationChangedCallback(OperationType type);
        public delegate void OperationCompletedCallback(bool success, string failMessage);

        /// <summary>
        /// Each request starts with one of these bytes; the target echoes it back before its status
        /// byte, and CheckReturnCode compares the echo with the byte that was sent.
        /// </summary>
        const byte CMD_RESET = 1;
        const byte CMD_BOOT = 2;
        const byte CMD_READ_PARAMS = 3;
        const byte CMD_READ = 4;
        const byte CMD_ERASE = 5;
        const byte CMD_WRITE_PAGE = 6;
        const byte CMD_LOCK_BOOT = 7;
        const byte CMD_UNLOCK_BOOT = 8;
        const byte CMD_LOAD_AND_READ = 9;

        public event ConnectedCallback Connected;
        public event OperationProgressCallback OperationProgress;
        public event OperationChangedCallback OperationChanged;
        public event OperationCompletedCallback OperationResult;

        /// <summary>
        /// Opened only by ConnectThread, then shared by every worker thread and by the synchronous
        /// commands.
        /// </summary>
        SerialPort _port;

        TargetParameters _targetParameters;
        public TargetParameters TargetParameters {
            get { return _targetParameters; }
        }

        /// <summary>
        /// Source buffer for Write and result buffer for Read and LoadAndRead; ReadData returns
        /// this same array, which each read replaces.
        /// </summary>
        byte[] _data;
        public byte[] ReadData {
            get { return _data; }
        }

        /// <summary>
        /// Range of the current request, set by the public method just before it starts the worker
        /// thread.
        /// </summary>
        int _len;
        int _offset;

        public EodIsp(SerialPort port) {
            _port = port;
        }

        /// <summary>
        /// If the handshake ends because the port was closed, TargetHandshake has already raised
        /// Connected(false), so this method returns without raising it again.
        /// </summary>
        private void ConnectThread() {
            try {
                _port.Open();

                var success = TargetHandshake();
                if (!success) {
                    return;
                }

                Thread.Sleep(100);

                if (!ReadTargetParameters()) {
                    Connected(false, "Invalid response received from target while reading parameters");
                    return;
                }
                Connected(true, null);
            } catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException || ex is InvalidOperationException) {
                if (Connected != null) {
                    Connected(false, ex.Message);
                }
            }
        }

        /// <summary>
        /// handshakeCheck counts how much of the sequence '8', 'O', 'D', reply, 0x01 has matched.
        /// Any wrong byte resets it to 0 and is not rechecked as a new '8', so '8','8','O','D' does
        /// not match. There is no timeout: the loop ends on a full match or when the port is closed
        /// from another thread, which makes BytesToRead throw InvalidOperationException.
        /// </summary>
        bool TargetHandshake() {
            var handshakeCheck = 0;
            try {
                while (true) {
                    var bytes = _port.BytesToRead;

                    if (bytes < 1) {
                        continue;
                    }

                    var data = (byte)_port.ReadByte();
                    switch (handshakeCheck) {
                        case 0:
                            if (data == '8') {
                                handshakeCheck += 1;
                            } else {
                                handshakeCheck = 0;
                            }
                            break;

                        case 1:
                            if (data == 'O') {
                                handshakeCheck += 1;
                            } else {
                                handshakeCheck = 0;
                            }
                            break;

                        case 2:
                            if (data == 'D') {
                                handshakeCheck += 1;
                                // The 0x01 answer is sent as soon as 'D' arrives, and the target
                                // must echo 0x01 to complete the handshake.
                                _port.Write(new byte[] { 0x01 }, 0, 1);
                            } else {
                                handshakeCheck = 0;
                            }
                            break;

                        case 3:
                            if (data == 0x01) {
                                handshakeCheck += 1;
                            } else {
                                handshakeCheck = 0;
                            }
                            break;
                        default:
                            handshakeCheck = 0;
                            break;
                    }
                    if (handshakeCheck == 4) {
                        break;
                    }
                }
            } catch (InvalidOperationException) /* serial port has been closed, abort */ {
                Connected(false, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The 24-byte block arrives before the echo and status bytes. It is decoded before the
        /// status is checked, so _targetParameters is replaced even when the status later reports
        /// failure.
        /// </summary>
        bool ReadTargetParameters() {
            _port.Write(new byte[] { CMD_READ_PARAMS }, 0, 1);
            var params_ = SynchronousRead(24);
            if (params_ == null) {
                return false;
            }

            _targetParameters = new TargetParameters();
            _targetParameters.ProtocolVersion = (int)BitConverter.ToUInt32(params_, 0);
            _targetParameters.FlashTotalSize = (int)BitConverter.ToUInt32(params_, 4);
            _targetParameters.FlashEraseSize = (int)BitConverter.ToUInt32(params_, 8);
            _targetParameters.FlashPageSize = (int)BitConverter.ToUInt32(params_, 12);
            _targetParameters.FlashBootOffset = (int)BitConverter.ToUInt32(params_, 16);
            // Only the exact value 1 counts as locked; any other value reads as unlocked.
            _targetParameters.BootBlockLocked = BitConverter.ToUInt32(params_, 20) == 1;

            return CheckReturnCode(CMD_READ_PARAMS);
        }

        /// <summary>
        /// When the echo does not match, the status byte is left unread in the port buffer.
        /// </summary>
        bool CheckReturnCode(byte cmd) {
            var retCmd = (byte)_port.ReadByte();
            if (retCmd != cmd) {
                return false;
            }

            var retCode = (byte)_port.ReadByte();
            return retCode == 1;
        }

        /// <summary>
        /// Erases the covering blocks first, then sends pages of at most FlashPageSize bytes, each
        /// as command byte, 4-byte address, 2-byte length and payload, and waits for the status
        /// before the next page. Example: _len 600 with page size 256 sends 256, 256 and 88 bytes,
        /// reporting progress 42, 85 and 100.
        /// </summary>
        void WriteThread() {
            if (OperationChanged != null) {
                OperationChanged(OperationType.Erase);
            }
            var success = DoErase();
            if (!success) {
                if (OperationResult != null) {
                    OperationResult(false, "Failed to erase requested region");
                }
                return;
            }

            if (OperationChanged != null) {
                OperationChanged(OperationType.Write);
            }
            var dataWritten = 0;
            var address = (uint)_offset;
            while (dataWritten < _len) {
                // The length is cast to ushort to fit its 2-byte field, so FlashPageSize must fit
                // in 16 bits.
                var thisLen = (ushort)((_len - dataWritten) > _targetParameters.FlashPageSize ? _targetParameters.FlashPageSize : (_len - dataWritten));
                var cmd = new byte[] { CMD_WRITE_PAGE }
                    .Concat(BitConverter.GetBytes(address))
                    .Concat(BitConverter.GetBytes(thisLen))
                    .Concat(_data.Skip(dataWritten).Take(thisLen));
                _port.Write(cmd.ToArray(), 0, cmd.Count());

                dataWritten += thisLen;
                address += thisLen;

                if (!CheckReturnCode(CMD_WRITE_PAGE)) {
                    if (OperationResult != null) {
                        OperationResult(false, "Invalid response received from target while writing page");
                    }
                    return;
                }

                if (OperationProgress != null) {
                    // Integer percent; 100 * dataWritten stays within int range while _len is
                    // below about 21 million bytes.
                    OperationProgress((100 * dataWritten) / _len);
                }
            }

            OperationResult(true, null);
        }

        /// <summary>
        /// One CMD_READ with a 4-byte offset and 4-byte length makes the target stream all _len
        /// bytes and then its echo and status bytes. Reading in FlashPageSize chunks lets progress
        /// be reported between them.
        /// </summary>
        void ReadThread() {
            if (OperationChanged != null) {
                OperationChanged(OperationType.Read);
            }

            var cmd = new byte[] { CMD_READ }
                .Concat(BitConverter.GetBytes((uint)_offset))
                .Concat(BitConverter.GetBytes((uint)_len));
            _port.Write(cmd.ToArray(), 0, cmd.Count());

            // _data is replaced before reading, so after a failed read ReadData holds a partly
            // filled array.
            _data = new byte[_len];
            int maxLen = _targetParameters.FlashPageSize;
            var dataRead = 0;
            while (dataRead < _len) {
                var len = (_len - dataRead) > maxLen ? maxLen : (_len - dataRead);
                var chunk = SynchronousRead(len);
                if (chunk == null) {
                    OperationResult(false, "Read failed");
                    return;
                }
                Buffer.BlockCopy(chunk, 0, _data, dataRead, len);
                dataRead += len;
                if (OperationProgress != null) {
                    OperationProgress((100 * dataRead) / _len);
                }
            }

            if (!CheckReturnCode(CMD_READ)) {
                OperationResult(false, "Read failed");
                return;
            }

            if (OperationResult != null) {
                OperationResult(true, null);
            }
        }

        /// <summary>
        /// Like ReadThread, but the request is only the command byte with no range. The byte count
        /// comes from _len as set by LoadAndRead, and chunks are a fixed 1024 bytes.
        /// </summary>
        void LoadAndReadThread() {
            if (OperationChanged != null) {
                OperationChanged(OperationType.Read);
            }

            var cmd = new byte[] { CMD_LOAD_AND_READ };
            _port.Write(cmd.ToArray(), 0, cmd.Count());

            _data = new byte[_len];
            int maxLen = 1024;
            var dataRead = 0;
            while (dataRead < _len) {
                var len = (_len - dataRead) > maxLen ? maxLen : (_len - dataRead);
                var chunk = SynchronousRead(len);
                if (chunk == null) {
                    OperationResult(false, "Read failed");
                    return;
                }
                Buffer.BlockCopy(chunk, 0, _data, dataRead, len);
                dataRead += len;
                if (OperationProgress != null) {
                    OperationProgress((100 * dataRead) / _len);
                }
            }

            if (!CheckReturnCode(CMD_LOAD_AND_READ)) {
                OperationResult(false, "Read failed");
                return;
            }

            if (OperationResult != null) {
                OperationResult(true, null);
            }
        }

        /// <summary>
        /// Reports a single Erase phase, with progress coming from DoErase.
        /// </summary>
        void EraseThread() {
            if (OperationChanged != null) {
                OperationChanged(OperationType.Erase);
            }

            if (!DoErase()) {
                if (OperationResult != null) {
                    OperationResult(false, "Erase failed");
                }
                return;
            }
            if (OperationResult != null) {
                OperationResult(true, null);
            }
        }
        
        /// <summary>
        /// Erases whole FlashEraseSize blocks, from the block that holds _offset up to the block
        /// that holds the last byte; the mask aligns correctly only if FlashEraseSize is a power of
        /// two. Example: size 4096, _offset 5000, _len 5000 gives start 4096 and dataErased -904.
        /// The first erase lifts the count to 3192 (progress 63), and the second erases at 8192 and
        /// jumps to 5000. Blocks 4096 to 12287 are erased, which covers bytes 5000 to 9999.
        /// </summary>
        private bool DoErase() {
            var curAddress = _offset & ~(_targetParameters.FlashEraseSize - 1);
            var dataErased = curAddress - _offset;
            while (dataErased < _len) {
                var eraseAddress = curAddress & ~(_targetParameters.FlashEraseSize - 1);
                var cmd = new byte[] { CMD_ERASE }
                    .Concat(BitConverter.GetBytes((uint)eraseAddress))
                    .Concat(BitConverter.GetBytes((uint)_targetParameters.FlashEraseSize));
                _port.Write(cmd.ToArray(), 0, cmd.Count());

                if (!CheckReturnCode(CMD_ERASE)) {
                    return false;
                }

                // The last partial block jumps the counters to the end of the range. The count
                // starts at the aligned block below _offset, so a range that starts mid-block and
                // crosses a block boundary has its final block erased too.
                if ((dataErased + _targetParameters.FlashEraseSize) > _len) {
                    dataErased = _len;
                    curAddress = _offset + _len;
                } else {
                    dataErased += _targetParameters.FlashEraseSize;
                    curAddress += _targetParameters.FlashEraseSize;
                }

                if (OperationProgress != null) {
                    OperationProgress((100 * dataErased) / _len);
                }
            }
            return true;
        }

        /// <summary>
        /// Blocks until exactly len bytes have arrived, and returns null if the port fails or is
        /// closed. Callers check for null before they pass the result to BitConverter or BlockCopy.
        /// </summary>
        private byte[] SynchronousRead(int len) {
            var buffer = new byte[len];
            var bytesRead = 0;
            while (len > 0) {
                try {
                    // Read returns whatever has arrived, up to len bytes, so the next call
                    // continues at bytesRead with the remaining count. A TimeoutException from the
                    // port's ReadTimeout is not caught here.
                    var n = _port.Read(buffer, bytesRead, len);
                    len -= n;
                    bytesRead += n;
                    if (len > 0) {
                        Thread.Sleep(1);
                    }
                } catch (System.IO.IOException) {
                    return null;
                } catch (InvalidOperationException) /* serial port closed */ {
                    return null;
                }
            }
            return buffer;
        }

        /// <summary>
        /// Checks the range against the parameters read at connect, then stores the request and
        /// starts WriteThread. A rejection is reported through OperationResult on the caller's
        /// thread. While locked, any range whose end passes FlashBootOffset is rejected; a range
        /// ending exactly at FlashBootOffset is allowed.
        /// </summary>
        public void Write(byte[] data, int offset, int len) {
            if ((offset + len) > _targetParameters.FlashTotalSize) {
                if (OperationResult != null) {
                    OperationResult(false, "Requested write region is beyond extend of target device");
                }
                return;
            }
            if (offset + len > _targetParameters.FlashBootOffset && _targetParameters.BootBlockLocked) {
                if (OperationResult != null) {
                    OperationResult(false, "Operation would overwrite boot block, but it is locked");
                }
                return;
            }
            // The fields are set before Start, so the worker reads this request's values.
            var t = new Thread(WriteThread);
            _len = len;
            _offset = offset;
            _data = data;
            t.Start();
        }

        /// <summary>
        /// Only the device size limit applies here; the boot lock does not restrict reading.
        /// </summary>
        public void Read(int offset, int len) {
            if ((offset + len) > _targetParameters.FlashTotalSize) {
                if (OperationResult != null) {
                    OperationResult(false, "Requested read region is beyond extend of target device");
                }
                return;
            }
            
            var t = new Thread(ReadThread);
            _len = len;
            _offset = offset;
            t.Start();
        }

        /// <summary>
        /// Same checks as Write: device size, then the boot lock.
        /// </summary>
        public void Erase(int offset, int len) {
            if ((offset + len) > _targetParameters.FlashTotalSize) {
                if (OperationResult != null) {
                    OperationResult(false, "Requested erase region is beyond extend of target device");
                }
                return;
            }
            if (offset + len > _targetParameters.FlashBootOffset && _targetParameters.BootBlockLocked) {
                if (OperationResult != null) {
                    OperationResult(false, "Operation would erase boot block, but it is locked");
                }
                return;
            }
            var t = new Thread(EraseThread);
            _len = len;
            _offset = offset;
            t.Start();
        }

        /// <summary>
        /// Takes no range and skips the size checks. The worker expects exactly 0x20000 bytes from
        /// the target, and _offset keeps its old value because this command does not use it.
        /// </summary>
        public void LoadAndRead() {
            var t = new Thread(LoadAndReadThread);
            _len = 0x20000;
            t.Start();
        }

        /// <summary>
        /// Runs on the caller's thread, unlike the operations. The parameters are read again so
        /// TargetParameters.BootBlockLocked shows the new state, but the result of that read is
        /// ignored: the return value is the status of the lock command alone.
        /// </summary>
        public bool SetBootBlockLock(bool locked) {
            var cmd = new byte[] { locked ? CMD_LOCK_BOOT : CMD_UNLOCK_BOOT };
            _port.Write(cmd.ToArray(), 0, cmd.Count());
            var result = CheckReturnCode(locked ? CMD_LOCK_BOOT : CMD_UNLOCK_BOOT);
            ReadTargetParameters();
            return result;
        }

        /// <summary>
        /// Synchronous; returns true only if the target echoes CMD_RESET and reports status 1.
        /// </summary>
        public bool ResetTarget() {
            var cmd = new byte[] { CMD_RESET };
            _port.Write(cmd.ToArray(), 0, cmd.Count());
            return CheckReturnCode(CMD_RESET);
        }

        /// <summary>
        /// Synchronous, with the same echo and status check as ResetTarget.
        /// </summary>
        public bool BootTarget() {
            var cmd = new byte[] { CMD_BOOT };
            _port.Write(cmd.ToArray(), 0, cmd.Count());
            return CheckReturnCode(CMD_BOOT);
        }

        /// <summary>
        /// Returns at once; the outcome arrives through Connected, which may come much later
        /// because the handshake waits with no timeout.
        /// </summary>
        public void Connect() {
            var t = new Thread(ConnectThread);
            t.Start();
        }
    }
}
