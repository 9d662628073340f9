/*
 * Installs a charting client from a web server, driven by `Run` in a fixed order. It fetches a
 * module list and compares it with the previous local copy to build `updateList`. It then sums the
 * server sizes, downloads each listed file plus the VC++ installer if it is absent, and unpacks
 * two zip archives. Last, it installs five assemblies into the GAC, runs the VC++ installer and
 * registers an ActiveX control. Progress and status text are pushed to the parent form through its
 * `CURFILE`, `CURPROGRESSBAR` and `TOTALPROGRESSBAR` members. Any failure shows a message box and
 * exits the application.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Data;
using System.EnterpriseServices.Internal;
using ICSharpCode.SharpZipLib.Zip;

namespace ChartGacUtil
{
    public class DownloadClass
    {
        ChartGacUtil   pParent = null;
        /// <summary>
        /// Open target of the transfer in progress, kept as a field so the catch in `download` can
        /// close it after a failure.
        /// </summary>
        FileStream     gFS = null;
        /// <summary>
        /// The seven counters from here down are reset at the start of every `download` call and
        /// describe only the current file.
        /// </summary>
        long           receivedFileSize = 0;
        long           totalFileSize = 0;
        long           sourceSize = 0;
        long           receiveSize = 0;
        long           receivedSizePerSecond = 0;
        long           serverFileSize = 0;
        long           receivedTime = 0;

        /// <summary>
        /// Totals for the whole run: `totalSize` is filled by `CheckTotalSize`, and
        /// `totalReceivedSize` grows by each file's size after its download.
        /// </summary>
        long           totalSize = 0;
        long           totalReceivedSize = 0;
        /// <summary>
        /// Stays true until `CheckTotalSize` has run, so the module-list download does not count
        /// toward the overall progress bar.
        /// </summary>
        bool bFirst = true;

        StringCollection updateList = null;

        public DownloadClass(ChartGacUtil parent)
        {
            pParent = parent;
            updateList = new StringCollection();
        }

        /// <summary>
        /// `CheckTotalSize` must follow `downloadUpdateList`, because it sizes the files that list
        /// produced. The total is reset afterwards so only the files fetched from here on count
        /// toward overall progress.
        /// </summary>
        public void Run()
        {
            try
            {
                if (!downloadUpdateList())
                {
                    Application.Exit();
                    return;
                }
                CheckTotalSize();

                totalReceivedSize = 0;
                if (!downloadStringCollection())
                {
                    Application.Exit();
                    return;
                }
                
                // The installer is looked up and saved in the current directory, not in `DestDir`.
                FileInfo fi = new FileInfo("vcredist_x86.exe");
                if (!fi.Exists)
                {
                    string url_path = pParent.STRURL + "vcredist_x86.exe";
                    if (!download(url_path, "vcredist_x86.exe"))
                    {
                        Application.Exit();
                        return;
                    }
                }

                DeCompression(pParent.DestDir + "Sys.zip");
                DeCompression(pParent.DestDir + "Styles.zip");

                SetupAssembly();
                SetupVcredist();
                SetupActiveX();
                Application.Exit();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                Application.Exit();
            }
        }

        /// <summary>
        /// Treats the presence of the charts assembly's GAC_MSIL folder as proof that all five
        /// assemblies in `SetupAssembly` are installed.
        /// </summary>
        private bool CheckAssembly()
        {
            bool bResult = false;

            string sysRoot = "%SystemRoot%";

            string DirPath = Environment.ExpandEnvironmentVariables(sysRoot) + "\\Assembly\\GAC_MSIL\\DevExpress.XtraCharts.v7.2";

            if (Directory.Exists(DirPath))
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Looks for any side-by-side folder whose name starts with the VC90 MFC prefix; one match
        /// is enough.
        /// </summary>
        private bool CheckVcredist()
        {
            bool bResult = false;

            string sysRoot = "%SystemRoot%";

            string DirPath = Environment.ExpandEnvironmentVariables(sysRoot) + "\\WinSxS\\";

            string[] ArrayDir = Directory.GetDirectories(DirPath, "x86_Microsoft.VC90.MFC*");


            if (ArrayDir.Length > 0)
            {
                bResult = true;
            }

            return bResult;
        }


        private void SetupAssembly()
        {
            string DevExpress_Data = this.pParent.DestDir + "DevExpress.Data.v7.2.dll";
            string DevExpress_Utils = this.pParent.DestDir + "DevExpress.Utils.v7.2.dll";
            string DevExpress_XtraEditors = this.pParent.DestDir + "DevExpress.XtraEditors.v7.2.dll";
            string DevExpress_XtraCharts = this.pParent.DestDir + "DevExpress.XtraCharts.v7.2.dll";
            string DevExpress_XtraCharts_UI = this.pParent.DestDir + "DevExpress.XtraCharts.v7.2.UI.dll";

            // All five assemblies are installed together or not at all, gated by the single folder
            // test in `CheckAssembly`.
            if (!CheckAssembly())
            {
                /*Install*/
                Publish p = new Publish();
                p.GacInstall(DevExpress_Data);
                p.GacInstall(DevExpress_Utils);
                p.GacInstall(DevExpress_XtraEditors);
                p.GacInstall(DevExpress_XtraCharts);
                p.GacInstall(DevExpress_XtraCharts_UI);
            }
        }

        /// <summary>
        /// Blocks the calling thread, polling every two seconds, until the installer process exits,
        /// so the ActiveX registration that follows starts only after it.
        /// </summary>
        private void SetupVcredist()
        {
            if (!CheckVcredist())
            {
                Process p;
                ProcessStartInfo processInfo = new ProcessStartInfo(this.pParent.DestDir + "vcredist_x86.exe");
                p = Process.Start(processInfo);
                while (p.HasExited != true)
                {
                    p.Refresh();
                    Thread.Sleep(2000);
                }
            }

        }

        /// <summary>
        /// Returns true when `updateList` has been filled. On any failure, including a version
        /// string that `Version` cannot parse, it shows the error, exits and returns false.
        /// </summary>
        private bool downloadUpdateList()
        {
           
            try
            {
                //local
                string Local_filePath = "CmnWebClient.xml";

                string url_path = pParent.STRURL + Local_filePath;

                // The server list is fetched here only when there is no local list yet; an
                // existing one is read first and compared with the server list below.
                if (!File.Exists(Local_filePath) && download(url_path, Local_filePath) == false)
                {
                    Application.Exit();
                    return false;
                }

                FileInfo Local_File = new FileInfo(Local_filePath);

                if (Local_File.Exists)
                {
                    XmlDataDocument localXmlDoc = new XmlDataDocument();
                    localXmlDoc.Load(Local_filePath);
                    DataTable LocalTable    = new DataTable("ModuleList");
                    LocalTable.Columns.Add("Name", typeof(string));
                    LocalTable.Columns.Add("Version", typeof(string));
                    LocalTable.ReadXml(Local_filePath);
                    

                    if (download(url_path, Local_filePath) == false)
                    {
                        return false;
                    }

                    pParent.CURFILE = "Prepare Download...";
                    
                    XmlDataDocument xmlDoc = new XmlDataDocument();
                    xmlDoc.Load(Local_filePath);

                    XmlNodeList nodeList;

                    // Each `ModuleList` element is read positionally: its first child gives the
                    // file name and the next sibling gives the version, so the XML must keep that
                    // order.
                    nodeList = xmlDoc.SelectNodes("//ModuleList");

                    foreach (XmlNode node in nodeList)
                    {
                        System.Xml.XPath.XPathNavigator nav = node.CreateNavigator();

                        if (nav.HasChildren)
                        {
                            nav.MoveToFirstChild();
                            string strFileName = nav.Value;
                            
                            nav.MoveToNext();
                            string strVersion = nav.Value;
                            // Single quotes are doubled for the `DataTable.Select` expression,
                            // e.g. a'b.dll becomes Name = 'a''b.dll'.
                            string strWhere = string.Format("Name = '{0}'", strFileName.Replace("'", "''"));
                            DataRow[] rows = LocalTable.Select(strWhere);

                            if (rows.Length > 0)
                            {
                                string localVersion = rows[0]["Version"].ToString();                                
                                Version versionServer = new Version(strVersion);
                                Version versionLocal = new Version(localVersion);

                                if (versionServer > versionLocal)
                                {
                                    url_path = pParent.STRURL + strFileName;
                                    updateList.Add(strFileName);
                                }
                                else
                                {
                                    FileInfo FileCheck = new FileInfo(strFileName);

                                    if (!FileCheck.Exists)
                                    {
                                        url_path = "http://" + pParent.STRURL + "/" + strFileName;
                                        updateList.Add(strFileName);
                                    }
                                }
                            }
                            else
                            {
                                // A module missing from the old list is always queued.
                                url_path = pParent.STRURL + strFileName;
                                updateList.Add(strFileName);                             
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when the list file is still absent after the check at the top.
                    // In that case every `Name` element in the document is queued, with no version
                    // comparison.
                    pParent.CURFILE = "Prepare Download...";
                    
                    XmlDataDocument xmlDoc = new XmlDataDocument();
                    xmlDoc.Load(Local_filePath);

                    XmlNodeList nodeList;

                    nodeList = xmlDoc.SelectNodes("//Name");

                    foreach (XmlNode node in nodeList)
                    {
                        url_path = pParent.STRURL + node.InnerText;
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
        /// Picks the `regsvr32` that matches the control's bitness: in a 64-bit process
        /// (`IntPtr.Size` 8) it uses the SysWOW64 copy, otherwise the System32 one. It runs it
        /// silently with `/s` and does not wait for it to finish.
        /// </summary>
        private void SetupActiveX()
        {
            string sysroot = Environment.ExpandEnvironmentVariables("%systemroot%");
            string regPath = sysroot;
            if (IntPtr.Size == 8)
                regPath += "\\SysWOW64";
            else
                regPath += "\\System32";
            regPath += "\\regsvr32.exe";

            Process.Start(regPath, "\"" + pParent.DestDir + "CmnWebClient.ocx\" /s");     
        }

        /// <summary>
        /// Sends one full request per file just to read `ContentLength`, and closes each response
        /// unread. The installer is counted only when it is missing locally, and nothing is counted
        /// when `updateList` is empty. Request errors propagate to `Run`.
        /// </summary>
        private void CheckTotalSize()
        {
            totalSize = 0;
            string url_path;
            HttpWebRequest Checkrequest = null;
            HttpWebResponse Checkresponse = null;

            if (updateList.Count > 0)
            {
                FileInfo Vcredist = new FileInfo("vcredist_x86.exe");
                if (!Vcredist.Exists)
                {
                    url_path = pParent.STRURL + "vcredist_x86.exe";

                    Checkrequest = (HttpWebRequest)WebRequest.Create(url_path);
                    Checkresponse = (HttpWebResponse)Checkrequest.GetResponse();

                    totalSize += Checkresponse.ContentLength;

                    Checkresponse.Close();
                }
                
                foreach (string strSingle in updateList)
                {
                    url_path = pParent.STRURL + strSingle;
                    Checkrequest = (HttpWebRequest)WebRequest.Create(url_path);
                    Checkresponse = (HttpWebResponse)Checkrequest.GetResponse();

                    totalSize += Checkresponse.ContentLength;

                    Checkresponse.Close();
                }
            }
            // From here on every `download` call adds to `totalReceivedSize` and updates the
            // overall bar.
            bFirst = false;
        }

        /// <summary>
        /// Stops at the first failed file and returns false; files already saved stay on disk.
        /// </summary>
        private bool downloadStringCollection()
        {
            string url_path;

            foreach (string strSingle in updateList)
            {
                url_path = pParent.STRURL + strSingle;
                if (false == download(url_path, strSingle))
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Reports status, file progress and overall progress to the parent as it streams.
        /// </summary>
        private bool download(string url_path, string save_path)
        {
            try
            {
                receivedFileSize = 0;
                totalFileSize = 0;
                sourceSize = 0;
                receiveSize = 0;
                receivedSizePerSecond = 0;
                serverFileSize = 0;
                receivedTime = 0;

                int i = 0;

                // create downloading file, keeping an existing copy until data arrives
                Stream f = File.Open(save_path, FileMode.OpenOrCreate);
                f.Close();

                // The range always starts at byte 0, so every file is fetched whole.
                long startPoint = 0;

                // get downloading file size
                HttpWebRequest requestPre = (HttpWebRequest)WebRequest.Create(url_path); 

                HttpWebResponse responsePre = (HttpWebResponse)requestPre.GetResponse();
                this.serverFileSize = responsePre.ContentLength;
                responsePre.Close();

                // `totalFileSize` was just reset to zero, so the transfer is skipped only when the
                // server reports a zero length.
                if (this.serverFileSize != totalFileSize)
                {
                    // request downloading file
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_path);
                    request.AddRange((int)startPoint);
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream ns = response.GetResponseStream();

                    // opening file stream
                    gFS = new System.IO.FileStream(save_path, FileMode.Create);
                    gFS.Seek(startPoint, SeekOrigin.Begin);

                    // intializing values

                    this.receiveSize = response.ContentLength;
                    // With `startPoint` at zero, the expected size equals the response length.
                    this.sourceSize = this.receiveSize + startPoint;

                    // Ticks are 100 ns units, so multiplying by 100 gives nanoseconds and dividing
                    // by 10^9 gives whole seconds.
                    long _t = DateTime.Now.Ticks * 100 / 1000000000; // seconds;

                    while (true)
                    {
                        i = 0;
                        byte[] b = new byte[256];
                        // A read of zero bytes marks the end of the stream and closes the file.
                        i = ns.Read(b, 0, 256);

                        if (i <= 0)
                        {
                            gFS.Close();
                            break;
                        }
                        else
                        {
                            gFS.Write(b, 0, i);

                            this.receivedFileSize += i; // updating file size a moment
                            this.totalFileSize += i;

                            long _tt = DateTime.Now.Ticks * 100 / 1000000000;
                            this.receivedTime = _tt - _t;

                            // Once at least one whole second has passed, the bytes counted since
                            // the last update are shown and the counter restarts. The units use
                            // decimal thresholds and integer division, e.g. 2500 bytes shows as
                            // 2KByte/s.
                            if (this.receivedTime > 0)
                            {
                                _t = DateTime.Now.Ticks * 100 / 1000000000;

                                if (this.receivedSizePerSecond < 1 * 1000)
                                {
                                    pParent.CURFILE = string.Format("Downloading... {0} - {1}Byte/s", save_path, this.receivedSizePerSecond);
                                }
                                else if (this.receivedSizePerSecond < 1 * 1000 * 1000)
                                {
                                    pParent.CURFILE = string.Format("Downloading... {0} - {1}KByte/s", save_path, this.receivedSizePerSecond / 1000);
                                }
                                else
                                {
                                    pParent.CURFILE = string.Format("Downloading... {0} - {1}MByte/s", save_path, this.receivedSizePerSecond / 1000 / 1000);
                                }

                                this.receivedSizePerSecond = 0;
                            }

                            // The current chunk is added after any reset, so it counts toward the
                            // next displayed rate.
                            this.receivedSizePerSecond += i;
                        }

                        int nPos = 0;
                        if (this.sourceSize != 0)
                        {
                            // File percentage from bytes written so far, e.g. 512 of 2048 bytes
                            // gives 25.
                            nPos = Convert.ToInt32(((this.totalFileSize * 100) / this.sourceSize));
                        }

                        // 파일 이동 ProgressBar
                        pParent.CURPROGRESSBAR = nPos;
                    }

                    if (ns != null)
                        ns.Close();

                    if (response != null)
                        response.Close();
                }          
                
                pParent.CURPROGRESSBAR= 100;

                int nTotalPos = 0;

                if (!bFirst)
                {
                    // Adds the expected size rather than the bytes counted, e.g. with a
                    // `totalSize` of 4000, a first 1000-byte file sets the overall bar to 25.
                    totalReceivedSize += sourceSize;
                    if (totalSize > 0)
                        nTotalPos = Convert.ToInt32(((totalReceivedSize * 100) / totalSize));
                }
                pParent.TOTALPROGRESSBAR = nTotalPos;

                return true;
            }
            catch(Exception err)
            {
               if (gFS != null)
                   gFS.Close();
               MessageBox.Show(err.Message);
               return false;
            }
        }

        /// <summary>
        /// Extracts each file entry of the archive into the current working directory, not beside
        /// the archive. Directory entries are skipped, and the folders they would create are made
        /// on demand from the file paths.
        /// </summary>
        private void DeCompression(string filename)
        {
            string CurrentDir = Directory.GetCurrentDirectory();
            string baseDir = Path.GetFullPath(CurrentDir);
            // The trailing separator stops the prefix test below from matching a sibling folder
            // whose name only starts with the same text.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }

            FileStream zipFS = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            ZipInputStream zipStream = new ZipInputStream(zipFS);
            ZipEntry entry;

            while ((entry = zipStream.GetNextEntry()) != null)
            {
                if (!entry.IsDirectory)
                {
                    string entryPath = Path.GetFullPath(Path.Combine(CurrentDir, entry.Name));
                    // Entries whose resolved path leaves the base directory, such as ones starting
                    // with ..\, are skipped without being written.
                    if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string entryDir = Path.GetDirectoryName(entryPath);

                    if (!Directory.Exists(entryDir))
                    {
                        Directory.CreateDirectory(entryDir);
                    }
                    FileStream outFS = new FileStream(entryPath, FileMode.Create, FileAccess.Write, FileShare.Write);

                    byte[] buffer = new byte[2048];
                    int size;
                    while ((size = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        outFS.Write(buffer, 0, size);
                    }
                    outFS.Close();
                }
            }

            zipStream.Close();
            zipFS.Close();
        }
    }
}
