/*
 * Runs an administrator-only installer. The form builds a fixed folder on the system drive, makes
 * it the process's current directory, asks for a server address, and then starts a worker thread
 * that runs DownloadClass with the form as its parent. LegacyDownloadClass, given such a form,
 * compares a local XML module list with the server's copy and fetches new or missing files over
 * HTTP, writing per-file and overall progress back to the form. It then unpacks two zips, installs
 * chart assemblies into the GAC, runs the VC++ redistributable and registers an ActiveX control.
 * Relative file names resolve against the current directory set by the form constructor, so the
 * form must exist before any download runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.EnterpriseServices.Internal;
using System.Security.Principal;

namespace ChartGacUtil
{
    public partial class ChartGacUtil : Form
    {
        public bool downloadComplete = false;
        /// <summary>
        /// Worker thread started by the Load handler, so the download work runs off the UI thread.
        /// </summary>
        private Thread _thread = null;
        private string strUrl;
        private string destDir = "";
        public string STRURL
        {
            get { return strUrl; }
        }
        public string CURFILE
        {
            get { return curFile.Text; }
            // Called from the worker thread; this works only because Load turns off the
            // cross-thread check.
            set { curFile.Text = value; }
        }
        public int CURPROGRESSBAR
        {
            // ProgressBar throws ArgumentOutOfRangeException outside Minimum..Maximum, which the
            // designer leaves at the default 0..100, so callers pass percentages.
            set { curProgressBar.Value = value; }
            get { return curProgressBar.Value; }
        }
        public int TOTALPROGRESSBAR
        {
            set { totalprogressBar.Value = value; }
            get { return totalprogressBar.Value; }
        }
        public string DestDir
        {
            get { return destDir; }
        }
        public ChartGacUtil()
        {
            InitializeComponent();
            // For example, "C:" gives "C:\WELROZA\DorlafenWebClient\". The trailing backslash
            // matters because DestDir is concatenated straight onto file names.
            string strDriver = Environment.ExpandEnvironmentVariables("%SystemDrive%");
            destDir = string.Format("{0}\\WELROZA\\DorlafenWebClient\\",strDriver);
            System.IO.Directory.CreateDirectory(destDir);
            // The current directory is process-wide, so relative names such as the XML list and
            // the zip entries land in this folder.
            System.IO.Directory.SetCurrentDirectory(destDir);
        }
        private void ChartGacUtil_Load(object sender, EventArgs e)
        {
            // Lets the worker thread set CURFILE and the progress bars without marshalling to the
            // UI thread.
            Control.CheckForIllegalCrossThreadCalls = false;
            if (IsAdministrator() == false)
            {
                MessageBox.Show("Access Denied! Current mode is not administrator!");
                Application.Exit();
            }
            else
            {
                IPForm ipform = new IPForm();
                // The worker starts only on OK; any other result leaves the form idle.
                if (ipform.ShowDialog(this) == DialogResult.OK)
                {
                    strUrl = "http://" + ipform.strUrl.Text + "/";
                    _thread = new Thread(new ThreadStart(ThreadDownload));
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role; with
        /// no identity it returns false.
        /// </summary>
        public bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return false;
        }

        private void ThreadDownload()
        {
            // The form is passed in so the worker can read STRURL and DestDir and update the
            // labels and bars.
            DownloadClass dc = new DownloadClass(this);
            dc.Run();
        }
    }

    /// <summary>
    /// Run is the only public entry point. The private fields are counters shared between
    /// CheckTotalSize and download, plus the list of file names that downloadUpdateList collects
    /// and downloadStringCollection consumes.
    /// </summary>
    public class LegacyDownloadClass
    {
        private ChartGacUtil pParent;
        /// <summary>
        /// Kept as a field so the catch in download can close whatever file is open when a transfer
        /// fails.
        /// </summary>
        private System.IO.FileStream gFS;
        /// <summary>
        /// These per-file counters are zeroed at the start of every download call.
        /// </summary>
        private long receivedFileSize;
        private long totalFileSize;
        private long sourceSize;
        private long receiveSize;
        private long receivedSizePerSecond;
        private long serverFileSize;
        private long receivedTime;
        /// <summary>
        /// Sum of the server ContentLength values gathered by CheckTotalSize, used as the
        /// denominator of the total bar.
        /// </summary>
        private long totalSize;
        /// <summary>
        /// Grows by each finished file's size, but only after bFirst is cleared.
        /// </summary>
        private long totalReceivedSize;
        /// <summary>
        /// Server-relative file names queued for download, filled by downloadUpdateList.
        /// </summary>
        private System.Collections.Specialized.StringCollection updateList = new System.Collections.Specialized.StringCollection();
        /// <summary>
        /// True while the XML list itself is fetched, so that transfer doesn't count toward the
        /// total bar. CheckTotalSize clears it.
        /// </summary>
        bool bFirst = true;

        public LegacyDownloadClass(ChartGacUtil parent)
        {
            pParent = parent;
        }

        /// <summary>
        /// The order is fixed: build the list, size it, download it, make sure vcredist_x86.exe is
        /// present, unzip, then install. Any false result or exception ends the application.
        /// </summary>
        public void Run()
        {
            try
            {
                if (this.downloadUpdateList() == false)
                {
                    Application.Exit();
                    return;
                }
                // Must follow downloadUpdateList because it sizes the entries in updateList. The
                // reset below starts the total bar from zero.
                this.CheckTotalSize();
                this.totalReceivedSize = 0;
                if (this.downloadStringCollection() == false)
                {
                    Application.Exit();
                    return;
                }

                // Fetched on its own when absent from the install folder. CheckTotalSize already
                // counted it in that case, provided updateList was non-empty.
                FileInfo file = new FileInfo("vcredist_x86.exe");
                if(!file.Exists)
                {
                    string update_path = pParent.STRURL + "vcredist_x86.exe";
                    if (download(update_path, "vcredist_x86.exe") == false)
                    {
                        Application.Exit();
                        return;
                    }
                }

                // Both zips must be in DestDir by now; a missing one throws, and the catch below
                // reports it and exits.
                this.DeCompression(pParent.DestDir + "Sys.zip");
                this.DeCompression(pParent.DestDir + "Styles.zip");
                this.SetupAssembly();
                this.SetupVcredist();
                this.SetupActiveX();
                Application.Exit();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                Application.Exit();
            }
        }

        /// <summary>
        /// Treats the XtraCharts folder under GAC_MSIL as proof that all five assemblies are
        /// installed.
        /// </summary>
        private bool CheckAssembly()
        {
            bool bInstalled = false;
            string sysRoot = "%SystemRoot%";
            string gpath = Environment.ExpandEnvironmentVariables(sysRoot) + "\\Assembly\\GAC_MSIL\\DevExpress.XtraCharts.v7.2";

            if (Directory.Exists(gpath))
            {
                bInstalled = true;
            }

            return bInstalled;
        }

        private bool CheckVcredist()
        {
            bool bInstalled = false;

            string sysRoot = "%SystemRoot%";
            string vpath = Environment.ExpandEnvironmentVariables(sysRoot) + "\\WinSxS\\";
            // GetDirectories throws if the WinSxS folder is missing; Run's catch handles that.
            string[] folderList = Directory.GetDirectories(vpath, "x86_Microsoft.VC90.MFC*");

            if (folderList.Length > 0)
            {
                bInstalled = true;
            }

            return bInstalled;
        }

        private void SetupAssembly()
        {
            string DevExpress_Data_Assembly = pParent.DestDir + "DevExpress.Data.v7.2.dll";
            string DevExpress_Utils_Assembly = pParent.DestDir + "DevExpress.Utils.v7.2.dll";
            string DevExpress_Xtra_Edits_Assembly = pParent.DestDir + "DevExpress.XtraEditors.v7.2.dll";
            string DevExpress_Xtra_Charts_Assembly = pParent.DestDir + "DevExpress.XtraCharts.v7.2.dll";
            string DevExpress_Xtra_Charts_UI_Assembly = pParent.DestDir + "DevExpress.XtraCharts.v7.2.UI.dll";
            
            // One check gates all five installs, so a partly installed set is left as it is.
            if (this.CheckAssembly() == false)
            {
                // Publish.GacInstall from System.EnterpriseServices.Internal places the DLL at
                // this path into the GAC.
                new Publish().GacInstall(DevExpress_Data_Assembly);
                new Publish().GacInstall(DevExpress_Utils_Assembly);
                new Publish().GacInstall(DevExpress_Xtra_Edits_Assembly);
                new Publish().GacInstall(DevExpress_Xtra_Charts_Assembly);
                new Publish().GacInstall(DevExpress_Xtra_Charts_UI_Assembly);
            }
        }

        private void SetupVcredist()
        {
            if (this.CheckVcredist() == false)
            {
                Process process;
                ProcessStartInfo startInfo = new ProcessStartInfo(pParent.DestDir + "vcredist_x86.exe");
                process = Process.Start(startInfo);

                // Blocks the worker thread, polling every 2 seconds until the installer exits, so
                // SetupActiveX runs afterwards.
                while (!process.HasExited)
                {
                    process.Refresh();
                    System.Threading.Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Reads the existing local list into a table, overwrites it with the server's list, and
        /// queues each module whose server version is higher or whose file is missing.
        /// </summary>
        private bool downloadUpdateList()
        {
            try
            {
                string main_file_path = "DorlafenWebClient.xml";
                string main_file_udt = "DorlafenWebClient.xml";
                string update_path = pParent.STRURL + main_file_udt;

                // Only without a local list is the server list fetched here; an existing one is
                // read first and compared with the server list below.
                if (!File.Exists(main_file_path) && download(update_path, main_file_path) == false)
                {
                    Application.Exit();
                    return false;
                }
                FileInfo file = new FileInfo(main_file_path);
                if (file.Exists)
                {
                    XmlDataDocument xmldoc = new XmlDataDocument();
                    xmldoc.Load(main_file_path);

                    // ReadXml fills Name/Version rows from the local list. It must run before the
                    // download below overwrites the file, or the server list would be compared
                    // with itself.
                    DataTable dt_params = new DataTable("ModuleList");
                    dt_params.Columns.Add("Name", typeof(string));
                    dt_params.Columns.Add("Version", typeof(string));
                    dt_params.ReadXml(main_file_path);

                    // When no local list existed, it was downloaded just above, so both sides
                    // match and only files missing from disk get queued.
                    if (download(update_path, main_file_path) == false)
                    {
                        return false;
                    }

                    pParent.CURFILE = "Prepare Download...";
                    xmldoc = new XmlDataDocument();
                    xmldoc.Load(main_file_path);
                    // Each ModuleList element is expected to hold Name then Version as its first
                    // two children; the navigator reads the first child, then its next sibling.
                    XmlNodeList xmlnode = xmldoc.SelectNodes("//ModuleList");
                    foreach (XmlNode node in xmlnode)
                    {
                        System.Xml.XPath.XPathNavigator nav = node.CreateNavigator();

                        if (nav.HasChildren)
                        {
                            nav.MoveToFirstChild();
                            string key = nav.Value;
                            nav.MoveToNext();
                            string value = nav.Value;

                            // Apostrophes are doubled so the filter stays valid; for example,
                            // O'K.dll becomes Name = 'O''K.dll'.
                            string filter = string.Format("Name = '{0}'", key.Replace("'", "''"));
                            DataRow[] dr = dt_params.Select(filter);
                            if (dr.Length > 0)
                            {
                                string strLocalVersion = dr[0]["Version"].ToString();

                                // Versions compare part by part: server 1.2.0 beats local 1.1.5,
                                // so that file is queued. A malformed version throws, and the
                                // catch below reports it.
                                System.Version nVersion = new Version(value);
                                System.Version lVersion = new Version(strLocalVersion);

                                if (nVersion > lVersion)
                                {
                                    update_path = pParent.STRURL + key;
                                    updateList.Add(key);
                                }
                                else
                                {
                                    // An equal or older version is still queued when its file is
                                    // absent from the install folder.
                                    FileInfo fileInfo = new FileInfo(key);
                                    if (!fileInfo.Exists)
                                    {
                                        update_path = "http://" + pParent.STRURL + "/" + key;
                                        updateList.Add(key);
                                    }
                                }
                            }
                            else
                            {
                                // A module not found in the local list is always queued.
                                update_path = pParent.STRURL + key;
                                updateList.Add(key);
                            }
                        }
                    }
                }
                else
                {
                    // Every Name element in the list is queued.
                    pParent.CURFILE = "Prepare Download...";

                    XmlDataDocument xmldoc = new XmlDataDocument();
                    xmldoc.Load(main_file_path);
                    XmlNodeList xmlnode = xmldoc.SelectNodes("//Name");
                    foreach (XmlNode node in xmlnode)
                    {
                        update_path = pParent.STRURL + node.InnerText;
                        updateList.Add(node.InnerText);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                Application.Exit();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers DorlafenWebClient.ocx silently (/s) with regsvr32 and doesn't wait for it to
        /// finish.
        /// </summary>
        private void SetupActiveX()
        {
            // Install ActiveX Controller.

            string sysRoot = Environment.ExpandEnvironmentVariables("%systemroot%");
            string regsvrPath = sysRoot;

            // An IntPtr.Size of 8 means a 64-bit process, where the 32-bit regsvr32 sits in
            // SysWOW64.
            if (IntPtr.Size == 8)
            {
                regsvrPath += "\\SysWOW64";
            }
            else
            {
                regsvrPath += "\\System32";
            }

            regsvrPath += "\\regsvr32.exe";

            Process.Start(regsvrPath, string.Format("{0}{1}", pParent.DestDir, "DorlafenWebClient.ocx /s"));
        }

        /// <summary>
        /// Issues a full GET for each queued file, reads only ContentLength and closes the
        /// response. Nothing is counted when updateList is empty.
        /// </summary>
        private void CheckTotalSize()
        {
            totalSize = 0;
            string _url;
            HttpWebRequest myHttpWebRequest = null; //Request读取资料
            HttpWebResponse myHttpWebResponse = null; //Respone读取资料

            if (updateList.Count > 0)
            {
                FileInfo file = new FileInfo("vcredist_x86.exe");
                if (file.Exists == false)
                {
                    _url = pParent.STRURL + "vcredist_x86.exe";
                    myHttpWebRequest = (HttpWebRequest)WebRequest.Create(_url);
                    myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();

                    totalSize += myHttpWebResponse.ContentLength;
                    myHttpWebResponse.Close();
                }

                foreach (string strFile in updateList)
                {
                    _url = pParent.STRURL + strFile;
                    myHttpWebRequest = (HttpWebRequest)WebRequest.Create(_url);
                    myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();

                    totalSize += myHttpWebResponse.ContentLength;
                    myHttpWebResponse.Close();
                }
            }

            // Cleared even when nothing was queued, so every later download call counts toward the
            // total bar.
            bFirst = false;
        }

        /// <summary>
        /// Stops at the first failed file; download has already shown its message by then.
        /// </summary>
        private bool downloadStringCollection()
        {
            string update_path;

            foreach (string strFile in updateList)
            {
                update_path = pParent.STRURL + strFile;
                if (download(update_path, strFile) == false)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        //当下载文件大于等于4.17GB时，文件大小显示超出int类型的范围，所有这里采用long。
        private bool download(string url_path, string save_path)
        {
            // Streams url_path into save_path in 256-byte reads, updating the speed label and the
            // current bar, and adds the file's size to the total bar. It returns false after
            // showing a message on any exception.
            try
            {
                receivedFileSize = 0;//已接收文件总大小
                totalFileSize = 0; //已接收总大小
                sourceSize = 0; //总大小
                receiveSize = 0; //已接收大小
                receivedSizePerSecond = 0; //每秒接收的大小
                serverFileSize = 0;
                receivedTime = 0;
                int readCount = 0;//接收每次递增

                // Opening with OpenOrCreate and closing at once just guarantees that the file
                // exists.
                Stream stream = System.IO.File.Open(save_path, FileMode.OpenOrCreate);
                stream.Close();

                long startPosition = 0;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url_path);//获得需下载的URL
                // This first request is used only to read the reported length.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();//获得响应文件
                serverFileSize = httpWebResponse.ContentLength;

                httpWebResponse.Close();
                // totalFileSize was just zeroed, so the transfer is skipped only when the server
                // reports a length of zero.
                if (serverFileSize != totalFileSize)
                {
                    //Range用于断点续传,设定开始位置
                    HttpWebRequest httpWebRequest2 = (HttpWebRequest)WebRequest.Create(url_path);
                    // startPosition stays 0, so the range asks for the whole file.
                    httpWebRequest2.AddRange((int)startPosition);

                    HttpWebResponse httpWebResponse2 = (HttpWebResponse)httpWebRequest2.GetResponse();

                    Stream responseStream = httpWebResponse2.GetResponseStream();

                    // FileMode.Create truncates any earlier content before writing.
                    gFS = new FileStream(save_path, FileMode.Create);
                    gFS.Seek(startPosition, SeekOrigin.Begin);

                    receiveSize = httpWebResponse2.ContentLength;
                    sourceSize = receiveSize + startPosition;
                    // Ticks are 100 ns each, so ×100 / 1e9 gives whole seconds; for example,
                    // 10,000,000 ticks → 1.
                    long lastTime = DateTime.Now.Ticks * 100L / 1000000000L;
                    for (; ; )
                    {
                        readCount = 0;
                        byte[] buffer = new byte[256];
                        readCount = responseStream.Read(buffer, 0, 256);
                        if (readCount > 0)
                        {
                            gFS.Write(buffer, 0, readCount);
                            receivedFileSize += readCount;
                            totalFileSize += readCount;
                            long nowTime = DateTime.Now.Ticks * 100L / 1000000000L;
                            receivedTime = nowTime - lastTime;
                            // The label is refreshed only when the whole-second value changes.
                            // receivedSizePerSecond then holds the bytes since the last refresh;
                            // for example, 1500 shows "1KByte/s".
                            if (receivedTime > 0L)
                            {
                                lastTime = DateTime.Now.Ticks * 100L / 1000000000L;
                                if (receivedSizePerSecond < 1000)
                                {
                                    pParent.CURFILE = string.Format("Downloading... {0} - {1}Byte/s", save_path, receivedSizePerSecond);
                                }
                                else if (receivedSizePerSecond < 1000000)
                                {
                                    pParent.CURFILE = string.Format("Downloading... {0} - {1}KByte/s", save_path, receivedSizePerSecond / 1000L);
                                }
                                else
                                {
                                    pParent.CURFILE = string.Format("Downloading... {0} - {1}MByte/s", save_path, receivedSizePerSecond / 1000000L);
                                }
                                receivedSizePerSecond = 0;
                            }
                            receivedSizePerSecond += readCount;
                        }
                        else
                        {
                            gFS.Close();
                            break;
                        }

                        int curPercent = 0;
                        if (sourceSize != 0)
                        {
                            // For example, 512 of 2048 bytes gives (512 × 100) / 2048 = 25.
                            curPercent = Convert.ToInt32((totalFileSize * 100) / sourceSize);
                        }
                        pParent.CURPROGRESSBAR = curPercent;
                    }
                    responseStream.Close();
                    httpWebResponse2.Close();
                }
                // Set to 100 even when the transfer was skipped.
                pParent.CURPROGRESSBAR = 100;

                int totalPercent = 0;

                // For example, with totalSize 4000, files of 1000 and 3000 bytes bring the total
                // bar to 25 and then 100.
                if (bFirst == false)
                {
                    totalReceivedSize += sourceSize;
                    if (totalSize != 0)
                    {
                        totalPercent = Convert.ToInt32((totalReceivedSize * 100) / totalSize);
                    }
                }

                pParent.TOTALPROGRESSBAR = totalPercent;

                return true;
            }
            catch (Exception err)
            {
                // gFS may still point at a stream from an earlier call; closing it again has no
                // effect.
                if (gFS != null)
                    gFS.Close();
                MessageBox.Show(err.Message);
                return false;
            }
        }

        /// <summary>
        /// Extracts each file entry of the zip into the current directory, keeping the folder paths
        /// stored in the zip and overwriting existing files.
        /// </summary>
        private void DeCompression(string filename)
        {
            string defaultDirectory = System.Environment.CurrentDirectory;
            // The trailing separator keeps "C:\A\BC" from passing as inside "C:\A\B".
            string baseDir = System.IO.Path.GetFullPath(defaultDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;

            FileStream fileStream = new FileStream(filename, FileMode.Open,
                FileAccess.Read, FileShare.Read);

            ZipInputStream inputStream = new ZipInputStream(fileStream);

            ZipEntry zipEntry;
            // Entries are read in sequence; the Read loop below consumes the current entry until
            // it returns 0.
            while ((zipEntry = inputStream.GetNextEntry()) != null)
            {
                if (!zipEntry.IsDirectory)
                {
                    string entryFileName = System.IO.Path.GetFileName(zipEntry.Name);
                    string dir = System.IO.Path.Combine(defaultDirectory, System.IO.Path.GetDirectoryName(zipEntry.Name));
                    // An entry whose folder lies outside the install folder is skipped.
                    if (!(System.IO.Path.GetFullPath(dir) + System.IO.Path.DirectorySeparatorChar).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (!System.IO.Directory.Exists(dir))
                        System.IO.Directory.CreateDirectory(dir);

                    string fileFullName = System.IO.Path.Combine(dir, entryFileName);

                    FileStream outFS = new FileStream(fileFullName, FileMode.Create, FileAccess.Write, FileShare.Write);
                    byte[] _buffer = new byte[2048];
                    int length;

                    while ((length = inputStream.Read(_buffer, 0, _buffer.Length)) > 0)
                    {
                        outFS.Write(_buffer, 0, length);
                    }
                    outFS.Close();
                }
            }
            inputStream.Close();
            fileStream.Close();
        }
    }
}
