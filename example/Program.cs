/*
 * Builds three register-write blocks, serializes them with BinParamAccessor and saves them as
 * register.bin. It then reads the file back, throws if the parser returns false, and prints the
 * checksum and each parsed block. Finally it serializes two tag-addressed blocks with
 * TlvBinParamAccessor into tagged.bin and prints its size.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PDLayer.Bin.Example
{
    /// <summary>
    /// Writes a register-write file, reads it back from disk, then writes a tagged-value file.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            List<Block> registerBlocks = new List<Block>
            {
                new Block() { RegisterAddr = 0x40001000, SleepTime = 10, OverTime = 100, Data = new byte[] { 0x01, 0x00, 0x00, 0x00 } },
                new Block() { RegisterAddr = 0x40001004, SleepTime = 0, OverTime = 100, Data = new byte[] { 0xFF, 0x7F } },
                new Block() { RegisterAddr = 0x40002000, SleepTime = 250, OverTime = 500, Data = new byte[] { 0xDE, 0xAD, 0xBE, 0xEF } },
            };
            // The boolean result is not checked here. The tests show the writer returns false for
            // a null or empty list, and this list has three items.
            BinParamAccessor.GetArrayByBlockList(registerBlocks, out byte[] binArray);
            File.WriteAllBytes("register.bin", binArray);

            byte[] fromDisk = File.ReadAllBytes("register.bin");
            // The bytes read from disk are parsed rather than binArray, so the whole file round
            // trip is exercised. The tests show false for a missing or short buffer, a checksum
            // mismatch and a truncated block.
            if (!BinParamAccessor.GetBlockListByArray(fromDisk, out List<Block> readBlocks))
            {
                throw new InvalidDataException("register.bin could not be read back");
            }
            // Header bytes 8 and 9 hold the 16-bit checksum low byte first. It equals 0x5555 plus
            // the sum of every byte after the 64-byte header, wrapped to 16 bits.
            Console.WriteLine("register.bin: {0} bytes, checksum 0x{1:X4}", fromDisk.Length, fromDisk[8] + (fromDisk[9] << 8));
            foreach (Block block in readBlocks)
            {
                Console.WriteLine("  address 0x{0:X8}  wait {1} ms  data {2}", block.RegisterAddr, block.SleepTime, Convert.ToHexString(block.Data));
            }

            // Tagged blocks leave RegisterAddr unset and use TagAddr and OffsetAddr instead. The
            // first one also leaves SleepTime at its default.
            List<Block> taggedBlocks = new List<Block>
            {
                new Block() { TagAddr = 0x0101, OffsetAddr = 0, Data = new byte[] { 0x05 } },
                new Block() { TagAddr = 0x0102, OffsetAddr = 4, SleepTime = 20, Data = new byte[] { 0x10, 0x27, 0x00, 0x00 } },
            };
            TlvBinParamAccessor.GetArrayByBlockList(taggedBlocks, out byte[] tlvArray);
            File.WriteAllBytes("tagged.bin", tlvArray);
            Console.WriteLine("tagged.bin: {0} bytes", tlvArray.Length);
        }
    }
}
