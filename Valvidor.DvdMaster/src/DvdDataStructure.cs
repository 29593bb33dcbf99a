using System;
using System.Text;

namespace Valvidor.DvdMaster
{
    #region BadDataStructureException

    /// <summary>
    /// This exception is thrown when we have a bad DVD disk structure.
    /// </summary>
    public class BadDataStructureException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the BadDataStructureException class.
        /// </summary>
        /// <param name="field">the name of the field that failed</param>
        /// <param name="offset">the offset relative to the disk that failed</param>
        /// <param name="msg">an error message</param>
        public BadDataStructureException(string field, int offset, string msg)
            : base(String.Concat("bad data structure for field '", field, "', at offset ", offset.ToString(), ", ", msg))
        {
        } // BadDataStructureException(field,offset,msg)

    } // class BadDataStructureException

    #endregion

    /// <summary>
    /// The base class for all DVD data structure objects.
    /// </summary>
    public class DvdDataStructure
    {
        #region extract string, or unsigned 8-bit, 4-byte and 2-bytes value

        /// <summary>
        /// Extracts a string from the DVD information table.
        /// </summary>
        /// <param name="data">the data block containing the structure</param>
        /// <param name="offset">the offset from the beginning of the data block</param>
        /// <param name="len">the length of the string in bytes</param>
        /// <returns>a string with the extracted value</returns>
        public string ExtractString(byte[] data, ref int offset, int len)
        {
            // Reads exactly len bytes with no trimming, so a padded field keeps its padding and
            // any trailing zero bytes. Bytes above 127 come back as '?' under ASCII decoding.
            string result = Encoding.ASCII.GetString(data, offset, len);
            // Advances the caller's cursor past the field, so each Extract call picks up where the
            // previous one stopped. The field order in the callers therefore has to match the
            // on-disk layout.
            offset += len;
            return result;
        } // ExtractString(data,offset,len)

        /// <summary>
        /// Extracts an unsigned 8-byte value from the DVD information table.
        /// </summary>
        /// <param name="data">the data block containing the structure</param>
        /// <param name="offset">the offset from the beginning of the data block</param>
        /// <returns>an unsigned 64-bit value</returns>
        /// <remarks>
        /// stores the most significant word in the first (lower) address and least significant
        /// word in the second (higher) address
        /// </remarks>
        public ulong ExtractUInt8(byte[] data, ref int offset)
        {
            // Big-endian: the first byte becomes the top eight bits. Bytes 01 02 03 04 05 06 07 08
            // give 0x0102030405060708. The 8 in the name counts bytes, as in ExtractUInt4.
            ulong hword = 0U;
            // Each byte is cast to ulong before the shift, because a shift on a byte would promote
            // it to int, and an int shift by 32 or more wraps the count.
            hword |= (ulong)data[offset++] << 56;
            hword |= (ulong)data[offset++] << 48;
            hword |= (ulong)data[offset++] << 40;
            hword |= (ulong)data[offset++] << 32;
            hword |= (ulong)data[offset++] << 24;
            hword |= (ulong)data[offset++] << 16;
            hword |= (ulong)data[offset++] << 8;
            hword |= (ulong)data[offset++];
            return hword;
        } // ExtractUInt8(data,offset)

        /// <summary>
        /// Extracts an unsigned 4-byte value from the DVD information table.
        /// </summary>
        /// <param name="data">the data block containing the structure</param>
        /// <param name="offset">the offset from the beginning of the data block</param>
        /// <returns>an unsigned 32-bit value</returns>
        /// <remarks>
        /// stores the most significant word in the first (lower) address and least significant
        /// word in the second (higher) address
        /// </remarks>
        public uint ExtractUInt4(byte[] data, ref int offset)
        {
            // Big-endian: bytes 00 00 01 2C give 0x0000012C, which is 300. The offset moves
            // forward by 4.
            uint hword = 0U;
            // Cast to uint before shifting by 24 so that a top byte of 0x80 or above does not
            // produce a negative int.
            hword |= (uint)data[offset++] << 24;
            hword |= (uint)data[offset++] << 16;
            hword |= (uint)data[offset++] << 8;
            hword |= data[offset++];
            return hword;
        } // ExtractUInt4(data,offset)

        /// <summary>
        /// Extracts an unsigned 2-byte value from the DVD information table.
        /// </summary>
        /// <param name="data">the data block containing the structure</param>
        /// <param name="offset">the offset from the beginning of the data block</param>
        /// <returns>an unsigned 16-bit value extracted from the byte array</returns>
        public ushort ExtractUInt2(byte[] data, ref int offset)
        {
            // Big-endian: bytes 12 34 give 0x1234, which is 4660. The offset moves forward by 2.
            ushort word = 0;
            // The shift happens in int and is then narrowed to ushort; the result is at most
            // 0xFF00, so nothing is lost.
            word |= (ushort)(data[offset++] << 8);
            word |= data[offset++];
            return word;
        } // ExtractUInt2(data,offset)

        #endregion

    } // class DvdDataStructure

} // namespace Valvidor.DvdMaster
