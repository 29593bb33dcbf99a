/*
 * Packs and unpacks the big-endian 16-, 24- and 32-bit integers of MMC command blocks and replies
 * at a byte offset. Each Put writes its top byte and hands the rest to the next smaller Put, so
 * Put32 ends in Put16.
 */
using System;

namespace Valvidor.Scsi
{
    /// <summary>
    /// Reads and writes the big-endian integers of MMC command blocks and replies.
    /// </summary>
    internal static class ByteOrder
    {
        public static int Get16(byte[] b, int offset)
        {
            return (b[offset] << 8) | b[offset + 1];
        }

        public static int Get24(byte[] b, int offset)
        {
            return (b[offset] << 16) | (b[offset + 1] << 8) | b[offset + 2];
        }

        public static int Get32(byte[] b, int offset)
        {
            // With a top byte of 80h or more, the shift by 24 gives a negative int.
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }

        public static void Put16(byte[] b, int offset, long value)
        {
            b[offset] = (byte)(value >> 8);
            // The byte casts keep only the low 8 bits, so higher bits are dropped: Put16 of 12345h
            // writes 23h, 45h.
            b[offset + 1] = (byte)value;
        }

        public static void Put24(byte[] b, int offset, long value)
        {
            b[offset] = (byte)(value >> 16);
            Put16(b, offset + 1, value);
        }

        public static void Put32(byte[] b, int offset, long value)
        {
            b[offset] = (byte)(value >> 24);
            Put24(b, offset + 1, value);
        }
    }
}
