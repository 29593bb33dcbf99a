using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Valvidor.Utils;
using Valvidor.Isofs;

namespace Valvidor.Controls
{
    /// <summary>
    /// Shows the contents of one disc image directory, folders first, and turns dropped files and
    /// folders into additions to the image.
    /// </summary>
    public class DiskImageListView : ListView
    {
        #region Private Members

        // private data
        private DiskImageElement.NameType m_nametype;
        private DiskImageContents m_image;
        private DiskImageDirectory m_dir;
        private System.Drawing.Point m_menu_point;
        private ShellIconMgr m_icon_mgr;

        // designer generated members
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList FileImages;

        #endregion

        #region Public Members

        /// <summary>
        /// Controls disabled while a drop is being added and re-enabled afterwards.
        /// </summary>
        public IList<System.Windows.Forms.Control> DisableControls;

        #endregion

        #region Constructor

        public DiskImageListView()
        {
            InitializeComponent();
            SetupColumns();

            SmallImageList = FileImages;

            // setup a context menu
            this.ContextMenu = new ContextMenu();
            this.ContextMenu.MenuItems.Add(new MenuItem("Delete", DeleteMenuItemHandler));
            this.ContextMenu.MenuItems.Add(new MenuItem("Rename", RenameMenuItemHandler));

            // enable the labels for in place renaming
            LabelEdit = true;

            // we allow dropping
            this.AllowDrop = true;

            // set up the initial name type of display
            m_nametype = DiskImageElement.NameType.ISO9660;

            // no disable items yet
            DisableControls = new List<System.Windows.Forms.Control>();

            // try and reduce flicker
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                          System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
        
            // MS Bug patch for update flicker at startup
            // http://support.microsoft.com/default.aspx?scid=kb;en-us;824751
            this.SetStyle(System.Windows.Forms.ControlStyles.EnableNotifyMessage, true);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Changing the name style relabels the existing items without rebuilding the list.
        /// </summary>
        public DiskImageElement.NameType NameType
        {
            get { return (m_nametype); }
            set
            {
                m_nametype = value;
                RefreshAll();
            }
        }

        /// <summary>
        /// Assigning a manager replaces the built-in file images with its image list; AddItem uses
        /// the manager without a null check, so one must be set before items are added.
        /// </summary>
        public ShellIconMgr IconManager
        {
            get { return (m_icon_mgr); }
            set 
            { 
                m_icon_mgr = value;
                if (m_icon_mgr != null)
                    SmallImageList = m_icon_mgr.ImageList;
            }
        }

        /// <summary>
        /// The handler is moved from the old image to the new one so removals and renames are
        /// tracked for the current image only.
        /// </summary>
        public DiskImageContents ImageContents
        {
            get { return (m_image); }
            set 
            {
                if (m_image != null)
                    m_image.ImageChanged -= new EventHandler<ImageChangedEventArgs>(Contents_ImageChanged);

                m_image = value;

                if (m_image != null)
                    m_image.ImageChanged += new EventHandler<ImageChangedEventArgs>(Contents_ImageChanged);
            }
        }


        /// <summary>
        /// Setting a directory, even the same one, clears and rebuilds the list and moves the
        /// change subscription to it.
        /// </summary>
        public DiskImageDirectory Directory
        {
            get { return (m_dir); }
            set 
            { 
                // unhook the change event if needed
                if (m_dir != null)
                    m_dir.Changed -= new EventHandler<DiskImageDirectoryChangedArgs>(DirectoryChanged);

                m_dir = value;
                Items.Clear();
                if (m_dir != null)
                {
                    // hook up the change event
                    m_dir.Changed += new EventHandler<DiskImageDirectoryChangedArgs>(DirectoryChanged);
                    UpdateList(); 
                }
            }
        }
        #endregion

        #region MS Bug Patch
        /// <summary>
        /// Message 0x14 is dropped before the base handler sees it, as part of the flicker handling
        /// enabled in the constructor.
        /// </summary>
        protected override void OnNotifyMessage(Message m)
        {
            // Filter out the WM_ERASEBKGND message
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }
        }
        #endregion

        #region Private Members

        private void RefreshAll()
        {
            // update all the displayed names
            foreach (ListViewItem i in Items)
            {
                if (i.Tag != null && i.Tag is DiskImageElement)
                {
                    DiskImageElement e = (DiskImageElement)i.Tag;
                    i.Text = e.GetName(m_nametype);
                }
            }
        }
        /// <summary>
        /// Delete removes the selected elements from the image; the list changes through the
        /// image's events, not directly here.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // delete all the selected items
                foreach (ListViewItem i in SelectedItems)
                {
                    if (i.Tag != null && i.Tag is DiskImageElement)
                        m_image.Remove((DiskImageElement)i.Tag);
                }
            }
            else if (e.KeyCode == Keys.A && e.Control)
            {
                // select all
                foreach (ListViewItem i in Items)
                    i.Selected = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Opening a folder replaces the displayed directory; this assumes at least one item is
        /// selected when the double-click arrives.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            // if the user as clicked on a folder go to it
            if (SelectedItems[0].Tag != null && SelectedItems[0].Tag is DiskImageDirectory)
                this.Directory = (DiskImageDirectory)SelectedItems[0].Tag;
            base.OnDoubleClick(e);
        }

        private void DirectoryChanged(object sender, DiskImageDirectoryChangedArgs args)
        {
            // clear and update the list
            Items.Clear();
            UpdateList();
        }

        private ListViewItem FindItemByElem(DiskImageElement elem)
        {
            foreach (ListViewItem i in Items)
            {
                if (i.Tag != null 
                    && i.Tag is DiskImageElement 
                    && ((DiskImageElement)i.Tag) == elem)
                       return (i);
            }
            return (null);
        }

        /// <summary>
        /// Only removals and renames of items currently shown are applied; other changes and
        /// elements not in view are ignored.
        /// </summary>
        private void Contents_ImageChanged(object sender, ImageChangedEventArgs args)
        {
            // we have to update our list items on changes
            ListViewItem i = FindItemByElem(args.Element);
            if (i != null)
            {
                switch (args.Change)
                {
                    case ImageChangedEventArgs.ChangeType.Removed:
                        Items.Remove(i);
                        break;
                    case ImageChangedEventArgs.ChangeType.Renamed:
                        i.Text = args.Element.GetName(m_nametype);
                        break;
                }
            }
        }

        // used to correct the context menu to work on the right thing
        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_menu_point = e.Location;
            if (HitTest(m_menu_point).Item != null)
                base.OnMouseDown(e);
        }

        private void DeleteMenuItemHandler(Object sender, System.EventArgs args)
        {
            // find the ListView element for the point we are showing clicked
            ListViewHitTestInfo i = HitTest(m_menu_point);
            if (i.Item != null && i.Item.Tag is DiskImageElement)
                m_image.Remove((DiskImageElement)i.Item.Tag);
        }

        private void RenameMenuItemHandler(Object sender, System.EventArgs args)
        {
            // start the in place edit of the item under the menu point
            ListViewHitTestInfo i = HitTest(m_menu_point);
            if (i.Item != null && i.Item.Tag is DiskImageElement)
                i.Item.BeginEdit();
        }

        /// <summary>
        /// A finished edit renames the element in the image, whose change event shows the new name
        /// in the current name style; a cancelled or empty edit changes nothing.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            DiskImageElement elem = Items[e.Item].Tag as DiskImageElement;
            if (!String.IsNullOrEmpty(e.Label) && elem != null)
                m_image.RenameElement(elem.Parent, elem, e.Label);
            e.CancelEdit = true;
        }

        private void SetupColumns()
        {
            FullRowSelect = true;
            View = View.Details;
            Columns.Clear();

            ColumnHeader c = new ColumnHeader("Name");
            c.Width = 300;
            c.Text = "Name";
            Columns.Add(c);

            c = new ColumnHeader("Size");
            c.Width = 120;
            c.Text = "Size";
            Columns.Add(c);
        }

        private void AddItem(DiskImageDirectory d)
        {
            ListViewItem i = new ListViewItem(d.GetName(m_nametype));
            i.Tag = d;
            i.ImageIndex = m_icon_mgr.GetFolderIconIndex(string.Empty, false);
            Items.Add(i);
        }

        private void AddItem(DiskImageFile f)
        {
            ListViewItem i = new ListViewItem(f.GetName(m_nametype));
            i.ImageIndex = m_icon_mgr.GetFileIconIndex(f.FileSystemLocation);
            i.Tag = f;
            i.SubItems.Add(f.FileSizeInBytes.ToString());
            Items.Add(i);
        }

        private void RemoveItem(DiskImageFile f)
        {
            ListViewItem found = null;
            foreach (ListViewItem i in Items)
            {
                if (i.Tag == f)
                {
                    found = i;
                    break;
                }
            }

            // remove the item if found
            if (found != null)
                Items.Remove(found);
        }

        /// <summary>
        /// Two passes put every directory before any file, whatever the order inside the directory.
        /// </summary>
        private void UpdateList()
        {
            // clear out the any current items
            Items.Clear();

            if (m_dir != null)
            {
                // add all the directories
                foreach (DiskImageElement i in m_dir)
                {
                    if (i is DiskImageDirectory)
                        AddItem((DiskImageDirectory)i);
                }

                // add all the files
                foreach (DiskImageElement i in m_dir)
                {
                    if (i is DiskImageFile)
                        AddItem((DiskImageFile)i);
                }
            }
        }

        // this is used to scale the columns in the display
        protected override void OnSizeChanged(EventArgs e)
        {
            if (Columns.Count > 0)
            {
                // The size column takes the remaining width; the 4 pixels allow for the border.
                Columns[1].Width = this.Width - Columns[0].Width - 4;
            }
            base.OnSizeChanged(e);
        }

        #endregion

        #region Drag 'N' Drop Methods

        // we accept a list of files and/or directories to add to the image
        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs drgevent)
        {
            // Only a list of dropped file system paths is handled; any other drag data gives null
            // and nothing happens.
            base.OnDragDrop(drgevent);
            string[] source_names = (string[])drgevent.Data.GetData(DataFormats.FileDrop, true);

            // nothing usable was dropped
            if (source_names == null)
                return;

            // show a wait cursor and disable everything
            Application.UseWaitCursor = true;
            foreach (Control c in DisableControls)
                c.Enabled = false;
            
            try
            {
                // decide which directory to use as the destination
                System.Drawing.Point local_point = this.PointToClient(new System.Drawing.Point(drgevent.X, drgevent.Y));
                ListViewHitTestInfo info = this.HitTest(local_point);
                DiskImageDirectory dest_dir;

                // if we are over a directory use it, else use the current view
                if (info.Item != null && info.Item.Tag is DiskImageDirectory)
                    dest_dir = (DiskImageDirectory)info.Item.Tag;
                else
                    dest_dir = m_dir;

                // with no directory shown there is nowhere to add them
                if (dest_dir == null)
                    return;

                // add all the source elements
                foreach (string s in source_names)
                {
                    // Each path is tried on its own, so one failure shows a message but does not stop
                    // the rest.
                    if (File.Exists(s))
                    {
                        // it is a file
                        string name = Path.GetFileName(s);
                        // The image path is built with '/' from the destination's path in local names,
                        // which the image looks it up by.
                        string dest_path = dest_dir.GetPath(DiskImageElement.NameType.Local) + "/" + name;
                        try
                        {
                            m_image.Add(dest_path, s);
                        }
                        catch (Exception ex)
                        {
                            string ss = "Error adding file '" + s + "' to image - " + ex.Message;
                            MessageBox.Show(ss, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else if (System.IO.Directory.Exists(s))
                    {
                        // add the directory
                        string name = Path.GetFileName(s);
                        string dest_path = dest_dir.GetPath(DiskImageElement.NameType.Local) + "/" + name;
                        try
                        {
                            m_image.Add(dest_path, s);
                        }
                        catch (Exception ex)
                        {
                            string ss = "Error adding directory '" + s + "' to image - " + ex.Message;
                            MessageBox.Show(ss, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        // it is something else ignore it
                        string ss = "The dropped element '" + s + "' does not exist";
                        MessageBox.Show(ss, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // redraw the view of the current directory
                Directory = m_dir;
            }
            finally
            {
                // restore the cursor and enable everything
                Application.UseWaitCursor = false;
                foreach (Control c in DisableControls)
                    c.Enabled = true;
            }
        }

        protected override void OnDragOver(System.Windows.Forms.DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);

            // we only allow drops
            drgevent.Effect = DragDropEffects.Copy;
        }
        #endregion

        #region Designer Code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // let go of the image and the directory, whose events would keep this control alive
                ImageContents = null;
                Directory = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiskImageListView));
            FileImages = new System.Windows.Forms.ImageList(components);
            this.SuspendLayout();
            FileImages.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("FileImages.ImageStream");
            FileImages.TransparentColor = System.Drawing.Color.Transparent;
            FileImages.Images.SetKeyName(0, "Folder.bmp");
            FileImages.Images.SetKeyName(1, "File.bmp");
            this.ResumeLayout(false);
        }

        #endregion
    }
}
