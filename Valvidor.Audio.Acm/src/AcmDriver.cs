/*
 * Wraps one ACM driver, identified by its driver id, and caches what it reports about itself and
 * the wave formats it handles. Initialize runs the whole sequence. It fills the identity fields
 * from acmDriverDetails, using the 32- or 64-bit struct layout chosen at construction, then opens
 * the driver and enumerates format tags through FormatTagCallback. It then asks for every format
 * of every tag held in m_formats and closes the handle again. On its success path Initialize ends
 * with Close, which zeroes the handle, and GetFormat later serves copies of the cached
 * WAVEFORMATEX data as byte arrays.
 */
using System;
using System.Runtime.InteropServices;
using Valvidor.Logging;

namespace Valvidor.Audio.Acm
    {
    public partial class AcmDriver
        {
        /// <summary>
        /// Selects which struct layout, 32- or 64-bit, Initialize and QueryAllFormats pass to the
        /// ACM calls.
        /// </summary>
        private bool m_x64;
        private Logger m_logger;

        /// <summary>
        /// Driver handle; IntPtr.Zero means closed, which is exactly what IsOpen tests.
        /// </summary>
        private IntPtr m_handle;
        private uint m_driver_id;
        private AcmFourCC m_driver_type;
        private AcmFourCC m_driver_subtype;
        private UInt16 m_manufacturer_id;
        private UInt16 m_product_id;
        private UInt32 m_acm_version;
        private UInt32 m_support_flags;
        private UInt32 m_format_tags;
        private UInt32 m_filter_tags;
        private string m_short_name;
        private string m_long_name;
        private string m_copyright;
        private string m_license;
        private string m_features;

        /// <summary>
        /// Format tags the driver offers; QueryAllFormats walks these to request each individual
        /// format.
        /// </summary>
        private AcmFormat[] m_formats;
        /// <summary>
        /// Described formats; each entry points at its own unmanaged WAVEFORMATEX buffer allocated
        /// in QueryAllFormats.
        /// </summary>
        private AcmFormatDetails[] m_format_details;

        public bool IsOpen
            {
            get 
                {
                return m_handle != IntPtr.Zero;
                }
            }

        public IntPtr Handle
            {
            get { return m_handle; }
            }

        public AcmFormatDetails[] FormatDescriptors
            {
            get { return m_format_details; }
            }

        public AcmFormat[] Formats
            {
            get { return m_formats; }
            }

        public uint DriverID
            {
            get { return m_driver_id; }
            }

        public AcmFourCC DriverType
            {
            get { return m_driver_type; }
            }

        public AcmFourCC DriverSubType
            {
            get { return m_driver_subtype; }
            }

        public UInt16 ManufacturerId
            {
            get { return m_manufacturer_id; }
            }

        public UInt16 ProductId
            {
            get { return m_product_id; }
            }

        public UInt32 SupportFlags
            {
            get { return m_support_flags; }
            }

        /// <summary>
        /// Each Is* property tests one bit of the support flags copied in Initialize, so all of
        /// them read false until the details call has succeeded.
        /// </summary>
        public bool IsAsync
            {
            get { return (m_support_flags & 0x00000010) != 0; }
            }

        public bool IsCodec
            {
            get { return (m_support_flags & AcmInterface.ACMDRIVERDETAILS_SUPPORTF_CODEC) != 0; }
            }

        public bool IsConverter
            {
            get { return (m_support_flags & AcmInterface.ACMDRIVERDETAILS_SUPPORTF_CONVERTER) != 0; }
            }

        public bool IsDisabled
            {
            get { return (m_support_flags & 0x80000000) != 0; }
            }

        public bool IsFilter
            {
            get { return (m_support_flags & 0x00000004) != 0; }
            }

        public bool IsHardware
            {
            get { return (m_support_flags & 0x00000008) != 0; }
            }

        public bool IsLocal
            {
            get { return (m_support_flags & 0x40000000) != 0; }
            }

        /// <summary>
        /// Taken from acmDriverDetails, not from the length of Formats.
        /// </summary>
        public UInt32 FormatTagCount
            {
            get { return m_format_tags; }
            }

        public UInt32 FilterTagCount
            {
            get { return m_filter_tags; }
            }

        public string ShortName
            {
            get { return m_short_name; }
            }

        public string LongName
            {
            get { return m_long_name; }
            }


        /// <summary>
        /// Starts with empty arrays rather than null so SupportsFormatTag, QueryAllFormats and
        /// GetFormat can loop before Initialize, and with a zero handle so IsOpen is false.
        /// </summary>
        public AcmDriver(bool x64,
            Logger l,
            UInt32 id)
            {
            m_x64 = x64;
            m_logger = l;
            m_formats = new AcmFormat[0];
            m_format_details = new AcmFormatDetails[0];
            m_driver_id = id;
            m_handle = IntPtr.Zero;
            }

        /// <summary>
        /// Null until Initialize has read the driver details.
        /// </summary>
        public override string ToString()
            {
            return m_long_name;
            }

        /// <summary>
        /// The handle is zeroed even when acmDriverClose fails, so the object looks closed
        /// afterwards either way; only the return value shows the failure.
        /// </summary>
        public bool Close()
            {
            uint res = AcmInterface.acmDriverClose(m_handle, 0);
            m_handle = IntPtr.Zero;

            return res == (uint)AcmInterface.MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Linear search of the tags collected during Initialize; false for any tag while m_formats
        /// is still empty.
        /// </summary>
        public bool SupportsFormatTag(AcmInterface.WaveFormat tag)
            {
            foreach (AcmFormat f in m_formats)
                {
                if (f.Tag == tag)
                    {
                    return true;
                    }
                }
            return false;
            }

        /// <summary>
        /// Returns false at the first failing step; once the driver is open, a failed tag
        /// enumeration closes it before returning. The result of QueryAllFormats is not checked, so
        /// a driver with some formats it cannot describe still initializes, and the final result is
        /// whether Close succeeded.
        /// </summary>
        public unsafe bool Initialize()
            {
            uint res;

            // get the driver's details
            if (m_x64)
                {
                AcmInterface.ACMDRIVERDETAILS64 adet = new AcmInterface.ACMDRIVERDETAILS64();
                // cbStruct must hold the marshaled size so the driver knows how much of the struct
                // it may fill.
                adet.cbStruct = (uint)Marshal.SizeOf(adet);

                res = AcmInterface.acmDriverDetails(m_driver_id, (AcmInterface.ACMDRIVERDETAILS32*)&adet, 0);

                if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                    {
                    return false;
                    }

                // The four code bytes are copied out of the fixed in-struct buffer into a managed
                // object.
                m_driver_type = new AcmFourCC(adet.fccType[0], adet.fccType[1], adet.fccType[2], adet.fccType[3]);
                m_driver_subtype = new AcmFourCC(adet.fccComp[0], adet.fccComp[1], adet.fccComp[2], adet.fccComp[3]);

                m_manufacturer_id = adet.wMid;
                m_product_id = adet.wPid;
                m_acm_version = adet.vdwACM;
                m_support_flags = adet.fdwSupport;
                m_format_tags = adet.cFormatTags;
                m_filter_tags = adet.cFilterTags;
                // Each name is read from a fixed in-struct buffer up to its first zero byte.
                m_short_name = Marshal.PtrToStringAnsi(new IntPtr(adet.szShortName));
                m_long_name = Marshal.PtrToStringAnsi(new IntPtr(adet.szLongName));
                m_copyright = Marshal.PtrToStringAnsi(new IntPtr(adet.szCopyright));
                m_license = Marshal.PtrToStringAnsi(new IntPtr(adet.szLicensing));
                m_features = Marshal.PtrToStringAnsi(new IntPtr(adet.szFeatures));
                }
            else
                {
                AcmInterface.ACMDRIVERDETAILS32 adet = new AcmInterface.ACMDRIVERDETAILS32();
                adet.cbStruct = (uint)Marshal.SizeOf(adet);

                res = AcmInterface.acmDriverDetails(m_driver_id, &adet, 0);

                if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                    {
                    return false;
                    }

                m_driver_type = new AcmFourCC(adet.fccType[0], adet.fccType[1], adet.fccType[2], adet.fccType[3]);
                m_driver_subtype = new AcmFourCC(adet.fccComp[0], adet.fccComp[1], adet.fccComp[2], adet.fccComp[3]);

                m_manufacturer_id = adet.wMid;
                m_product_id = adet.wPid;
                m_acm_version = adet.vdwACM;
                m_support_flags = adet.fdwSupport;
                m_format_tags = adet.cFormatTags;
                m_filter_tags = adet.cFilterTags;
                m_short_name = Marshal.PtrToStringAnsi(new IntPtr(adet.szShortName));
                m_long_name = Marshal.PtrToStringAnsi(new IntPtr(adet.szLongName));
                m_copyright = Marshal.PtrToStringAnsi(new IntPtr(adet.szCopyright));
                m_license = Marshal.PtrToStringAnsi(new IntPtr(adet.szLicensing));
                m_features = Marshal.PtrToStringAnsi(new IntPtr(adet.szFeatures));
                }

            UInt32 flags;
            // The driver must be open here because the tag enumeration and the format queries both
            // use Handle.
            if (!Open(out flags))
                {
                return false;
                }

            AcmInterface.ACMFORMATTAGDETAILS tag_deets = new AcmInterface.ACMFORMATTAGDETAILS();
            tag_deets.cbStruct = (uint)Marshal.SizeOf(tag_deets);

            // acmFormatTagEnum calls FormatTagCallback once per format tag, using tag_deets as the
            // struct it fills for each call.
            res = AcmInterface.acmFormatTagEnum(this.Handle, &tag_deets,
                this.FormatTagCallback, 0, 0);

            if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                {
                this.Close();
                return false;
                }

            QueryAllFormats(this.Handle);

            return this.Close();
            }

        /// <summary>
        /// For each tag in m_formats it asks for every index from 0 to FormatCount minus one,
        /// allocating a buffer of the driver's maximum format size for each. Described formats are
        /// logged and appended to m_format_details. Entries already present are kept, so a second
        /// call appends the same formats again.
        /// </summary>
        public unsafe bool QueryAllFormats(IntPtr handle)
            {
            UInt32 metric;
            uint res;
            
            // ACM_METRIC_MAX_SIZE_FORMAT gives the largest WAVEFORMATEX the driver can produce, so
            // one buffer size fits every format it describes.
            res = AcmInterface.acmMetrics(handle, AcmInterface.ACM_METRIC_MAX_SIZE_FORMAT, &metric);

            if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                {
                // Fallback when the metric cannot be read: 16 * 4 = 64 bytes per format buffer.
                metric = 16 * 4;
                }

            foreach (AcmFormat af in m_formats)
                {
                for (uint i = 0; i < af.FormatCount; i++)
                    {
                    AcmFormatDetails details;
                    string name;

                    if (m_x64)
                        {
                        AcmInterface.ACMFORMATDETAILS64 deets = new AcmInterface.ACMFORMATDETAILS64();
                        deets.cbStruct = (uint)Marshal.SizeOf(deets);
                        deets.dwFormatTag = (ushort)af.Tag;
                        deets.dwFormatIndex = i;
                        // One unmanaged buffer per format. Its pointer is kept in the details
                        // object; it is freed below only when the driver cannot describe it.
                        deets.pwfx = (AcmInterface.WAVEFORMATEX*)Marshal.AllocHGlobal((Int32)metric);
                        // cbwfx tells the driver how many bytes pwfx can take.
                        deets.cbwfx = metric;

                        res = AcmInterface.acmFormatDetails(handle, (AcmInterface.ACMFORMATDETAILS32*)&deets, 0);
                        name = Marshal.PtrToStringAnsi(new IntPtr(deets.szFormat));
                        details = new AcmFormatDetails(name, (AcmInterface.WaveFormat)deets.dwFormatTag, new IntPtr(deets.pwfx));
                        }
                    else
                        {
                        AcmInterface.ACMFORMATDETAILS32 deets = new AcmInterface.ACMFORMATDETAILS32();
                        deets.cbStruct = (uint)Marshal.SizeOf(deets);
                        deets.dwFormatTag = (ushort)af.Tag;
                        deets.dwFormatIndex = i;
                        deets.pwfx = (AcmInterface.WAVEFORMATEX*)Marshal.AllocHGlobal((Int32)metric);
                        deets.cbwfx = metric;

                        res = AcmInterface.acmFormatDetails(handle, &deets, 0);
                        name = Marshal.PtrToStringAnsi(new IntPtr(deets.szFormat));
                        details = new AcmFormatDetails(name, (AcmInterface.WaveFormat)deets.dwFormatTag, new IntPtr(deets.pwfx));
                        }

                    // A format the driver cannot describe is not stored.
                    if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                        {
                        Marshal.FreeHGlobal(details.WaveFormatExPtr);
                        continue;
                        }

                    string ms = "AcmDriver " + this.ShortName +
                                    " FormatTag " + af.Tag.ToString();
                    ms += " - added format " + details.Name;
                    // Logged under the audio category at level 3, one message per stored format.
                    m_logger.LogMessage(new UserMessage(UserMessage.Category.CAT_AUDIO, 3, ms));

                    // The array grows by one for each format the driver described.
                    Array.Resize(ref m_format_details, m_format_details.GetLength(0) + 1);
                    m_format_details[m_format_details.GetLength(0) - 1] = details;
                    }
                }

            // Only the result of the last acmFormatDetails call counts; earlier failures only
            // leave out their entries. With no formats at all, res is left from acmMetrics.
            return res == (uint)AcmInterface.MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Returns a copy of the first described format whose tag equals desc.Format. When a tag
        /// has several formats, only the earliest stored one is reachable. Returns null if none
        /// match.
        /// </summary>
        public byte[] GetFormat(AcmFormatDesc desc)
            {
            foreach (AcmFormatDetails det in m_format_details)
                {
                if (det.Tag == desc.Format)
                    {
                    return ConvertToBytes(det.WaveFormatExPtr);
                    }
                }

            return null;
            }

        /// <summary>
        /// Copies the base WAVEFORMATEX plus the cbSize extra bytes that follow it; with cbSize 22,
        /// for example, the array is the marshaled struct size plus 22. The pointed-to buffer must
        /// hold at least that many bytes.
        /// </summary>
        private byte[] ConvertToBytes(IntPtr fmt)
            {
            unsafe
            {
            // first get a standard wave format struct
            AcmInterface.WAVEFORMATEX* pwfx = (AcmInterface.WAVEFORMATEX*)fmt.ToPointer();
            int len = Marshal.SizeOf(*pwfx) + pwfx->cbSize;

            byte[] buff = new byte[len];
            Marshal.Copy(fmt, buff, 0, len);
            return buff;
            }
            }
        }
    }
