/*
 * Produces the CD-Text lead-in sectors for a burn. On the first SendData the disk's CD-Text is
 * encoded into packets, and every three packet bytes become four six-bit bytes in m_data. SendData
 * then fills pool buffers by repeating that pattern.
 */
using System;
using System.Collections.Generic;
using Valvidor.Scsi;

namespace Valvidor.Burner
{
	class CDTextDataSource : DataSource
	{
		DiskBurnImage m_image;
		long m_start_sector;
		byte[] m_data;

		public CDTextDataSource(DiskBurnImage image, long start)
		{
			m_image = image;
			m_start_sector = start;
		}

		public override long SendData(WriteBufferPool pool, long start_sector, int sector_size, long lba)
		{
			long total = 0;
			int offset = 0;

			if (m_data == null)
			{
				EncodeBuffers();
			}

			// Counts the sectors from the start sector up to sector -150; for example, a start of
			// -4650 gives 4500.
			long size = -150 - m_start_sector;

			while (size > 0)
			{
				WriteBuffer w = pool.GetFreeBuffer();
				int s = (int)size;

				// A buffer too small for the rest takes only as many whole sectors as it holds.
				if (w.BufferSize < s * sector_size)
				{
					s = w.BufferSize / sector_size;
				}

				w.Zero();
				// The returned offset carries into the next buffer, so the repeating pattern
				// continues with no gap.
				offset = CopyDataToPoolBuffer(offset, w.BufferPtr, s * sector_size);

				w.DataSize = s;
				w.SectorSize = sector_size;
				w.LogicalBlockAddress = lba;
				w.SourceString = "CDText data source";
				pool.SendBufferToDevice(w);

				size -= s;
				lba += s;
				total += s;
			}

			return total;
		}

		public override long SectorCount
		{
			get
			{                   
				return -150 - m_start_sector;
			}
		}

		public override string Name
		{
			get
			{
				return "CDText Leadin";
			}
		}

		private int CopyDataToPoolBuffer(int offset, IntPtr ptr, int size)
		{
			int copy_size;
			int x = 0;

			while (x < size)
			{
				// Copies up to the end of m_data or of the request, then wraps to 0. With 288
				// bytes, offset 200 and size 200, it copies 88, wraps, copies 112 and returns 112.
				copy_size = m_data.GetLength(0) - offset;

				if (x + copy_size > size)
				{
					copy_size = size - x;
				}

				System.Runtime.InteropServices.Marshal.Copy(m_data, offset, ptr + x, copy_size);
				offset += copy_size;
				x += copy_size;
				
				if (offset == m_data.GetLength(0))
				{
					offset = 0;
				}
			}

			return offset;
		}

		private void EncodeBuffers()
		{
			CDTextEncoderDecoder cd_encoder = new CDTextEncoderDecoder(m_image.CDTextList, m_image.TrackCount);
			int i;

			for (i = 0; i < m_image.CDTextLanguageCount; i++)
			{
				cd_encoder.AddLanguage(m_image.GetCDTextLanguage(i));
			}

			int tnr = 1;
			foreach (TrackBurnImage t in m_image)
			{
				// Track text is numbered from 1 in list order, not by each track's TrackNumber.
				cd_encoder.SetTrackCDText(tnr++, t.CDTextList);
			}

			IList<CDTextBlock> blocks = cd_encoder.Encode();
			EncodeDataToSubchannels(blocks);
		}

		private void EncodeDataToSubchannels(IList<CDTextBlock> blocks)
		{
			int bytes = blocks.Count * 18;
			int m = blocks.Count % 4;

			// Repeats blocks until the packet count is a multiple of four. Six blocks give 108
			// bytes, doubled to 216, and then 288 after the 4/3 step.
			if (m == 0)
			{
				bytes *= 1;
			}
			else if (m == 2)
			{
				bytes *= 2;
			}
			else
			{
				bytes *= 4;
			}

			bytes = bytes * 4 / 3;
			m_data = new byte[bytes];

			int x = 0;

			for (int i = 0; i < bytes; i += 4)
			{
				int block_num = (x / 18) % blocks.Count;
				int byte_num = x % 18;
				CDTextBlock block = blocks[block_num];

				EightToSix(block.GetPacketByte(byte_num), block.GetPacketByte(byte_num + 1),
						   block.GetPacketByte(byte_num + 2), m_data, i);

				x += 3;
			}
		}

		private void EightToSix(byte b1, byte b2, byte b3, byte[] buf, int offset)
		{
			// Splits 24 bits into four six-bit values, so 0xFF 0x00 0xFF gives 0x3F 0x30 0x03
			// 0x3F.
			buf[offset] = (byte)((b1 >> 2) & 0x3f);
			buf[offset + 1] = (byte)(((b1 & 0x03) << 4) | ((b2 >> 4) & 0xf));
			buf[offset + 2] = (byte)(((b2 & 0x0f) << 2) | ((b3 >> 6) & 0x03));
			buf[offset + 3] = (byte)(b3 & 0x3f);
		}	
	}
}
