/*
 * Decodes an audio file through an ACM conversion, using an AudioHeaderReader to find the encoded
 * data and describe its format. The constructor only parses the header. ScanInputFile creates and
 * opens m_converter, so it must succeed before Read or Rewind are called. It decodes the whole
 * file once to count the output bytes for ByteCount, raising ScanProgressChanged as the source
 * position advances, then rewinds so later reads start at the beginning of the data. Read hands
 * each request to the 32-bit or 64-bit conversion call chosen by the x64 flag.
 */
using System;
using Valvidor.Audio.Acm;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using Valvidor.Logging;
using WaveFormat = Valvidor.Audio.Acm.AcmInterface.WaveFormat;

namespace Valvidor.Audio
{
    public partial class AcmReader : AudioReader
    {
        /// <summary>
        /// Set at construction; decides whether Read calls ConvertData32 or ConvertData64.
        /// </summary>
        private bool                    m_x64;
        private AcmFileSource           m_source;
        /// <summary>
        /// The last percentage reported. It starts at 0, so a 0% event is never raised.
        /// </summary>
        private int                     m_progress;
        private long                    m_file_size;
        private AudioHeaderReader       m_header_reader;
        private AcmConversion           m_converter;
        /// <summary>
        /// The total decoded bytes counted by ScanInputFile; 0 until a scan completes.
        /// </summary>
        private long                    m_byte_count;

        protected AcmManager            m_acm_manager;
        protected string                m_filename;

        public override string Name     { get { return m_filename; } }
        public override int PreferredReadSize { get { return 2352; } }
        public override long ByteCount { get { return m_byte_count; } }
        public override string FileTypeString   { get { return m_header_reader.FileTypeString; } }

        internal AcmReader(
            bool x64,
            AcmManager mgr,
            string filename,
            AudioHeaderReader header)
        {
            m_x64 = x64;
            m_acm_manager = mgr;
            m_filename = filename;

            m_header_reader = header;

            // lets create our converter
            m_converter = null;

            // The header is parsed here, so an exception from the header reader, such as
            // InvalidFileFormat for a malformed WAV file, escapes from the constructor.
            m_header_reader.ReadHeader(filename);
        }

        public override int Read(nint buffer, int count)
        {
            if (!m_x64)
            {
                return m_converter.ConvertData32(buffer, count);
            }
            else
            {
                return m_converter.ConvertData64(buffer, count);
            }
        }

        public override bool Rewind()
        {
            return m_converter.Rewind();
        }

        public override bool ScanInputFile(out short tlmin, out short tlmax, out short trmin, out short trmax)
        {
            FileInfo info = new FileInfo(m_filename);

            // initialize min and max
            tlmin = 0;
            // The scan below never updates these, so all four come back as 0.
            tlmax = 0;
            trmin = 0;
            trmax = 0;

            try
            {
                // If the length can't be read, 0 turns off progress reporting in CalcProgress
                // instead of failing the scan.
                m_file_size = info.Length;
            }
            catch (Exception)
            {
                m_file_size = 0;
            }

            // Same size as PreferredReadSize.
            int cnt = 2352;

            IntPtr cbuf = IntPtr.Zero;

            // create the converter
            if (!CreateConverter())
            {
                return false;
            }

            // now open so that we can read
            if (!m_converter.OpenAcmConverter(null))
            {
                return false;
            }

            m_acm_manager.LogConvertCreate(m_converter);

            long length;

            try
            {
                // allocate a read buffer
                cbuf = Marshal.AllocHGlobal(cnt);

                // loop until we read all we need to read
                length = 0;

                int read;

                // Read returns decoded bytes, and a return of 0 ends the loop. The total is
                // therefore the size of the decoded output, not of the input file.
                do
                {
                    // read data
                    read = Read(cbuf, cnt);
                    length += read;

                    // calc progress
                    CalcProgress();
                } while (read != 0);
            }
            finally
            {
                if (cbuf != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(cbuf);
                }
            }

            m_byte_count = length;

            // Returns the converter to the start of the data so the first Read after the scan gets
            // the beginning of the audio.
            m_converter.Rewind();

            return true;
        }

        /// <summary>
        /// Opens the source over the header's data range, which stays unbounded at long.MaxValue
        /// when the header reader never sets an end. It gives the converter the header's buffer
        /// size and format blob as input, and GetOutputFormat's format as output. It returns false
        /// only when the source can't be opened.
        /// </summary>
        private bool CreateConverter()
        {
            // open the source file
            m_source = new AcmFileSource();
            if (!m_source.Open(m_filename, m_header_reader.AudioDataPosition, m_header_reader.AudioDataEnd))
            {
                return false;
            }

            // create our converter
            m_converter = new AcmConversion(m_x64, m_source);
            m_converter.SetBufferSizes(m_header_reader.BufferSize, 0);

            m_converter.SetFormats(m_header_reader.DataFormat, GetOutputFormat());

            return true;
        }

        private void CalcProgress()
        {
            if (m_file_size == 0)
            {
                return;
            }

            if (ScanProgressChanged == null)
            {
                return;
            }

            // For example, position 5,000,000 in a 20,000,000-byte file gives 25. The event fires
            // only when this whole-number percent changes.
            int p = (int)(m_source.FilePosition * 100 / m_file_size);

            if (p != m_progress)
            {
                m_progress = p;

                ScanProgressChanged(this, new ProgressChangedEventArgs(m_progress, null));
            }
        }
    }
}
