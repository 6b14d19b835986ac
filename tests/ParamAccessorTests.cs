/*
 * Checks both writers byte for byte and the register-file reader on good and bad input. A register
 * file has a 64-byte header, with the total length at offset 4 and a 16-bit checksum at offset 8,
 * followed by blocks that each carry a 32-byte head before their data. A tagged file has a 16-byte
 * header and blocks with a 16-byte head. The checksum is a seeded 16-bit byte sum. It is tested
 * directly and then reused to give a truncated buffer a matching checksum, so only its block
 * structure is wrong.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PDLayer.Bin.Tests
{
    /// <summary>
    /// One test per job of the library, then the error paths the jobs rest on.
    /// </summary>
    public class ParamAccessorTests
    {
        /// <summary>
        /// Shared four-byte payload whose bytes sum to 782 (0x30E), which feeds the expected
        /// checksums below.
        /// </summary>
        private static readonly byte[] Data = { 0xAA, 0xBB, 0xCC, 0xDD };

        [Fact]
        public void BinWriterWritesHeaderAndBlock()
        {
            List<Block> blocks = new List<Block>
            {
                new Block() { RegisterAddr = 0x12345678, SleepTime = 0x0102, OverTime = 0x0304, Data = Data },
            };

            Assert.True(BinParamAccessor.GetArrayByBlockList(blocks, out byte[] bin));

            byte[] header = new byte[64];
            // Offset 4 holds the total length 0x64 = 100, which is the 64-byte header plus one
            // 36-byte block. The checksum 0x59AA is seed 0x5555 plus 0x455, where 0x455 is 327
            // from the block head plus 782 from Data.
            new byte[] { 0x52, 0x43, 0x43, 0x42, 0x64, 0, 0, 0, 0xAA, 0x59, 0xE9, 0x03 }.CopyTo(header, 0);
            Assert.Equal(header, bin.Take(64));
            byte[] block = new byte[36];
            // Little-endian block head: length 0x24 = 36 at offset 0, address at 6, data length 4
            // at 10, SleepTime at 14 and OverTime at 16. Zeros run up to the data at offset 32.
            new byte[] { 0x24, 0, 0, 0, 1, 0, 0x78, 0x56, 0x34, 0x12, 4, 0, 0, 0, 0x02, 0x01, 0x04, 0x03 }.CopyTo(block, 0);
            Data.CopyTo(block, 32);
            Assert.Equal(block, bin.Skip(64));
        }

        [Fact]
        public void BinReaderReadsBackWrittenBlocks()
        {
            // The second block has empty Data, so a block that is only its 32-byte head must still
            // parse.
            List<Block> blocks = new List<Block>
            {
                new Block() { RegisterAddr = 0x80001000, SleepTime = 500, Data = Data },
                new Block() { RegisterAddr = 0x20, SleepTime = 0, Data = new byte[0] },
            };
            BinParamAccessor.GetArrayByBlockList(blocks, out byte[] bin);

            Assert.True(BinParamAccessor.GetBlockListByArray(bin, out List<Block> read));

            Assert.Equal(2, read.Count);
            Assert.Equal(0x80001000u, read[0].RegisterAddr);
            Assert.Equal(500, read[0].SleepTime);
            Assert.Equal(Data, read[0].Data);
            Assert.Equal(0x20u, read[1].RegisterAddr);
            Assert.Empty(read[1].Data);

            // A bare header whose checksum bytes hold the seed 0x5555, the sum over zero body
            // bytes, parses to an empty list, not false.
            byte[] headerOnly = new byte[64];
            headerOnly[8] = 0x55;
            headerOnly[9] = 0x55;
            Assert.True(BinParamAccessor.GetBlockListByArray(headerOnly, out read));
            Assert.Empty(read);
        }

        [Fact]
        public void BinReaderRejectsBadInput()
        {
            List<Block> blocks = new List<Block>
            {
                new Block() { RegisterAddr = 1, Data = Data },
                new Block() { RegisterAddr = 2, Data = Data },
            };
            BinParamAccessor.GetArrayByBlockList(blocks, out byte[] bin);

            Assert.False(BinParamAccessor.GetBlockListByArray(null, out List<Block> read));
            // 63 bytes is one short of the 64-byte header.
            Assert.False(BinParamAccessor.GetBlockListByArray(new byte[63], out read));

            byte[] corrupt = (byte[])bin.Clone();
            // Flipping every bit of the last data byte changes the byte sum, so the stored
            // checksum no longer matches.
            corrupt[bin.Length - 1] ^= 0xFF;
            Assert.False(BinParamAccessor.GetBlockListByArray(corrupt, out read));

            // Cut the second block short and store the checksum of what remains.
            byte[] truncated = bin.Take(bin.Length - 2).ToArray();
            // Summing from offset 64 with seed 0x5555 matches how the header checksum is formed,
            // so the checksum test passes and the broken second block causes the failure.
            ushort crc = BinParamAccessor.CaculateCRC(truncated, 64, truncated.Length - 64, 0x5555);
            truncated[8] = (byte)crc;
            truncated[9] = (byte)(crc >> 8);
            Assert.False(BinParamAccessor.GetBlockListByArray(truncated, out read));
            // On failure the reader still outputs the blocks parsed before the cut one, here the
            // single block with address 1.
            Assert.Equal(1u, Assert.Single(read).RegisterAddr);
        }

        [Fact]
        public void ChecksumAddsBytesAndSeed()
        {
            // 0x5555 + 1 + 2 = 0x5558.
            Assert.Equal(0x5558, BinParamAccessor.CaculateCRC(new byte[] { 0x01, 0x02 }, 0, 2, 0x5555));
            // 0xFFFF + 0xFF + 2 = 0x10100, which wraps to 0x0100 in 16 bits.
            Assert.Equal(0x0100, BinParamAccessor.CaculateCRC(new byte[] { 0xFF, 0x02 }, 0, 2, 0xFFFF));
            // Offset 1 with count 2 reaches past the two-byte array, and the result is 0 rather
            // than a partial sum.
            Assert.Equal(0, BinParamAccessor.CaculateCRC(new byte[] { 0x01, 0x02 }, 1, 2, 0x5555));
        }

        [Fact]
        public void TlvWriterWritesHeaderAndBlock()
        {
            List<Block> blocks = new List<Block>
            {
                new Block() { TagAddr = 0x11223344, OffsetAddr = 8, SleepTime = 0x0102, OverTime = 0x0304, Data = Data },
            };

            Assert.True(TlvBinParamAccessor.GetArrayByBlockList(blocks, out byte[] tlv));

            // The checksum at offset 12 is 0x5933: seed 0x5555 plus 990 (0x3DE), the sum of the 20
            // block bytes.
            Assert.Equal(new byte[] { 0xE9, 0x03, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0x33, 0x59, 0, 0 }, tlv.Take(16));
            // Block head: length 0x14 = 20, then TagAddr and OffsetAddr as four bytes each and
            // SleepTime and OverTime as two each. The data follows directly at offset 16.
            Assert.Equal(new byte[] { 0x14, 0, 0, 0, 0x44, 0x33, 0x22, 0x11, 8, 0, 0, 0, 0x02, 0x01, 0x04, 0x03, 0xAA, 0xBB, 0xCC, 0xDD }, tlv.Skip(16));
        }

        [Fact]
        public void WritersRefuseNullOrEmptyList()
        {
            // Both writers treat null and empty lists alike, returning false with the out array
            // set to null.
            Assert.False(BinParamAccessor.GetArrayByBlockList(null, out byte[] bin));
            Assert.Null(bin);
            Assert.False(BinParamAccessor.GetArrayByBlockList(new List<Block>(), out bin));
            Assert.Null(bin);
            Assert.False(TlvBinParamAccessor.GetArrayByBlockList(null, out bin));
            Assert.Null(bin);
            Assert.False(TlvBinParamAccessor.GetArrayByBlockList(new List<Block>(), out bin));
            Assert.Null(bin);
        }
    }
}
