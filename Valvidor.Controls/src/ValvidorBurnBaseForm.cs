using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Valvidor.Logging;
using Valvidor.Scsi;

namespace Valvidor.Controls
{
    /// <summary>
    /// The base of every program's window: a logger whose shown categories and levels are
    /// restored from the last run, a log file, the startup settings all programs share and the
    /// fonts Author stores for the others; media changes in the drives reach it on the UI thread.
    /// </summary>
    public class ValvidorBurnBaseForm : Form
    {
        #region Private Members

        /// <summary>
        /// The one store for all programs, under the current user; "Section:Name" keys are its
        /// value names.
        /// </summary>
        private const string RegistryPath = @"Software\ValvidorBurn";

        /// <summary>
        /// The categories the log window shows until the user chooses otherwise.
        /// </summary>
        private static readonly UserMessage.Category[] DefaultShown = new UserMessage.Category[]
        {
            UserMessage.Category.Status,
            UserMessage.Category.Information,
            UserMessage.Category.Warning,
            UserMessage.Category.Error
        };

        #endregion

        #region Protected Members

        protected internal Logger m_logger;
        protected internal MemorySink m_memorysink;

        #endregion

        #region Constructor

        public ValvidorBurnBaseForm()
        {
            m_memorysink = new MemorySink();
            m_logger = new Logger();
            foreach (UserMessage.Category c in Categories)
            {
                string shown = GetStartupString("Logger:" + c + "Sink", DefaultShown.Contains(c) ? "1" : "0");
                if (shown == "1")
                    m_logger.SetSink(c, m_memorysink);
                int level;
                if (Int32.TryParse(GetStartupString("Logger:" + c + "Level", ""), out level))
                    m_logger.SetLevel(c, level);
            }
            m_logger.LogFile = new FileSink(Path.Combine(Path.GetTempPath(), GetType().Assembly.GetName().Name + ".log"));
            WinDev.MediaChanged += WinDev_MediaChanged;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Every category, in the enum's order.
        /// </summary>
        public static UserMessage.Category[] Categories
        {
            get { return Enum.GetValues(typeof(UserMessage.Category)).Cast<UserMessage.Category>().ToArray(); }
        }

        /// <summary>
        /// The version of the program's own assembly.
        /// </summary>
        public string GetVersion()
        {
            return GetType().Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Names the log file in the log.
        /// </summary>
        public void TellLogFile()
        {
            FileSink file = m_logger.LogFile;
            if (file != null)
                m_logger.LogMessage(new UserMessage(UserMessage.Category.Status, 0, "Log file: " + file.FileName));
        }

        /// <summary>
        /// Reads a setting by its "Section:Name" key; def when it was never stored.
        /// </summary>
        public string GetStartupString(string key, string def)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                object value = (k == null) ? null : k.GetValue(key);
                return (value == null) ? def : value.ToString();
            }
        }

        public void SetStartupString(string key, string val)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                k.SetValue(key, val);
            }
        }

        public Font GetProgressBarFont(Font def)
        {
            return GetFont("General:ProgressBarFont", def);
        }

        public void SetProgressBarFont(Font f)
        {
            SetFont("General:ProgressBarFont", f);
        }

        public Font GetAuthorLabelFont(Font def)
        {
            return GetFont("Author:LabelFont", def);
        }

        public void SetAuthorLabelFont(Font f)
        {
            SetFont("Author:LabelFont", f);
        }

        public Font GetAuthorHelpFont(Font def)
        {
            return GetFont("Author:HelpFont", def);
        }

        public void SetAuthorHelpFont(Font f)
        {
            SetFont("Author:HelpFont", f);
        }

        /// <summary>
        /// Stores which categories the log shows and their levels, for the next start of any
        /// program.
        /// </summary>
        public void SaveLoggerSettings()
        {
            foreach (UserMessage.Category c in Categories)
            {
                SetStartupString("Logger:" + c + "Sink", m_logger.HasSink(c) ? "1" : "0");
                SetStartupString("Logger:" + c + "Level", m_logger.GetLevel(c).ToString());
            }
        }

        /// <summary>
        /// The help file the "?" button and F1 open, in the data folder beside the programs'.
        /// </summary>
        public string GetHelpFilePath()
        {
            string dir = Path.GetDirectoryName(Path.GetDirectoryName(typeof(ValvidorBurnBaseForm).Assembly.Location));
            return Path.Combine(Path.Combine(dir, "data"), "ValvidorBurn.chm");
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called on the UI thread when a disc is inserted in a drive.
        /// </summary>
        protected virtual void OnMediaArrived()
        {
        }

        /// <summary>
        /// Called on the UI thread when a disc leaves a drive.
        /// </summary>
        protected virtual void OnMediaRemoved()
        {
        }

        /// <summary>
        /// Called when help is asked for (F1 or the caption's "?") and no control handled it.
        /// </summary>
        protected virtual void OnControlHelp(object sender, EventArgs args)
        {
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            base.OnHelpRequested(hevent);
            if (!hevent.Handled)
            {
                OnControlHelp(this, hevent);
                hevent.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            WinDev.MediaChanged -= WinDev_MediaChanged;
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A disc left or came into a drive (raised on the thread that ejected): handed on to the
        /// UI thread in the order it came. Before the window has its handle there is nothing
        /// shown to bring up to date, and the notice is dropped.
        /// </summary>
        private void WinDev_MediaChanged(object sender, MediaChangeEventArgs args)
        {
            if (!IsHandleCreated)
                return;
            if (args.Change == WinDev.MediaChangeType.Removed)
                BeginInvoke(new MethodInvoker(OnMediaRemoved));
            else
                BeginInvoke(new MethodInvoker(OnMediaArrived));
        }

        /// <summary>
        /// A font that cannot be read back, or none stored, gives def.
        /// </summary>
        private Font GetFont(string key, Font def)
        {
            string s = GetStartupString(key, "");
            try
            {
                if (s != "")
                    return (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromInvariantString(s);
            }
            catch (Exception)
            {
            }
            return def;
        }

        private void SetFont(string key, Font f)
        {
            SetStartupString(key, TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(f));
        }

        #endregion
    }
}
