/*
 * Serializes a list of Block objects into a TLV-style image: a 16-byte header, then each block as
 * a 16-byte header plus its Data bytes. GetArrayByBlockList reserves the header, appends each
 * block from GetOneBlockData, then fills in file type, block count and a checksum from
 * BinParamAccessor.CaculateCRC over everything after the header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PDLayer.Bin
{
    public class TlvBinParamAccessor
    {
        /// <summary>
        /// Returns false with a null array for a null or empty list. Header: file type 1001 in
        /// bytes 0-2, low 16 bits of the block count in 3-4, zeros in 5-11, checksum seeded with
        /// 0x5555 in 12-15.
        /// </summary>
        public static bool GetArrayByBlockList(List<Block> blocks, out byte[] tlvBinArray)
        {
            if ((blocks == null) || (blocks.Count < 1))
            {
                tlvBinArray = null;
                return false;
            }
            UInt16 fileType = 1001;
            UInt16 crcResult;
            int copyLength;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Seeking past the empty stream makes the first write zero-fill bytes 0-15,
                // leaving room for the header.
                memoryStream.Seek(0x10, SeekOrigin.Begin);
                for (int i = 0; i < blocks.Count; i++)
                {
                    byte[] blockData = GetOneBlockData(blocks[i]);
                    memoryStream.Write(blockData, 0, blockData.Length);
                }
                tlvBinArray = memoryStream.ToArray();
                copyLength = tlvBinArray.Length;
                tlvBinArray[0] = (byte)(fileType);
                tlvBinArray[1] = (byte)(fileType >> 8);
                tlvBinArray[2] = (byte)(fileType >> 16);

                tlvBinArray[3] = (byte)(blocks.Count);
                tlvBinArray[4] = (byte)(blocks.Count >> 8);
                crcResult = BinParamAccessor.CaculateCRC(tlvBinArray, 0x10, copyLength - 0x10, 0x5555);
                tlvBinArray[12] = (byte)(crcResult);
                tlvBinArray[13] = (byte)(crcResult >> 8);
                tlvBinArray[14] = (byte)(crcResult >> 16);
                tlvBinArray[15] = (byte)(crcResult >> 24);
            }
            return true;
        }
        /// <summary>
        /// Little-endian layout: whole block length at 0-3, TagAddr at 4-7, OffsetAddr at 8-11 (its
        /// default -1 becomes FF FF FF FF), low 16 bits of SleepTime at 12-13 and of OverTime at
        /// 14-15, then Data from offset 0x10.
        /// </summary>
        private static byte[] GetOneBlockData(Block block)
        {
            int blockDataLength = block.Data.Length + 16;
            int blockRawDataLength = block.Data.Length;
            int sleepTime = block.SleepTime;
            byte[] result = new byte[blockDataLength];
            result[0] = (byte)(blockDataLength);
            result[1] = (byte)(blockDataLength >> 8);
            result[2] = (byte)(blockDataLength >> 16);
            result[3] = (byte)(blockDataLength >> 24);

            result[4] = (byte)block.TagAddr;
            result[5] = (byte)(block.TagAddr >> 8);
            result[6] = (byte)(block.TagAddr >> 16);
            result[7] = (byte)(block.TagAddr >> 24);

            result[8] = (byte)block.OffsetAddr;
            result[9] = (byte)(block.OffsetAddr >> 8);
            result[10] = (byte)(block.OffsetAddr >> 16);
            result[11] = (byte)(block.OffsetAddr >> 24);

            result[12] = (byte)sleepTime;
            result[13] = (byte)(sleepTime >> 8);

            result[14] = (byte)block.OverTime;
            result[15] = (byte)(block.OverTime >> 8);

            Array.Copy(block.Data, 0, result, 0x10, blockRawDataLength);
            return result;
        }
    }
}
