/*
 * Drives frmMain, Common's profile helpers and the custom controls the way a user or another
 * process would. Each test builds a project folder with designEi.dat on disk, opens the form with
 * the folder encoded as on the command line, and reaches private controls by field name. The tests
 * cover loading pages and settings, MyListView's drop-down cells, the two display modes and the
 * preview, saving back to designEi.dat, reloading through WM_COPYDATA, and reading and writing
 * profile entries. Sharing the Environment collection makes them run one at a time with the other
 * suites in it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MultiMonitor;
using Xunit;
using static SuiteTests.TestSupport;

namespace SuiteTests
{
    [Collection("Environment")]
    public class MultiMonitorTests
    {
        /// <summary>
        /// SingleMode has a Bottom page, "gone", with no .pgx file, and a Monitor1 key under
        /// MultiMon=0. MultiMode has MultiMon=1, a monitor page written with its extension in lower
        /// case ("main.pgx"), and Monitor2 naming a page that does not exist.
        /// </summary>
        const string SingleMode = "[Static Page]\r\nTop=sub\r\nBottom=gone\r\nLeft=main\r\n[Frame]\r\nX=10\r\nY=20\r\nWidth=640\r\nHeight=480\r\nMultiMon=0\r\nMonitor1=MAIN\r\n[InitPage]\r\nInitPage=start.pgx\r\n";
        const string MultiMode = "[Static Page]\r\nTop=SUB\r\n[Frame]\r\nX=10\r\nY=20\r\nWidth=640\r\nHeight=480\r\nMultiMon=1\r\nMonitor1=main.pgx\r\nMonitor2=GONE\r\nMonitor3=SUB\r\n";

        // A project folder with a space in its name: two pages, a file that is no page, designEi.dat.
        static string NewProject(string designEi)
        {
            // Page file names differ in case (MAIN.pgx, sub.PGX) and notes.txt is not a page. The
            // tests expect two pages, shown in upper case without the extension.
            string dir = Path.Combine(NewDrive(), "My Proj");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "MAIN.pgx"), "");
            File.WriteAllText(Path.Combine(dir, "sub.PGX"), "");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
            File.WriteAllText(Path.Combine(dir, "designEi.dat"), designEi);
            return dir;
        }

        // Started as Program starts it, with the folder as the command line gives it.
        static frmMain Open(string dir)
        {
            // The command line encodes spaces as "[sp]" and ends the path with two backslashes.
            // The first test checks that txtPrjPath comes back as the plain folder.
            var form = new frmMain(new[] { dir.Replace(" ", "[sp]") + "\\\\" });
            form.Show();
            // Lets queued window messages be handled before the test reads the controls.
            Application.DoEvents();
            return form;
        }

        static string[] Section(string dir, string section)
        {
            return Common.GetAllKeysInIniFileSection(section, Path.Combine(dir, "designEi.dat"));
        }

        static string[] Rows(ListView list, int column)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        // Clicks the cell as a user would and picks the item from the drop-down it opens.
        static string[] Choose(ListView list, int row, int column, string item)
        {
            Rectangle r = list.Items[row].SubItems[column].Bounds;
            // Clicks 5 px inside the cell's left edge at half its height, through OnMouseUp, where
            // MyListView decides whether to open its drop-down.
            Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + r.Height / 2, 0));
            var combo = Field<ComboBox>(list, "_combo");
            Assert.True(combo.Visible);
            string[] items = combo.Items.Cast<object>().Select(o => o.ToString()).ToArray();
            combo.SelectedItem = item;
            // Setting SelectedItem from code does not raise SelectionChangeCommitted, so the
            // handler is called directly, as a user's pick would call it.
            Call(list, "Combo_SelectionChangeCommitted", combo, EventArgs.Empty);
            Assert.False(combo.Visible);
            return items;
        }

        [Fact]
        public void StartLoadsPagesAndFrameAndDropsStaleStaticPages()
        {
            string dir = NewProject(SingleMode);
            var form = Open(dir);
            try
            {
                Assert.Equal(dir, Field<TextBox>(form, "txtPrjPath").Text);
                // Only the two .pgx files count as pages, matched without regard to case.
                Assert.Equal(new[] { "MAIN", "SUB" }, Field<System.Collections.ArrayList>(form, "_currentPageArray").Cast<string>().OrderBy(s => s));
                // "gone" is no page: its Bottom slot is left unwritten and the others keep theirs.
                Assert.Equal(new[] { "Top=SUB", "Left=MAIN" }, Section(dir, "Static Page"));
                // Rows follow the file's order: Top's SUB first, then Left's MAIN.
                Assert.Equal(new[] { "SUB", "MAIN" }, Rows(Field<MyListView>(form, "lstStaticPages"), 1));
                Assert.Equal(new[] { 10m, 20m, 640m, 480m }, new[] { "nudX", "nudY", "nudWidth", "nudHeight" }.Select(n => Field<NumericUpDown>(form, n).Value));
                Assert.True(Field<RadioButton>(form, "rbSingleOrExpanded").Checked);
                // The two boxes occupy the same place; the mode radios decide which one is
                // visible.
                Assert.Equal(Field<GroupBox>(form, "gbSetStartingPage").Bounds, Field<GroupBox>(form, "gbAppearance").Bounds);
                // Single mode leaves the monitor keys in the file until a save.
                Assert.Contains("Monitor1=MAIN", Section(dir, "Frame"));
                // Cancel is expected to close the form and dispose it.
                Field<Button>(form, "btnCancel").PerformClick();
                Assert.True(form.IsDisposed);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void MultiModeLoadKeepsLivingMonitorPagesAndDropsTheFrameSize()
        {
            string dir = NewProject(MultiMode);
            var form = Open(dir);
            try
            {
                // A control on a tab that is not selected reports Visible as false, so the second
                // tab is selected before Visible is checked.
                Field<TabControl>(form, "tabSetting").SelectedIndex = 1;
                Assert.True(Field<RadioButton>(form, "rbMulti").Checked);
                Assert.True(Field<GroupBox>(form, "gbSetStartingPage").Visible);
                Assert.False(Field<GroupBox>(form, "gbAppearance").Visible);
                var monitors = Field<MyListView>(form, "lstMonitors");
                // The Monitor2 row is dropped because GONE is no page, so only monitors 1 and 3
                // remain, and nudMonitor counts those two rows.
                Assert.Equal(new[] { "1", "3" }, Rows(monitors, 0));
                Assert.Equal(new[] { "MAIN", "SUB" }, Rows(monitors, 1));
                Assert.Equal(2m, Field<NumericUpDown>(form, "nudMonitor").Value);
                // Loading rewrites the file: it deletes Monitor2 and the X, Y, Width and Height
                // keys, and Monitor1 keeps its text as written.
                Assert.Equal(new[] { "MultiMon=1", "Monitor1=main.pgx", "Monitor3=SUB" }, Section(dir, "Frame"));
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void StaticPageCountAddsAndRemovesRowsAndEachRowChoosesItsPage()
        {
            var form = Open(NewProject(SingleMode));
            try
            {
                var count = Field<NumericUpDown>(form, "nudStaticPageCnt");
                var list = Field<MyListView>(form, "lstStaticPages");
                // Raising the count appends rows numbered on from the last one, with blank pages.
                count.Value = 4;
                Assert.Equal(new[] { "1", "2", "3", "4" }, Rows(list, 0));
                Assert.Equal(new[] { "SUB", "MAIN", "", "" }, Rows(list, 1));
                // The static drop-down has no blank entry.
                Assert.Equal(new[] { "MAIN", "SUB" }, Choose(list, 3, 1, "SUB").OrderBy(s => s));
                Assert.Equal("SUB", list.Items[3].SubItems[1].Text);
                // Lowering the count removes rows from the end, so the first row's SUB survives.
                count.Value = 1;
                Assert.Equal(new[] { "SUB" }, Rows(list, 1));
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void ModeRadiosSwitchTheBoxesAndMonitorRowsChooseNumberAndPage()
        {
            var form = Open(NewProject(SingleMode));
            try
            {
                Field<TabControl>(form, "tabSetting").SelectedIndex = 1;
                var multi = Field<RadioButton>(form, "rbMulti");
                // Both radios carry an image in Tag for MyToolTip to draw.
                Assert.IsAssignableFrom<Image>(multi.Tag);
                Assert.IsAssignableFrom<Image>(Field<RadioButton>(form, "rbSingleOrExpanded").Tag);
                multi.Checked = true;
                Assert.True(Field<GroupBox>(form, "gbSetStartingPage").Visible);
                Assert.False(Field<GroupBox>(form, "gbAppearance").Visible);
                Field<NumericUpDown>(form, "nudMonitor").Value = 3;
                var list = Field<MyListView>(form, "lstMonitors");
                Assert.Equal(3, list.Items.Count);
                // The number drop-down offers a blank entry and 1 to 9. The page drop-down offers
                // a blank entry and the project's pages. Choosing in row 1 leaves rows 0 and 2
                // blank.
                Assert.Equal(new[] { "", "1", "2", "3", "4", "5", "6", "7", "8", "9" }, Choose(list, 1, 0, "2"));
                Assert.Equal(new[] { "", "MAIN", "SUB" }, Choose(list, 1, 1, "MAIN").OrderBy(s => s));
                Assert.Equal(new[] { "", "2", "" }, Rows(list, 0));
                Assert.Equal(new[] { "", "MAIN", "" }, Rows(list, 1));
                Field<RadioButton>(form, "rbSingleOrExpanded").Checked = true;
                Assert.True(Field<GroupBox>(form, "gbAppearance").Visible);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void ToolTipMakesRoomForTheImageInTheControlsTag()
        {
            var button = new Button { Tag = new Bitmap(120, 80) };
            var tip = new MyToolTip();
            tip.SetToolTip(button, "Multi");
            var args = new PopupEventArgs(button, button, false, Size.Empty);
            // OnPopup is private and has to be looked up with its exact parameter types before it
            // can be invoked.
            typeof(MyToolTip).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(PopupEventArgs) }, null)
                .Invoke(tip, new object[] { tip, args });
            // The width must fit the 120 px image, and the height must exceed the image and the
            // text together.
            Assert.True(args.ToolTipSize.Width >= 120 && args.ToolTipSize.Height > 80 + TextRenderer.MeasureText("Multi", SystemFonts.DefaultFont).Height);
        }

        [Fact]
        public void PreviewHasAButtonPerScreenThatShowsItsMarkerAndIdentifyMarksEveryScreen()
        {
            var form = Open(NewProject(SingleMode));
            try
            {
                Field<TabControl>(form, "tabSetting").SelectedIndex = 1;
                var buttons = Field<Panel>(form, "pnPreview").Controls.OfType<Button>().ToArray();
                // The preview holds one button per connected screen.
                Assert.Equal(Screen.AllScreens.Length, buttons.Length);
                // A button's click opens exactly one marker, titled with the button's text.
                buttons[0].PerformClick();
                var markers = Application.OpenForms.OfType<frmPreviewMonitor>().ToArray();
                Assert.Equal(buttons[0].Text, Assert.Single(markers).Text);
                markers[0].Close();
                // Identify opens one marker per screen, each at the 300×200 size its constructor
                // sets.
                Field<Button>(form, "btnIdentify").PerformClick();
                markers = Application.OpenForms.OfType<frmPreviewMonitor>().ToArray();
                Assert.Equal(Screen.AllScreens.Length, markers.Length);
                Assert.Equal(new Size(300, 200), markers[0].Size);
                foreach (var marker in markers) marker.Close();
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void SaveInSingleModeWritesTheSlotsAndTheFrameSizeAndDropsMonitorKeys()
        {
            string dir = NewProject(SingleMode);
            var form = Open(dir);
            try
            {
                // Five rows when two pages are loaded: the slots are filled by position. Row 2
                // (MAIN) goes to Bottom, rows 3 and 4 go to Left and Right, and row 5 goes to
                // Added1, all of them empty except the first two.
                Field<NumericUpDown>(form, "nudStaticPageCnt").Value = 5;
                Field<NumericUpDown>(form, "nudWidth").Value = 1024;
                // On the other tab the static list is hidden, so no count message is shown.
                Field<TabControl>(form, "tabSetting").SelectedIndex = 1;
                Field<Button>(form, "btnSave").PerformClick();
                Assert.Equal(new[] { "Top=SUB", "Bottom=MAIN", "Left=", "Right=", "Added1=" }, Section(dir, "Static Page"));
                // A single-mode save writes the frame size with MultiMon=0 and removes the
                // Monitor1 key.
                Assert.Equal(new[] { "X=10", "Y=20", "Width=1024", "Height=480", "MultiMon=0" }, Section(dir, "Frame"));
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void SaveInMultiModeWritesTheMonitorRowsAndDropsTheFrameSize()
        {
            string dir = NewProject(SingleMode);
            var form = Open(dir);
            try
            {
                // A count of 0 empties the Static Page section on save.
                Field<NumericUpDown>(form, "nudStaticPageCnt").Value = 0;
                Field<RadioButton>(form, "rbMulti").Checked = true;
                Field<NumericUpDown>(form, "nudMonitor").Value = 2;
                var list = Field<MyListView>(form, "lstMonitors");
                // Row 0 gets number 2 with SUB. Row 1 gets MAIN but no number.
                list.Items[0].Text = "2";
                list.Items[0].SubItems[1].Text = "SUB";
                list.Items[1].SubItems[1].Text = "MAIN";
                Field<Button>(form, "btnSave").PerformClick();
                Assert.Empty(Section(dir, "Static Page"));
                // The row without a number is skipped, and the old Monitor1 is gone.
                Assert.Equal(new[] { "MultiMon=1", "Monitor2=SUB" }, Section(dir, "Frame"));
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void CopyDataWithTag12ReloadsTheFormOnThatFolder()
        {
            var form = Open(NewProject(SingleMode));
            string other = NewProject(MultiMode);
            try
            {
                Assert.NotEqual(other, Field<TextBox>(form, "txtPrjPath").Text);
                // Tag 13 must leave the form as it is; only tag 12 makes it reload.
                Send(form, 13, other);
                Assert.NotEqual(other, Field<TextBox>(form, "txtPrjPath").Text);
                // The path arrives encoded with "[sp]" and one trailing backslash, and must come
                // back as the plain folder.
                Send(form, 12, other.Replace(" ", "[sp]") + "\\");
                Assert.Equal(other, Field<TextBox>(form, "txtPrjPath").Text);
                // After the reload, both lists show the other project's settings.
                Assert.Equal(new[] { "SUB" }, Rows(Field<MyListView>(form, "lstStaticPages"), 1));
                Assert.Equal(new[] { "1", "3" }, Rows(Field<MyListView>(form, "lstMonitors"), 0));
            }
            finally { form.Dispose(); }
        }

        static void Send(frmMain form, int tag, string path)
        {
            // The path is sent as UTF-16 with no terminator, and cbData holds its byte count.
            byte[] text = Encoding.Unicode.GetBytes(path);
            IntPtr data = Marshal.AllocHGlobal(text.Length);
            Marshal.Copy(text, 0, data, text.Length);
            var cds = new COPYDATASTRUCT { dwData = (IntPtr)tag, cbData = text.Length, lpData = data };
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
            Marshal.StructureToPtr(cds, ptr, false);
            // 0x4A is WM_COPYDATA. WndProc is called directly, so the message is handled before
            // the finally block frees both buffers.
            try { Call(form, "WndProc", Message.Create(form.Handle, 0x4A, IntPtr.Zero, ptr)); }
            finally { Marshal.FreeHGlobal(ptr); Marshal.FreeHGlobal(data); }
        }

        [Fact]
        public void ProfileReadsMatchWithoutCaseAndReturnTheCopiedLength()
        {
            string file = Path.Combine(NewScratch(), "designEi.dat");
            // The section holds a comment, spaces around a key and value, and a blank line.
            // Another section repeats Width to check that lookups stay inside the section.
            File.WriteAllText(file, "[Frame]\r\n; note\r\nWidth = 640 \r\nX=1\r\n\r\n[Other]\r\nWidth=9\r\n");
            var sb = new StringBuilder(255);
            // "frame" and "WIDTH" match without case, and the value is trimmed to "640", so 3
            // characters are returned.
            Assert.Equal(3, Common.GetPrivateProfileString("frame", "WIDTH", "", sb, 255, file));
            Assert.Equal("640", sb.ToString());
            // A size of 3 allows 2 characters, so the default "no" fits whole.
            Assert.Equal(2, Common.GetPrivateProfileString("Frame", "Height", "no", sb, 3, file));
            Assert.Equal("no", sb.ToString());
            Assert.Equal(0, Common.GetPrivateProfileString("Frame", "Y", "", sb, 255, file + ".missing"));
            // Comment and blank lines are skipped. Each entry is trimmed at its ends only, so
            // "Width = 640" keeps its inner spaces.
            Assert.Equal(new[] { "Width = 640", "X=1" }, Common.GetAllKeysInIniFileSection("FRAME", file));
            Assert.Empty(Common.GetAllKeysInIniFileSection("Frame", file + ".missing"));
        }

        [Fact]
        public void ProfileWritesUpdateAppendCreateAndDelete()
        {
            string file = Path.Combine(NewScratch(), "designEi.dat");
            Common.WritePrivateProfileString("Frame", "X", "1", file);
            Common.WritePrivateProfileString("Frame", "Y", "2", file);
            Common.WritePrivateProfileString("Static Page", "Top", "MAIN", file);
            // Matching "x" without case replaces the X line, and the key is written as given. The
            // new section was appended at the end of the file.
            Common.WritePrivateProfileString("frame", "x", "5", file);
            Assert.Equal(new[] { "[Frame]", "x=5", "Y=2", "[Static Page]", "Top=MAIN" }, File.ReadAllLines(file));
            // Deleting with null removes y. A missing key or a missing section leaves the file
            // unchanged.
            Common.WritePrivateProfileString("FRAME", "y", null, file);
            Common.WritePrivateProfileString("Frame", "Gone", null, file);
            Common.WritePrivateProfileString("None", "Gone", null, file);
            Assert.Equal(new[] { "[Frame]", "x=5", "[Static Page]", "Top=MAIN" }, File.ReadAllLines(file));
        }
    }
}
