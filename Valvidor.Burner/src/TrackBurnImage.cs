using System;
using System.Collections.Generic;

namespace Valvidor.Burner
{
    /// <summary>
    /// One track of a DiskBurnImage: what kind of track it is, the source of its data and where
    /// the image places it (number, start sector and the pregap before it).
    /// </summary>
    public class TrackBurnImage
    {
        /// <summary>
        /// The kind of track. CDText is the lead-in of a session at once burn, which
        /// DiskBurnImage.CreateCueSheet makes; it is never in an image's track list.
        /// </summary>
        public enum TrackType
        {
            Audio,
            Mode1Data,
            Data_Mode0,
            CDText
        }

        private TrackType m_type;
        private DataSource m_source;
        private IList<CDTextField> m_cdtext;
        private bool m_pre_emphasis;
        private long m_pregap;
        private int m_track_number;
        private long m_start_sector;
        private byte[] m_isrc;

        public TrackBurnImage(TrackType type, DataSource source)
        {
            m_type = type;
            m_source = source;
            m_cdtext = new List<CDTextField>();
        }

        public TrackType Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// The source the track's data comes from.
        /// </summary>
        internal DataSource Source
        {
            get { return m_source; }
        }

        public string Name
        {
            get { return m_source.Name; }
        }

        /// <summary>
        /// The CD-Text fields of this track.
        /// </summary>
        public IList<CDTextField> CDTextList
        {
            get { return m_cdtext; }
        }

        /// <summary>
        /// For audio tracks: the audio was recorded with pre-emphasis.
        /// </summary>
        public bool PreEmphasis
        {
            get { return m_pre_emphasis; }
            set { m_pre_emphasis = value; }
        }

        /// <summary>
        /// The sectors of data the source holds.
        /// </summary>
        public long DataOnlyLength
        {
            get { return m_source.SectorCount; }
        }

        /// <summary>
        /// The sectors of silence (or zeros) written before the track's data; the image sets it.
        /// </summary>
        public long PreTrackGap
        {
            get { return m_pregap; }
            set { m_pregap = value; }
        }

        public long TotalLengthSectors
        {
            get { return m_pregap + DataOnlyLength; }
        }

        /// <summary>
        /// The sectors a burn of this track sends: the pregap and the data.
        /// </summary>
        public long DataToSend
        {
            get { return m_pregap + DataOnlyLength; }
        }

        public int TrackNumber
        {
            get { return m_track_number; }
            set { m_track_number = value; }
        }

        /// <summary>
        /// The first sector of the track's pregap on the disk.
        /// </summary>
        public long StartSector
        {
            get { return m_start_sector; }
            set { m_start_sector = value; }
        }

        /// <summary>
        /// The bytes of one sector as the host sends it: 2352 for audio, 96 for the CD-Text packs
        /// of the lead-in and 2048 for data.
        /// </summary>
        public int SectorSize
        {
            get
            {
                if (m_type == TrackType.Audio)
                {
                    return 2352;
                }
                if (m_type == TrackType.CDText)
                {
                    return 96;
                }
                return 2048;
            }
        }

        public bool HasIsrc
        {
            get { return m_isrc != null; }
        }

        /// <summary>
        /// The track's ISRC, 12 bytes, or null for none.
        /// </summary>
        public byte[] ISRC
        {
            get { return m_isrc; }
            set { m_isrc = value; }
        }
    }
}
