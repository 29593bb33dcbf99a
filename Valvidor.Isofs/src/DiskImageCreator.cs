using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Valvidor.Logging;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Lays out the contents of a disk image as ISO 9660 with Joliet, with or without the UDF
    /// bridge, or as UDF alone, and writes them into an image file.
    /// </summary>
    public class DiskImageCreator
    {
        #region local fields
        private DiskImageContents m_contents;
        private IList<CreatorTask> m_tasks;
        private UDFDirectoryAndFileTask m_partition_first;      // first task inside the UDF partition
        private AnchorVolumeDescriptorPointerTask m_partition_end;  // closing UDF anchor, just past the partition
        private long m_image_size;                  // size of the image in blocks
        private int m_percent;
        #endregion

        /// <summary>
        /// Raised while the image is written: the percentage written, and the local name of the
        /// file being copied when there is one.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public DiskImageCreator(DiskImageContents contents)
        {
            m_contents = contents;
        }

        #region public properties
        public ImageSettings Settings
        {
            get { return m_contents.Settings; }
        }

        public DiskImageDirectory RootDirectory
        {
            get { return m_contents.RootDirectory; }
        }

        public Logger MyLogger
        {
            get { return m_contents.Logger; }
        }

        /// <summary>
        /// Size of the last image laid out, in 2048-byte blocks.
        /// </summary>
        public long ImageSize
        {
            get { return m_image_size; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Lays out every task, then writes the image file; false when a task fails, for example
        /// because a file of the image no longer exists (the logger tells which).
        /// </summary>
        public bool CreateImage(string filename)
        {
            m_tasks = CreateTasks();
            DiskInfo info = new DiskInfo(0, 2048);
            foreach (CreatorTask task in m_tasks)
            {
                task.BlockAddress = info.CurrentBlock;
                if (!task.UpdateLayout(this, info))
                {
                    return false;
                }
                task.BlockSize = info.CurrentBlock - task.BlockAddress;
            }
            info.NextPass();
            m_image_size = info.ImageSize;
            m_percent = -1;
            using (IsoWriteStream strm = new IsoWriteStream(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, 65536)))
            {
                foreach (CreatorTask task in m_tasks)
                {
                    if (!task.Write(this, info, strm))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns every directory in path-table order: the root, then level by level, the children
        /// of each directory in the order of their identifiers of this name type. Numbers the
        /// directories' path table entries on the way.
        /// </summary>
        public IList<DiskImageDirectory> GetDirectoryList(DiskImageElement.NameType type)
        {
            List<DiskImageDirectory> list = new List<DiskImageDirectory>();
            list.Add(RootDirectory);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].PathTableEntryNumber = (ushort)(i + 1);
                List<DiskImageDirectory> children = new List<DiskImageDirectory>();
                foreach (DiskImageElement elem in list[i])
                {
                    if (elem is DiskImageDirectory)
                    {
                        children.Add((DiskImageDirectory)elem);
                    }
                }
                children.Sort(delegate (DiskImageDirectory a, DiskImageDirectory b) { return String.CompareOrdinal(a.GetName(type), b.GetName(type)); });
                list.AddRange(children);
            }
            return list;
        }
        #endregion

        #region internal methods
        /// <summary>
        /// First block of the UDF partition; UDF addresses count from here.
        /// </summary>
        internal long PartitionStart
        {
            get { return m_partition_first.BlockAddress; }
        }

        internal long PartitionLength
        {
            get { return m_partition_end.BlockAddress - m_partition_first.BlockAddress; }
        }

        internal void UpdatePercent(long block, long total)
        {
            int percent = (int)(block * 100 / total);
            if (percent != m_percent)
            {
                m_percent = percent;
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// The tasks in block order: system area, ISO and Joliet volume descriptors, the UDF
        /// recognition sequence, volume descriptor sequences, integrity sequence and anchor at 256,
        /// the UDF file set and entries, path tables, directories, file data and the closing anchor.
        /// </summary>
        private IList<CreatorTask> CreateTasks()
        {
            List<CreatorTask> tasks = new List<CreatorTask>();
            PathTableTask[] tables = new PathTableTask[0];
            AnchorVolumeDescriptorPointerTask anchor = null;
            tasks.Add(new PaddingTask(16));
            if (Settings.IsISO9660)
            {
                tables = new PathTableTask[] {
                    new PathTableTask(DiskImageElement.NameType.ISO9660, false), new PathTableTask(DiskImageElement.NameType.ISO9660, true),
                    new PathTableTask(DiskImageElement.NameType.Joliet, false), new PathTableTask(DiskImageElement.NameType.Joliet, true) };
                tasks.Add(new IsoVolumeDescriptorTask(DiskImageElement.NameType.ISO9660, tables[0], tables[1]));
                tasks.Add(new IsoVolumeDescriptorTask(DiskImageElement.NameType.Joliet, tables[2], tables[3]));
                tasks.Add(new VolumeDescriptorSetTerminatorTask());
            }
            if (Settings.IsUDF)
            {
                tasks.Add(new NamedDescriptor("BEA01"));
                tasks.Add(new NamedDescriptor("NSR02"));
                tasks.Add(new NamedDescriptor("TEA01"));
                tasks.Add(new PaddingTask(32));
                TaskGroup integrity = new TaskGroup(0);
                integrity.Add(new LogicalVolumeIntegrityDescriptorTask());
                integrity.Add(new TerminatingDescriptorTask());
                anchor = new AnchorVolumeDescriptorPointerTask(0);
                anchor.MainVolumeDescriptorSequence = CreateVolumeDescriptorSequence(integrity);
                anchor.ReserveVolumeDescriptorSequence = CreateVolumeDescriptorSequence(integrity);
                tasks.Add(anchor.MainVolumeDescriptorSequence);
                tasks.Add(anchor.ReserveVolumeDescriptorSequence);
                tasks.Add(integrity);
                tasks.Add(new PaddingTask(256));
                tasks.Add(anchor);
                m_partition_first = new UDFDirectoryAndFileTask();
                tasks.Add(m_partition_first);
            }
            tasks.AddRange(tables);
            if (Settings.IsISO9660)
            {
                tasks.Add(new DirectoryTask(DiskImageElement.NameType.ISO9660));
                tasks.Add(new DirectoryTask(DiskImageElement.NameType.Joliet));
            }
            tasks.Add(new FileTask());
            if (anchor != null)
            {
                m_partition_end = new AnchorVolumeDescriptorPointerTask(0);
                m_partition_end.MainVolumeDescriptorSequence = anchor.MainVolumeDescriptorSequence;
                m_partition_end.ReserveVolumeDescriptorSequence = anchor.ReserveVolumeDescriptorSequence;
                tasks.Add(m_partition_end);
            }
            foreach (CreatorTask task in tasks)
            {
                task.ProgressChanged += TaskProgressChanged;
            }
            return tasks;
        }

        /// <summary>
        /// A UDF volume descriptor sequence of 16 blocks: primary, implementation use, partition,
        /// logical volume and unallocated space descriptors, closed by a terminating descriptor.
        /// </summary>
        private TaskGroup CreateVolumeDescriptorSequence(TaskGroup integrity)
        {
            TaskGroup vds = new TaskGroup(16);
            vds.Add(new PrimaryVolumeDescriptorTask(1));
            vds.Add(new ImplementationUseVolumeDescriptorTask(2));
            vds.Add(new PartitionDescriptorTask(3));
            vds.Add(new LogicalVolumeDescriptorTask(4, integrity));
            vds.Add(new UnallocatedSpaceDescriptorTask(5));
            vds.Add(new TerminatingDescriptorTask());
            return vds;
        }

        private void TaskProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(m_percent, args.UserState));
            }
        }
        #endregion
    }
}
