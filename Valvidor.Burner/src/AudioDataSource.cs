using System;
using System.IO;
using Valvidor.Audio;

namespace Valvidor.Burner
{
	/// <summary>
	/// Sends the CD audio that an AudioReader decodes, in whole sectors; the last sector is
	/// padded with zeros. The reader's ScanInputFile must have run, so its length is known.
	/// </summary>
	public class AudioDataSource : DataSource
	{
		AudioReader m_reader;

		public AudioDataSource(AudioReader reader)
		{
			m_reader = reader;
		}

		public override string Name
		{
			get
			{
				return Path.GetFileName(m_reader.Name);
			}
		}

		public override long SectorCount
		{
			get
			{
				// Rounds up to whole 2352-byte sectors, e.g. 5000 bytes gives 3.
				return (m_reader.ByteCount + 2351) / 2352;
			}
		}

		/// <summary>
		/// Reads the audio from its start, each buffer carrying as many whole sectors as fit.
		/// </summary>
		public override long SendData(WriteBufferPool pool, long start_sector, int sector_size, long lba)
		{
			long total = 0;
			long size = (m_reader.ByteCount + sector_size - 1) / sector_size;

			if (!m_reader.Rewind())
			{
				throw new Exception("cannot rewind audio file '" + m_reader.Name + "'");
			}

			while (size > 0)
			{
				WriteBuffer w = pool.GetFreeBuffer();
				int s = (int)Math.Min(size, w.BufferSize / sector_size);
				int filled = 0;
				int read;

				w.Zero();
				while (filled < s * sector_size && (read = m_reader.Read(w.BufferPtr + filled, s * sector_size - filled)) > 0)
				{
					filled += read;
				}

				w.DataSize = s;
				w.SectorSize = sector_size;
				w.LogicalBlockAddress = lba;
				w.SourceString = "Audio data source";
				pool.SendBufferToDevice(w);

				size -= s;
				lba += s;
				total += s;
			}

			return total;
		}
	}
}
