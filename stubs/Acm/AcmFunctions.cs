// Stand-in for msacm32.dll, the Windows audio compression manager, which this machine lacks: the
// functions of AcmInterface that the ACM classes call, answered by two managed drivers, a PCM
// converter (channels, bits per sample, sample rate) and an MPEG layer-3 decoder that hands the
// frames on to the NLayer package. Compiled into Valvidor.Audio.Acm.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Valvidor.Audio.Acm
    {
    public static partial class AcmInterface
        {
        /// <summary>
        /// One of the stand-in's drivers: its names, support flags and the format tags it lists.
        /// Its driver id is its index in s_drivers plus one; an open driver's handle is its id.
        /// </summary>
        private class StandInDriver
            {
            public string ShortName;
            public string LongName;
            public uint Support;
            public WaveFormat[] Tags;

            public StandInDriver(string short_name, string long_name, uint support, params WaveFormat[] tags)
                {
                ShortName = short_name;
                LongName = long_name;
                Support = support;
                Tags = tags;
                }
            }

        /// <summary>
        /// One standard format of a tag: its WAVEFORMATEX bytes and its name.
        /// </summary>
        private class StandInFormat
            {
            public byte[] Format;
            public string Name;
            }

        private static readonly StandInDriver[] s_drivers =
            {
            new StandInDriver("PCM", "PCM converter (msacm32 stand-in)",
                ACMDRIVERDETAILS_SUPPORTF_CONVERTER, WaveFormat.PCM),
            new StandInDriver("MPEG Layer-3", "MPEG layer-3 decoder (msacm32 stand-in, NLayer)",
                ACMDRIVERDETAILS_SUPPORTF_CODEC, WaveFormat.MPEGLAYER3, WaveFormat.PCM)
            };

        private static readonly Dictionary<WaveFormat, StandInFormat[]> s_formats = CreateFormats();
        private static readonly Dictionary<long, StandInStream> s_streams = new Dictionary<long, StandInStream>();
        private static long s_next_stream = 1;

        public static uint acmDriverEnum(DriverEnumCallback fnCallback, uint dwInstance, uint fdwEnum)
            {
            for (uint id = 1; id <= s_drivers.Length; id++)
                {
                if (!fnCallback(id, dwInstance, s_drivers[id - 1].Support))
                    {
                    break;
                    }
                }
            return (uint)MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Fills in either layout of the details; cbStruct says which one the caller passed.
        /// </summary>
        public static unsafe uint acmDriverDetails(uint hadid, ACMDRIVERDETAILS32* padd, uint fdwDetails)
            {
            StandInDriver d = FindDriver(new IntPtr(hadid));
            byte* names;

            if (d == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (padd->cbStruct == Marshal.SizeOf(typeof(ACMDRIVERDETAILS64)))
                {
                names = ((ACMDRIVERDETAILS64*)padd)->szShortName;
                }
            else if (padd->cbStruct == Marshal.SizeOf(typeof(ACMDRIVERDETAILS32)))
                {
                names = padd->szShortName;
                }
            else
                {
                return (uint)MMRESULT.INVALPARAM;
                }

            // The fields up to cFilterTags lie at the same offsets in both layouts.
            CopyString("audc", padd->fccType, 4);
            CopyString("", padd->fccComp, 4);
            padd->wMid = 0;
            padd->wPid = (ushort)hadid;
            padd->vdwACM = 0x04000000;
            padd->vdwDriver = 0x01000000;
            padd->fdwSupport = d.Support;
            padd->cFormatTags = (uint)d.Tags.Length;
            padd->cFilterTags = 0;
            CopyString(d.ShortName, names, 32);
            CopyString(d.LongName, names + 32, 128);
            CopyString("", names + 160, 80);
            CopyString("", names + 240, 128);
            CopyString("", names + 368, 512);
            return (uint)MMRESULT.SUCCESS;
            }

        public static uint acmDriverOpen(out IntPtr phad, uint hadid, uint fdwOpen)
            {
            phad = IntPtr.Zero;
            if (FindDriver(new IntPtr(hadid)) == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            phad = new IntPtr(hadid);
            return (uint)MMRESULT.SUCCESS;
            }

        public static uint acmDriverClose(IntPtr had, uint fdwClose)
            {
            return (uint)(FindDriver(had) == null ? MMRESULT.INVALHANDLE : MMRESULT.SUCCESS);
            }

        /// <summary>
        /// Calls fnCallback once for each format tag of the open driver had, with paftd filled in.
        /// </summary>
        public static unsafe uint acmFormatTagEnum(IntPtr had, ACMFORMATTAGDETAILS* paftd,
            FormatTagEnumCallback fnCallback, uint dwInstance, uint fdwEnum)
            {
            StandInDriver d = FindDriver(had);

            if (d == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (paftd->cbStruct < Marshal.SizeOf(typeof(ACMFORMATTAGDETAILS)))
                {
                return (uint)MMRESULT.INVALPARAM;
                }

            for (int i = 0; i < d.Tags.Length; i++)
                {
                StandInFormat[] formats = s_formats[d.Tags[i]];

                paftd->dwFormatTagIndex = (uint)i;
                paftd->dwFormatTag = (uint)d.Tags[i];
                paftd->cbFormatSize = (uint)formats[0].Format.Length;
                paftd->fdwSupport = d.Support;
                paftd->cStandardFormats = (uint)formats.Length;
                CopyString(d.Tags[i] == WaveFormat.PCM ? "PCM" : "MPEG Layer-3", paftd->szFormatTag, 48);
                if (!fnCallback((uint)had, paftd, dwInstance, d.Support))
                    {
                    break;
                    }
                }
            return (uint)MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Answers ACM_METRIC_MAX_SIZE_FORMAT only: the largest format of the open driver had.
        /// </summary>
        public static unsafe uint acmMetrics(IntPtr hao, uint uMetric, uint* pMetric)
            {
            StandInDriver d = FindDriver(hao);

            if (d == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (uMetric != ACM_METRIC_MAX_SIZE_FORMAT)
                {
                return (uint)MMRESULT.NOTSUPPORTED;
                }

            *pMetric = 0;
            foreach (WaveFormat tag in d.Tags)
                {
                *pMetric = Math.Max(*pMetric, (uint)s_formats[tag][0].Format.Length);
                }
            return (uint)MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Copies the standard format dwFormatIndex of tag dwFormatTag into pwfx and names it.
        /// Both layouts of the details have these fields at the same offsets.
        /// </summary>
        public static unsafe uint acmFormatDetails(IntPtr had, ACMFORMATDETAILS32* pafd, uint fdwDetails)
            {
            StandInDriver d = FindDriver(had);

            if (d == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (fdwDetails != ACM_FORMATDETAILSF_INDEX)
                {
                return (uint)MMRESULT.NOTSUPPORTED;
                }
            if (Array.IndexOf(d.Tags, (WaveFormat)pafd->dwFormatTag) < 0 ||
                pafd->dwFormatIndex >= s_formats[(WaveFormat)pafd->dwFormatTag].Length)
                {
                return (uint)MMRESULT.INVALPARAM;
                }

            StandInFormat f = s_formats[(WaveFormat)pafd->dwFormatTag][pafd->dwFormatIndex];

            if (pafd->cbwfx < f.Format.Length)
                {
                return (uint)MMRESULT.INVALPARAM;
                }
            Marshal.Copy(f.Format, 0, new IntPtr(pafd->pwfx), f.Format.Length);
            pafd->fdwSupport = d.Support;
            CopyString(f.Name, pafd->szFormat, 128);
            return (uint)MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Opens a conversion from pwfxSrc (PCM or MPEG layer-3) to pwfxDst (PCM). With a driver
        /// handle, that driver must list the source's tag; with none, any driver that does is used.
        /// </summary>
        public static unsafe uint acmStreamOpen(out IntPtr phas, IntPtr had, WAVEFORMATEX* pwfxSrc,
            WAVEFORMATEX* pwfxDst, IntPtr pwfltr, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen)
            {
            StandInStream s = null;

            phas = IntPtr.Zero;
            if (had != IntPtr.Zero && FindDriver(had) == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (had != IntPtr.Zero && Array.IndexOf(FindDriver(had).Tags, (WaveFormat)pwfxSrc->wFormatTag) < 0)
                {
                return (uint)MMRESULT.ACMERR_NOTPOSSIBLE;
                }
            if (IsPcm(pwfxDst) && IsPcm(pwfxSrc))
                {
                s = new PcmStandInStream(*pwfxSrc, *pwfxDst);
                }
            else if (IsPcm(pwfxDst) && pwfxSrc->wFormatTag == (ushort)WaveFormat.MPEGLAYER3)
                {
                s = new Mp3StandInStream(*pwfxDst);
                }
            if (s == null)
                {
                return (uint)MMRESULT.ACMERR_NOTPOSSIBLE;
                }

            lock (s_streams)
                {
                phas = new IntPtr(s_next_stream);
                s_streams[s_next_stream++] = s;
                }
            return (uint)MMRESULT.SUCCESS;
            }

        /// <summary>
        /// With ACM_STREAMSIZEF_SOURCE, the output size that cbInput bytes of input convert to.
        /// </summary>
        public static uint acmStreamSize(IntPtr has, uint cbInput, out uint pdwOutputBytes, uint fdwSize)
            {
            StandInStream s = FindStream(has);

            pdwOutputBytes = 0;
            if (s == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (fdwSize != ACM_STREAMSIZEF_SOURCE)
                {
                return (uint)MMRESULT.NOTSUPPORTED;
                }
            pdwOutputBytes = s.OutputSize(cbInput);
            return (uint)MMRESULT.SUCCESS;
            }

        public static unsafe uint acmStreamPrepareHeader(IntPtr has, ACMSTREAMHEADER32* pash, uint fdwPrepare)
            {
            if (FindStream(has) == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if (pash->cbStruct < Marshal.SizeOf(typeof(ACMSTREAMHEADER32)))
                {
                return (uint)MMRESULT.INVALPARAM;
                }
            pash->fdwStatus = ACMSTREAMHEADER_STATUSF_PREPARED;
            return (uint)MMRESULT.SUCCESS;
            }

        /// <summary>
        /// Converts pash's source into its destination. The stream keeps what does not fit, and
        /// takes no new input until it has handed that out, so cbSrcLengthUsed may be 0.
        /// ACM_STREAMCONVERTF_END hands out what the stream still holds back.
        /// </summary>
        public static unsafe uint acmStreamConvert(IntPtr has, ACMSTREAMHEADER32* pash, uint fdwConvert)
            {
            StandInStream s = FindStream(has);
            int used;
            int produced;

            if (s == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            if ((pash->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED) == 0)
                {
                return (uint)MMRESULT.INVALPARAM;
                }

            s.Convert(pash->pbSrc, (int)pash->cbSrcLength, out used, pash->pbDst, (int)pash->cbDstLength,
                out produced, (fdwConvert & ACM_STREAMCONVERTF_END) != 0);
            pash->cbSrcLengthUsed = (uint)used;
            pash->cbDstLengthUsed = (uint)produced;
            pash->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
            return (uint)MMRESULT.SUCCESS;
            }

        public static unsafe uint acmStreamUnprepareHeader(IntPtr has, ACMSTREAMHEADER32* pash, uint fdwUnprepare)
            {
            if (FindStream(has) == null)
                {
                return (uint)MMRESULT.INVALHANDLE;
                }
            pash->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
            return (uint)MMRESULT.SUCCESS;
            }

        public static uint acmStreamClose(IntPtr has, uint fdwClose)
            {
            lock (s_streams)
                {
                return (uint)(s_streams.Remove(has.ToInt64()) ? MMRESULT.SUCCESS : MMRESULT.INVALHANDLE);
                }
            }

        private static StandInDriver FindDriver(IntPtr had)
            {
            long id = had.ToInt64();
            return id >= 1 && id <= s_drivers.Length ? s_drivers[id - 1] : null;
            }

        private static StandInStream FindStream(IntPtr has)
            {
            StandInStream s;
            lock (s_streams)
                {
                s_streams.TryGetValue(has.ToInt64(), out s);
                }
            return s;
            }

        private static unsafe bool IsPcm(WAVEFORMATEX* f)
            {
            return f->wFormatTag == (ushort)WaveFormat.PCM && f->nChannels > 0 && f->nSamplesPerSec > 0 &&
                (f->wBitsPerSample == 8 || f->wBitsPerSample == 16 || f->wBitsPerSample == 24 || f->wBitsPerSample == 32);
            }

        /// <summary>
        /// Writes s as a zero-terminated ANSI string of at most size bytes, the terminator
        /// included.
        /// </summary>
        private static unsafe void CopyString(string s, byte* dst, int size)
            {
            byte[] b = Encoding.ASCII.GetBytes(s);
            int n = Math.Min(b.Length, size - 1);

            for (int i = 0; i < size; i++)
                {
                dst[i] = i < n ? b[i] : (byte)0;
                }
            }

        /// <summary>
        /// The standard formats the drivers list: PCM at five rates, 8 and 16 bits, mono and
        /// stereo; MPEG layer-3 at three rates, mono at 64 kbit/s and stereo at 128 kbit/s.
        /// </summary>
        private static unsafe Dictionary<WaveFormat, StandInFormat[]> CreateFormats()
            {
            List<StandInFormat> pcm = new List<StandInFormat>();
            List<StandInFormat> mp3 = new List<StandInFormat>();

            foreach (uint rate in new uint[] { 8000, 11025, 22050, 44100, 48000 })
                {
                for (ushort bits = 8; bits <= 16; bits += 8)
                    {
                    for (ushort ch = 1; ch <= 2; ch++)
                        {
                        WAVEFORMATEX wfx = new WAVEFORMATEX();
                        wfx.wFormatTag = (ushort)WaveFormat.PCM;
                        wfx.nChannels = ch;
                        wfx.nSamplesPerSec = rate;
                        wfx.wBitsPerSample = bits;
                        wfx.nBlockAlign = (ushort)(ch * bits / 8);
                        wfx.nAvgBytesPerSec = rate * wfx.nBlockAlign;
                        pcm.Add(NewFormat(&wfx, sizeof(WAVEFORMATEX),
                            rate + " Hz, " + bits + " bit, " + (ch == 1 ? "mono" : "stereo")));
                        }
                    }
                }

            foreach (uint rate in new uint[] { 32000, 44100, 48000 })
                {
                for (ushort ch = 1; ch <= 2; ch++)
                    {
                    MPEGLAYER3WAVEFORMAT m = new MPEGLAYER3WAVEFORMAT();
                    m.wfx.wFormatTag = (ushort)WaveFormat.MPEGLAYER3;
                    m.wfx.nChannels = ch;
                    m.wfx.nSamplesPerSec = rate;
                    m.wfx.nAvgBytesPerSec = 8000u * ch;
                    m.wfx.nBlockAlign = 1;
                    m.wfx.cbSize = (ushort)(sizeof(MPEGLAYER3WAVEFORMAT) - sizeof(WAVEFORMATEX));
                    m.wID = 1;
                    m.fdwFlags = 2;
                    m.nBlockSize = (ushort)(144 * 8 * m.wfx.nAvgBytesPerSec / rate);
                    m.nFramesPerBlock = 1;
                    m.nCodecDelay = 1393;
                    mp3.Add(NewFormat(&m, sizeof(MPEGLAYER3WAVEFORMAT),
                        (64 * ch) + " kbit/s, " + rate + " Hz, " + (ch == 1 ? "mono" : "stereo")));
                    }
                }

            Dictionary<WaveFormat, StandInFormat[]> formats = new Dictionary<WaveFormat, StandInFormat[]>();
            formats[WaveFormat.PCM] = pcm.ToArray();
            formats[WaveFormat.MPEGLAYER3] = mp3.ToArray();
            return formats;
            }

        private static unsafe StandInFormat NewFormat(void* p, int size, string name)
            {
            StandInFormat f = new StandInFormat();
            f.Format = new byte[size];
            Marshal.Copy(new IntPtr(p), f.Format, 0, size);
            f.Name = name;
            return f;
            }
        }
    }
