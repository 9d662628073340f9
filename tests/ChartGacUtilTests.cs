/*
 * Runs the ChartGacUtil download class against a local HTTP server, then checks the install folder
 * the form reports as DestDir. A first run must fetch the listed files, unpack and register the
 * control and reach full progress. A second run must fetch only files that are missing or whose
 * local list version is older, and it must leave the list alone when the server cannot be reached.
 * Two more tests check that a zip entry pointing outside the folder is not written and that the
 * address dialog needs an address. The xUnit collection runs these tests one at a time, because
 * NewForm changes process-wide environment variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static SuiteTests.TestSupport;

namespace SuiteTests
{
    [Collection("Environment")]
    public class ChartGacUtilTests
    {
        /// <summary>
        /// The files the first test expects in DestDir by name; it checks the other expected files
        /// separately.
        /// </summary>
        static readonly string[] Listed = { "Sys.zip", "Styles.zip", "DevExpress.Data.v7.2.dll", "DevExpress.Utils.v7.2.dll",
            "DevExpress.XtraEditors.v7.2.dll", "DevExpress.XtraCharts.v7.2.dll", "DevExpress.XtraCharts.v7.2.UI.dll", "CmnWebClient.ocx" };

        // The form as the program makes it, pointed at a scratch SystemDrive and the stand-in
        // SystemRoot, with the address the dialog would have given.
        static ChartGacUtil.ChartGacUtil NewForm(string address)
        {
            // Both spellings of SystemRoot are set so that a case-sensitive lookup also finds it.
            // All of these are set before the constructor runs, so the form sees them.
            Environment.SetEnvironmentVariable("SystemDrive", NewDrive());
            string windows = Path.Combine(RepoRoot(), "stubs", "windows");
            Environment.SetEnvironmentVariable("SystemRoot", windows);
            Environment.SetEnvironmentVariable("systemroot", windows);
            var form = new ChartGacUtil.ChartGacUtil();
            SetField(form, "strUrl", "http://" + address + "/");
            return form;
        }

        static void WithServer(Action<string> body)
        {
            // Binding port 0 lets the system pick a free port, which is read back from
            // LocalEndpoint. The listener is then stopped so the HTTP server can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Python's http.server module serves the update-server folder on loopback only.
            // Standard error is redirected so its request log stays out of the test output.
            var server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " +
                Path.Combine(RepoRoot(), "stubs", "update-server")) { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                // Polls up to 100 times at 100 ms, about 10 s, until a connection is accepted. If
                // none is, the loop just ends and body runs anyway.
                for (int i = 0; i < 100; i++)
                {
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                body("127.0.0.1:" + port);
            }
            finally { server.Kill(); }
        }

        [Fact]
        public void RunDownloadsUnpacksAndRegistersTheControl()
        {
            WithServer(address =>
            {
                var form = NewForm(address);
                new ChartGacUtil.DownloadClass(form).Run();
                string dir = form.DestDir;

                foreach (string name in Listed)
                    Assert.True(File.Exists(dir + name), name);
                Assert.True(File.Exists(dir + "vcredist_x86.exe"));
                Assert.True(File.Exists(dir + "Sys.ini"));
                Assert.True(File.Exists(Path.Combine(dir, "Skins", "Default.style")));
                // Waits up to 50 × 100 ms for the log to appear before reading it.
                for (int i = 0; i < 50 && !File.Exists(dir + "regsvr32.log"); i++) Thread.Sleep(100);
                // The "/s" switch of regsvr32 registers silently, so the test expects the control
                // name followed by /s.
                Assert.Contains("CmnWebClient.ocx /s", File.ReadAllText(dir + "regsvr32.log"));
                // A complete run must leave the progress value at 100.
                Assert.Equal(100, form.CURPROGRESSBAR);
            });
        }

        [Fact]
        public void SecondRunFetchesOnlyMissingFiles()
        {
            WithServer(address =>
            {
                var form = NewForm(address);
                new ChartGacUtil.DownloadClass(form).Run();
                string dir = form.DestDir;
                // One file is overwritten and another deleted. The second run must bring back the
                // deleted file and keep the overwritten content, so a file already present is not
                // fetched again.
                File.WriteAllText(dir + "CmnWebClient.ocx", "kept");
                File.Delete(dir + "DevExpress.Data.v7.2.dll");

                new ChartGacUtil.DownloadClass(form).Run();

                Assert.Equal("kept", File.ReadAllText(dir + "CmnWebClient.ocx"));
                Assert.True(File.Exists(dir + "DevExpress.Data.v7.2.dll"));
            });
        }

        [Fact]
        public void SecondRunComparesTheLocalListWithTheServerList()
        {
            WithServer(address =>
            {
                var form = NewForm(address);
                new ChartGacUtil.DownloadClass(form).Run();
                string dir = form.DestDir;
                // Lowers the control's version in the local list and raises the data library's.
                // The run must then refetch the first file and keep the second.
                string list = File.ReadAllText(dir + "CmnWebClient.xml")
                    .Replace("CmnWebClient.ocx</Name><Version>1.0.0.0", "CmnWebClient.ocx</Name><Version>0.9.0.0")
                    .Replace("Data.v7.2.dll</Name><Version>1.0.0.0", "Data.v7.2.dll</Name><Version>2.0.0.0");
                File.WriteAllText(dir + "CmnWebClient.xml", list);
                File.WriteAllText(dir + "CmnWebClient.ocx", "older");
                File.WriteAllText(dir + "DevExpress.Data.v7.2.dll", "newer");

                new ChartGacUtil.DownloadClass(form).Run();

                Assert.NotEqual("older", File.ReadAllText(dir + "CmnWebClient.ocx"));
                Assert.Equal("newer", File.ReadAllText(dir + "DevExpress.Data.v7.2.dll"));
            });
        }

        [Fact]
        public void UnreachableServerKeepsTheLocalListAndStopsTheRun()
        {
            // Declared outside the lambda so the checks below run after WithServer has killed the
            // server.
            string dir = null, list = null;
            WithServer(address =>
            {
                var form = NewForm(address);
                new ChartGacUtil.DownloadClass(form).Run();
                dir = form.DestDir;
                list = File.ReadAllText(dir + "CmnWebClient.xml");
                File.Delete(dir + "Sys.ini");
                // Points the form at port 1 on loopback, where the test expects nothing to listen,
                // after deleting Sys.ini so the run has a file to fetch.
                SetField(form, "strUrl", "http://127.0.0.1:1/");

                string message = ClosingMessageBoxes(() => new ChartGacUtil.DownloadClass(form).Run());

                Assert.NotNull(message);
            });
            // The local list must be unchanged and the deleted Sys.ini must not come back.
            Assert.Equal(list, File.ReadAllText(dir + "CmnWebClient.xml"));
            Assert.False(File.Exists(dir + "Sys.ini"));
        }

        // Runs body on a worker thread, as the program runs its download, closing each message
        // box it shows; returns the text of the first one.
        static string ClosingMessageBoxes(Action body)
        {
            string first = null;
            // The worker does the run while this thread watches Application.OpenForms. Join(100)
            // returns true only when the worker ends, so the loop rechecks for boxes every 100 ms.
            var worker = new Thread(() => body());
            worker.Start();
            while (!worker.Join(100))
            {
                foreach (Form box in Application.OpenForms)
                {
                    // Skips the main form and any hidden form, so only message boxes are
                    // collected.
                    if (box is ChartGacUtil.ChartGacUtil || !box.Visible) continue;
                    first = first ?? box.Controls.Cast<Control>().Aggregate("", (text, c) => text + c.Text);
                    // BeginInvoke runs Close on the thread that owns the box, which is the worker,
                    // not this thread.
                    box.BeginInvoke((MethodInvoker)box.Close);
                }
            }
            return first;
        }

        [Fact]
        public void ZipEntryOutsideTheInstallFolderIsSkipped()
        {
            var form = NewForm("127.0.0.1");
            // The archive holds two one-byte entries, one reaching into the parent folder through
            // "../" and one plain.
            string zip = form.DestDir + "Evil.zip";
            using (var zs = new ZipOutputStream(File.Create(zip)))
            {
                foreach (string name in new[] { "../escaped.txt", "inside.txt" })
                {
                    zs.PutNextEntry(new ZipEntry(name));
                    zs.Write(new byte[] { 65 }, 0, 1);
                }
            }

            // The same archive goes through both download classes, so either one writing
            // escaped.txt fails the test.
            Call(new ChartGacUtil.DownloadClass(form), "DeCompression", zip);
            Call(new ChartGacUtil.LegacyDownloadClass(form), "DeCompression", zip);

            Assert.True(File.Exists(form.DestDir + "inside.txt"));
            // TrimEnd drops the trailing separator so that GetDirectoryName returns the parent
            // folder. For example, "C:\d\inst\" becomes "C:\d\inst", whose parent is "C:\d".
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(form.DestDir.TrimEnd('\\', '/')), "escaped.txt")));
        }

        [Fact]
        public void AddressDialogAcceptsWellFormedAndStaysOpenOnEmpty()
        {
            var dialog = new ChartGacUtil.IPForm();
            // With the address box empty, the result stays None, so a modal dialog would stay
            // open.
            Call(dialog, "btnOK_Click", null, EventArgs.Empty);
            Assert.Equal(DialogResult.None, dialog.DialogResult);

            dialog.strUrl.Text = "127.0.0.1:8000";
            Call(dialog, "btnOK_Click", null, EventArgs.Empty);
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }
    }
}
