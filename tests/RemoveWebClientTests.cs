/*
 * Tests the removal steps of RemoveWebClient.frmMain against a scratch system drive. Each test
 * first points the SystemDrive variable at a fresh folder and uses Install to plant the control
 * file and its registry keys. It then calls the form's private steps by reflection and checks
 * which keys and files remain, along with the text logged to the output box. The Environment
 * collection keeps these tests from running in parallel with others in that collection, since they
 * change a process-wide variable and shared registry keys.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static SuiteTests.TestSupport;

namespace SuiteTests
{
    [Collection("Environment")]
    public class RemoveWebClientTests
    {
        const string Key = "{C3F78F93-81E0-4790-8173-9790816BD54B}";
        /// <summary>
        /// A 64-bit test process puts Wow6432Node into both paths; a 32-bit process adds nothing.
        /// </summary>
        static readonly string Wow = IntPtr.Size == 8 ? @"Wow6432Node\" : "";
        static readonly string UnitPath = @"SOFTWARE\" + Wow + @"Microsoft\Code Store Database\Distribution Units\" + Key;
        /// <summary>
        /// Here the Wow segment sits after Classes, while in UnitPath it sits right after SOFTWARE.
        /// </summary>
        static readonly string ClsidPath = @"SOFTWARE\Classes\" + Wow + @"CLSID\" + Key;
        const string ExtPath = @"Software\Microsoft\Windows\CurrentVersion\Ext\";

        // Runs the steps of btnRemove_Click after its Yes answer, in its order (the
        // confirmation itself is a MessageBox).
        static string Remove(RemoveWebClient.frmMain form)
        {
            foreach (string step in new[] { "DeleteActiveXControlInfo", "DeleteAddonSetting", "DeleteAddonStats", "DeleteOCX", "DeleteFiles" })
                Call(form, step);
            // The returned log is the output box text with the completion line added after it.
            return Field<TextBox>(form, "txtOutput").Text + "Remove complete!!!!!!!!!";
        }

        /// <summary>
        /// Creates a read-only control file and four keys: the distribution unit, the CLSID whose
        /// InprocServer32 default value names the file, and the per-user Settings and Stats
        /// entries. It returns the file's path.
        /// </summary>
        static string Install(string installDir)
        {
            Directory.CreateDirectory(installDir);
            string ocx = Path.Combine(installDir, "CmnWebClient.ocx");
            File.WriteAllText(ocx, "ocx");
            // Being read-only lets a test check that removal resets the attributes to Normal.
            File.SetAttributes(ocx, FileAttributes.ReadOnly);
            Registry.LocalMachine.CreateSubKey(UnitPath).SetValue("x", "1");
            Registry.LocalMachine.CreateSubKey(ClsidPath + @"\InprocServer32").SetValue("", ocx);
            Registry.CurrentUser.CreateSubKey(ExtPath + @"Settings\" + Key).SetValue("x", "1");
            Registry.CurrentUser.CreateSubKey(ExtPath + @"Stats\" + Key).SetValue("x", "1");
            return ocx;
        }

        [Fact]
        public void RemoveDeletesKeysAndFoldersAndLogsEachStep()
        {
            string drive = NewDrive();
            // Setting this makes the form's SystemDrive-based paths resolve inside the scratch
            // folder.
            Environment.SetEnvironmentVariable("SystemDrive", drive);
            string installDir = Path.Combine(drive, "Install", "CmnWebClient");
            Install(installDir);
            string welroza = Path.Combine(drive, "WELROZA", "CmnWebClient");
            // The folder holds a file, so it can only pass the check if it is removed along with
            // its contents.
            Directory.CreateDirectory(welroza);
            File.WriteAllText(Path.Combine(welroza, "a.txt"), "a");

            string log = Remove(new RemoveWebClient.frmMain());

            Assert.Null(Registry.LocalMachine.OpenSubKey(UnitPath));
            Assert.Null(Registry.LocalMachine.OpenSubKey(ClsidPath));
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExtPath + @"Settings\" + Key));
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExtPath + @"Stats\" + Key));
            Assert.False(Directory.Exists(installDir));
            Assert.False(Directory.Exists(welroza));
            // Each of the five steps must write its own numbered tag, [1] to [5].
            for (int i = 1; i <= 5; i++)
                Assert.Contains("[" + i + "]", log);
            // Splitting on the marker gives one more piece than there are matches: four deletes
            // give 5 pieces, and 5 - 1 = 4.
            Assert.Equal(4, log.Split(new[] { "[Result] Delete.\r\n" }, StringSplitOptions.None).Length - 1);
            Assert.EndsWith("Remove complete!!!!!!!!!", log);
        }

        [Fact]
        public void MissingKeysAreReportedAndWebCtrlFileFolderIsKept()
        {
            string drive = NewDrive();
            Environment.SetEnvironmentVariable("SystemDrive", drive);
            string installDir = Path.Combine(drive, "webctrlfile", "CmnWebClient");
            string ocx = Install(installDir);
            // Two of the four keys are removed up front, so the log should report two lookups that
            // found nothing.
            Registry.LocalMachine.DeleteSubKeyTree(UnitPath);
            Registry.CurrentUser.DeleteSubKeyTree(ExtPath + @"Stats\" + Key);

            string log = Remove(new RemoveWebClient.frmMain());

            Assert.Equal(2, log.Split(new[] { "[Result] Can't find the key" }, StringSplitOptions.None).Length - 1);
            Assert.True(File.Exists(ocx));
            Assert.Equal(FileAttributes.Normal, File.GetAttributes(ocx));
        }

        [Fact]
        public void ControlInASharedFolderIsDeletedAloneAndTheFolderKept()
        {
            string drive = NewDrive();
            Environment.SetEnvironmentVariable("SystemDrive", drive);
            string shared = Path.Combine(drive, "Downloaded Program Files");
            string ocx = Install(shared);
            // A neighbouring file shows that only the control itself is deleted from a folder it
            // shares.
            File.WriteAllText(Path.Combine(shared, "Other.dll"), "other");

            Remove(new RemoveWebClient.frmMain());

            Assert.False(File.Exists(ocx));
            Assert.True(File.Exists(Path.Combine(shared, "Other.dll")));
        }
    }
}
