/*
 * Checks how IntelHex parses Intel HEX text into a segmented Image and a flat binary, and which
 * inputs it rejects with which message. Record builds one valid line. Process writes the lines to
 * a temp file, runs IntelHex.Process on it and deletes the file even when parsing throws. The
 * tests then compare Image byte for byte. In the expected values, each Image segment is 0x01 0x65,
 * a 16-bit segment, a 16-bit offset and a 16-bit length, each little-endian, then the data, and
 * the image ends with 0x02 0x65.
 */
using System;
using System.IO;
using System.Linq;
using ConsoleApplication1;
using Xunit;

namespace EodPgm.Tests
{
    /// <summary>
    /// The job "Open HEX file": IntelHex.Process on a file, then Image and MakeBinImage, as the
    /// form uses them.
    /// </summary>
    public class IntelHexTests
    {
        /// <summary>
        /// One record line, with its checksum worked out so that all its bytes add up to zero.
        /// </summary>
        internal static string Record(int type, int address, params byte[] data)
        {
            // Fields in record order: length, address high byte and low byte, type, then the data;
            // the address is cut to 16 bits.
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToArray();
            // Two's complement of the byte sum: for 04 00 00 00 01 02 03 04 the sum is 0x0E, which
            // gives checksum 0xF2.
            var checksum = (byte)-bytes.Sum(b => b);
            return ":" + string.Concat(bytes.Concat(new[] { checksum }).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Type 1 with no data at address 0: the bytes 00 00 00 01 sum to 1, so the checksum is
        /// 0xFF and the line is :00000001FF.
        /// </summary>
        internal static readonly string Eof = Record(1, 0);

        internal static IntelHex Process(params string[] lines)
        {
            var fileName = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(fileName, lines);
                var ihex = new IntelHex();
                ihex.Process(fileName);
                return ihex;
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        static byte[] Bytes(int from, int count)
        {
            // Each byte is its index cut to a byte, so Bytes(i*16, 16) in a record at offset i*16
            // puts the low byte of each address at that address.
            return Enumerable.Range(from, count).Select(i => (byte)i).ToArray();
        }

        [Fact]
        public void OpenHexFile_BuildsSegmentedImageAndFlatImage()
        {
            // Segment 0 at 0x0100 gives the first run. The type-2 record sets segment 0x1000, and
            // the records at 0x0020 (16 bytes) and 0x0030 (2 bytes) are contiguous, so they merge
            // into one 18-byte run with length field 12 00.
            var ihex = Process(
                Record(0, 0x0100, 1, 2, 3, 4),
                Record(2, 0, 0x10, 0x00),
                Record(0, 0x0020, Bytes(0x10, 16)),
                Record(0, 0x0030, 0x20, 0x21),
                Eof);

            var expected = new byte[] { 0x01, 0x65, 0x00, 0x00, 0x00, 0x01, 0x04, 0x00, 1, 2, 3, 4 }
                .Concat(new byte[] { 0x01, 0x65, 0x00, 0x10, 0x20, 0x00, 0x12, 0x00 }).Concat(Bytes(0x10, 18))
                .Concat(new byte[] { 0x02, 0x65 });
            Assert.Equal(expected, ihex.Image);

            // The flat address is segment*16 + offset: 0x1000*16 + 0x20 = 0x10020; every byte not
            // covered keeps the fill 0xFF.
            var bin = ihex.MakeBinImage(0x10040, 0xFF);
            var flat = Enumerable.Repeat((byte)0xFF, 0x10040).ToArray();
            new byte[] { 1, 2, 3, 4 }.CopyTo(flat, 0x100);
            Bytes(0x10, 18).CopyTo(flat, 0x10020);
            Assert.Equal(flat, bin);
        }

        [Fact]
        public void OddLengthIsPaddedAndGapStartsNewSegment()
        {
            var ihex = Process(
                Record(0, 0x0000, 0xA1, 0xA2, 0xA3),
                Record(0, 0x0010, 0xB1, 0xB2),
                Eof);

            // The 3-byte run is padded with 0x00 to length 4; the record at 0x0010 does not follow
            // on from it, so it opens a second segment.
            var expected = new byte[] {
                0x01, 0x65, 0x00, 0x00, 0x00, 0x00, 0x04, 0x00, 0xA1, 0xA2, 0xA3, 0x00,
                0x01, 0x65, 0x00, 0x00, 0x10, 0x00, 0x02, 0x00, 0xB1, 0xB2,
                0x02, 0x65 };
            Assert.Equal(expected, ihex.Image);
        }

        [Fact]
        public void RunOf64KiBIsSplitSoEachLengthFitsItsField()
        {
            // 0x1000 records of 16 bytes from 1000:0000 make one contiguous run of 0x10000 bytes,
            // one more than a 16-bit length can hold.
            var lines = new[] { Record(2, 0, 0x10, 0x00) }
                .Concat(Enumerable.Range(0, 0x1000).Select(i => Record(0, i * 16, Bytes(i * 16, 16))))
                .Concat(new[] { Eof });
            var ihex = Process(lines.ToArray());

            // The run is cut after 0xFFF0 bytes (length F0 FF), and the remaining 16 bytes form a
            // segment at 1000:FFF0.
            var expected = new byte[] { 0x01, 0x65, 0x00, 0x10, 0x00, 0x00, 0xF0, 0xFF }.Concat(Bytes(0, 0xFFF0))
                .Concat(new byte[] { 0x01, 0x65, 0x00, 0x10, 0xF0, 0xFF, 0x10, 0x00 }).Concat(Bytes(0xFFF0, 16))
                .Concat(new byte[] { 0x02, 0x65 });
            Assert.Equal(expected, ihex.Image);
        }

        [Theory]
        [InlineData("Line: 1: Incorrect checksum", ":0400000001020304F1")]
        [InlineData("Line: 1: Line doesn't start with ':'", "0400000001020304F2")]
        [InlineData("Line: 1: Can't parse record length (ZZ)", ":ZZ00000001020304F2")]
        [InlineData("Line: 1: Can't parse extended segment address ( 1 0)", ":02000002 1 0FB")]
        [InlineData("No EOF record observed", ":0400000001020304F2")]
        // The line number counts blank lines too.
        [InlineData("Line: 4: Line doesn't start with ':'", "", ":0400000001020304F2", "", "x")]
        public void ParseErrorsNameTheFault(string message, params string[] lines)
        {
            // The field that fails to parse appears verbatim in the message, as ZZ and " 1 0"
            // show; a valid record with no EOF line gives a message with no line number.
            var exception = Assert.Throws<IntelHexParseException>(() => Process(lines));
            Assert.Equal(message, exception.Message);
        }

        [Fact]
        public void SegmentRulesRejectBadLayouts()
        {
            // The odd offset 0x0101 is rejected, while the even offsets 0x0100 and 0x0010 used
            // above are accepted.
            var unaligned = Assert.Throws<IntelHexParseException>(() => Process(Record(0, 0x0101, 1, 2), Eof));
            Assert.Equal("Unaligned segment found! @ 0000:0101", unaligned.Message);

            // A record that goes back inside the current run overlaps it.
            var overlap = Assert.Throws<Exception>(() => Process(Record(0, 0x0000, Bytes(0, 16)), Record(0, 0x0008, 1, 2), Eof));
            // Assert.Throws matches the exact type, so the overlap and past-end faults are plain
            // Exception, not IntelHexParseException; the position is printed as segment:offset in
            // four hex digits each.
            Assert.Equal("Overlapping segment found! @ 0000:0008", overlap.Message);

            // 6FFF:0000 + 16 bytes ends at 0x70000, which is allowed; 6FFF:0002 does not.
            Process(Record(2, 0, 0x6F, 0xFF), Record(0, 0x0000, Bytes(0, 16)), Eof);
            // Only part of this message is checked, with Contains.
            var pastEnd = Assert.Throws<Exception>(() => Process(Record(2, 0, 0x6F, 0xFF), Record(0, 0x0002, Bytes(0, 16)), Eof));
            Assert.Contains("bootrom RAM area", pastEnd.Message);
        }
    }
}
