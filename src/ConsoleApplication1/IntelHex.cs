/*
 * Converts an Intel HEX text file into a segmented binary image. Process clears earlier state,
 * then runs ParseFile, Collapse, Align, CheckSequence and MakeTargetExecutable in that order, and
 * each step works on the list the previous one filled. ParseFile checks each record and stores it
 * in _lines. Collapse merges contiguous data records into DataSegment runs in _segments, Align
 * rejects odd offsets and pads odd lengths, and CheckSequence enforces ascending, non-overlapping
 * addresses below 0x70000. MakeTargetExecutable serialises the segments into Image, while
 * MakeBinImage lays the same segments into a flat filled buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ConsoleApplication1
{
    /// <summary>
    /// Thrown for malformed records, bad checksums, a missing EOF record and odd segment offsets;
    /// the later address and size checks throw plain Exception instead.
    /// </summary>
    [Serializable]
    public class IntelHexParseException : Exception
    {
        public IntelHexParseException() { }
        public IntelHexParseException(string message) : base(message) { }
        public IntelHexParseException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Serialization constructor, needed because the type is marked Serializable.
        /// </summary>
        protected IntelHexParseException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Holds parsing state between steps, so one instance should not run Process concurrently with
    /// itself or with MakeBinImage.
    /// </summary>
    public class IntelHex
    {
        /// <summary>
        /// Written as a 16-bit little-endian marker before each segment header by
        /// MakeTargetExecutable; the next constant terminates the segment list.
        /// </summary>
        private const UInt16 ValidSegmentMagic = 0x6501;
        private const UInt16 EndOfSegmentsMagic = 0x6502;

        /// <summary>
        /// One parsed record: Data is filled only for data records and ExtendedSegmentAddress only
        /// for extended segment address records; for other types they stay null or zero.
        /// </summary>
        private class IntelHexLine
        {
            public IntelHexRecordType Type { get; set; }
            public UInt16 Address { get; set; }
            public byte[] Data { get; set; }
            public UInt16 ExtendedSegmentAddress { get; set; }
        }

        /// <summary>
        /// A contiguous run of bytes placed at segment:offset in real-mode style addressing.
        /// </summary>
        private class DataSegment
        {
            public UInt16 SegmentAddress { get; set; }
            public UInt16 SegmentOffset { get; set; }
            /// <summary>
            /// Shifts the segment left four bits and adds the offset, e.g. 0x1000:0x0010 gives
            /// 0x10010; the largest result, 0xFFFF:0xFFFF = 0x10FFEF, still fits an Int32.
            /// </summary>
            public Int32 PhysicalAddress { get { return (this.SegmentAddress << 4) + this.SegmentOffset; } }
            public byte[] Data { get; set; }
        }


        public IntelHex()
        {
            this._lines = new List<IntelHexLine>();
            this._segments = new List<DataSegment>();
        }

        /// <summary>
        /// Null until a Process call finishes; because _executable is assigned only in the last
        /// step, a Process call that throws leaves the value from an earlier successful call.
        /// </summary>
        public byte[] Image
        {
            get { return this._executable; }
        }

        /// <summary>
        /// Clearing first means a second call replaces rather than appends to the previous file's
        /// records and segments.
        /// </summary>
        public void Process(string fileName)
        {
            this._lines.Clear();
            this._segments.Clear();
            this.ParseFile(fileName);
            this.Collapse();
            this.Align();
            this.CheckSequence();
            this.MakeTargetExecutable();
        }

        /// <summary>
        /// Reads the whole file at once; lineIndx counts every line, blank ones included, so error
        /// messages give 1-based file line numbers.
        /// </summary>
        private void ParseFile(string fileName)
        {
            int lineIndx = 0;
            string[] lines = File.ReadAllLines(fileName);

            foreach (string line in lines)
            {
                lineIndx++;
                // Blank and whitespace-only lines are skipped, but the start-code test below uses
                // the untrimmed line, so leading spaces cause a rejection.
                if (!string.IsNullOrEmpty(line.Trim()))
                {
                    //Start code not detected, not an intel hex record
                    if (line[0] != ':')
                        throw new IntelHexParseException(string.Format("Line: {0}: Line doesn't start with ':'", lineIndx));
                    //Record length
                    string recordLenHex = line.Substring(1, 2);
                    // Parsed as hex, so "10" means 16 data bytes; anything above 0x10 is rejected
                    // next.
                    byte recordLen;
                    if (!byte.TryParse(recordLenHex,
                        System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture, out recordLen))
                        throw new IntelHexParseException(string.Format("Line: {0}: Can't parse record length ({1})", lineIndx, recordLenHex));
                    //Bail out if record length > 16 bytes
                    if (recordLen > 0x10)
                        throw new IntelHexParseException(string.Format("Line: {0}: Over length line", lineIndx));
                    //Line length
                    if (line.Length != ((recordLen * 2) + 11))
                        throw new IntelHexParseException(string.Format("Line: {0}: Line length doesn't match record length", lineIndx));
                    // Covers one colon, two length digits, four address digits, two type digits
                    // and two checksum digits plus two digits per data byte, e.g. recordLen 0x10
                    // needs 43 characters.
                    List<byte> checkSumBytes = new List<byte>();
                    //Get all the data bytes from start to checksum
                    for (int checksumInd = 1; checksumInd < (line.Length) - 2; checksumInd += 2)
                    {
                        // The loop walks pairs from index 1 up to just before the checksum, so it
                        // collects length, address, type and data bytes; a zero-length record
                        // yields four bytes.
                        byte checksumByte;
                        if (!byte.TryParse(line.Substring(checksumInd, 2),
                            System.Globalization.NumberStyles.HexNumber,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out checksumByte))
                            throw new IntelHexParseException(string.Format("Line: {0}: Error parsing line for checksum", lineIndx));
                        //Build list to checksum
                        checkSumBytes.Add(checksumByte);
                    }
                    //Calculate what the actual checksum should be
                    byte calculatedChecksumByte = Checksum8(checkSumBytes.ToArray(), checkSumBytes.Count());

                    //Retrieve checksum set by assembler
                    byte expectedChecksumByte;
                    // The last two characters are the checksum; Checksum8 of all preceding bytes
                    // must equal them exactly.
                    string intelHexChecksumBytes = line.Substring(line.Length - 2, 2);
                    if (!byte.TryParse(intelHexChecksumBytes,
                        System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out expectedChecksumByte))
                        throw new IntelHexParseException(string.Format("Line: {0}: Error parsing checksum byte", lineIndx));
                    //Bail if checksums don't match
                    if (calculatedChecksumByte != expectedChecksumByte)
                        throw new IntelHexParseException(string.Format("Line: {0}: Incorrect checksum", lineIndx));

                    //Record offset
                    UInt16 recordAddress;
                    // The four address digits form a 16-bit offset within the current segment.
                    string recordAddressString = line.Substring(3, 4);
                    if (!UInt16.TryParse(recordAddressString,
                        System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out recordAddress))
                        throw new IntelHexParseException(string.Format("Line: {0}: Can't parse record address ({1})", lineIndx, recordAddressString));

                    string recordTypeString = line.Substring(7, 2);
                    byte recordType;
                    // Types above 0x05 fail here; any remaining type other than data, extended
                    // segment address or EOF is rejected further down.
                    if (!byte.TryParse(recordTypeString, System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture, out recordType))
                        throw new IntelHexParseException(string.Format("Line: {0}: Can't parse record type ({1})", lineIndx, recordTypeString));
                    //Bail if bad record type
                    if (recordType > 0x05)
                        throw new IntelHexParseException(string.Format("Line: {0}: Invalid record type ({1})", lineIndx, recordType));

                    IntelHexLine IntelHexLine = new IntelHexLine();
                    IntelHexLine.Type = (IntelHexRecordType)recordType;
                    IntelHexLine.Address = recordAddress;

                    //Intel hex standard supports two types of linear address definitions.
                    //ExtendedSegmentAddress can be used for vectors, segments, or files 1 MiB (limited by processor) in size.
                    //ExtendedLinearAddress is for larger vectors, segments, or files than the processor can reach.
                    //It is unlikely that ExtendedLinearAddress would ever be used with an 8-bit micro even if it was expanded,
                    //so it is not tested for in this parser.
                    if (IntelHexLine.Type == IntelHexRecordType.Data)
                    {
                        // Data digits start at index 9, two per byte, so byte i sits at 9 + 2i;
                        // the earlier length check guarantees these substrings exist.
                        List<byte> data = new List<byte>();
                        for (int i = 0; i < recordLen; i++)
                        {
                            string dataString = line.Substring(9 + i * 2, 2);
                            byte dataByte;
                            if (!byte.TryParse(dataString, System.Globalization.NumberStyles.HexNumber,
                                System.Globalization.CultureInfo.InvariantCulture, out dataByte))
                                throw new IntelHexParseException(string.Format("Line: {0}: Can't parse record data", lineIndx));
                            data.Add(dataByte);
                        }

                        IntelHexLine.Data = data.ToArray();
                    }
                    else if (IntelHexLine.Type == IntelHexRecordType.ExtendedSegmentAddress)
                    {
                        // The four digits after the type field hold the new segment base, later
                        // shifted left four bits by PhysicalAddress.
                        UInt16 extendedSegmentAddress;
                        string recordString = line.Substring(9, 4);
                        if (!UInt16.TryParse(recordString,
                            System.Globalization.NumberStyles.HexNumber,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out extendedSegmentAddress))
                            throw new IntelHexParseException(string.Format("Line: {0}: Can't parse extended segment address ({1})", lineIndx, recordString));

                        IntelHexLine.ExtendedSegmentAddress = extendedSegmentAddress;
                    }
                    else if (IntelHexLine.Type != IntelHexRecordType.EOF)
                        throw new IntelHexParseException(string.Format("Line: {0}: Can't parse record type ({1})", lineIndx, IntelHexLine.Type));

                    // Only validated records reach _lines, and they keep file order, which
                    // Collapse relies on.
                    _lines.Add(IntelHexLine);
                }
            }

            // A file without any EOF record is rejected even if all other records are valid.
            if (!this._lines.Any(line => line.Type == IntelHexRecordType.EOF))
                throw new IntelHexParseException("No EOF record observed");
        }

        /// <summary>
        /// Adds bytes modulo 256 and returns the two's complement, so the record's bytes plus this
        /// value sum to zero; for the EOF record 00 00 00 01 the sum is 1 and the result is 0xFF.
        /// </summary>
        byte Checksum8(byte[] buf, int len)
        {
            int ndx;
            byte sum = 0;
            for (ndx = 0; ndx < len; ++ndx)
            {
                sum += buf[ndx];
            }
            // ~sum promotes to int, e.g. ~1 + 1 = -1, and the byte cast keeps the low eight bits,
            // 0xFF.
            sum = (byte)(~sum + 1);
            return sum;
        }
         
        /// <summary>
        /// Groups records into segments in file order; crntSegment starts at segment address 0 so
        /// data before any extended segment address record lands in segment 0.
        /// </summary>
        void Collapse()
        {
            UInt16 crntSegmentAddress = 0;
            // Held as int because Address plus length can reach 0x10000, which no 16-bit record
            // address can equal, so the next record always starts a new segment.
            int nextSegmentAddress = 0;
            DataSegment crntSegment = new DataSegment();
            foreach (IntelHexLine line in this._lines)
            {
                // The segment in progress is stored even if it has no data; the null-data filter
                // at the end discards such empties.
                if (line.Type == IntelHexRecordType.ExtendedSegmentAddress)
                {
                    this._segments.Add(crntSegment);
                    crntSegment = new DataSegment();
                    crntSegment.SegmentAddress = line.ExtendedSegmentAddress;
                    crntSegmentAddress = line.ExtendedSegmentAddress;
                    nextSegmentAddress = 0;
                }
                if (line.Type == IntelHexRecordType.Data)
                {
                    // A zero-length data record sets Data to an empty array rather than null, so
                    // it opens a segment that CheckSequence later rejects as shorter than 2 bytes.
                    if (crntSegment.Data == null)
                    {
                        crntSegment.SegmentOffset = line.Address;
                        crntSegment.Data = line.Data;
                        // E.g. a 16-byte record at 0x0100 expects the next one at 0x0110; a record
                        // at 0x0120 would open a new segment.
                        nextSegmentAddress = line.Address + line.Data.Count();
                    }
                    else
                    {
                        // Only a record at the expected address is appended to the current run, and
                        // only while the run stays under 0xFFFF bytes, so that its length, even after
                        // Align, fits the 16-bit length field. Any other record starts a new segment
                        // at the same segment address.
                        if (line.Address != nextSegmentAddress || crntSegment.Data.Length + line.Data.Length > 0xFFFE)
                        {
                            this._segments.Add(crntSegment);
                            crntSegment = new DataSegment();
                            crntSegment.SegmentAddress = crntSegmentAddress;
                            crntSegment.SegmentOffset = line.Address;
                            crntSegment.Data = line.Data;
                            nextSegmentAddress = line.Address + line.Data.Count();
                            continue;
                        }
                        crntSegment.Data = crntSegment.Data.Concat(line.Data).ToArray();
                        nextSegmentAddress = line.Address + line.Data.Count();
                    }
                }
                // Only segments that reach an EOF record or an address record are stored. Records
                // after the first EOF are ignored.
                if (line.Type == IntelHexRecordType.EOF)
                {
                    this._segments.Add(crntSegment);
                    crntSegment = null;
                    break;
                }
            }

            // Removes segments that never received data, such as the initial one when the file
            // opens with an extended segment address record.
            this._segments.RemoveAll(s => s.Data == null);
        }

        /// <summary>
        /// Must run before CheckSequence and MakeTargetExecutable, which both assume even lengths.
        /// </summary>
        void Align()
        {
            foreach (DataSegment segment in this._segments)
            {
                //Align offset
                if ((segment.SegmentOffset % 2) != 0)
                    throw new IntelHexParseException(string.Format("Unaligned segment found! @ {0:X4}:{1:X4}",
                        segment.SegmentAddress,
                        segment.SegmentOffset));
                // Odd-length data gets one zero byte appended, e.g. 3 bytes become 4; this padding
                // also appears in MakeBinImage output.
                if ((segment.Data.Length % 2) != 0)
                {
                    //Align data
                    byte[] align = new byte[segment.Data.Length + 1];
                    Buffer.BlockCopy(segment.Data, 0, align, 0, segment.Data.Length);
                    align[segment.Data.Length] = 0;
                    segment.Data = align;
                }
            }
        }

        /// <summary>
        /// Segments are checked in stored order, so a segment whose physical address is lower than
        /// the end of the one before it throws even when the two do not actually share bytes.
        /// </summary>
        void CheckSequence()
        {
            int nextStartAddress = 0;
            foreach (DataSegment segment in this._segments)
            {
                // The end address may be exactly 0x70000 but not beyond, e.g. a 16-byte segment at
                // 0x6FFF0 passes while one at 0x6FFF2 fails.
                if ((segment.PhysicalAddress + segment.Data.Length) > 0x70000)
                {
                    throw new Exception("Can't make image because it contains " +
                        "data overlapping bootrom RAM area (0x70000-0x7FFFF)");
                }
                //Overlapping segments
                if (segment.PhysicalAddress < nextStartAddress)
                    throw new Exception(string.Format("Overlapping segment found! @ {0:X4}:{1:X4}",
                        segment.SegmentAddress,
                        segment.SegmentOffset));
                if (segment.Data.Length < 2)
                    throw new Exception(string.Format("Segment less than 2 bytes found @ {0:X4}:{1:X4}",
                        segment.SegmentAddress,
                        segment.SegmentOffset));
                // Remembers the first free address after this segment for the overlap test on the
                // next one.
                nextStartAddress = segment.PhysicalAddress + segment.Data.Length;
            }
        }

        /// <summary>
        /// Produces, per segment, a header of four little-endian UInt16 values (marker, segment,
        /// offset, length) followed by the data, then a final two-byte terminator; one 16-byte
        /// segment gives 8 + 16 + 2 = 26 bytes.
        /// </summary>
        void MakeTargetExecutable()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);

            foreach (DataSegment segment in this._segments)
            {
                if ((segment.Data.Length % 2) != 0)
                    throw new Exception("Internal error - segment not aligned!");

                writer.Write(ValidSegmentMagic);
                writer.Write(segment.SegmentAddress);
                writer.Write(segment.SegmentOffset);
                // The length field is 16 bits; Collapse keeps segment data under 65536 bytes.
                writer.Write((UInt16)segment.Data.Count());
                writer.Write(segment.Data);
            }
            writer.Write(EndOfSegmentsMagic);

            // Disposing the reader also closes the shared MemoryStream, which is not used again
            // after the bytes are copied out.
            using (BinaryReader reader = new BinaryReader(writer.BaseStream))
            {
                //Seek to start of stream.
                reader.BaseStream.Position = 0;

                //Read from start of stream.
                this._executable = reader.ReadBytes((int)ms.Length);
            }
        }

        /// <summary>
        /// Requires a prior successful Process; each segment is copied to its physical address
        /// inside a buffer of size bytes preset to fillChar, and Buffer.BlockCopy throws if size is
        /// too small to hold a segment's end.
        /// </summary>
        public byte[] MakeBinImage(int size, byte fillChar)
        {
            var data = (from b in Enumerable.Repeat(fillChar, size) select b).ToArray();
            foreach (var e in this._segments)
            {
                Buffer.BlockCopy(e.Data, 0, data, e.PhysicalAddress, e.Data.Length);
            }
            return data;
        }

        /// <summary>
        /// Parsed records, filled by ParseFile and read only by Collapse.
        /// </summary>
        private List<IntelHexLine> _lines;
        /// <summary>
        /// Segments built by Collapse and adjusted in place by Align; all later steps and
        /// MakeBinImage read them.
        /// </summary>
        private List<DataSegment> _segments;
        private byte[] _executable;
    }
}
