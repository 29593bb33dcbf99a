namespace Valvidor.Isofs
	{
	/// <summary>
	/// Writes the UDF primary volume descriptor, which takes exactly one block.
	/// </summary>
	class PrimaryVolumeDescriptorTask : SequencedUDFDescriptor
		{
		public PrimaryVolumeDescriptorTask(int seqno) : base(seqno)
			{
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			info.CurrentBlock += 1;
			return true;
			}
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			/*
			 * Update the percentage progress information
			 */
			byte[] buff = new byte[0];

			UpdatePercent(creator,info,strm);
			// These are the sequence number and the primary volume descriptor number (always 0).
			// The descriptor tag is added by WriteDescriptor, so buff begins after it.
			AddInt(ref buff,this.VolumeDescriptorSequenceNumber);
			AddInt(ref buff,0);
			/*
			 *typedef struct UDFDescriptorHeaderPrimaryVolumeDescriptor
                {
                DWORD descriptorTag;
                DWORD primaryVolumeDescriptorNumber;
                dstring volumeIdentifier[32];
                WORD volumeSequenceNumber;
                WORD maximumVolumeSequenceNumber;
                WORD interchangeLevel;
                WORD maximumInterchangeLevel;
                DWORD characterSet;
                DWORD maximumCharacterSet;
                DWORD volumeSequenceNumber;
                DWORD volumeDescriptorSetIdentifier[128];
                char8 descriptorCharacterSet[64];
                char8 explanatoryCharacterSet[64];
                struct UDFExtentAD volumeAbstract;
                struct UDFExtentAD volumeCopyrightNotice;
                byte applicationIdentifier[32];
                struct UDFTimestamp recordingDateAndTime;
                struct UDFEntityId implementationIdentifier;
                byte implementationUse[64];
                DWORD predecessorVolumeDescriptorSequenceLocation;
                WORD flags;
                byte reserved[22];
                }
			 */
			AddDString(ref buff,creator.Settings.UdfSettings.VolumeIdentifier,32,16);
			AddShort(ref buff,1); /* volume set number */
			AddShort(ref buff,1);
			// The interchange level and the maximum interchange level are both 2.
			AddShort(ref buff,2);
			AddShort(ref buff,2);
			AddInt(ref buff,1);
			AddInt(ref buff,1);

			// A 128-byte volume set identifier whose leading hex digits change between runs, so
			// two images made at different times get different identifiers.
			AddDString(ref buff,GenVsid(),128,8);
			AddCharset(ref buff,OSTACompressedUnicode);
			AddCharset(ref buff,OSTACompressedUnicode);

			AddExtentAD(ref buff,ExtentAd.Empty);
			AddExtentAD(ref buff,ExtentAd.Empty);

			AddZeros(ref buff,32);
			AddDateTime(ref buff,creator.Settings.UdfSettings.CreationDateTime);
			AddRegid(ref buff,UdfDescriptorTask.RegIdType.DeveloperID_1);
			AddZeros(ref buff,64);
			AddInt(ref buff,0);
			AddShort(ref buff,0);
			AddZeros(ref buff,22);
			return WriteDescriptor(strm,1,2,buff);
			}

		private string GenVsid()
			{
			// Only the low 32 bits of the current tick count are kept, which gives exactly 8 hex
			// digits.
			uint now = (uint)(System.DateTime.Now.Ticks & 0xffffffff);
			return now.ToString("x8") + "02211219";
			}
		}
	}
