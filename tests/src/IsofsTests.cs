/*
 * Builds a small folder tree with clashing, long and nested names, writes it as an ISO 9660 image
 * with Joliet or as a UDF bridge image, and reads the image back byte by byte to check its
 * structures. WriteImage fills m_img, which every reader helper indexes: Le and Be decode numbers,
 * ReadDirectory walks ISO directory records, and Tag, ReadUdfDirectory and ReadUdfFile follow UDF
 * descriptors from file entries to data. Other tests check the ISO naming rules on
 * DiskImageContents directly and drive DiskImageListView through its protected drop and label-edit
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Valvidor.Controls;
using Valvidor.Isofs;
using Valvidor.Logging;
using Valvidor.Utils;
using Xunit;

namespace Valvidor.Tests
{
    public class IsofsTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "isotest-" + Guid.NewGuid().ToString("N"));
        private readonly string m_image;
        private byte[] m_img;

        public IsofsTests()
        {
            // The image sits beside the folder, not in it, so MakeContents never picks it up.
            m_image = m_dir + ".iso";
            Directory.CreateDirectory(Path.Combine(m_dir, "Sub Dir", "inner"));
            // "a b.txt" and "a_b.txt" map to the same ISO name and must be told apart; the long
            // mixed-case name must be shortened.
            File.WriteAllText(Path.Combine(m_dir, "a b.txt"), "space");
            File.WriteAllText(Path.Combine(m_dir, "a_b.txt"), "underscore");
            // 5000 bytes, each i * 7 cut to its low byte, so the file spans three sectors and a
            // misplaced sector would show.
            File.WriteAllBytes(Path.Combine(m_dir, "Long Mixed Case Name.Markdown"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            File.WriteAllText(Path.Combine(m_dir, "Sub Dir", "inner", "deep.txt"), "deep down");
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
            File.Delete(m_image);
        }

        private DiskImageContents MakeContents(ImageSettings.ImageTypes type)
        {
            DiskImageContents contents = new DiskImageContents(new Logger());
            contents.Settings.ImageType = type;
            foreach (string entry in Directory.GetFileSystemEntries(m_dir))
            {
                // Each top-level entry goes in under its own name at the image root.
                Assert.NotNull(contents.Add("/" + Path.GetFileName(entry), entry));
            }
            return contents;
        }

        private void WriteImage(ImageSettings.ImageTypes type)
        {
            DiskImageCreator creator = new DiskImageCreator(MakeContents(type));
            Assert.True(creator.CreateImage(m_image));
            m_img = File.ReadAllBytes(m_image);
            // ImageSize counts 2048-byte sectors.
            Assert.Equal(creator.ImageSize * 2048, m_img.Length);
        }

        #region reading the image back
        /// <summary>
        /// Little-endian: bytes 10 00 give 16.
        /// </summary>
        private int Le(long at, int len)
        {
            int v = 0;
            for (int i = len - 1; i >= 0; i--)
            {
                v = v << 8 | m_img[at + i];
            }
            return v;
        }

        /// <summary>
        /// Big-endian: bytes 00 10 give 16; ISO 9660 stores many numbers in both orders, and the
        /// tests compare the two.
        /// </summary>
        private int Be(long at, int len)
        {
            int v = 0;
            for (int i = 0; i < len; i++)
            {
                v = v << 8 | m_img[at + i];
            }
            return v;
        }

        private byte[] Bytes(long at, long len)
        {
            byte[] b = new byte[len];
            Array.Copy(m_img, at, b, 0, len);
            return b;
        }

        /// <summary>
        /// The records of an ISO 9660 directory after "." and "..": name, location, size, flags.
        /// </summary>
        private List<Tuple<string, int, int, byte>> ReadDirectory(long record, Encoding e)
        {
            // The record's extent location is at offset 2 and its data length at 10, so the walk
            // covers the directory's whole extent.
            long at = Le(record + 2, 4) * 2048L, end = at + Le(record + 10, 4);
            List<Tuple<string, int, int, byte>> ret = new List<Tuple<string, int, int, byte>>();
            for (int n = 0; at < end; n++)
            {
                int len = m_img[at];
                // A zero length byte means the rest of the sector is padding, as records do not
                // cross sectors: from 20 * 2048 + 1900 the walk jumps to 21 * 2048.
                if (len == 0)
                {
                    at = (at / 2048 + 1) * 2048;
                    continue;
                }
                // Each location is stored little-endian then big-endian, and the copies must
                // agree.
                Assert.Equal(Le(at + 2, 4), Be(at + 6, 4));
                // The first two records, "." and "..", are skipped.
                if (n >= 2)
                {
                    ret.Add(Tuple.Create(e.GetString(m_img, (int)at + 33, m_img[at + 32]), Le(at + 2, 4), Le(at + 10, 4), m_img[at + 25]));
                }
                at += len;
            }
            return ret;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, starting from zero and taking each byte from its top bit,
        /// as UDF descriptor tags use.
        /// </summary>
        private static ushort Crc(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                for (int bit = 7; bit >= 0; bit--)
                {
                    // The register's top bit XOR the data bit; when it is set, the shifted
                    // register takes the polynomial.
                    int top = ((crc >> 15) ^ (b >> bit)) & 1;
                    crc = (crc << 1) & 0xffff;
                    if (top != 0)
                    {
                        crc ^= 0x1021;
                    }
                }
            }
            return (ushort)crc;
        }

        /// <summary>
        /// Checks the UDF descriptor tag at the block, its checksum, CRC and location; returns its
        /// identifier.
        /// </summary>
        private int Tag(long at, long location)
        {
            // The checksum is the sum of the 16 tag bytes except byte 4 itself, modulo 256.
            int sum = 0;
            for (int i = 0; i < 16; i++)
            {
                sum += i == 4 ? 0 : m_img[at + i];
            }
            Assert.Equal(sum & 0xff, m_img[at + 4]);
            // The CRC covers as many bytes after the tag as the length at offset 10 gives; the
            // stored CRC is at offset 8.
            Assert.Equal(Crc(Bytes(at + 16, Le(at + 10, 2))), Le(at + 8, 2));
            // Each tag records its own block number, passed in as location.
            Assert.Equal(location, Le(at + 12, 4));
            return Le(at, 2);
        }

        /// <summary>
        /// The UDF file identifiers of the directory whose file entry is at the partition block:
        /// name to file entry block.
        /// </summary>
        private Dictionary<string, int> ReadUdfDirectory(long part, int fe)
        {
            // fe counts from the partition start, so the entry's block is part + fe; 261 marks a
            // file entry.
            Assert.Equal(261, Tag((part + fe) * 2048, fe));
            long at = (part + fe) * 2048;
            // Allocation descriptors follow the extended attributes, whose length is at 168; each
            // short descriptor holds a length and then a position, hence the extra 4.
            int ead = Le(at + 168, 4);
            // The identifiers run for the directory's information length, read from offset 56.
            long fids = part + Le(at + 176 + ead + 4, 4), pos = fids * 2048, end = pos + Le(at + 56, 4);
            Dictionary<string, int> ret = new Dictionary<string, int>();
            while (pos < end)
            {
                // Each identifier is tag 257 and records its block relative to the partition.
                Assert.Equal(257, Tag(pos, pos / 2048 - part));
                int namelen = m_img[pos + 19];
                // The parent entry has no name and is skipped.
                if (namelen > 0)
                {
                    // The first name byte tells how the rest is stored: 16 for UTF-16 big-endian,
                    // otherwise one byte per character, read as ISO-8859-1.
                    Encoding e = m_img[pos + 38] == 16 ? Encoding.BigEndianUnicode : Encoding.GetEncoding(28591);
                    ret[e.GetString(m_img, (int)pos + 39, namelen - 1)] = Le(pos + 24, 4);
                }
                // The 38-byte header plus the name, rounded up to a multiple of 4: a name length
                // of 8 moves 48 bytes.
                pos += (38 + namelen + 3) / 4 * 4;
            }
            return ret;
        }

        private byte[] ReadUdfFile(long part, int fe)
        {
            long at = (part + fe) * 2048;
            Assert.Equal(261, Tag(at, fe));
            // File type 5, a plain file rather than a directory.
            Assert.Equal(5, m_img[at + 27]);
            int ead = Le(at + 168, 4);
            // Only the first allocation descriptor is read, so each file is expected in one
            // extent.
            return Bytes((part + Le(at + 176 + ead + 4, 4)) * 2048, Le(at + 176 + ead, 4));
        }
        #endregion

        [Fact]
        public void IsoJolietImageReadsBackThroughDescriptorsPathTablesAndDirectories()
        {
            WriteImage(ImageSettings.ImageTypes.ISO9660);
            // Primary descriptor at sector 16, Joliet supplementary at 17 and the terminator, type
            // 255, at 18.
            long pvd = 16 * 2048, svd = 17 * 2048;
            Assert.Equal("\x01" + "CD001\x01", Encoding.ASCII.GetString(m_img, (int)pvd, 7));
            Assert.Equal("\x02" + "CD001\x01", Encoding.ASCII.GetString(m_img, (int)svd, 7));
            Assert.Equal("%/E", Encoding.ASCII.GetString(m_img, (int)svd + 88, 3));
            Assert.Equal(255, m_img[18 * 2048]);
            Assert.Equal("CD001\x01", Encoding.ASCII.GetString(m_img, 18 * 2048 + 1, 6));
            // The volume size, in both byte orders, equals the image's sector count.
            Assert.Equal(m_img.Length / 2048, Le(pvd + 80, 4));
            Assert.Equal(m_img.Length / 2048, Be(pvd + 84, 4));

            // L and M path tables: root, SUB_DIR, INNER, each naming its parent
            int size = Le(pvd + 132, 4);
            // Both path tables list the same entries, so each L entry is checked against the M
            // entry at the same offset.
            long l = Le(pvd + 140, 4) * 2048L, m = Be(pvd + 148, 4) * 2048L;
            List<string> names = new List<string>();
            // Each entry is 8 bytes plus its name, padded to even: "SUB_DIR" takes 8 + 7 + 1 = 16.
            for (int off = 0; off < size; off += 8 + m_img[l + off] + m_img[l + off] % 2)
            {
                Assert.Equal(Le(l + off + 2, 4), Be(m + off + 2, 4));
                Assert.Equal(Le(l + off + 6, 2), Be(m + off + 6, 2));
                // The root's name is one zero byte, trimmed to nothing, giving "<1"; the number
                // after "<" is the parent's 1-based entry.
                names.Add(Encoding.ASCII.GetString(m_img, (int)l + off + 8, m_img[l + off]).Trim('\0') + "<" + Le(l + off + 6, 2));
            }
            Assert.Equal(new[] { "<1", "SUB_DIR<1", "INNER<2" }, names);

            // the ISO names are 8.3, upper case, and the two that clash are told apart
            List<Tuple<string, int, int, byte>> root = ReadDirectory(pvd + 156, Encoding.ASCII);
            // Sorted, since which of the clashing files gets the number suffix is left open.
            Assert.Equal(new[] { "A_B.TXT;1", "A_B000.TXT;1", "LONG_000.MAR;1", "SUB_DIR" }, root.Select(r => r.Item1).OrderBy(s => s, StringComparer.Ordinal));
            // Flags 2 marks a directory.
            Assert.Equal(2, root.Single(r => r.Item1 == "SUB_DIR").Item4);
            Tuple<string, int, int, byte> big = root.Single(r => r.Item1 == "LONG_000.MAR;1");
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_dir, "Long Mixed Case Name.Markdown")), Bytes(big.Item2 * 2048L, big.Item3));

            // Joliet keeps the local names and points at the same data
            List<Tuple<string, int, int, byte>> jroot = ReadDirectory(svd + 156, Encoding.BigEndianUnicode);
            Assert.Equal(new[] { "Long Mixed Case Name.Markdown", "Sub Dir", "a b.txt", "a_b.txt" }, jroot.Select(r => r.Item1).OrderBy(s => s, StringComparer.Ordinal));
            // The Joliet record points at the same data as the ISO record.
            Assert.Equal(big.Item2, jroot.Single(r => r.Item1 == "Long Mixed Case Name.Markdown").Item2);
            Assert.Equal("underscore", Encoding.ASCII.GetString(Bytes(jroot.Single(r => r.Item1 == "a_b.txt").Item2 * 2048L, 10)));
        }

        [Fact]
        public void UdfBridgeDescriptorsHaveValidTagsAndLeadToTheFiles()
        {
            WriteImage(ImageSettings.ImageTypes.UDFBridge);
            Assert.Equal("\x01" + "CD001", Encoding.ASCII.GetString(m_img, 16 * 2048, 6));
            // Sectors 19 to 21 hold the UDF volume recognition sequence, each identifier starting
            // at byte 1.
            Assert.Equal("BEA01NSR02TEA01", string.Concat(new[] { 19, 20, 21 }.Select(b => Encoding.ASCII.GetString(m_img, b * 2048 + 1, 5))));

            // both anchors point at the main and the reserve sequence
            long last = m_img.Length / 2048 - 1;
            Assert.Equal(2, Tag(256 * 2048, 256));
            Assert.Equal(2, Tag(last * 2048, last));
            // The 16 bytes from offset 16 hold both sequence extents, which the two anchors must
            // agree on.
            Assert.Equal(Bytes(256 * 2048 + 16, 16), Bytes(last * 2048 + 16, 16));
            long part = 0, fsd = -1, lvid = -1;
            foreach (int seq in new[] { 16, 24 })
            {
                List<int> ids = new List<int>();
                // Reads block by block until the terminating descriptor, 8; LastOrDefault gives 0
                // on the empty list, so the loop starts.
                for (long b = Le(256 * 2048 + seq + 4, 4); ids.LastOrDefault() != 8; b++)
                {
                    ids.Add(Tag(b * 2048, b));
                    // The partition descriptor gives the partition's start at 188 and its length
                    // at 192.
                    if (ids.Last() == 5)
                    {
                        part = Le(b * 2048 + 188, 4);
                        // The partition ends before the last block, which holds the second anchor:
                        // with 1000 blocks and a start of 300, the length is 999 - 300 = 699.
                        Assert.Equal(last - part, Le(b * 2048 + 192, 4));
                    }
                    if (ids.Last() == 6)
                    {
                        fsd = Le(b * 2048 + 252, 4);
                        lvid = Le(b * 2048 + 436, 4);
                    }
                }
                // Main and reserve sequences list the same descriptors in the same order.
                Assert.Equal(new[] { 1, 4, 5, 6, 7, 8 }, ids);
            }
            Assert.Equal(9, Tag(lvid * 2048, lvid));
            Assert.Equal(256, Tag((part + fsd) * 2048, fsd));

            // the file set leads through the directories to the data
            Dictionary<string, int> root = ReadUdfDirectory(part, Le((part + fsd) * 2048 + 404, 4));
            Assert.Equal(new[] { "Long Mixed Case Name.Markdown", "Sub Dir", "a b.txt", "a_b.txt" }, root.Keys.OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_dir, "Long Mixed Case Name.Markdown")), ReadUdfFile(part, root["Long Mixed Case Name.Markdown"]));
            // Follows Sub Dir, then inner, reading each directory's file entry in turn.
            Dictionary<string, int> inner = ReadUdfDirectory(part, ReadUdfDirectory(part, root["Sub Dir"])["inner"]);
            Assert.Equal("deep down", Encoding.ASCII.GetString(ReadUdfFile(part, inner["deep.txt"])));
        }

        [Fact]
        public void IsoNamesKeepTheLimitsAndStayUnique()
        {
            string dir = Path.Combine(m_dir, "names");
            Directory.CreateDirectory(dir);
            // Names covering each rule: a long extension, no extension, a one-character extension,
            // a version suffix and the clashing pair.
            string[] locals = { "index.html", "a.html", "2024", "data.7", "notes.txt;2", "a b.txt", "a_b.txt" };
            foreach (string n in locals)
            {
                File.WriteAllText(Path.Combine(dir, n), n);
            }
            DiskImageContents contents = new DiskImageContents(new Logger());
            DiskImageDirectory added = (DiskImageDirectory)contents.Add("/names", dir);
            Dictionary<string, string> iso = added.ToDictionary(e => e.GetName(DiskImageElement.NameType.Local), e => e.GetName(DiskImageElement.NameType.ISO9660));
            // A name cut to fit 8.3 gains a number suffix, even when only its extension was long.
            Assert.Equal("INDEX000.HTM;1", iso["index.html"]);
            Assert.Equal("A000.HTM;1", iso["a.html"]);
            // A name without an extension keeps its dot; a version given in the name replaces
            // ";1".
            Assert.Equal("2024.;1", iso["2024"]);
            Assert.Equal("DATA.7;1", iso["data.7"]);
            Assert.Equal("NOTES.TXT;2", iso["notes.txt;2"]);
            Assert.Equal(new[] { "A_B.TXT;1", "A_B000.TXT;1" }, new[] { iso["a b.txt"], iso["a_b.txt"] }.OrderBy(s => s, StringComparer.Ordinal));

            // the same file added again is left out
            Assert.Null(contents.Add("/names/2024", Path.Combine(dir, "2024")));
            Assert.Equal(locals.Length, added.Count);

            // a file or folder takes the name its image path ends in
            Assert.Equal("RENAMED.TXT;1", contents.Add("/names/renamed.txt", Path.Combine(dir, "2024")).GetName(DiskImageElement.NameType.ISO9660));
            Assert.Equal("Other", contents.Add("/Other", Path.Combine(m_dir, "Sub Dir")).GetName(DiskImageElement.NameType.Joliet));

            // d-characters are A to Z, 0 to 9 and the underscore
            Assert.True(DiskImageContents.CheckValidDChars("A_B9"));
            // Lower case and accented letters are refused.
            Assert.False(DiskImageContents.CheckValidDChars("a"));
            Assert.False(DiskImageContents.CheckValidDChars("\u00C9"));
        }

        private class DropListView : DiskImageListView
        {
            public void Drop(string[] paths)
            {
                // dropped below the items, into the folder shown
                System.Drawing.Point p = PointToScreen(new System.Drawing.Point(1, ClientSize.Height - 1));
                // DragEventArgs takes screen coordinates, hence the conversion; the data carries
                // the paths as a file drop.
                OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy));
            }

            public void EndEdit(int index, string label)
            {
                // Ends an in-place edit of the item at index with the given label, as the user's
                // edit does.
                OnAfterLabelEdit(new LabelEditEventArgs(index, label));
            }
        }

        [Fact]
        public void ListViewShowsAFolderAndTakesDroppedFilesIntoIt()
        {
            DiskImageContents contents = MakeContents(ImageSettings.ImageTypes.ISO9660);
            DiskImageDirectory sub = (DiskImageDirectory)contents.RootDirectory.Find(DiskImageElement.NameType.Local, "Sub Dir", false);
            // Created after MakeContents, so neither is in the image until dropped.
            Directory.CreateDirectory(Path.Combine(m_dir, "More Files"));
            File.WriteAllText(Path.Combine(m_dir, "More Files", "x.txt"), "x");
            File.WriteAllText(Path.Combine(m_dir, "dropped file.txt"), "dropped");
            using (DropListView view = new DropListView())
            {
                view.IconManager = new ShellIconMgr();
                view.ImageContents = contents;

                // a drop with no folder shown adds nothing and leaves no wait cursor
                view.Drop(new[] { Path.Combine(m_dir, "dropped file.txt") });
                Assert.False(Application.UseWaitCursor);
                view.Directory = contents.RootDirectory;
                // The folder is listed first; the files are sorted before comparing, so their own
                // order is not checked.
                Assert.Equal(new[] { "SUB_DIR", "A_B.TXT;1", "A_B000.TXT;1", "LONG_000.MAR;1" }, view.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t != "SUB_DIR").ThenBy(t => t, StringComparer.Ordinal));
                Assert.Equal("SUB_DIR", view.Items[0].Text);
                Assert.Equal(0, view.Items[0].ImageIndex);

                // the sub-folder's ISO name differs from its local name
                view.Directory = sub;
                view.Drop(new[] { Path.Combine(m_dir, "dropped file.txt"), Path.Combine(m_dir, "More Files") });
                // Folders before files, and the dropped names follow the ISO rules.
                Assert.Equal(new[] { "INNER", "MORE_FI0", "DROPP000.TXT;1" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
                // The dropped folder brought its one file with it.
                Assert.Equal(1, ((DiskImageDirectory)sub.Find(DiskImageElement.NameType.Local, "More Files", false)).FileCount);

                // an in place edit renames the element, shown in the ISO style
                view.EndEdit(2, "renamed.txt");
                // Item 2 is the dropped file: its local name changes and the list shows the ISO
                // form.
                Assert.Equal("RENAMED.TXT;1", view.Items[2].Text);
                Assert.Equal("renamed.txt", ((DiskImageElement)view.Items[2].Tag).GetName(DiskImageElement.NameType.Local));
            }
        }
    }
}
