/*
 * Runs the download window. The constructor checks the command line and, only when it is accepted,
 * takes a named mutex that keeps a second copy from starting. Load closes the window at once when
 * that mutex was not taken; otherwise it fills the proxy fields from the stored settings. Download
 * saves the edited proxy settings, looks up the NetAffx addresses and hands the account, library
 * folder and program filter to NetAffxHelper. Cancel and any download result other than
 * CorrectUserInfo go through EndWith, which sets exitResult for the caller to read after the
 * window closes; FormClosed then releases the mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace NetAffxDownloadTool
{
    public partial class NetAffxDownload : Form
    {
        // The annotation type under which the NetAffx listing serves the filter info files
        private const string FilterInfoAnnotationType = "FilterInfo";
        private const string RunningMutexName = "NetAffxDownloadTool";

        private readonly ProxySettings _proxySettings = new ProxySettings();
        private Mutex _runningMutex;
        private string _libraryPath;
        private string _netAffxEmail;
        private string _netAffxPwd;
        private string _programName;
        private string _programVersion;

        /// <summary>
        /// Stays Cancel unless EndWith sets it, so a refused command line, or a window closed from
        /// its title bar, ends with Cancel.
        /// </summary>
        public int exitResult = (int)NetAffxResult.Cancel;

        public NetAffxDownload(string[] args)
        {
            InitializeComponent();

            string error = ReadArguments(args);
            // The error is only shown here; Load then closes the window because no mutex was
            // taken.
            if (error != null)
            {
                MsgBox.ShowMessage(error);
            }
        }

        /// <summary>
        /// Reads -key email:password -library folder [-program name -version version]
        /// (args[0] is the program itself) and takes the running mutex.
        /// Returns the message of the first fault, or null.
        /// </summary>
        private string ReadArguments(string[] args)
        {
            // args[0] is the program, so fewer than two entries means no option at all.
            if (args.Length < 2)
                return Properties.Resources.NoArguements;

            string key = null;
            // Options come in flag/value pairs from index 1. A repeated flag keeps its last value,
            // and a flag in last place gets an empty value.
            for (int i = 1; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : string.Empty;
                switch (args[i])
                {
                    case "-key": key = value; break;
                    case "-library": _libraryPath = value; break;
                    case "-program": _programName = value; break;
                    case "-version": _programVersion = value; break;
                    // An unknown flag stops the reading at once, before the key or the folder is
                    // checked.
                    default: return Properties.Resources.InvalidCommandLineArguement;
                }
            }

            // Splits at the first colon, so the password may hold colons: 'a:b:c' gives email 'a'
            // and password 'b:c'. A missing key, a key with no colon, ':b' and 'a:' are all
            // refused.
            int separator = key == null ? -1 : key.IndexOf(':');
            if (separator <= 0 || separator == key.Length - 1)
                return Properties.Resources.NetAffxKeyNotProvided;
            _netAffxEmail = key.Substring(0, separator);
            _netAffxPwd = key.Substring(separator + 1);

            if (string.IsNullOrWhiteSpace(_libraryPath))
                return Properties.Resources.LibPathNotProvided;
            try
            {
                // Also creates missing parent folders and accepts an existing folder; it fails
                // when, for example, part of the path is a file.
                Directory.CreateDirectory(_libraryPath);
            }
            catch (Exception)
            {
                return Properties.Resources.LibraryPathError;
            }

            // Name and version are checked only when -program is given; -version alone goes
            // unchecked.
            if (_programName != null)
            {
                Version version;
                if (string.IsNullOrWhiteSpace(_programName))
                    return Properties.Resources.ProgramNameNotProvided;
                // Needs at least major.minor: '2.4' passes, while '2' or 'new' is refused. Only
                // the check is kept; the version string goes on unchanged.
                if (!Version.TryParse(_programVersion, out version))
                    return Properties.Resources.ProgramVersionNotProvided;
            }

            bool createdNew;
            // Taken last, so an argument fault never leaves the name held. The mutex is unowned
            // and never waited on; createdNew being false, because a handle to this name is still
            // open, is the whole lock.
            var mutex = new Mutex(false, RunningMutexName, out createdNew);
            if (!createdNew)
            {
                // Closes this handle at once so that the name disappears when the running copy
                // closes its own handle.
                mutex.Dispose();
                return Properties.Resources.ToolIsRunning;
            }
            _runningMutex = mutex;
            return null;
        }

        private void NetAffxDownload_Load(object sender, EventArgs e)
        {
            // The running mutex is only held once the command line was accepted
            if (_runningMutex == null)
            {
                Close();
                return;
            }

            // A failed load shows only the config-file message, and no proxyMessage. The fields
            // below are filled either way.
            if (!_proxySettings.GetStoredProxyInfo())
                MsgBox.ShowMessage(Properties.Resources.ConfigFileProblem);
            else if (!string.IsNullOrEmpty(_proxySettings.proxyMessage))
                MsgBox.ShowMessage(_proxySettings.proxyMessage);

            checkBoxProxyEnabled.Checked = _proxySettings.proxyEnabled;
            textBoxAddress.Text = _proxySettings.proxyAddr;
            textBoxPort.Text = _proxySettings.proxyPort;
            textBoxUser.Text = _proxySettings.proxyUser;
            textBoxPassword.Text = _proxySettings.proxyPassword;
        }

        private void buttonDownload_Click(object sender, EventArgs e)
        {
            // Saves first so the download uses the edited proxy; on refusal the window stays open
            // for a correction.
            if (!_proxySettings.SaveProxySettings(textBoxPort.Text, textBoxAddress.Text, textBoxUser.Text, textBoxPassword.Text, checkBoxProxyEnabled.Checked))
            {
                MsgBox.ShowMessage(_proxySettings.proxyMessage);
                return;
            }

            string netAffxURL = null;
            string netAffxFullURL = null;
            if (!new NetAffxURLs().GetNetAffxURLs(ref netAffxURL, ref netAffxFullURL))
            {
                MsgBox.ShowMessage(Properties.Resources.FileListError);
                return;
            }

            var result = new NetAffxHelper(netAffxURL, netAffxFullURL).Download(_libraryPath, _netAffxEmail, _netAffxPwd,
                new List<string> { FilterInfoAnnotationType }, _programName, _programVersion, _proxySettings, progressBar);
            // The user corrects the proxy settings and downloads again
            if (result != NetAffxResult.CorrectUserInfo)
                EndWith(result);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            EndWith(NetAffxResult.Cancel);
        }

        private void EndWith(NetAffxResult result)
        {
            // Cancel from the button or as a download result is the only result that gets a
            // message here.
            if (result == NetAffxResult.Cancel)
                MsgBox.ShowMessage(Properties.Resources.CanceledDownload);
            exitResult = (int)result;
            Close();
        }

        private void NetAffxDownload_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Null when the command line was refused, because Load then closes the window without
            // taking a mutex.
            _runningMutex?.Dispose();
        }
    }
}
