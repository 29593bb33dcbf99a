// Stand-in for the shell32 icon boundary: on Windows the shell hands out the system's small icons
// for folders and file types. Here the manager draws one plain blank folder icon (index 0) and one
// plain blank file icon (index 1) and hands out those.
using System.Drawing;
using System.Windows.Forms;

namespace Valvidor.Utils
{
    /// <summary>
    /// Keeps the small (16x16) icons for folders and files in one image list and returns the index
    /// of the icon for a folder or a file.
    /// </summary>
    public class ShellIconMgr
    {
        private ImageList m_images;

        public ShellIconMgr()
        {
            m_images = new ImageList();
            m_images.ColorDepth = ColorDepth.Depth32Bit;
            m_images.ImageSize = new Size(16, 16);
            m_images.Images.Add(DrawIcon(true));
            m_images.Images.Add(DrawIcon(false));
        }

        public ImageList ImageList
        {
            get { return m_images; }
        }

        /// <summary>
        /// The folder icon, open or closed, for the folder at path.
        /// </summary>
        public int GetFolderIconIndex(string path, bool open)
        {
            return 0;
        }

        /// <summary>
        /// The icon of the file's type, for the file at path.
        /// </summary>
        public int GetFileIconIndex(string path)
        {
            return 1;
        }

        /// <summary>
        /// A folder: a tab over a wide body; a file: an upright page.
        /// </summary>
        private static Bitmap DrawIcon(bool folder)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                if (folder)
                {
                    g.FillRectangle(Brushes.Khaki, 1, 3, 6, 3);
                    g.FillRectangle(Brushes.Khaki, 1, 5, 14, 9);
                    g.DrawRectangle(Pens.DarkGoldenrod, 1, 5, 14, 9);
                }
                else
                {
                    g.FillRectangle(Brushes.White, 3, 1, 10, 14);
                    g.DrawRectangle(Pens.Gray, 3, 1, 10, 14);
                }
            }
            return bmp;
        }
    }
}
