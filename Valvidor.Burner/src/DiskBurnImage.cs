using System;
using System.Collections.Generic;

using Valvidor.Logging;
using Valvidor.Scsi;

namespace Valvidor.Burner
{
	/// <summary>
	/// Keeps track of all information, such as tracks, disk info, etc.
	/// that will be used when the disk is burned.
	/// </summary>
	public class DiskBurnImage : IEnumerable<TrackBurnImage>
	{
		/// <summary>
		/// Describes what kind of disk we are burning.
		/// </summary>
		public enum DiskTargetType
		{
			/// <summary>
			/// The disk image was most likely created from an iso or from files on the local file system.
			/// </summary>
			DVD_BD_HVDVD = 0,

			/// <summary>
			/// The disk image is being created from tracks on an existing disk.  The burn will be performed using SAO
			/// for CD-R and CD-RW drives (the typical behavior).
			/// </summary>
			CD_SAO,

			/// <summary>
			/// The disk image is being created from tracks on an existing disk.  The burn will be perform using TAO for
			/// CD-R and CD-RW drives.
			/// </summary>
			CD_TAO,
		};

		/// <summary>
		/// Track number the cue sheet uses for the lead-out entry, written as the track byte of the
		/// final entry.
		/// </summary>
		const byte LeadOutTrackNumber = 0xaa;

		#region Cue sheet - Track bit fields
		/// <summary>
		/// Control bits of a cue sheet entry's first byte; they share that byte with TrackAdr
		/// values in the low bits.
		/// </summary>
		[Flags]
		enum TrackControl : byte
		{
			PreEmphasis = 0x10,
			DigitalCopyPermitted = 0x20,
			DataTrack = 0x40,
			FourChannelAudio = 0x80
		};

		/// <summary>
		/// ADR values for the low bits of a cue sheet entry's first byte; 2 marks a catalog number
		/// entry and 3 an ISRC entry.
		/// </summary>
		[Flags]
		enum TrackAdr : byte
		{
			StartTime = 0x01,
			CatalogCode = 0x02,
			ISRCCode = 0x03
		};

		/// <summary>
		/// Data form byte of a cue sheet entry, telling the drive whether audio or data sectors
		/// come from the host.
		/// </summary>
		enum TrackDataForm : byte
		{
			AudioHost = 0x00,
			AudioDrive = 0x01,
			DataHost = 0x10,
			DataDrive = 0x14
		};
		#endregion

		private DiskTargetType m_target;
		private IList<TrackBurnImage> m_tracks;
		private long m_start_sector;
		private ushort m_start_track;
		private Logger m_logger;
		private bool m_auto_generate_audio_pregap;
		private byte[] m_mcn;
		private IList<CDTextField> m_cdtext;							// uses the public cd-text interface to create cdtext
																		// lead-in binary data during the burn process
		private IList<CDTextEncoderDecoder.LanguageType> m_languages;	// List of languages.  Adding language X causes all
																		// CDText fields to be created, with null strings for
																		// their text

		private CDTextDataSource m_cdtext_source;						// This object descibes the actual cdtext lead in data,
																		// where it is to be placed, etc.

		public bool HasCDText
		{
			// True when the disk has CD-Text fields or any audio track has them; text on non-audio
			// tracks does not count.
			get
			{
				if (m_cdtext.Count > 0)
				{
					return true;
				}

				foreach (TrackBurnImage t in m_tracks)
				{
					if (t.Type == TrackBurnImage.TrackType.Audio && t.CDTextList.Count > 0)
					{
						return true;
					}
				}

				return false;
			}
		}

		public IList<CDTextField> CDTextList
		{
			get
			{
				return m_cdtext;
			}
		}

		/// <summary>
		/// If this is set to true when the image is targeted to a CD device, a 2 second pre-gap
		/// will be automatically added to audio tracks for use when burning the disk.  If this is
		/// true when targeted to tracks on an existing disk, the 2 second pre-gap will be preserved
		/// and used when burning to the new disk.  If this is false and then targeted to tracks on
		/// an existing disk, the zero or 2 second pre-gap that is used on the existing disk will be
		/// used, and the length will be displayed on the track properties.
		/// </summary>
		public bool AutoGenerateAudioPregap
		{
			get
			{
				return m_auto_generate_audio_pregap;
			}
			set
			{
				m_auto_generate_audio_pregap = value;
			}
		}

		public DiskTargetType TargetMedia
		{
			get
			{
				return m_target;
			}
			set
			{
				m_target = value;
				UpdateTracks();
			}
		}

		public bool IsTargetCD
		{
			get
			{
				return m_target == DiskTargetType.CD_SAO || m_target == DiskTargetType.CD_TAO;
			}
		}

		public bool ContainsAudio
		{
			get
			{
				foreach (TrackBurnImage t in m_tracks)
				{
					if (t.Type == TrackBurnImage.TrackType.Audio)
					{
						return true;
					}
				}

				return false;
			}
		}

		public ushort StartTrack
		{
			get
			{
				return m_start_track;
			}
			set
			{
				m_start_track = value;
				UpdateTracks();
			}
		}

		public long StartSector
		{
			get
			{
				return m_start_sector;
			}
			set
			{
				m_start_sector = value;
				UpdateTracks();
			}
		}

		public int TrackCount
		{
			get
			{
				return m_tracks.Count;
			}
		}

		public long DataToSend
		{
			get
			{
				long total = 0;

				// CD-Text lead-in sectors are sent only for all-audio disks, matching the
				// condition CreateCueSheet uses to add that source; before a cue sheet has placed
				// the lead-in there is none to count.
				if (IsDiskPureAudio && HasCDText && m_cdtext_source != null)
				{
					total += m_cdtext_source.SectorCount;
				}

				foreach (TrackBurnImage t in m_tracks)
				{
					long len = t.DataOnlyLength;

					// On CD targets every track is padded up to the minimum track length, so the
					// count matches the sectors CreateCueSheet schedules.
					if (IsTargetCD && len < CD.CDR_RWDiskOperations.MinimumTrackLengthInSectors)
					{
						len = CD.CDR_RWDiskOperations.MinimumTrackLengthInSectors;
					}

					total += len + t.PreTrackGap;
				}

				return total;
			}
		}

		public long LengthSectors
		{
			get
			{
				long length = 0;

				foreach (TrackBurnImage t in m_tracks)
				{
					length += t.TotalLengthSectors;
				}

				return length;
			}
		}

		public bool IsDiskPureData
		{
			get
			{
				bool b = true;

				foreach (TrackBurnImage t in m_tracks)
				{
					if (t.Type == TrackBurnImage.TrackType.Audio || t.Type == TrackBurnImage.TrackType.Data_Mode0)
					{
						b = false;
						break;
					}
				}

				return b;
			}
		}

		public bool IsDiskPureAudio
		{
			get
			{
				bool b = true;

				foreach (TrackBurnImage t in m_tracks)
				{
					if (t.Type != TrackBurnImage.TrackType.Audio)
					{
						b = false;
						break;
					}
				}

				return b;
			}			
		}

		public bool HasMCN
		{
			get
			{
				return m_mcn != null;
			}
		}

		/// <summary>
		/// The byte array must have exactly 13 bytes
		/// </summary>
		public byte[] MCN
		{
			get
			{
				return m_mcn;
			}
			set
			{
				// Throws on a null value as well, since GetLength is called on it; null can only
				// be set by the constructor.
				if (value.GetLength(0) != 13)
				{
					throw new Exception("the mcn should be a byte array containing exactly 13 bytes");
				}

				m_mcn = value;
			}
		}

		/// <summary>
		/// Get the number of cd-text languages associated with this disk.
		/// If the value 2 is returned, then the idexes 0 and 1 are valid to
		/// use in the GetCDTextLanguage method.
		/// </summary>
		public int CDTextLanguageCount
		{
			get
			{
				return m_languages.Count;
			}
		}

		public DiskBurnImage(Logger l)
		{
			m_logger = l;
			m_auto_generate_audio_pregap = true;
			m_tracks = new List<TrackBurnImage>();

			m_mcn = null;
			m_cdtext = new List<CDTextField>();

			m_languages = new List<CDTextEncoderDecoder.LanguageType>();
			m_cdtext_source = null;
		}

		public CDTextEncoderDecoder.LanguageType GetCDTextLanguage(int index)
		{
			return m_languages[index];
		}

		/// <summary>
		/// Add a new language to the list of supported cdtext languages for this disk.  The language tag
		/// will only be added if there is room for it; it returns the index of the new table added,
		/// or 255 if no space is available
		/// </summary>
		/// <returns>
		///	The index of the language, where languages are indexed from 0 to 7.  If no space for the new language is
		/// available, then 255 is returned.
		/// </returns>
		public byte AddCDTextLanguage(CDTextEncoderDecoder.LanguageType l)
		{
			// At most 8 languages; 0xff is returned rather than throwing so callers can test for a
			// full table.
			if (m_languages.Count == 8)
			{
				return 0xff;
			}

			m_languages.Add(l);
			return (byte)(m_languages.Count - 1);
		}

		/// <summary>
		/// Get the current index for the given language.  Iterate through the table and return the first
		/// index of a matching language.  If the language is not in the table, 255 is returned.
		/// </summary>
		public byte GetCDTextLanguageIndex(CDTextEncoderDecoder.LanguageType l)
		{
			// Byte counter is enough because the list never holds more than 8 entries.
			for (byte i = 0; i < m_languages.Count; i++)
			{
				if (m_languages[i] == l)
				{
					return i;
				}
			}

			// If we aren't in the table, return 0xff
			return 0xff;
		}

		/// <summary>
		/// Search the cd-text field for the given field type and language index
		/// (block num).  If the field doesn't exist, null is returned.
		/// </summary>
		public CDTextField FindCDTextField(CDTextField.TextFieldType t, byte blocknr)
		{
			foreach (CDTextField f in m_cdtext)
			{
				if (f.LanguageIndex == blocknr && f.Type == t)
				{
					return f;
				}
			}

			return null;
		}

		/// <summary>
		/// Add a new text field to the cdtext table.
		///
		/// If a field of the same type and language index exists, false is returned.  You must call
		/// RemoveCDTextField first to delete it from the list.
		/// </summary>
		public bool AddCDTextField(CDTextField f)
		{
			// Type and language index together form the key, so each language may hold at most one
			// field of each type.
			if (FindCDTextField(f.Type, f.LanguageIndex) != null)
			{
				return false;
			}

			m_cdtext.Add(f);
			return true;
		}

		/// <summary>
		/// Remove a text field from the cdtext table.
		/// </summary>
		public bool RemoveCDTextField(CDTextField.TextFieldType t, byte blocknr)
		{
			for (int i = 0; i < m_cdtext.Count; i++)
			{
				if (m_cdtext[i].Type == t && m_cdtext[i].LanguageIndex == blocknr)
				{
					m_cdtext.RemoveAt(i);
					return true;
				}
			}

			return false;
		}

		public TrackBurnImage this[int index]
		{
			get
			{
				return m_tracks[index];
			}
		}

		#region IEnumerable<TrackBurnImage> Members

		public IEnumerator<TrackBurnImage> GetEnumerator()
		{
			return m_tracks.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_tracks.GetEnumerator();
		}

		#endregion

		public EventHandler<EventArgs> TrackAdded;
		public EventHandler<EventArgs> TrackRemoved;

		public void AddTrack(TrackBurnImage t)
		{
			if (m_logger != null)
			{
				m_logger.LogMessage(new UserMessage(UserMessage.Category.Source, 0x01, "Adding track '" + t.Name + "' to disk image"));
			}

			m_tracks.Add(t);
			// Numbers and start sectors of all tracks depend on list order, so they are recomputed
			// after every add.
			UpdateTracks();

			if (TrackAdded != null)
			{
				TrackAdded(this, EventArgs.Empty);
			}
		}

		public void RemoveTrack(TrackBurnImage t)
		{
			if (m_logger != null)
			{
				m_logger.LogMessage(new UserMessage(UserMessage.Category.Source, 0x01, "Removing track '" + t.Name + "' to disk image"));
			}

			m_tracks.Remove(t);
			UpdateTracks();

			if (TrackRemoved != null)
			{
				TrackRemoved(this, EventArgs.Empty);
			}
		}

		public void MoveTrackUp(TrackBurnImage t)
		{
			// The first track stays first, and the last track stays last when moved down. Track
			// numbers and start sectors follow the new order, as after an add.
			int idx = m_tracks.IndexOf(t);

			if (idx == 0)
			{
				return;
			}

			m_tracks.RemoveAt(idx);
			m_tracks.Insert(idx - 1, t);
			UpdateTracks();
		}

		public void MoveTrackDown(TrackBurnImage t)
		{
			int idx = m_tracks.IndexOf(t);

			if (idx == m_tracks.Count - 1)
			{
				return;
			}

			m_tracks.RemoveAt(idx);
			m_tracks.Insert(idx + 1, t);
			UpdateTracks();
		}

		/// <summary>
		/// This function encodes the SPTI CUE SHEET ptr as described at
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/ImgDev/html/ioctl_cdrom_send_cue_sheet.asp.
		/// It also can add unreported tracks.  Specifically, it creates leadin info track, CDText data track info,
		/// and ISRC data track info.
		///
		/// track_num is the track number of the first of these tracks I am supposed to export cue sheet data for
		/// gen is a reference to a data generator object - required to add the cdtext track to the list of sources to
		/// generate track data for.
		/// cdtext_start is the start from the beginning of all tracks that cdtext should be located.  Therefore if we
		/// are burning cdtext for a disk from image, start will be -150 as cdtext goes in the three seconds preceeding
		/// the start of the disk data.  For burning cdtext info for tracks existing on an already burned disk, it will
		/// be some positive number equal to the sector number of the start of the first track's track data.
		/// </summary>
		internal byte[] CreateCueSheet(byte track_num, ref DataGenerator gen, long cdtext_start)
		{
			// Each cue sheet entry is 8 bytes; AddTrack grows the array one entry at a time, so
			// entries must be added with consecutive indexes.
			byte[] sheet = new byte[0];

			// Sector counter is relative to the first track; every written time adds 150 frames,
			// so sector 0 becomes 00:02:00.
			long sector = m_start_sector;
			byte b1, b2, b3;
			byte index = 0;

			b2 = 1;

			// Add the lead-in track
			if (IsDiskPureAudio)
			{
				b1 = (byte)TrackAdr.StartTime;

				if (HasCDText)
				{
					b2 = 0x41;
				}
				else
				{
					b2 = (byte)TrackDataForm.AudioDrive;
				}
			}
			else if (IsDiskPureData)
			{
				b1 = (byte)((byte)TrackAdr.StartTime | (byte)TrackControl.DataTrack);
				b2 = (byte)TrackDataForm.DataDrive;

			}
			else
			{
				b1 = 0x00;
			}

			// Lead-in entry: track 0, index 0, time 00:00:00.
			AddTrack(ref sheet, index++, b1, 0, 0, b2, 0, new MinuteSecondFrame(0));

			// Add the CDText 'track' if it exists, and save the info
			if (HasCDText && IsDiskPureAudio)
			{
				m_cdtext_source = new CDTextDataSource(this, cdtext_start);

				TrackBurnImage t = new TrackBurnImage(TrackBurnImage.TrackType.CDText, m_cdtext_source);
				gen.AddSource("cdtext", t, cdtext_start, m_cdtext_source.SectorCount);
			}

			// Add the real time-extensions 'tracks', and save likely-needed info
			if (HasMCN)
			{
				// Catalog code, really just media and time.
				AddTrack(ref sheet, index++, (byte)TrackAdr.CatalogCode, m_mcn[0], m_mcn[1], m_mcn[2], m_mcn[3], m_mcn[4],
						 m_mcn[5], m_mcn[6]);
				AddTrack(ref sheet, index++, (byte)TrackAdr.CatalogCode, m_mcn[7], m_mcn[8], m_mcn[9], m_mcn[10], m_mcn[11],
						 m_mcn[12], 0x00);
			}

			// For each track in the image, add it and any associated REAL time extensions for the track
			foreach (TrackBurnImage t in m_tracks)
			{
				long total = t.DataOnlyLength;

				// Short tracks are padded to the minimum length, and the padded length advances
				// the sector counter.
				if (total < CD.CDR_RWDiskOperations.MinimumTrackLengthInSectors)
				{
					total = CD.CDR_RWDiskOperations.MinimumTrackLengthInSectors;
				}

				byte control, df;

				if (t.Type == TrackBurnImage.TrackType.Audio)
				{
					control = (byte)((byte)TrackAdr.StartTime | (byte)TrackControl.DigitalCopyPermitted);

					if (t.PreEmphasis)
					{
						control |= (byte)TrackControl.PreEmphasis;
					}

					b2 = (byte)TrackDataForm.AudioHost;
					df = (byte)TrackDataForm.AudioHost;
				}
				else
				{
					control = (byte)((byte)TrackAdr.StartTime | (byte)TrackControl.DataTrack);
					b2 = (byte)TrackDataForm.DataHost;
					df = (byte)TrackDataForm.DataHost;
				}

				b3 = 0;
				// The generator gets the gap and the track data as one range starting at the gap.
				gen.AddSource(t.Name, t, sector, total + t.PreTrackGap);

				// Add the pre-track gap as an index 0
				if (t.PreTrackGap > 0)
				{
					AddTrack(ref sheet, index++, control, track_num, b3++, df, 0, new MinuteSecondFrame(sector + 150));
					sector += t.PreTrackGap;
				}
				else
				{
					b3++;
				}

				// Add the track
				AddTrack(ref sheet, index++, control, track_num, b3, b2, 0, new MinuteSecondFrame(sector + 150));

				// Add the ISRC 'track' if available
				if (t.HasIsrc)
				{
					byte[] isrc = t.ISRC;

					// The 12 ISRC bytes follow the track's entries as two entries of 6 bytes each.
					AddTrack(ref sheet, index++, (byte)TrackAdr.ISRCCode, track_num, isrc[0], isrc[1], isrc[2],
							 isrc[3], isrc[4], isrc[5]);
					AddTrack(ref sheet, index++, (byte)TrackAdr.ISRCCode, track_num, isrc[6], isrc[7], isrc[8],
							 isrc[9], isrc[10], isrc[11]);
				}

				track_num++;
				// Example: track with a 150-sector gap and 1000 data sectors, starting at sector
				// 0. Index 0 is at 00:02:00, index 1 at sector 150 (00:04:00), and the next track
				// starts at sector 1150.
				sector += total;
			}

			// Add the lead-out track (track aa)
			b2 = 1;

			if (IsDiskPureAudio)
			{
				b1 = (byte)TrackAdr.StartTime;
				b2 = (byte)TrackDataForm.AudioDrive;
			}
			else
			{
				b1 = (byte)((byte)TrackAdr.StartTime | (byte)TrackControl.DataTrack);
				b2 = (byte)TrackDataForm.DataDrive;
			}

			AddTrack(ref sheet, index++, b1, LeadOutTrackNumber, 0x01, b2, 0, new MinuteSecondFrame(sector + 150));

			return sheet;
		}

		/// <summary>
		/// Assigns pregap, track number and start sector to every track in list order. It must run
		/// after any change to the list, the target or the start values for those to take effect.
		/// </summary>
		private void UpdateTracks()
		{
			string str;
			long start = m_start_sector;

			if (m_logger != null)
			{
				str = "UpdateTracks: start sector is " + start.ToString();
				m_logger.LogMessage(new UserMessage(UserMessage.Category.Source, 0x02, str));
			}

			for (int i = 0; i < m_tracks.Count; ++i)
			{
				TrackBurnImage t = m_tracks[i];

				// If we are CD, the first track has a two second pre-gap that must be index 0 in the table.
				if ((i == 0 && m_target == DiskTargetType.CD_SAO) ||
					(t.Type == TrackBurnImage.TrackType.Audio && m_auto_generate_audio_pregap))
				{
					t.PreTrackGap = CD.CDR_RWDiskOperations.DefaultPregapLengthInSectors;
				}
				else
				{
					t.PreTrackGap = 0;
				}

				t.TrackNumber = i + m_start_track;
				t.StartSector = start;

				if (m_logger != null)
				{
					str = "Track '" + t.Name + "', number = " + t.TrackNumber.ToString();
					str += ", start = " + t.StartSector.ToString();
					m_logger.LogMessage(new UserMessage(UserMessage.Category.Source, 0x02, str));
				}

				// Each track starts where the previous track's total length, gap included, ends.
				start += t.TotalLengthSectors;
			}
		}

		/// <summary>
		/// Writes one 8-byte cue sheet entry at index t, with the last three bytes holding minutes,
		/// seconds and frames.
		/// </summary>
		private void AddTrack(ref byte[] sheet, int t, byte b1, byte b2, byte b3, byte b4, byte b5, MinuteSecondFrame time)
		{
			if (sheet.GetLength(0) <= (t * 8))
			{
				Array.Resize<byte>(ref sheet, (t + 1) * 8);
			}

			sheet[t*8 + 0] = b1;
			sheet[t*8 + 1] = b2;
			sheet[t*8 + 2] = b3;
			sheet[t*8 + 3] = b4;
			sheet[t*8 + 4] = b5;
			sheet[t*8 + 5] = (byte)time.Minutes;
			sheet[t*8 + 6] = time.Seconds;
			sheet[t*8 + 7] = time.Frames;
		}

		private void AddTrack(ref byte[] sheet, int t, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7, byte b8)
		{
			if (sheet.GetLength(0) <= (t * 8))
			{
				Array.Resize<byte>(ref sheet, (t + 1) * 8);
			}

			sheet[t*8 + 0] = b1;
			sheet[t*8 + 1] = b2;
			sheet[t*8 + 2] = b3;
			sheet[t*8 + 3] = b4;
			sheet[t*8 + 4] = b5;
			sheet[t*8 + 5] = b6;
			sheet[t*8 + 6] = b7;
			sheet[t*8 + 7] = b8;
		}
	}
}
