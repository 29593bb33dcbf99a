/*
 * Lays out and writes the data of every file in the image. UpdateLayout gathers the files
 * recursively from the creator's root directory and gives each one consecutive blocks from the
 * shared DiskInfo cursor, recorded as extents. Write copies the files into the stream in the same
 * list order, so UpdateLayout must run first on the same instance. Missing source files are logged
 * as errors during layout, and size changes since layout are logged as warnings during writing.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Valvidor.Isofs
	{
	class FileTask : CreatorTask
		{
		public const long BlocksPerAllocationSegment = 524287; // 1 Gbytes = 524288 blocks, round down to get a multiple of 2 dwords
		private IList<DiskImageFile> m_file_list;
		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			bool fOk = true;
			m_file_list = new List<DiskImageFile>();
			creator.RootDirectory.GetFiles(ref m_file_list,true);
			foreach(DiskImageFile elem in m_file_list)
				{
				System.IO.Path.GetFileName(elem.FileSystemLocation);
				if(!System.IO.File.Exists(elem.FileSystemLocation))
					{
					string text = "the file '" + elem.FileSystemLocation + "' has been removed, the ISO/UDF image cannot be created";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,0,text);
					creator.MyLogger.LogMessage(msg);
					// Layout goes on after a missing file so that every missing file is reported,
					// and the task returns false at the end.
					fOk = false;
					}

				// The extent count is the block count divided by the segment size, rounded up. For
				// example, 524288 blocks gives 1 with remainder 1, so there are 2 extents.
				long extents = elem.FileSizeInBlocks / BlocksPerAllocationSegment;
				if((elem.FileSizeInBlocks % BlocksPerAllocationSegment) != 0)
					extents++;

				long total_blocks = elem.FileSizeInBlocks;
				long total_bytes = elem.FileSizeInBytes;
				if(extents != 0)
					{
					for(int i = 0 ; i < extents ; i++)
						{
						long extent_bytes = total_bytes;
						long extent_blocks = total_blocks;
						// A full segment records whole blocks as bytes, 524287 × 2048. Only the
						// last extent keeps the remaining byte count, which can end part way
						// through a block; in the 524288-block example it is 2048.
						if(extent_blocks > BlocksPerAllocationSegment)
							{
							extent_blocks = BlocksPerAllocationSegment;
							extent_bytes = extent_blocks * 2048;
							}
						ExtentAd new_extent = new ExtentAd(info.CurrentBlock,extent_bytes);
						elem.SetFileExtent(DiskImageFile.FileLocationType.DataLocation,i,new_extent);
						info.CurrentBlock += extent_blocks;
						total_bytes -= extent_bytes;
						total_blocks -= extent_blocks;
						}
					}
				else
					{
					// A zero-length file gets one empty extent at the current block, and the
					// cursor does not move.
					ExtentAd new_extent = new ExtentAd(info.CurrentBlock,0);
					elem.SetFileExtent(DiskImageFile.FileLocationType.DataLocation,0,new_extent);
					}
				}
			return fOk;
			}

		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			long total = 0;
			UpdatePercent(creator,info,strm);

			strm.StartFileCopy();
			foreach(DiskImageFile elem in m_file_list)
				{
				if(ProgressChanged != null)
					{
					// The progress value is the number of blocks copied before this file.
					ProgressChangedEventArgs args = new ProgressChangedEventArgs((int)total,elem.GetName(DiskImageElement.NameType.Local));
					ProgressChanged(this,args);
					}
				// Passes both the expected byte size and the block-padded size, and the stream
				// reports whether the file on disk still matched.
				IsoWriteStream.CopyFileStatus result = strm.CopyFile(elem.FileSystemLocation,elem.FileSizeInBytes,elem.FileSizeInBlocks * 2048);
				total += elem.FileSizeInBlocks;
				UpdatePercent(creator,info,strm);
				// A mismatch produces only a warning, and Write still returns true.
				if(result != IsoWriteStream.CopyFileStatus.FileJustRight)
					{
					string text = "";
					string filename = elem.GetPath(DiskImageElement.NameType.Local);
					switch(result)
						{
						case IsoWriteStream.CopyFileStatus.FileNotFoundSentZeros:
							text = "the file '" + filename + "' has been removed, the contents in the disk image are not valid.";
							break;

						case IsoWriteStream.CopyFileStatus.FileTooLongTruncated:
							text = "the file '" + filename + "' has increased in size, the contents in the disk image have been truncated";
							break;
						
						case IsoWriteStream.CopyFileStatus.FileTooShortPaddedZeros:
							text = "the file '" + filename + "' has decreased in size, the contents in the disk image have been padded.";
							break;
						}
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Warning,1,text);
					creator.MyLogger.LogMessage(msg);
					}
				}
			strm.EndFileCopy();
			return true;
			}
		}
	}
