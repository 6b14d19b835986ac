/*
 * Converts between a list of Block objects and a binary image made of a 64-byte file header
 * followed by back-to-back blocks, each a 32-byte header plus its Data bytes. GetArrayByBlockList
 * writes the blocks, then patches length, checksum and file type into the header;
 * GetBlockListByArray verifies that checksum and splits the blocks back out. Both sides run
 * CaculateCRC over bytes 0x40 onward seeded with 0x5555, so the reader accepts what the writer
 * produced. Only RegisterAddr, SleepTime and Data are read back; other Block fields keep their
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PDLayer.Bin
{
    public class BinParamAccessor
    {
        /// <summary>
        /// Fails on null input, input under 64 bytes, a checksum mismatch with bytes 8-9, or a bad
        /// block length; in that last case BlockList keeps the blocks parsed before it. A 64-byte
        /// file whose stored checksum is 0x5555 yields an empty list.
        /// </summary>
        public static bool GetBlockListByArray(byte[] binArray, out List<Block> BlockList)
        {
            BlockList = new List<Block>();
            byte[] blockDataArray = null;
            byte[] blockRawDataArray = null;

            int blockDataIndex = 0x40;
            int blockDataLength = 0;

            if (binArray == null || binArray.Length < 64)
            {
                return false;
            }

            UInt16 crcCaculate = CaculateCRC(binArray, 64, binArray.Length - 64, 0x5555);
            UInt16 crc = (UInt16)((binArray[9] << 8) + binArray[8]);
            if (crcCaculate != crc)
            {
                return false;
            }

            while (blockDataIndex < binArray.Length)
            {
                if (binArray.Length - blockDataIndex < 4)
                {
                    return false;
                }
                // Little-endian length of the whole block including its 32-byte header: bytes 24
                // 00 00 00 give 36, so 4 data bytes. A set top bit makes it negative, which the <
                // 0x20 test rejects.
                blockDataLength = binArray[blockDataIndex] + (binArray[blockDataIndex + 1] << 8) + (binArray[blockDataIndex + 2] << 16) + (binArray[blockDataIndex + 3] << 24);
                if (blockDataLength < 0x20 || blockDataLength > binArray.Length - blockDataIndex)
                {
                    return false;
                }
                blockDataArray = new byte[blockDataLength];
                Array.Copy(binArray, blockDataIndex, blockDataArray, 0, blockDataLength);
                blockRawDataArray = new byte[blockDataArray.Length - 0x20];
                Array.Copy(blockDataArray, 0x20, blockRawDataArray, 0, blockRawDataArray.Length);
                blockDataIndex += blockDataLength;

                // Read from the same offsets GetOneBlockData writes them to.
                uint registerAddr = (uint)(blockDataArray[6] + (blockDataArray[7] << 8) + (blockDataArray[8] << 16) + (blockDataArray[9] << 24));
                int sleepTime = blockDataArray[14] + (blockDataArray[15] << 8);

                BlockList.Add(new Block()
                {
                    Data = blockRawDataArray,
                    SleepTime = sleepTime,
                    RegisterAddr = registerAddr,
                });
            }
            return true;
        }
        /// <summary>
        /// Writes ASCII RCCB at 0-3, total image length at 4-7, checksum at 8-9 and file type 1001
        /// at 10-11.
        /// </summary>
        public static bool GetArrayByBlockList(List<Block> blocks, out byte[] binArray)
        {
            if ((blocks == null) || (blocks.Count < 1))
            {
                binArray = null;
                return false;
            }
            UInt16 fileType = 1001;
            UInt16 crcResult;
            int copyLength;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                byte[] prefix = Encoding.ASCII.GetBytes("RCCB");
                memoryStream.Write(prefix, 0, prefix.Length);
                // Writing after seeking past the end makes MemoryStream zero-fill the gap,
                // reserving the header for patching once all blocks are written.
                memoryStream.Seek(0x40, SeekOrigin.Begin);
                for (int i = 0; i < blocks.Count; i++)
                {
                    byte[] blockData = GetOneBlockData(blocks[i]);
                    memoryStream.Write(blockData, 0, blockData.Length);
                }
                binArray = memoryStream.ToArray();
                copyLength = binArray.Length;
                binArray[4] = (byte)(copyLength);
                binArray[5] = (byte)(copyLength >> 8);
                binArray[6] = (byte)(copyLength >> 16);
                binArray[7] = (byte)(copyLength >> 24);
                crcResult = CaculateCRC(binArray, 0x40, copyLength - 0x40, 0x5555);
                binArray[8] = (byte)crcResult;
                binArray[9] = (byte)(crcResult >> 8);
                binArray[10] = (byte)(fileType);
                binArray[11] = (byte)(fileType >> 8);
            }
            return true;
        }
        /// <summary>
        /// Header fields are little-endian: block length at 0-3, type 1 at 4-5, RegisterAddr at
        /// 6-9, Data length at 10-13, low 16 bits of SleepTime at 14-15 and of OverTime at 16-17,
        /// bytes 18-31 zero.
        /// </summary>
        private static byte[] GetOneBlockData(Block block)
        {
            int blockDataLength = block.Data.Length + 32;
            int blockTypeBID = 1;
            int blockRawDataLength = block.Data.Length;
            int sleepTime = block.SleepTime;
            byte[] result = new byte[blockDataLength];
            result[0] = (byte)(blockDataLength);
            result[1] = (byte)(blockDataLength >> 8);
            result[2] = (byte)(blockDataLength >> 16);
            result[3] = (byte)(blockDataLength >> 24);

            result[4] = (byte)blockTypeBID;
            result[5] = (byte)(blockTypeBID >> 8);

            result[6] = (byte)block.RegisterAddr;
            result[7] = (byte)(block.RegisterAddr >> 8);
            result[8] = (byte)(block.RegisterAddr >> 16);
            result[9] = (byte)(block.RegisterAddr >> 24);

            result[10] = (byte)blockRawDataLength;
            result[11] = (byte)(blockRawDataLength >> 8);
            result[12] = (byte)(blockRawDataLength >> 16);
            result[13] = (byte)(blockRawDataLength >> 24);

            result[14] = (byte)sleepTime;
            result[15] = (byte)(sleepTime >> 8);

            result[16] = (byte)block.OverTime;
            result[17] = (byte)(block.OverTime >> 8);

            Array.Copy(block.Data, 0, result, 0x20, blockRawDataLength);
            return result;
        }
        /// <summary>
        /// Sums the bytes into a 16-bit value that wraps modulo 65536, then adds extenal: bytes FF
        /// 01 with 0x5555 give 0x0100 + 0x5555 = 0x5655. A range past the array end returns 0.
        /// </summary>
        public static UInt16 CaculateCRC(byte[] array, int offset, int count, UInt16 extenal)
        {
            UInt16 result = 0;
            if ((offset + count) > array.Length)
            {
                return result;
            }
            for (int i = 0; i < count; i++)
            {
                result += array[offset + i];
            }
            result += extenal;
            return result;
        }
    }
}
