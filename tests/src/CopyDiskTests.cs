using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Valvidor.Burner;
using Valvidor.CopyDisk;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// CopyDiskForm's copy steps on simulated drives, run in the order CopyButton_Click queues
    /// them for each kind of copy; the swap prompt of a one-drive copy is answered by the eject
    /// before it, which moves the tray to the blank disc.
    /// </summary>
    public class CopyDiskTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private string m_dir = Path.Combine(Path.GetTempPath(), "copy-" + Guid.NewGuid().ToString("N"));
        private string m_iso;
        private List<Form> m_forms = new List<Form>();

        public CopyDiskTests()
        {
            Directory.CreateDirectory(m_dir);
            m_iso = Path.Combine(m_dir, "source.iso");
            byte[] data = new byte[600 * 2048];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(m_iso, data);
        }

        public void Dispose()
        {
            foreach (Form f in m_forms)
            {
                f.Dispose();
            }
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// The form started with the drives given ({0} stands for the test's folder, {1} for the
        /// source ISO).
        /// </summary>
        private CopyDiskForm Open(string drives)
        {
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", drives.Replace("{0}", m_dir).Replace("{1}", m_iso));
            CopyDiskForm form = new CopyDiskForm();
            m_forms.Add(form);
            return form;
        }

        /// <summary>
        /// Runs one of the form's steps, on drive names and file names; its result.
        /// </summary>
        private static DiskOperationError Step(CopyDiskForm form, string name, params string[] args)
        {
            Type[] types = Array.ConvertAll(args, a => typeof(string));
            return (DiskOperationError)typeof(CopyDiskForm).GetMethod(name, Private, null, types, null).Invoke(form, args);
        }

        /// <summary>
        /// The disc in drive is copied back to a file, which must equal the source ISO.
        /// </summary>
        private void AssertReadsBack(CopyDiskForm form, string drive)
        {
            string back = Path.Combine(m_dir, "back.iso");
            Assert.Null(Step(form, "CopyDiskToImage", drive, back));
            Assert.Equal(File.ReadAllBytes(m_iso), File.ReadAllBytes(back));
        }

        [Fact]
        public void APressedDiskIsCopiedToAnImageFileEqualToItsIso()
        {
            CopyDiskForm form = Open("E=CD-ROM:{1}");
            AssertReadsBack(form, @"\\.\E:");
        }

        [Fact]
        public void AnImageFileIsCopiedToABlankDisk()
        {
            CopyDiskForm form = Open("E=CD-R:{0}/copy.img");
            Assert.Null(Step(form, "CopyImageToDisk", m_iso, @"\\.\E:"));
            Assert.Null(Step(form, "EjectDisk", @"\\.\E:"));
            AssertReadsBack(form, @"\\.\E:");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ADiskIsCopiedToABlankDiskInAnotherDrive(bool throughImage)
        {
            CopyDiskForm form = Open("E=CD-ROM:{1};F=CD-RW:{0}/copy.img");
            if (throughImage)
            {
                typeof(CopyDiskForm).GetField("m_temp_dir", Private).SetValue(form, m_dir);
                string temp = (string)typeof(CopyDiskForm).GetMethod("FindTempImageName", Private).Invoke(form, null);
                Assert.Equal(Path.Combine(m_dir, "AAAAAAAA.AAA"), temp);
                Assert.Null(Step(form, "CopyDiskToImage", @"\\.\E:", temp));
                Assert.Null(Step(form, "CopyImageToDisk", temp, @"\\.\F:"));
                File.Delete(temp);
            }
            else
            {
                Assert.Null(Step(form, "CopyDiskToDisk", @"\\.\E:", @"\\.\F:"));
            }
            Assert.Null(Step(form, "EjectDisk", @"\\.\F:"));
            AssertReadsBack(form, @"\\.\F:");
        }

        [Fact]
        public void ADiskIsCopiedToABlankDiskInTheSameDrive()
        {
            CopyDiskForm form = Open("E=CD-ROM:{1},CD-R:{0}/copy.img");
            // In the system's temporary folder the name is of a file made for it.
            string temp = (string)typeof(CopyDiskForm).GetMethod("FindTempImageName", Private).Invoke(form, null);
            Assert.Null(Step(form, "CopyDiskToImage", @"\\.\E:", temp));
            Assert.Null(Step(form, "EjectDisk", @"\\.\E:"));
            Assert.Null(Step(form, "CopyImageToDisk", temp, @"\\.\E:"));
            File.Delete(temp);
            Assert.Null(Step(form, "EjectDisk", @"\\.\E:"));

            // The tray is back at the pressed disc; the copy is the next one.
            Assert.Null(Step(form, "EjectDisk", @"\\.\E:"));
            AssertReadsBack(form, @"\\.\E:");
        }

        [Fact]
        public void ACopyThatCannotBeMadeSaysWhy()
        {
            CopyDiskForm form = Open("E=CD-R:{0}/blank.img;F=CD-R:{0}/small.img:400");
            Assert.Contains("holds no data track", Step(form, "CopyDiskToImage", @"\\.\E:", Path.Combine(m_dir, "none.iso")).Message);
            Assert.Contains("larger than the writable space", Step(form, "CopyImageToDisk", m_iso, @"\\.\F:").Message);
        }
    }
}
