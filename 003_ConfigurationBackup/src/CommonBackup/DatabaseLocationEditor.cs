/*
 * Edits where a Firebird database lives: a server, either the local machine or a typed name, and a
 * file path. The constructor fills the controls from the given values, GetParams reads the edited
 * choice back, and the browse button opens an open or a save dialog depending on the mode.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace ConfigurationBackup.CommonBackup
{
    public partial class DatabaseLocationEditor : UserControl
    {
        /// <summary>
        /// Chooses which file dialog the browse button shows.
        /// </summary>
        public enum DBMode
        {
            Open = 0,
            Save
        }

        private readonly string localHostName;

        private string _databaseServer;
        private string _databasePath;
        private DBMode _mode;

        public DatabaseLocationEditor(string databaseServer, string databasePath, DBMode mode)
        {
            _mode = mode;

            localHostName = Dns.GetHostName();
            InitializeComponent();

            // Handlers are attached before the radio states are set, so that changing Checked
            // below also updates which controls are enabled.
            rbLocalHost.CheckedChanged += rbHost_CheckedChanged;
            rbOther.CheckedChanged += rbHost_CheckedChanged;

            _databaseServer = databaseServer;
            _databasePath = databasePath;

            rbLocalHost.Text = localHostName;
            txtServerName.Text = _databaseServer;
            // The host match is case-sensitive, so a server "SRV" on a machine named "srv" selects
            // Other; both buttons share one group box, so only one stays checked.
            rbLocalHost.Checked = (_databaseServer == localHostName);
            rbOther.Checked = (_databaseServer != localHostName);
            txtBackupsPath.Text = _databasePath;

            // Called directly because when the server is the local host, rbLocalHost is already
            // checked by the designer and setting it again fires no CheckedChanged.
            rbHost_CheckedChanged(null, null);
        }

        private void rbHost_CheckedChanged(object sender, EventArgs e)
        {
            // The local host allows browsing for a file, while another server takes a typed name
            // and disables browsing.
            var isLocal = rbLocalHost.Checked;
            txtServerName.Enabled = !isLocal;
            cmdDirs.Enabled = isLocal;
        }

        // получить параметры
        public void GetParams(out string server, out string path)
        {
            // With the local host selected, the text box is ignored and the machine name is
            // returned.
            server = rbLocalHost.Checked ? localHostName : txtServerName.Text;
            path = txtBackupsPath.Text;
        }

        public string GetResult()
        {
            return _databaseServer;
        }

        private void cmdDirs_Click(object sender, EventArgs e)
        {
            FileDialog odb = (_mode == DBMode.Open) ? new OpenFileDialog() as FileDialog : new SaveFileDialog() as FileDialog;

            odb.Filter = "Firebird Database (*.fdb, *.FDB)|*.fdb; *.FDB|Все файлы (*.*)|*.*";
            odb.RestoreDirectory = true;

            try
            {
                // The start folder comes from the path given to the constructor, not from the text
                // box.
                if (string.IsNullOrEmpty(_databasePath))
                    odb.InitialDirectory = @"c:\";
                else
                {
                    FileInfo file = new FileInfo(_databasePath);

                    // If the file does not exist, InitialDirectory is left unset.
                    if (file.Exists)
                        odb.InitialDirectory = file.Directory != null ? file.Directory.FullName : @"c:\";
                }
            }
            catch (Exception)
            {
                // FileInfo throws on malformed paths, and these fall back to c:\.
                odb.InitialDirectory = @"c:\";
            }

            if (odb.ShowDialog() == DialogResult.OK)
            {
                txtBackupsPath.Text = odb.FileName;
            }
            odb.Dispose();
        }
    }
}
