/*
 * Describes burnable data by a name, a sector count and a method that pushes its contents into a
 * write buffer pool. FileDataSource backs this with a file: the file's size sets the sector count,
 * and SendData reads the file through a FileReader.
 */
using System;



using Valvidor.Scsi;

using System.IO;



namespace Valvidor.Burner

{
    public abstract class DataSource

    {

        public abstract long SectorCount

        {

            get;

        }



        public abstract string Name

        {

            get;

        }



        public abstract long SendData(WriteBufferPool pool, long start_sector, int sector_size, long lba);

    }



    public class FileDataSource : DataSource

    {

        FileInfo m_info;



        public FileDataSource(string filename)

            : base()

        {

            m_info = new FileInfo(filename);

        }



        public override string Name

        {

            get

            {

                return m_info.Name;

            }

        }



        public override long SectorCount

        {

            get

            {

                // Rounds up to whole 2048-byte sectors: a 5000-byte file is 2 full sectors plus
                // 904 bytes, so it counts as 3.
                long sectors = m_info.Length / 2048;

                if ((m_info.Length % 2048) != 0)

                    sectors++;

                return sectors;

            }

        }



        public override long SendData(WriteBufferPool pool, long start_sector, int sector_size, long lba)

        {

            FileReader fr = new FileReader(pool);

            // An open failure throws before the try block, so Close is reached only once the file
            // is open; a read failure still closes it through finally.
            if (!fr.Open(m_info.FullName))

                throw new Exception("cannot open file '" + m_info.FullName + "'");



            try

            {

                if (!fr.ReadData(sector_size, lba))

                    throw new Exception("read error");

            }

            finally

            {

                fr.Close();

            }



            // The return value counts sectors of the given size, rounded up from the file length
            // alone: 5000 bytes at 2352 bytes per sector gives 3.
            long ret = m_info.Length / sector_size;

            if (m_info.Length % sector_size != 0)

                ret++;



            return ret;

        }

    }

}
