using System;
using System.Collections.Generic;
using Valvidor.Logging;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// Lists the installed ACM drivers with their format tags and formats, and tells the audio
    /// readers which file formats can be converted.
    /// </summary>
    public class AcmManager
        {
        private bool m_x64;
        private Logger m_logger;
        private List<AcmDriver> m_drivers;

        /// <summary>
        /// Enumerates and initializes every driver; one that fails to initialize is left out.
        /// </summary>
        public AcmManager(Logger l)
            {
            m_x64 = IntPtr.Size == 8;
            m_logger = l;
            m_drivers = new List<AcmDriver>();

            AcmInterface.acmDriverEnum(this.DriverCallback, 0, 0);
            }

        public bool Is64Bit
            {
            get { return m_x64; }
            }

        public IList<AcmDriver> Drivers
            {
            get { return m_drivers; }
            }

        /// <summary>
        /// True when some driver lists the format tag.
        /// </summary>
        public bool SupportsType(AcmInterface.WaveFormat tag)
            {
            foreach (AcmDriver d in m_drivers)
                {
                if (d.SupportsFormatTag(tag))
                    {
                    return true;
                    }
                }
            return false;
            }

        public void LogConvertCreate(AcmConversion conv)
            {
            m_logger.LogMessage(new UserMessage(UserMessage.Category.CAT_AUDIO, 2,
                "AcmManager created conversion " + conv.ToString()));
            }

        private bool DriverCallback(uint id,
            uint instance,
            uint support)
            {
            AcmDriver d = new AcmDriver(m_x64, m_logger, id);

            if (d.Initialize())
                {
                m_drivers.Add(d);
                }
            else
                {
                m_logger.LogMessage(new UserMessage(UserMessage.Category.CAT_AUDIO, 1,
                    "AcmManager cannot read the details of driver " + id.ToString()));
                }
            return true;
            }
        }
    }
