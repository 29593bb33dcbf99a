using System;
using System.Runtime.InteropServices;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// The audio compression manager's structures, codes and callbacks. The functions that take
    /// them are in the msacm32 stand-in (stubs/Acm), which is the other part of this class.
    /// </summary>
    public static partial class AcmInterface
        {
        public enum WaveFormat : ushort
            {
            PCM = 0x0001,
            MPEGLAYER3 = 0x0055
            }

        public enum MMRESULT : uint
            {
            SUCCESS = 0,
            INVALHANDLE = 5,
            NOTSUPPORTED = 8,
            INVALPARAM = 11,
            ACMERR_NOTPOSSIBLE = 512
            }

        /// <summary>
        /// acmMetrics: the size of the largest format structure a driver uses.
        /// </summary>
        public const uint ACM_METRIC_MAX_SIZE_FORMAT = 50;

        /// <summary>
        /// acmFormatDetails: dwFormatIndex selects the format.
        /// </summary>
        public const uint ACM_FORMATDETAILSF_INDEX = 0;

        /// <summary>
        /// acmStreamSize: the size asked for is that of the output for a given input.
        /// </summary>
        public const uint ACM_STREAMSIZEF_SOURCE = 0;

        public const uint ACM_STREAMCONVERTF_BLOCKALIGN = 0x00000004;
        /// <summary>
        /// The source holds no more data: the converter hands out what it still keeps.
        /// </summary>
        public const uint ACM_STREAMCONVERTF_END = 0x00000020;

        public const uint ACMSTREAMHEADER_STATUSF_DONE = 0x00010000;
        public const uint ACMSTREAMHEADER_STATUSF_PREPARED = 0x00020000;

        public const uint ACMDRIVERDETAILS_SUPPORTF_CODEC = 0x00000001;
        public const uint ACMDRIVERDETAILS_SUPPORTF_CONVERTER = 0x00000002;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WAVEFORMATEX
            {
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            public ushort cbSize;
            }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MPEGLAYER3WAVEFORMAT
            {
            public WAVEFORMATEX wfx;
            public ushort wID;
            public uint fdwFlags;
            public ushort nBlockSize;
            public ushort nFramesPerBlock;
            public ushort nCodecDelay;
            }

        /// <summary>
        /// Driver details with a 32-bit icon handle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct ACMDRIVERDETAILS32
            {
            public uint cbStruct;
            public fixed byte fccType[4];
            public fixed byte fccComp[4];
            public ushort wMid;
            public ushort wPid;
            public uint vdwACM;
            public uint vdwDriver;
            public uint fdwSupport;
            public uint cFormatTags;
            public uint cFilterTags;
            public uint hicon;
            public fixed byte szShortName[32];
            public fixed byte szLongName[128];
            public fixed byte szCopyright[80];
            public fixed byte szLicensing[128];
            public fixed byte szFeatures[512];
            }

        /// <summary>
        /// Driver details with a 64-bit icon handle; cbStruct tells the two layouts apart.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct ACMDRIVERDETAILS64
            {
            public uint cbStruct;
            public fixed byte fccType[4];
            public fixed byte fccComp[4];
            public ushort wMid;
            public ushort wPid;
            public uint vdwACM;
            public uint vdwDriver;
            public uint fdwSupport;
            public uint cFormatTags;
            public uint cFilterTags;
            public ulong hicon;
            public fixed byte szShortName[32];
            public fixed byte szLongName[128];
            public fixed byte szCopyright[80];
            public fixed byte szLicensing[128];
            public fixed byte szFeatures[512];
            }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct ACMFORMATTAGDETAILS
            {
            public uint cbStruct;
            public uint dwFormatTagIndex;
            public uint dwFormatTag;
            public uint cbFormatSize;
            public uint fdwSupport;
            public uint cStandardFormats;
            public fixed byte szFormatTag[48];
            }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct ACMFORMATDETAILS32
            {
            public uint cbStruct;
            public uint dwFormatIndex;
            public uint dwFormatTag;
            public uint fdwSupport;
            public WAVEFORMATEX* pwfx;
            public uint cbwfx;
            public fixed byte szFormat[128];
            }

        /// <summary>
        /// The same fields as ACMFORMATDETAILS32 at the same offsets; only the padded size differs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct ACMFORMATDETAILS64
            {
            public uint cbStruct;
            public uint dwFormatIndex;
            public uint dwFormatTag;
            public uint fdwSupport;
            public WAVEFORMATEX* pwfx;
            public uint cbwfx;
            public fixed byte szFormat[128];
            }

        /// <summary>
        /// One conversion request. A header is prepared once for its buffers and then reused, so
        /// it must stay at one address until it is unprepared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct ACMSTREAMHEADER32
            {
            public uint cbStruct;
            public uint fdwStatus;
            public IntPtr dwUser;
            public byte* pbSrc;
            public uint cbSrcLength;
            public uint cbSrcLengthUsed;
            public IntPtr dwSrcUser;
            public byte* pbDst;
            public uint cbDstLength;
            public uint cbDstLengthUsed;
            public IntPtr dwDstUser;
            public fixed uint dwReservedDriver[10];
            }

        /// <summary>
        /// The same fields as ACMSTREAMHEADER32; the driver's reserved area is larger.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct ACMSTREAMHEADER64
            {
            public uint cbStruct;
            public uint fdwStatus;
            public IntPtr dwUser;
            public byte* pbSrc;
            public uint cbSrcLength;
            public uint cbSrcLengthUsed;
            public IntPtr dwSrcUser;
            public byte* pbDst;
            public uint cbDstLength;
            public uint cbDstLengthUsed;
            public IntPtr dwDstUser;
            public fixed uint dwReservedDriver[15];
            }

        /// <summary>
        /// Called by acmDriverEnum once for each driver; returning false stops the enumeration.
        /// </summary>
        public delegate bool DriverEnumCallback(uint hadid, uint dwInstance, uint fdwSupport);

        /// <summary>
        /// Called by acmFormatTagEnum once for each format tag of a driver, with paftd filled in;
        /// returning false stops the enumeration.
        /// </summary>
        public unsafe delegate bool FormatTagEnumCallback(uint hadid, ACMFORMATTAGDETAILS* paftd,
            uint dwInstance, uint fdwSupport);
        }
    }
