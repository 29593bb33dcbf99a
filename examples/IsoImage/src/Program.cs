/*
 * Shows a local folder as the contents of a disc image in a window and writes that image to a
 * file. Main checks the arguments and parses the image type. The form's constructor then sends
 * error and warning messages to standard error, fills the image contents from the folder's
 * top-level entries, and builds a toolbar, the list view and a progress bar. The toolbar changes
 * shared state: the name box changes only what the view shows, while the type box changes the
 * settings the next write uses. WriteImage keeps the output path once it has one and reports
 * progress, size or failure in the progress bar.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using Valvidor.Controls;
using Valvidor.Isofs;
using Valvidor.Logging;
using Valvidor.Utils;

namespace Valvidor.Examples
{
    /// <summary>
    /// A window with a DiskImageListView over the contents of the folder given on the command
    /// line. Write Image writes them as an image file, the one given as the second argument (it is
    /// written at start too) or one picked in a dialog; the third argument or the type box picks
    /// ISO 9660 + Joliet, with the UDF bridge, or UDF only.
    /// </summary>
    internal class IsoImageForm : Form
    {
        private Logger m_logger;
        private DiskImageContents m_contents;
        /// <summary>
        /// Null until a path comes from the command line or the save dialog; while null, WriteImage
        /// asks for one.
        /// </summary>
        private string m_image_file;
        private DiskImageListView m_view;
        private ComboBox m_names;
        private ComboBox m_type;
        private TextProgressBar m_progress;

        public IsoImageForm(string folder, string image, ImageSettings.ImageTypes type)
        {
            m_logger = new Logger();
            MemorySink sink = new MemorySink();
            sink.MessageAdded += delegate (object sender, MessageAddedEventArgs args) { Console.Error.WriteLine(args.Message.ToString()); };
            m_logger.SetSink(UserMessage.Category.Error, sink);
            m_logger.SetSink(UserMessage.Category.Warning, sink);
            m_contents = new DiskImageContents(m_logger);
            m_contents.Settings.ImageType = type;
            // The trailing '/' is trimmed first because GetFileName of a path ending in a
            // separator is empty; for example, "/data/cd/" gives the volume identifier "cd".
            m_contents.Settings.ISO9660Settings.VolumeIdentifier = Path.GetFileName(Path.GetFullPath(folder).TrimEnd('/'));
            m_contents.Settings.UdfSettings.VolumeIdentifier = m_contents.Settings.ISO9660Settings.VolumeIdentifier;
            m_contents.WithinUpdate = true;
            foreach (string entry in Directory.GetFileSystemEntries(folder))
            {
                // Only the folder's direct entries are enumerated here; each goes under the image
                // root as "/" plus its file name, with its local path as the source.
                m_contents.Add("/" + Path.GetFileName(entry), entry);
            }
            m_contents.WithinUpdate = false;
            m_image_file = image;

            Text = "IsoImage - " + folder;
            Width = 560;
            Height = 420;
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Top;
            bar.Height = 32;
            Button up = new Button();
            up.Text = "Up";
            up.Click += delegate (object sender, EventArgs args)
            {
                // At the root, Parent is null and the click does nothing.
                if (m_view.Directory.Parent != null)
                    m_view.Directory = m_view.Directory.Parent;
            };
            m_names = new ComboBox();
            m_names.DropDownStyle = ComboBoxStyle.DropDownList;
            m_names.Items.AddRange(new object[] { DiskImageElement.NameType.Local, DiskImageElement.NameType.ISO9660, DiskImageElement.NameType.Joliet, DiskImageElement.NameType.UDF });
            m_names.SelectedItem = DiskImageElement.NameType.ISO9660;
            m_names.SelectedIndexChanged += delegate (object sender, EventArgs args) { m_view.NameType = (DiskImageElement.NameType)m_names.SelectedItem; };
            m_type = new ComboBox();
            m_type.DropDownStyle = ComboBoxStyle.DropDownList;
            m_type.Items.AddRange(new object[] { ImageSettings.ImageTypes.ISO9660, ImageSettings.ImageTypes.UDFBridge, ImageSettings.ImageTypes.UDFOnly });
            m_type.SelectedItem = type;
            // Only the settings change here; the new type takes effect on the next WriteImage.
            m_type.SelectedIndexChanged += delegate (object sender, EventArgs args) { m_contents.Settings.ImageType = (ImageSettings.ImageTypes)m_type.SelectedItem; };
            Button write = new Button();
            write.Text = "Write Image";
            write.AutoSize = true;
            write.Click += delegate (object sender, EventArgs args) { WriteImage(); };
            bar.Controls.AddRange(new Control[] { up, m_names, m_type, write });

            m_view = new DiskImageListView();
            m_view.Dock = DockStyle.Fill;
            m_view.IconManager = new ShellIconMgr();
            m_view.ImageContents = m_contents;
            m_view.Directory = m_contents.RootDirectory;
            m_view.DisableControls.Add(bar);

            m_progress = new TextProgressBar();
            m_progress.Dock = DockStyle.Bottom;
            m_progress.Height = 24;
            m_progress.Maximum = 100;
            m_progress.DrawMode = TextProgressBar.DrawingMode.Solid;
            m_progress.ColorText = System.Drawing.Color.Black;
            m_progress.Text = m_contents.FileCount + " files, " + (m_contents.DirectoryCount - 1) + " folders";

            // Docking is laid out in reverse order of addition, so the Fill view, added first,
            // gets the space the top bar and bottom progress bar leave.
            Controls.Add(m_view);
            Controls.Add(bar);
            Controls.Add(m_progress);
            if (m_image_file != null)
            {
                // Deferring the write to Shown lets the window and its progress bar be on screen
                // while a command-line image is written.
                Shown += delegate (object sender, EventArgs args) { WriteImage(); };
            }
        }

        private void WriteImage()
        {
            // After the first dialog the chosen path is kept, so later clicks overwrite the same
            // file without asking.
            if (m_image_file == null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "Disc images (*.iso)|*.iso|All files|*.*";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                m_image_file = dlg.FileName;
            }
            DiskImageCreator creator = new DiskImageCreator(m_contents);
            creator.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
            {
                m_progress.Value = args.ProgressPercentage;
                m_progress.Text = args.UserState == null ? "Writing" : "Writing " + args.UserState;
                // CreateImage runs on the UI thread and blocks the message loop, so Refresh is
                // needed to repaint the bar during the write.
                m_progress.Refresh();
            };
            Cursor = Cursors.WaitCursor;
            try
            {
                // A false result and a thrown exception are reported differently: the first only
                // in the progress bar, the second in a message box.
                if (creator.CreateImage(m_image_file))
                {
                    m_progress.Value = 100;
                    m_progress.Text = "Wrote " + m_image_file + ": " + creator.ImageSize + " blocks";
                    Console.WriteLine(m_progress.Text);
                }
                else
                {
                    m_progress.Text = "The image could not be made";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Cannot write '" + m_image_file + "' - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Reached on every path, since the catch takes every exception.
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Windows Forms and the save dialog need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Zero arguments, more than three, or a first argument that is not an existing folder
            // prints usage and exits with code 2.
            if (args.Length < 1 || args.Length > 3 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: IsoImage.exe <folder> [<image file> [ISO9660|UDFBridge|UDFOnly]]");
                return 2;
            }
            ImageSettings.ImageTypes type = ImageSettings.ImageTypes.ISO9660;
            if (args.Length > 2)
                type = (ImageSettings.ImageTypes)Enum.Parse(typeof(ImageSettings.ImageTypes), args[2], true);
            Application.EnableVisualStyles();
            Application.Run(new IsoImageForm(args[0], args.Length > 1 ? args[1] : null, type));
            return 0;
        }
    }
}
