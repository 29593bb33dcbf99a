using System;
using System.Runtime.InteropServices;

namespace Valvidor.Audio.Acm
    {
    public partial class AcmDriver
        {
        /// <summary>
        /// Opens the driver and keeps its handle; flags gets the driver's support flags.
        /// </summary>
        public bool Open(out UInt32 flags)
            {
            uint res = AcmInterface.acmDriverOpen(out m_handle, m_driver_id, 0);
            flags = m_support_flags;

            return res == (uint)AcmInterface.MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Called once for each format tag of the driver; adds the tag to m_formats.
        /// </summary>
        private unsafe bool FormatTagCallback(uint hadid,
            AcmInterface.ACMFORMATTAGDETAILS* paftd,
            uint instance,
            uint support)
            {
            string name = Marshal.PtrToStringAnsi(new IntPtr(paftd->szFormatTag));

            Array.Resize(ref m_formats, m_formats.GetLength(0) + 1);
            m_formats[m_formats.GetLength(0) - 1] = new AcmFormat((AcmInterface.WaveFormat)paftd->dwFormatTag,
                name, paftd->cStandardFormats);
            return true;
            }
        }
    }
