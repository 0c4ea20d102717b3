/*
 * Checks whether a newer build of a fixed application is published on an update server and, when
 * the user confirms, installs it in place. Version lookups download an XML list, pick the row for
 * the application name and split its Version field into the WebVersionInfo fields; the local
 * version comes from the exe's file version. The Update button runs DoUpdate, which compares the
 * two versions and downloads the zip asynchronously. It then pumps UI messages until the event
 * handlers set completion flags, kills the running application, copies the startup folder to a
 * desktop backup and unpacks the zip over it. The Cancel button and the progress bar reach that
 * loop only through shared fields.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace AppUpdater
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set only by GetUpdateServer. DoUpdate builds the download URL from it, so
        /// GetUpdateServer must run first, which the version lookup at the start of DoUpdate
        /// ensures.
        /// </summary>
        private static string UpdateServer = "";

        /// <summary>
        /// Makes the disable-autoupdate warning appear at most once per form instance, even if the
        /// box is unchecked and checked again.
        /// </summary>
        private bool WarningDisplayed = false;
        private delegate void UpdateProgressBarDelegate(int PercentageValue);

        /// <summary>
        /// Overwritten by setApplicationName in the constructor. Every path, process lookup and XML
        /// row filter uses this name.
        /// </summary>
        public string ApplicationName = "TorneLia"; // default value

        WebDownload HttpVersionDownloader = new WebDownload(86400000); // 24 hours timeout
        WebDownload HttpFileDownloader = new WebDownload(86400000);

        NetworkCredential Credentials = new NetworkCredential();

        /// <summary>
        /// Hold the highest integer version seen across GetVersionOnServer calls, starting at -1 so
        /// any parsed version replaces it.
        /// </summary>
        String SelectedServer = "";
        int MaxVersionFound = -1;
        /// <summary>
        /// Holds the whole downloaded XML text for a moment, then only the raw Version cell of the
        /// matching row.
        /// </summary>
        public String VerOnServer = "0.0.0.0";
        public String LocalVer = "0.0.0.0";
        /// <summary>
        /// The completed, failed and canceled flags are set by the download handlers and the Cancel
        /// button and polled by DoUpdate's wait loop. UpdatePending tells the Cancel button whether
        /// to cancel a running update or close the form.
        /// </summary>
        bool DownloadCompleted = false;
        bool DownloadFailed = false;
        string UpdateError = "";
        bool DownloadCanceled = false;
        bool UpdatePending = false;
        byte[] NetFileContent = null;
        /// <summary>
        /// Parsed parts of the server's Version cell. Defaults remain when the cell has fewer parts
        /// or the lookup fails, and the default Version starts with 0, which ServerVersionIsHigher
        /// treats as no update.
        /// </summary>
        internal class
        WebVersionInfoClass
        {
            internal int intVersion;
            internal string Version = "0.0.0.0";
            internal int FileSize = 0;
            internal string TimeStamp = "";
            internal string Announcement = "";
        }
        internal WebVersionInfoClass WebVersionInfo = new WebVersionInfoClass();

        /// <summary>
        /// The only downloader DoUpdate uses; its handlers are attached inside DoUpdate.
        /// </summary>
        WebDownload client = new WebDownload(86400000);
        /// <summary>
        /// When true, a successful update relaunches the application exe instead of showing the
        /// success message.
        /// </summary>
        bool pilotClosed = false;

        public Form1()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it overwrites the caption, and must precede
            // every version call, since those all depend on ApplicationName.
            setApplicationName();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Half a second after load the timer fires. Its handler stops it and kills the
            // application being updated.
            TimerPlus myTimer = new TimerPlus();
            myTimer.Enabled = true;
            myTimer.Interval = 500;
            myTimer.Elapsed += new ElapsedEventHandler(plus_Elapsed);
        }

        private void plus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            (sender as TimerPlus).Stop();
            
            Process[] processes = Process.GetProcessesByName(ApplicationName);
            if (processes.Length > 0)
            {
                processes[0].Kill();
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {            
            // Persists the checkbox choice however the form closes, including the error and
            // success paths of the Update button.
            Properties.Settings.Default.DontPerformAutoUpdate = checkBox1.Checked;
            Properties.Settings.Default.Save();
        }


        public static string GetUpdateServer()
        {
            // Assigns the shared static field as a side effect. The trailing slash lets callers
            // append "AppUpdates/..." directly.
            UpdateServer = "http://www.updates-host.example/LinkedinLeadsElite/";
            return UpdateServer;
        }

        static string getApplicationPath()
        {
            string s;
            s = Application.StartupPath + "\\LinkedinLeadsElite.exe.config";
            return s;
        }

        private void setApplicationName()
        {
            ApplicationName = "LinkedinLeadsElite";
            this.Text = ApplicationName + " Updater";
        }


        bool processIsRunning(string process)
        {
            
                return (Process.GetProcessesByName(process).Length > 0);
            
        }

        // thread safe updating of progress bar
        private void UpdateProgressBar(int PercentageValue)
        {
            // Progress can be reported off the UI thread. BeginInvoke queues the update to the UI
            // thread without blocking the caller.
            if (InvokeRequired)
            {
                UpdateProgressBarDelegate d = new UpdateProgressBarDelegate(UpdateProgressBar);
                BeginInvoke(d,PercentageValue );
            }
            else
                progressBar1.Value = PercentageValue;
        }

        /// <summary>
        /// Returns true only when a newer version was downloaded, the application stopped, the
        /// folder backed up and the zip unpacked. A failure leaves its reason in UpdateError, while
        /// a server version that is not higher returns false with UpdateError left empty.
        /// </summary>
        bool DoUpdate()
        {
            // GetLatestVersionOnServer runs first as an argument and sets UpdateServer, which the
            // download URL below needs.
            if (!ServerVersionIsHigher(GetLatestVersionOnServer(), GetLatestLocalVersion()))
                return false;

            UpdatePending = true;
            try
            {
                // Removes a leftover archive from an earlier run before downloading to the same
                // path.
                if (File.Exists(Application.StartupPath + "\\" + ApplicationName + ".zip"))
                {
                    File.Delete(Application.StartupPath + "\\" + ApplicationName + ".zip");
                    
                }
 
                Uri myUri = new Uri(UpdateServer + "/AppUpdates/" + ApplicationName + ".zip");

                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadFileAsync(myUri, Application.StartupPath + "\\" + ApplicationName + ".zip");
                // DownloadFileAsync returns at once. Pumping messages with DoEvents lets the
                // progress and completion handlers run and the Cancel button be clicked while this
                // method waits. A cancel sets UpdateError here because the completion handler
                // ignores canceled downloads.
                while (!DownloadCompleted && !DownloadFailed)
                {
                    if (DownloadCanceled)
                    {
                        UpdateError = "User canceled";
                        break;
                    }
                    Application.DoEvents();
                }

                // Keeps pumping messages for five more seconds in 10 ms sleeps, so events still
                // queued, such as the completion event after progress reached 100, are handled
                // before the result is checked.
                DateTime endTime = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < endTime)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }

                // Failed and canceled downloads both end here. UpdateError was set either by the
                // completion handler or by the cancel branch above.
                if (!DownloadCompleted)
                {
                    UpdatePending = false;
                    return false;
                }

                // kill application

                while (processIsRunning(ApplicationName))
                {
                    // Each pass kills one instance until none is left. A failed Kill, such as on a
                    // process already exiting, waits a second before the name is looked up again.
                    try
                    {
                        Process.GetProcessesByName(ApplicationName)[0].Kill();
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                    }
                }

                // Backups go under a per-application folder on the desktop, with one subfolder per
                // run named by month, day, year and 12-hour time to the minute. Two runs in the
                // same minute share a subfolder, and File.Copy overwrites. Only top-level files
                // are copied, and the downloaded archive is skipped.
                String BackupPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\Backup" + ApplicationName;
                String filesBackupPath = BackupPath + "\\" + DateTime.Now.ToString("MMMddyyyy_hhmm");
                Directory.CreateDirectory(BackupPath);
                Directory.CreateDirectory(filesBackupPath);
                foreach (string file in Directory.GetFiles(Application.StartupPath))
                    if (Path.GetFileName(file) != ApplicationName + ".zip")
                        File.Copy(file, filesBackupPath + "\\" + Path.GetFileName(file), true);

                // Unpacks over the startup folder. An entry that resolves outside it throws, and
                // the catch below turns that into UpdateError.
                UnzipFile(Application.StartupPath + "\\" + ApplicationName + ".zip", Application.StartupPath);                
            }
            catch (Exception e)
            {
                UpdateError = e.Message;
                UpdatePending = false;
                return false;
            }
            UpdatePending = false;
            return true;
        }


        public int GetVersionOnServer()
        {
            int MaxVersionFound = -1;
            String SelectedServer = "";
            try
            {
                WebClient client = new WebClient();
                GetUpdateServer();
                VerOnServer = client.DownloadString(UpdateServer + "AppUpdates/AppVersions.xml");
                System.IO.StringReader strReader = new StringReader(VerOnServer);

                DataSet dsDataInput = new DataSet();
                dsDataInput.ReadXml(XmlReader.Create(strReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                DataRow[] dtDataInput = dsDataInput.Tables[0].Select("ApplicationName='" + ApplicationName + "'");
                // Only the first matching row is used. With no match the index throws and the
                // empty catch swallows it, leaving the local at -1.
                VerOnServer = dtDataInput[0]["Version"].ToString();
                // The Version cell holds up to four ';'-separated parts: version, file size,
                // release stamp and announcement. With five or more parts none of the fields is
                // assigned.
                string[] AddInfo = (VerOnServer).Split(';');
                if (AddInfo.Length == 1)
                {
                    WebVersionInfo.Version = AddInfo[0];
                }
                if (AddInfo.Length == 2)
                {
                    WebVersionInfo.Version = AddInfo[0];
                    WebVersionInfo.FileSize = Convert.ToInt32( AddInfo[1]);
                }
                if (AddInfo.Length == 3)
                {
                    WebVersionInfo.Version = AddInfo[0];
                    WebVersionInfo.FileSize = Convert.ToInt32(AddInfo[1]);
                    WebVersionInfo.TimeStamp =AddInfo[2];
                }
                if (AddInfo.Length == 4)
                {
                    WebVersionInfo.Version = AddInfo[0];
                    WebVersionInfo.FileSize = Convert.ToInt32(AddInfo[1]);
                    WebVersionInfo.TimeStamp = AddInfo[2];
                    WebVersionInfo.Announcement =AddInfo[3];
                }
                MaxVersionFound = Convert.ToInt32(WebVersionInfo.Version.Replace(".", ""));
                WebVersionInfo.intVersion = MaxVersionFound;


            }
            catch (Exception)
            { 
            }
            if (MaxVersionFound > this.MaxVersionFound)
            {
                this.MaxVersionFound = MaxVersionFound;
                this.SelectedServer = SelectedServer;
            }
            return this.MaxVersionFound;
        }

        // pobranie z pliku lokalnego
        public int GetLocalVersion()
        {
            int rVal;
            if (!File.Exists(Application.StartupPath + "\\" + ApplicationName + ".exe"))
                return -1;

            try
            {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Application.StartupPath + "\\" + ApplicationName + ".exe");
                LocalVer = myFileVersionInfo.FileVersion;
                rVal =  Convert.ToInt32(myFileVersionInfo.FileVersion.Replace(".", ""));
            }
            catch (Exception)
            {
                rVal = -1;
            }
            return rVal;

        }

        public string GetLatestVersionOnServer()
        {
            try
            {
                WebClient client = new WebClient();
                GetUpdateServer();
                VerOnServer = client.DownloadString(UpdateServer + "AppUpdates/AppVersions.xml");
                System.IO.StringReader strReader = new StringReader(VerOnServer);

                DataSet dsDataInput = new DataSet();
                dsDataInput.ReadXml(XmlReader.Create(strReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                DataRow[] dtDataInput = dsDataInput.Tables[0].Select("ApplicationName='" + ApplicationName + "'");
                VerOnServer = dtDataInput[0]["Version"].ToString();
                string[] AddInfo = (VerOnServer).Split(';');
                if (AddInfo.Length == 1)
                {
                    WebVersionInfo.Version = AddInfo[0];
                }
                if (AddInfo.Length == 2)
                {
                    WebVersionInfo.Version = AddInfo[0];
                    WebVersionInfo.FileSize = Convert.ToInt32(AddInfo[1]);
                }
                if (AddInfo.Length == 3)
                {
                    WebVersionInfo.Version = AddInfo[0];
                    WebVersionInfo.FileSize = Convert.ToInt32(AddInfo[1]);
                    WebVersionInfo.TimeStamp = AddInfo[2];
                }
                if (AddInfo.Length == 4)
                {
                    WebVersionInfo.Version = AddInfo[0];
                    WebVersionInfo.FileSize = Convert.ToInt32(AddInfo[1]);
                    WebVersionInfo.TimeStamp = AddInfo[2];
                    WebVersionInfo.Announcement = AddInfo[3];
                }
                // This conversion can throw after Version was assigned, and the new string is
                // still returned.
                WebVersionInfo.intVersion = Convert.ToInt32(WebVersionInfo.Version.Replace(".", ""));


            }
            catch (Exception)
            { 
            }
            return WebVersionInfo.Version;
        }

        // pobranie z pliku lokalnego
        public string GetLatestLocalVersion()
        {
            // Stores the exe's dotted file version in LocalVer, which Program's message shows.
            // Returns an empty string when the exe is missing or unreadable, and an empty local
            // version makes ServerVersionIsHigher return false, so no update is offered.
            string rVal;
            if (!File.Exists(Application.StartupPath + "\\" + ApplicationName + ".exe"))
                return string.Empty;

            try
            {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Application.StartupPath + "\\" + ApplicationName + ".exe");
                LocalVer = myFileVersionInfo.FileVersion;
                rVal = LocalVer;
            }
            catch (Exception)
            {
                rVal = string.Empty;
            }
            return rVal;

        }


        public void SetUserString(string UserString)
        {
            // Program calls this before Application.Run, on the thread that later runs the form.
            label1.Text = UserString;
        }

        private void UnzipFile(String zipFilePath, String folder)
        {
            // use SharpZipLib to handle the zip unpacking 

            // open the zip file
            ZipInputStream inputStream = new ZipInputStream(File.OpenRead(zipFilePath));
            // Every entry is resolved against the application's startup path.
            String startupPath = Application.StartupPath + "\\"; // a string we want to add to our path

            // read the zip entries
            ZipEntry entry = null;
            while ((entry = inputStream.GetNextEntry()) != null)
            {
                // get the filepath and the filename
                string targetPath = GetEntryTargetPath(startupPath, entry.Name);
                // Directory entries end in a separator, so their file name is empty and only the
                // directory gets created.
                string directory = Path.GetDirectoryName(targetPath);
                string filename = Path.GetFileName(entry.Name);

                // create the directory if necessary
                Directory.CreateDirectory(directory);

                // add files (empty means it's directory)
                if (filename != String.Empty)
                {
                    FileStream fs = File.Create(targetPath);
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        // Read returns 0 at the end of the current entry, not of the whole
                        // archive, which ends this entry's copy.
                        size = inputStream.Read(data, 0, data.Length);

                        if (size > 0)
                        {
                            fs.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    fs.Close();
                }
            }
            inputStream.Close();
            // Deleting the archive is best effort; a leftover is removed at the start of the next
            // DoUpdate.
            try
            {
                if (File.Exists(zipFilePath))
                    File.Delete(zipFilePath);
            }
            catch { }
        }

        /// <summary>
        /// Resolves the entry against the base and rejects any result outside it. For example, an
        /// entry named "..\x.dll" resolves into the parent folder and throws InvalidDataException.
        /// </summary>
        private static string GetEntryTargetPath(string basePath, string entryName)
        {
            string fullBase = Path.GetFullPath(basePath);
            // The trailing separator stops a sibling such as C:\App2 from passing the prefix test
            // for C:\App.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(fullBase, entryName));
            if (!target.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Archive entry is outside the target folder: " + entryName);
            return target;
        }

        /// <summary>
        /// Compares dotted versions part by part from the left and decides at the first difference,
        /// so "1.10.0" beats "1.9.5" because 10 &gt; 9. Returns false when the server's first part
        /// is "0", when the part counts differ, when all parts are equal, or when any part is not
        /// an integer.
        /// </summary>
        public static bool ServerVersionIsHigher(String serverVersion, String localVersion)
        {
            bool rVal = false;
            try
            {
                String[] tServerVer = serverVersion.Split('.');
                String[] tLocalVer = localVersion.Split('.');

                if (tServerVer[0] == "0")
                    return rVal;

                if (tServerVer.Length == tLocalVer.Length)
                    for (int num = 0; num < tServerVer.Length; num++)
                    {
                        if (Convert.ToInt32(tServerVer[num].Trim()) > Convert.ToInt32(tLocalVer[num].Trim()))
                        {
                            rVal = true;
                            break;
                        }
                        if (Convert.ToInt32(tServerVer[num].Trim()) < Convert.ToInt32(tLocalVer[num].Trim()))
                            break;
                    }
            }
            catch (Exception)
            { }

            return rVal;
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // A pending cancel is passed to the download through CancelAsync. A report of 100
            // percent marks the download complete, even before the completion event arrives.
            if (DownloadCanceled)
            {
                client.CancelAsync();
                return;
            }

            UpdateProgressBar(e.ProgressPercentage);
            if (e.ProgressPercentage == 100)
            {
                DownloadCompleted=true;
                Application.DoEvents();
            }
            if (DownloadCanceled)
            {
                client.CancelAsync();
            }

        }

        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // A canceled download sets no flag, because DoUpdate's loop already exits on
            // DownloadCanceled. Otherwise any error goes to UpdateError.
            if (DownloadCanceled)
                return;

            if (e.Error != null)
            {
                UpdateError = e.Error.Message;
                DownloadFailed = true;
            }
            else
                DownloadCompleted = true;
        }


        private void HttpFileDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        { 
        }




        private void button2_Click(object sender, EventArgs e)
        {
            // While DoUpdate runs, Cancel only raises the flag its wait loop polls; at other times
            // it closes the form.
            if (UpdatePending)
            {
                DownloadCanceled = true;
            }
            else
                this.Close();
        }




        private void button1_Click(object sender, EventArgs e)
        {
            // Disabling the button first keeps it from being clicked again while DoUpdate pumps
            // messages inside this handler.
            button1.Enabled = false;
            if (!DoUpdate())
            {
                MessageBox.Show(this, "Update failed with error: " + UpdateError, "Update error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
            else
            {
                if (pilotClosed)
                    System.Diagnostics.Process.Start(Application.StartupPath + "\\" + ApplicationName + ".exe");
                else
                {
                    MessageBox.Show(this, "Update success. You have new version", "Update success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.Close();
                }
                // Ends the updater process on every success path, after the form has closed or the
                // application has been relaunched.
                Environment.Exit(0);
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // The confirmation appears only the first time the box is checked. Any answer other
            // than Yes unchecks it again.
            if (checkBox1.Checked && !WarningDisplayed)
            {
                WarningDisplayed=true;
                if (DialogResult.Yes !=MessageBox.Show(this, "Warning! After check this box and close this window, autoupdate is completely disable! Do you want co continue?", "Disable autoupdates", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                    checkBox1.Checked=false;
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }






    }

}
