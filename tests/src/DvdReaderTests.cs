/*
 * Checks the DVD reader against a VIDEO_TS.IFO built byte by byte inside a temporary VIDEO_TS
 * folder. MakeIfo lays out a video manager, and the tests read it back into a DvdDisk and compare
 * titles, chapters, language units and menu types. Two more cases check that a truncated IFO falls
 * back to VIDEO_TS.BUP and that a wrong signature throws.
 */
using System;
using System.IO;
using System.Text;

using Valvidor.DvdMaster;
using Valvidor.DvdReader;
using Xunit;

namespace Valvidor.Tests
{
    public class DvdReaderTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dvdtest-" + Guid.NewGuid().ToString("N"));

        public DvdReaderTests()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "VIDEO_TS"));
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private static void Put(byte[] b, int at, uint v, int len)
        {
            // Writes v big-endian into len bytes, lowest byte last: Put(b, 12, 99, 4) gives 00 00
            // 00 63 at offsets 12 to 15, and bits beyond len bytes are dropped.
            for (int i = len - 1; i >= 0; i--, v >>= 8)
            {
                b[at + i] = (byte)v;
            }
        }

        /// <summary>
        /// A video manager with two titles (3 and 5 chapters) in sector 1 and two menu language
        /// units ("en" with two menus, "de" with one) in sector 2.
        /// </summary>
        internal static byte[] MakeIfo()
        {
            // Three 2048-byte sectors: a header in sector 0, the title table in sector 1 and the
            // language units in sector 2.
            byte[] b = new byte[3 * 2048];
            Encoding.ASCII.GetBytes("DVDVIDEO-VMG").CopyTo(b, 0);
            Put(b, 12, 99, 4);
            Put(b, 38, 1, 2);
            Put(b, 40, 1, 2);
            Put(b, 62, 2, 2);
            Put(b, 196, 1, 4);
            Put(b, 200, 2, 4);
            int p = 2048;
            // Title table: count 2, then 12-byte entries from offset 8; the end offset 8 + 2 * 12
            // - 1 = 31 is the last byte of the second entry, and each chapter count sits 2 bytes
            // into its entry.
            Put(b, p, 2, 2);
            Put(b, p + 4, 8 + 2 * 12 - 1, 4);
            Put(b, p + 8 + 2, 3, 2);
            Put(b, p + 20 + 2, 5, 2);
            p = 4096;
            // Language unit table: count 2, then 8-byte entries of code and offset; the units
            // start 24 and 48 bytes into the table, each a menu count followed by 8-byte menus
            // whose first byte is the type, and 63 is the last byte of the final menu (56 to 63).
            Put(b, p, 2, 2);
            Put(b, p + 4, 63, 4);
            // Two bytes, 'e' then 'n', so the code reads as the text of the language.
            Put(b, p + 8, 'e' << 8 | 'n', 2);
            Put(b, p + 12, 24, 4);
            Put(b, p + 16, 'd' << 8 | 'e', 2);
            Put(b, p + 20, 48, 4);
            Put(b, p + 24, 2, 2);
            Put(b, p + 32, 0x82, 1);
            Put(b, p + 40, 0x83, 1);
            Put(b, p + 48, 1, 2);
            Put(b, p + 56, 0x87, 1);
            return b;
        }

        [Fact]
        public void ReadsTitlesAndTwoMenuLanguageUnits()
        {
            File.WriteAllBytes(Path.Combine(m_dir, "VIDEO_TS", "VIDEO_TS.IFO"), MakeIfo());
            DvdDisk disk = new DvdDisk();
            // True means the contents were read into the disk passed to the Reader.
            Assert.True(new Reader(m_dir, disk).ReadDiskContents());
            Assert.Equal(2, disk.VideoManagerPartOfTitleSearch.NumberOfTitles);
            Assert.Equal(3, disk.VideoManagerPartOfTitleSearch[0].NumberOfChapters);
            Assert.Equal(5, disk.VideoManagerPartOfTitleSearch[1].NumberOfChapters);
            VMGM_PGCI_UT units = disk.VideoManagerProgramChainUnits;
            Assert.Equal(2, units.NumberOfLanguageUnits);
            Assert.Equal('e' << 8 | 'n', units[0].LanguageCode);
            Assert.Equal(2, units[0].NumberOfMenus);
            // The second menu of the first unit, written at p + 40.
            Assert.Equal(0x83, units[0][1].MenuType);
            Assert.Equal('d' << 8 | 'e', units[1].LanguageCode);
            Assert.Equal(1, units[1].NumberOfMenus);
            Assert.Equal(0x87, units[1][0].MenuType);
        }

        [Fact]
        public void FallsBackToTheBackupWhenTheIfoIsCutShort()
        {
            byte[] ifo = MakeIfo();
            // Only sector 0 survives, so the tables in sectors 1 and 2 are missing and the counts
            // below can come only from the full copy in the backup.
            byte[] cut = new byte[2048];
            Array.Copy(ifo, cut, cut.Length);
            File.WriteAllBytes(Path.Combine(m_dir, "VIDEO_TS", "VIDEO_TS.IFO"), cut);
            File.WriteAllBytes(Path.Combine(m_dir, "VIDEO_TS", "VIDEO_TS.BUP"), ifo);
            DvdDisk disk = new DvdDisk();
            Assert.True(new Reader(m_dir, disk).ReadDiskContents());
            Assert.Equal(2, disk.VideoManagerPartOfTitleSearch.NumberOfTitles);
            Assert.Equal(2, disk.VideoManagerProgramChainUnits.NumberOfLanguageUnits);
        }

        [Fact]
        public void RejectsABadSignature()
        {
            byte[] ifo = MakeIfo();
            // Spoils the first byte of the signature; the reader throws instead of returning
            // false, and its message names the expected signature.
            ifo[0] = (byte)'X';
            File.WriteAllBytes(Path.Combine(m_dir, "VIDEO_TS", "VIDEO_TS.IFO"), ifo);
            Exception ex = Assert.Throws<BadDataStructureException>(() => new Reader(m_dir, new DvdDisk()).ReadDiskContents());
            Assert.Contains("DVDVIDEO-VMG", ex.Message);
        }
    }
}
