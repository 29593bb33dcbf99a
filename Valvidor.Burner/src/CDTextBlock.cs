using System;

namespace Valvidor.Burner
{
	/// <summary>
	/// One 18-byte CD-Text pack: pack type, track number, sequence number, block number and
	/// character position, 12 bytes of text, and the CRC of those 16 bytes, inverted, high byte
	/// first.
	/// </summary>
	public class CDTextBlock
	{
		byte[] m_packet;

		/// <summary>
		/// Takes the first 16 bytes of pack and adds the CRC.
		/// </summary>
		public CDTextBlock(byte[] pack)
		{
			m_packet = new byte[18];
			Array.Copy(pack, m_packet, 16);

			ushort crc = (ushort)~CDTextEncoderDecoder.Crc16(m_packet, 16);
			m_packet[16] = (byte)(crc >> 8);
			m_packet[17] = (byte)crc;
		}

		public byte GetPacketByte(int index)
		{
			return m_packet[index];
		}
	}
}
