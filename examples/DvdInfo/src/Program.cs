/*
 * Fills a DvdDisk from the VIDEO_TS folder under the single argument through
 * Reader.ReadDiskContents. It then prints the video manager header, each title's chapter and angle
 * counts, and each menu language unit with its menus. Exit codes are 2 for a wrong argument count,
 * 1 when the read returns false or throws, and 0 otherwise.
 */
using System;

using Valvidor.DvdMaster;
using Valvidor.DvdReader;

namespace Valvidor.Examples
{
    /// <summary>
    /// Reads the VIDEO_TS folder under the directory given on the command line and prints what the
    /// video manager holds: the header fields, the titles and the menu language units.
    /// </summary>
    internal static class DvdInfo
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DvdInfo.exe <folder holding VIDEO_TS>");
                return 2;
            }
            DvdDisk disk = new DvdDisk();
            // Any exception raised while reading is reported by its message alone, and the program
            // exits with 1.
            try
            {
                if (!new Reader(args[0], disk).ReadDiskContents())
                {
                    Console.Error.WriteLine("cannot read the video manager of '" + args[0] + "'");
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            VMGM_MAT mat = disk.VideoManagerInformationManagement;
            Console.WriteLine("Video manager:    " + mat.VideoManagerId);
            Console.WriteLine("DVD version:      " + mat.DvdVersion);
            Console.WriteLine("Volumes:          " + mat.CurrentVolume + " of " + mat.NumberOfVolumes + ", side " + mat.CurrentSide);
            Console.WriteLine("Title sets:       " + mat.NumberOfVideoTitleSets);
            // Trailing NUL and space bytes are trimmed from ProviderID before it is printed.
            Console.WriteLine("Provider:         " + mat.ProviderID.TrimEnd('\0', ' '));
            Console.WriteLine("Last sector:      " + mat.LastSectorVmg + " (IFO " + mat.LastSectorVmgi + ")");

            VMG_PTT_SRPT titles = disk.VideoManagerPartOfTitleSearch;
            // A missing title table (null) counts as zero titles, so the loop below is skipped.
            int count = (titles == null) ? 0 : titles.NumberOfTitles;
            Console.WriteLine("Titles:           " + count);
            for (int i = 0; i < count; i++)
            {
                Console.WriteLine("  Title " + (i + 1) + ": " + titles[i].NumberOfChapters + " chapters, " + titles[i].NumberOfAngles + " angles");
            }

            VMGM_PGCI_UT units = disk.VideoManagerProgramChainUnits;
            // A missing table of language units is handled the same way and counts as zero.
            count = (units == null) ? 0 : units.NumberOfLanguageUnits;
            Console.WriteLine("Language units:   " + count);
            for (int i = 0; i < count; i++)
            {
                VMGM_PGCI_UT_Language_Unit unit = units[i];
                // LanguageCode holds two characters, high byte first; for example, 0x656E gives
                // "en".
                string lang = new string(new char[] { (char)(unit.LanguageCode >> 8), (char)(unit.LanguageCode & 0xFF) });
                Console.WriteLine("  Unit " + (i + 1) + ": language " + lang + ", " + unit.NumberOfMenus + " menus");
                for (int m = 0; m < unit.NumberOfMenus; m++)
                {
                    // MenuType is printed as two hex digits, followed by the unit's
                    // PgcUnitStartByte value.
                    Console.WriteLine("    Menu " + (m + 1) + ": type 0x" + unit[m].MenuType.ToString("X2") + ", start byte " + unit[m].PgcUnitStartByte);
                }
            }
            return 0;
        }
    }
}
