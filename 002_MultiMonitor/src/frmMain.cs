/*
 * Edits the display settings kept in designEi.dat inside a project folder, using the profile-style
 * reads and writes in Common. The folder comes from the first start argument, from a folder dialog
 * on Load, from the folder button or from a WM_COPYDATA message. Each route runs makePageLists,
 * then GetDesignEI, then SettingData (on first start, SettingData waits for Shown). That order
 * matters because GetDesignEI prunes saved entries against the .PGX names that makePageLists
 * found, and SettingData copies the loaded fields into the controls. InitMonitorAry and
 * ShowPreview keep an ordered screen list and a scaled button preview of it in step, and both
 * rerun when the display layout changes. btnSave_Click writes the static page slots back, plus
 * either the per-monitor pages or a single window rectangle.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Resources;
using System.ComponentModel;
using System.Text;

using Microsoft.Win32;
using MultiMonitor.Properties;

namespace MultiMonitor
{
    public class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Upper bound for the static page count spinner, and for how many saved static pages
        /// SettingData copies into rows.
        /// </summary>
        const int MAX_STATIC_PAGE = 10;
        /// <summary>
        /// Upper bound for the Monitor1..MonitorN keys read and cleared in the Frame section, for
        /// the monitor spinner, and for the number choices "1".."9" in the monitor table.
        /// </summary>
        const int MAX_MONITOR = 9;

        /// <summary>
        /// Project folder without a trailing backslash, so that "{0}\\designEi.dat" yields a single
        /// separator; null means no folder has been chosen yet.
        /// </summary>
        private string _strRootPath = null;
        /// <summary>
        /// Frame values from the file: X and Y default to 0, Width to 800 and Height to 600 when a
        /// key is missing or not an integer.
        /// </summary>
        private int _x;
        private int _y;
        private int _width;
        private int _height;
        /// <summary>
        /// Any non-zero value makes GetDesignEI read the Monitor keys, but SettingData selects
        /// multi mode only when it is exactly 1.
        /// </summary>
        private int _multiMon;

        /// <summary>
        /// Key name to upper-cased page name, as read from the Static Page section; btnSave_Click
        /// deletes these keys before rewriting.
        /// </summary>
        private Hashtable _staticPageList;
        /// <summary>
        /// The same page names in section order; the position of an entry decides which slot name
        /// it is rewritten under.
        /// </summary>
        private ArrayList _staticPageArray;
        /// <summary>
        /// Monitor number (an int from 1 to MAX_MONITOR) to page name, holding only pages that
        /// exist in the folder.
        /// </summary>
        private Hashtable _monitorList;

        /// <summary>
        /// Windows message id for WM_COPYDATA, which WndProc intercepts to receive a new project
        /// path.
        /// </summary>
        private const int WM_COPYDATA = 0x4A;
        private MessageReceiver _msgReceiver;
        /// <summary>
        /// Upper-cased base names of the .PGX files found directly in the root folder; pruning in
        /// GetDesignEI compares against this list.
        /// </summary>
        private ArrayList _currentPageArray;

        /// <summary>
        /// Ordered by InitMonitorAry: the primary screen is at index 0, the rest by Left, then Top.
        /// Preview buttons store their index here as Tag.
        /// </summary>
        private List<System.Windows.Forms.Screen> _monitorAry = null;


        #region Load UI Components
        private System.Windows.Forms.GroupBox gbPreview;
        private System.Windows.Forms.Panel pnPreview;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox gbSelectMode;
        private System.Windows.Forms.RadioButton rbMulti;
        private System.Windows.Forms.RadioButton rbSingleOrExpanded;
        private System.Windows.Forms.GroupBox gbSetStartingPage;
        private System.Windows.Forms.Label lblCount;
        private MultiMonitor.MyListView lstMonitors;
        private System.Windows.Forms.ColumnHeader colNo;
        private System.Windows.Forms.ColumnHeader colStartingPage;
        private System.Windows.Forms.NumericUpDown nudMonitor;
        private System.Windows.Forms.GroupBox gbAppearance;
        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.NumericUpDown nudHeight;
        private System.Windows.Forms.Label lblHeight;
        private System.Windows.Forms.NumericUpDown nudX;
        private System.Windows.Forms.NumericUpDown nudWidth;
        private System.Windows.Forms.Label lblWidth;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.NumericUpDown nudY;
        private System.Windows.Forms.Label lblAppearanceCondition;
        private System.Windows.Forms.Label lblPrjPath;
        private System.Windows.Forms.TextBox txtPrjPath;
        private System.Windows.Forms.Button btnFolder;
        private System.Windows.Forms.TabControl tabSetting;
        private System.Windows.Forms.TabPage pgStaticPage;
        private System.Windows.Forms.TabPage pgMultiMonitor;
        private System.Windows.Forms.Label lblStaticPageCnt;
        private MultiMonitor.MyListView lstStaticPages;
        private System.Windows.Forms.ColumnHeader colStaticPageNo;
        private System.Windows.Forms.ColumnHeader colStaticPageName;
        private System.Windows.Forms.NumericUpDown nudStaticPageCnt;
        private System.Windows.Forms.Button btnIdentify;
        private System.Windows.Forms.Label lblMonitor;


        private System.ComponentModel.IContainer components;


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds the controls, applies localized resources and wires the handlers. The nudX and
        /// nudY spinners accept 0 to 65535, and the width and height spinners accept 10 to 65535,
        /// with defaults of 800 and 600; values assigned later must fall inside these ranges.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.gbPreview = new System.Windows.Forms.GroupBox();
            this.lblMonitor = new System.Windows.Forms.Label();
            this.btnIdentify = new System.Windows.Forms.Button();
            this.pnPreview = new System.Windows.Forms.Panel();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbSelectMode = new System.Windows.Forms.GroupBox();
            this.rbMulti = new System.Windows.Forms.RadioButton();
            this.rbSingleOrExpanded = new System.Windows.Forms.RadioButton();
            this.gbSetStartingPage = new System.Windows.Forms.GroupBox();
            this.lstMonitors = new MultiMonitor.MyListView();
            this.colNo = new System.Windows.Forms.ColumnHeader();
            this.colStartingPage = new System.Windows.Forms.ColumnHeader();
            this.lblCount = new System.Windows.Forms.Label();
            this.nudMonitor = new System.Windows.Forms.NumericUpDown();
            this.gbAppearance = new System.Windows.Forms.GroupBox();
            this.lblAppearanceCondition = new System.Windows.Forms.Label();
            this.lblX = new System.Windows.Forms.Label();
            this.nudHeight = new System.Windows.Forms.NumericUpDown();
            this.lblHeight = new System.Windows.Forms.Label();
            this.nudX = new System.Windows.Forms.NumericUpDown();
            this.nudWidth = new System.Windows.Forms.NumericUpDown();
            this.lblWidth = new System.Windows.Forms.Label();
            this.lblY = new System.Windows.Forms.Label();
            this.nudY = new System.Windows.Forms.NumericUpDown();
            this.lblPrjPath = new System.Windows.Forms.Label();
            this.txtPrjPath = new System.Windows.Forms.TextBox();
            this.btnFolder = new System.Windows.Forms.Button();
            this.tabSetting = new System.Windows.Forms.TabControl();
            this.pgStaticPage = new System.Windows.Forms.TabPage();
            this.lblStaticPageCnt = new System.Windows.Forms.Label();
            this.lstStaticPages = new MultiMonitor.MyListView();
            this.colStaticPageNo = new System.Windows.Forms.ColumnHeader();
            this.colStaticPageName = new System.Windows.Forms.ColumnHeader();
            this.nudStaticPageCnt = new System.Windows.Forms.NumericUpDown();
            this.pgMultiMonitor = new System.Windows.Forms.TabPage();
            this.gbPreview.SuspendLayout();
            this.gbSelectMode.SuspendLayout();
            this.gbSetStartingPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMonitor)).BeginInit();
            this.gbAppearance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudY)).BeginInit();
            this.tabSetting.SuspendLayout();
            this.pgStaticPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudStaticPageCnt)).BeginInit();
            this.pgMultiMonitor.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbPreview
            // 
            this.gbPreview.Controls.Add(this.lblMonitor);
            this.gbPreview.Controls.Add(this.btnIdentify);
            this.gbPreview.Controls.Add(this.pnPreview);
            resources.ApplyResources(this.gbPreview, "gbPreview");
            this.gbPreview.Name = "gbPreview";
            this.gbPreview.TabStop = false;
            // 
            // lblMonitor
            // 
            resources.ApplyResources(this.lblMonitor, "lblMonitor");
            this.lblMonitor.ForeColor = System.Drawing.Color.Red;
            this.lblMonitor.Name = "lblMonitor";
            // 
            // btnIdentify
            // 
            resources.ApplyResources(this.btnIdentify, "btnIdentify");
            this.btnIdentify.Name = "btnIdentify";
            this.btnIdentify.UseVisualStyleBackColor = true;
            this.btnIdentify.Click += new System.EventHandler(this.OnIdentifyBtnClick);
            // 
            // pnPreview
            // 
            resources.ApplyResources(this.pnPreview, "pnPreview");
            this.pnPreview.BackColor = System.Drawing.Color.Black;
            this.pnPreview.Name = "pnPreview";
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // gbSelectMode
            // 
            this.gbSelectMode.Controls.Add(this.rbMulti);
            this.gbSelectMode.Controls.Add(this.rbSingleOrExpanded);
            resources.ApplyResources(this.gbSelectMode, "gbSelectMode");
            this.gbSelectMode.Name = "gbSelectMode";
            this.gbSelectMode.TabStop = false;
            // 
            // rbMulti
            // 
            resources.ApplyResources(this.rbMulti, "rbMulti");
            this.rbMulti.Name = "rbMulti";
            this.rbMulti.TabStop = true;
            this.rbMulti.UseVisualStyleBackColor = true;
            this.rbMulti.CheckedChanged += new System.EventHandler(this.rbMulti_CheckedChanged);
            // 
            // rbSingleOrExpanded
            // 
            resources.ApplyResources(this.rbSingleOrExpanded, "rbSingleOrExpanded");
            this.rbSingleOrExpanded.Name = "rbSingleOrExpanded";
            this.rbSingleOrExpanded.TabStop = true;
            this.rbSingleOrExpanded.UseVisualStyleBackColor = true;
            this.rbSingleOrExpanded.CheckedChanged += new System.EventHandler(this.rbSingleOrExpanded_CheckedChanged);
            // 
            // gbSetStartingPage
            // 
            this.gbSetStartingPage.Controls.Add(this.lstMonitors);
            this.gbSetStartingPage.Controls.Add(this.lblCount);
            this.gbSetStartingPage.Controls.Add(this.nudMonitor);
            resources.ApplyResources(this.gbSetStartingPage, "gbSetStartingPage");
            this.gbSetStartingPage.Name = "gbSetStartingPage";
            this.gbSetStartingPage.TabStop = false;
            // 
            // lstMonitors
            // 
            this.lstMonitors.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstMonitors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colNo,
            this.colStartingPage});
            resources.ApplyResources(this.lstMonitors, "lstMonitors");
            this.lstMonitors.FullRowSelect = true;
            this.lstMonitors.GridLines = true;
            this.lstMonitors.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstMonitors.MultiSelect = false;
            this.lstMonitors.Name = "lstMonitors";
            this.lstMonitors.UseCompatibleStateImageBehavior = false;
            this.lstMonitors.View = System.Windows.Forms.View.Details;
            // 
            // colNo
            // 
            resources.ApplyResources(this.colNo, "colNo");
            // 
            // colStartingPage
            // 
            resources.ApplyResources(this.colStartingPage, "colStartingPage");
            // 
            // lblCount
            // 
            resources.ApplyResources(this.lblCount, "lblCount");
            this.lblCount.Name = "lblCount";
            // 
            // nudMonitor
            // 
            resources.ApplyResources(this.nudMonitor, "nudMonitor");
            this.nudMonitor.Name = "nudMonitor";
            this.nudMonitor.ValueChanged += new System.EventHandler(this.nudMonitor_ValueChanged);
            // 
            // gbAppearance
            // 
            this.gbAppearance.Controls.Add(this.lblAppearanceCondition);
            this.gbAppearance.Controls.Add(this.lblX);
            this.gbAppearance.Controls.Add(this.nudHeight);
            this.gbAppearance.Controls.Add(this.lblHeight);
            this.gbAppearance.Controls.Add(this.nudX);
            this.gbAppearance.Controls.Add(this.nudWidth);
            this.gbAppearance.Controls.Add(this.lblWidth);
            this.gbAppearance.Controls.Add(this.lblY);
            this.gbAppearance.Controls.Add(this.nudY);
            resources.ApplyResources(this.gbAppearance, "gbAppearance");
            this.gbAppearance.Name = "gbAppearance";
            this.gbAppearance.TabStop = false;
            // 
            // lblAppearanceCondition
            // 
            resources.ApplyResources(this.lblAppearanceCondition, "lblAppearanceCondition");
            this.lblAppearanceCondition.ForeColor = System.Drawing.Color.Red;
            this.lblAppearanceCondition.Name = "lblAppearanceCondition";
            // 
            // lblX
            // 
            resources.ApplyResources(this.lblX, "lblX");
            this.lblX.Name = "lblX";
            // 
            // nudHeight
            // 
            resources.ApplyResources(this.nudHeight, "nudHeight");
            this.nudHeight.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudHeight.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudHeight.Name = "nudHeight";
            this.nudHeight.Value = new decimal(new int[] {
            600,
            0,
            0,
            0});
            // 
            // lblHeight
            // 
            resources.ApplyResources(this.lblHeight, "lblHeight");
            this.lblHeight.Name = "lblHeight";
            // 
            // nudX
            // 
            resources.ApplyResources(this.nudX, "nudX");
            this.nudX.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudX.Name = "nudX";
            // 
            // nudWidth
            // 
            resources.ApplyResources(this.nudWidth, "nudWidth");
            this.nudWidth.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudWidth.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudWidth.Name = "nudWidth";
            this.nudWidth.Value = new decimal(new int[] {
            800,
            0,
            0,
            0});
            // 
            // lblWidth
            // 
            resources.ApplyResources(this.lblWidth, "lblWidth");
            this.lblWidth.Name = "lblWidth";
            // 
            // lblY
            // 
            resources.ApplyResources(this.lblY, "lblY");
            this.lblY.Name = "lblY";
            // 
            // nudY
            // 
            resources.ApplyResources(this.nudY, "nudY");
            this.nudY.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudY.Name = "nudY";
            // 
            // lblPrjPath
            // 
            resources.ApplyResources(this.lblPrjPath, "lblPrjPath");
            this.lblPrjPath.Name = "lblPrjPath";
            // 
            // txtPrjPath
            // 
            resources.ApplyResources(this.txtPrjPath, "txtPrjPath");
            this.txtPrjPath.Name = "txtPrjPath";
            this.txtPrjPath.ReadOnly = true;
            // 
            // btnFolder
            // 
            resources.ApplyResources(this.btnFolder, "btnFolder");
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.UseVisualStyleBackColor = true;
            this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
            // 
            // tabSetting
            // 
            this.tabSetting.Controls.Add(this.pgStaticPage);
            this.tabSetting.Controls.Add(this.pgMultiMonitor);
            resources.ApplyResources(this.tabSetting, "tabSetting");
            this.tabSetting.Name = "tabSetting";
            this.tabSetting.SelectedIndex = 0;
            // 
            // pgStaticPage
            // 
            this.pgStaticPage.Controls.Add(this.lblStaticPageCnt);
            this.pgStaticPage.Controls.Add(this.lstStaticPages);
            this.pgStaticPage.Controls.Add(this.nudStaticPageCnt);
            resources.ApplyResources(this.pgStaticPage, "pgStaticPage");
            this.pgStaticPage.Name = "pgStaticPage";
            this.pgStaticPage.UseVisualStyleBackColor = true;
            // 
            // lblStaticPageCnt
            // 
            resources.ApplyResources(this.lblStaticPageCnt, "lblStaticPageCnt");
            this.lblStaticPageCnt.Name = "lblStaticPageCnt";
            // 
            // lstStaticPages
            // 
            this.lstStaticPages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstStaticPages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStaticPageNo,
            this.colStaticPageName});
            resources.ApplyResources(this.lstStaticPages, "lstStaticPages");
            this.lstStaticPages.FullRowSelect = true;
            this.lstStaticPages.GridLines = true;
            this.lstStaticPages.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstStaticPages.MultiSelect = false;
            this.lstStaticPages.Name = "lstStaticPages";
            this.lstStaticPages.UseCompatibleStateImageBehavior = false;
            this.lstStaticPages.View = System.Windows.Forms.View.Details;
            // 
            // colStaticPageNo
            // 
            resources.ApplyResources(this.colStaticPageNo, "colStaticPageNo");
            // 
            // colStaticPageName
            // 
            resources.ApplyResources(this.colStaticPageName, "colStaticPageName");
            // 
            // nudStaticPageCnt
            // 
            resources.ApplyResources(this.nudStaticPageCnt, "nudStaticPageCnt");
            this.nudStaticPageCnt.Name = "nudStaticPageCnt";
            this.nudStaticPageCnt.ValueChanged += new System.EventHandler(this.nudStaticPageCnt_ValueChanged);
            // 
            // pgMultiMonitor
            // 
            this.pgMultiMonitor.Controls.Add(this.gbAppearance);
            this.pgMultiMonitor.Controls.Add(this.gbSelectMode);
            this.pgMultiMonitor.Controls.Add(this.gbPreview);
            this.pgMultiMonitor.Controls.Add(this.gbSetStartingPage);
            resources.ApplyResources(this.pgMultiMonitor, "pgMultiMonitor");
            this.pgMultiMonitor.Name = "pgMultiMonitor";
            this.pgMultiMonitor.UseVisualStyleBackColor = true;
            // 
            // frmMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabSetting);
            this.Controls.Add(this.txtPrjPath);
            this.Controls.Add(this.lblPrjPath);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnFolder);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Shown += new System.EventHandler(this.frmMain_Shown);
            this.gbPreview.ResumeLayout(false);
            this.gbPreview.PerformLayout();
            this.gbSelectMode.ResumeLayout(false);
            this.gbSelectMode.PerformLayout();
            this.gbSetStartingPage.ResumeLayout(false);
            this.gbSetStartingPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMonitor)).EndInit();
            this.gbAppearance.ResumeLayout(false);
            this.gbAppearance.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudY)).EndInit();
            this.tabSetting.ResumeLayout(false);
            this.pgStaticPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudStaticPageCnt)).EndInit();
            this.pgMultiMonitor.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Load UI Components
        

        /// <summary>
        /// Only args[0] is used. For example, "C:\My[sp]Project\" becomes "C:\My Project": "[sp]"
        /// is turned back into a space and trailing backslashes are removed.
        /// </summary>
        public frmMain(string[] args)
        {
            InitializeComponent();

            if (args.Length > 0)
            {
                _strRootPath = args[0];
                _strRootPath = _strRootPath.Replace("[sp]", " ");
                _strRootPath = _strRootPath.TrimEnd(new char[] { '\\' });
            }
            else
            {
                _strRootPath = null;
            }

            _msgReceiver = new MessageReceiver();
            _monitorAry = new List<Screen>();
            // Rebuilds the screen list and the preview whenever the system reports a change in
            // display settings.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(DisplaySettingsChanged);

        }

        /// <summary>
        /// Runs before the form is shown. It chooses the folder if no argument gave one, then loads
        /// pages, file settings and screens. SettingData runs later in frmMain_Shown.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // 初期表示ディレクトリが指定されていない場合は、ここで選択する
            if (_strRootPath == null)
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    _strRootPath = dialog.SelectedPath;
                    _strRootPath = _strRootPath.TrimEnd(new char[] { '\\' });
                }
                else
                {
                    // Cancelling the dialog shows a message and closes the form.
                    MessageBox.Show(Program.resourceManager.GetString("MSG_NOT_SELECT_FOLDER"));
                    this.Close();
                }
            }

            // Both groups take the same bounds and stack on top of each other; the mode radio
            // handlers toggle which one is visible.
            Rectangle r = gbSetStartingPage.Bounds;
            gbAppearance.Bounds = new Rectangle(r.X, r.Y, r.Width, r.Height);

            // タグにイメージを登録
            rbSingleOrExpanded.Tag = MultiMonitor.Properties.Resources.Expand;
            MyToolTip toolTip1 = new MyToolTip();
            toolTip1.SetToolTip(this.rbSingleOrExpanded, Program.resourceManager.GetString("TOOLTIP_SINGLE"));
            rbMulti.Tag = MultiMonitor.Properties.Resources.Multi;
            MyToolTip toolTip2 = new MyToolTip();
            toolTip2.SetToolTip(this.rbMulti, Program.resourceManager.GetString("TOOLTIP_MULTI"));

            // makePageLists must come before GetDesignEI, because GetDesignEI drops saved pages
            // that are missing from _currentPageArray.
            makePageLists();

            GetDesignEI();

            // The screen order must exist before frmMain_Shown draws the preview.
            InitMonitorAry();

            // Number choices for column 0 of the monitor table: a blank entry followed by "1" to
            // MAX_MONITOR.
            StringCollection col = new StringCollection();
            col.Add("");
            for (int i=1; i<=MAX_MONITOR; i++)
            {
                col.Add(i.ToString());
            }
            lstMonitors.AddComboBoxCell(-1, 0, col);
        }

        /// <summary>ページリスト作成</summary>
        private void makePageLists()
        {
            // A missing folder leaves both lists empty, but the path box and the combo choices are
            // still refreshed.
            StringCollection col = new StringCollection();
            _staticPageArray = new ArrayList();
            _currentPageArray = new ArrayList();

            if (System.IO.Directory.Exists(_strRootPath))
            {
                // Lists only files directly in the folder, not in subfolders.
                string[] pgxFiles = Directory.GetFiles(_strRootPath);

                foreach (string file in pgxFiles)
                {
                    string fileExt = Path.GetExtension(file);

                    // The extension check ignores case; names are stored upper-cased, so
                    // "Main.pgx" becomes "MAIN".
                    if (fileExt.ToUpper() == ".PGX")
                    {
                        string fileName = Path.GetFileNameWithoutExtension(file);

                        col.Add(fileName.ToUpper());
                        _currentPageArray.Add(fileName.ToUpper());
                    }
                }
            }

            txtPrjPath.Text = _strRootPath;
            lstStaticPages.AddComboBoxCell(-1, 1, col);
            // The monitor table's page column gets a leading blank, so a monitor row can be left
            // without a page.
            col.Insert(0, "");
            lstMonitors.AddComboBoxCell(-1, 1, col);
        }

        /// <summary>表示情報を取得</summary>
        private void GetDesignEI()
        {
            // Loads the Frame values, then prunes and rewrites the Static Page and Monitor entries
            // that name pages no longer in _currentPageArray. The file therefore changes on load,
            // not only on save.
            string fileName = string.Format("{0}\\designEi.dat", _strRootPath);
            StringBuilder sb = new StringBuilder(255);

            int count = Common.GetPrivateProfileString("Frame", "X", "", sb, 255, fileName);
            // A missing key (count 0) or a non-integer text such as "abc" falls back to the
            // default.
            if (count <= 0 || !int.TryParse(sb.ToString(), out _x))
            {
                // デフォルト値を設定
                _x = 0;
            }
            sb = new StringBuilder(255);
            count = Common.GetPrivateProfileString("Frame", "Y", "", sb, 255, fileName);
            if (count <= 0 || !int.TryParse(sb.ToString(), out _y))
            {
                // デフォルト値を設定
                _y = 0;
            }
            sb = new StringBuilder(255);
            count = Common.GetPrivateProfileString("Frame", "Width", "", sb, 255, fileName);
            if (count <= 0 || !int.TryParse(sb.ToString(), out _width))
            {
                // デフォルト値を設定
                _width = 800;
            }
            sb = new StringBuilder(255);
            count = Common.GetPrivateProfileString("Frame", "Height", "", sb, 255, fileName);
            if (count <= 0 || !int.TryParse(sb.ToString(), out _height))
            {
                // デフォルト値を設定
                _height = 600;
            }
            sb = new StringBuilder(255);
            count = Common.GetPrivateProfileString("Frame", "MultiMon", "", sb, 255, fileName);
            if (count <= 0 || !int.TryParse(sb.ToString(), out _multiMon))
            {
                // デフォルト値を設定
                _multiMon = 0;
            }

            // 静的ページの取得
            string[] keys = Common.GetAllKeysInIniFileSection("Static Page", fileName);
            _staticPageList = new Hashtable();
            _staticPageArray = new ArrayList();

            if (keys.Length > 0)
            {
                for (int cnt = 1; cnt <= keys.Length; cnt++)
                {
                    string readKeyAndValue = keys[cnt - 1];
                    string[] readValueNames = readKeyAndValue.Split('=');
                    if (readValueNames.Length > 1)  // フォーマットチェック
                    {
                        string valueName = readValueNames[1];
                        valueName = valueName.ToUpper();    //大文字に変換
                        _staticPageList.Add(readValueNames[0], valueName);
                        _staticPageArray.Add(valueName);
                    }
                }
            }

            // 一旦、Static Pageの情報を削除する
            foreach (string key in _staticPageList.Keys)
            {
                Common.WritePrivateProfileString("Static Page", key, null, fileName);
            }

            // 存在しないページ情報を削除する
            // Slots follow the entry's position in the old list: Top, Bottom, Left, Right, then
            // Added1, Added2, and so on. Index 5 becomes Added2. A dropped entry leaves its slot
            // unwritten instead of shifting later entries up.
            for (int i = 0; i < _staticPageArray.Count; i++)
            {
                // An empty value counts as found only if the folder holds at least one page,
                // because the check sits inside the loop over _currentPageArray. For example, with
                // old entries [A, GONE, B] and pages A and B present, Top=A and Left=B are
                // written.
                bool isFind = false;
                string value = _staticPageArray[i].ToString();

                for (int j = 0; j < _currentPageArray.Count; j++)
                {
                    if (value.Equals(_currentPageArray[j].ToString()))
                    {
                        isFind = true;
                        break;
                    }
                    if (value.Equals(""))
                    {
                        isFind = true;
                        break;
                    }
                }
                if (isFind)
                {
                    string section;
                    if (i == 0)
                    {
                        section = "Top";
                    }
                    else if (i == 1)
                    {
                        section = "Bottom";
                    }
                    else if (i == 2)
                    {
                        section = "Left";
                    }
                    else if (i == 3)
                    {
                        section = "Right";
                    }
                    else
                    {
                        section = string.Format("Added{0}", i - 3);
                    }

                    string key = _staticPageArray[i].ToString();

                    Common.WritePrivateProfileString("Static Page", section, key, fileName);
                }
            }

            // 静的ページの取得
            keys = Common.GetAllKeysInIniFileSection("Static Page", fileName);
            _staticPageList = new Hashtable();
            _staticPageArray = new ArrayList();

            if (keys.Length > 0)
            {
                for (int cnt = 1; cnt <= keys.Length; cnt++)
                {
                    string readKeyAndValue = keys[cnt - 1];
                    string[] readValueNames = readKeyAndValue.Split('=');
                    if (readValueNames.Length > 1)  // フォーマットチェック
                    {
                        string valueName = readValueNames[1];
                        valueName = valueName.ToUpper();    //大文字に変換
                        _staticPageList.Add(readValueNames[0], valueName);
                        _staticPageArray.Add(valueName);
                    }
                }
            }

            // マルチモニタ表示ページの取得
            _monitorList = new Hashtable();
            // Monitor pages are read only in multi mode.
            if (_multiMon != 0)
            {
                for (int i = 1; i <= MAX_MONITOR; i++)
                {
                    count = Common.GetPrivateProfileString("Frame", string.Format("Monitor{0}", i), "", sb, 255, fileName);
                    if (count > 0)
                    {
                        string value = sb.ToString();
                        // A stored value such as "main.pgx" is compared as "MAIN". Keys whose page
                        // is missing are deleted from the file.
                        value = Path.GetFileNameWithoutExtension(value.ToUpper());    //大文字に変換
                        // 存在しないページ情報は削除する
                        bool isFind = false;
                        for (int j = 0; j < _currentPageArray.Count; j++)
                        {
                            if (value.Equals(_currentPageArray[j].ToString()))
                            {
                                isFind = true;
                                _monitorList.Add(i, value);
                                break;
                            }
                        }
                        if (!isFind)
                        {
                            Common.WritePrivateProfileString("Frame", string.Format("Monitor{0}", i), null, fileName);
                        }
                    }
                }

                // マルチモニタ時は画面種別から外した
                Common.WritePrivateProfileString("Frame", "X", null, fileName);
                Common.WritePrivateProfileString("Frame", "Y", null, fileName);
                Common.WritePrivateProfileString("Frame", "Width", null, fileName);
                Common.WritePrivateProfileString("Frame", "Height", null, fileName);
            }
        }

        /// <summary>設定内容をフォームに反映する</summary>
        private void SettingData()
        {
            nudStaticPageCnt.Minimum = 0;
            nudStaticPageCnt.Maximum = MAX_STATIC_PAGE;

            int count = _staticPageList.Count;
            if (count > 0)
            {
                // Setting Value runs nudStaticPageCnt_ValueChanged, which creates the rows that
                // the loop below fills. Twelve saved pages give 10 rows, and the extra names are
                // skipped by the i check.
                nudStaticPageCnt.Value = count < MAX_STATIC_PAGE ? count : MAX_STATIC_PAGE;
                int i = 0;
                foreach (string buf in _staticPageArray)
                {
                    if (i < MAX_STATIC_PAGE)
                    {
                        lstStaticPages.Items[i++].SubItems[1].Text = buf;
                    }
                }
            }
            else
            {
                // A count of 0 removes every row through the same handler.
                nudStaticPageCnt.Value = 0;
            }

            nudMonitor.Minimum = 1;
            nudMonitor.Maximum = MAX_MONITOR;

            if (_multiMon == 1)
            {
                rbMulti.Select();
                int monitorCount = Math.Min(_monitorList.Count, MAX_MONITOR);    // あえて最大値を超えて超えているものは捨てる
                if (monitorCount > 0)
                {
                    // nudMonitor_ValueChanged resizes the table when Value changes; the block
                    // below sizes it to monitorCount rows again in either case.
                    nudMonitor.Value = monitorCount;
                    int countList = lstMonitors.Items.Count;

                    if (monitorCount > countList)
                    {
                        for (int i = countList; i < monitorCount; i++)
                        {
                            ListViewItem lv = lstMonitors.Items.Add("");
                            lv.SubItems.Add("");
                        }
                    }
                    else if (monitorCount < countList)
                    {
                        for (int i = countList - 1; i >= monitorCount; i--)
                        {
                            lstMonitors.Items.RemoveAt(i);
                        }
                    }
                    // Rows follow ascending monitor number. For example, {3:"B", 1:"A"} gives row
                    // "1"/"A" and then row "3"/"B".
                    ArrayList key = new ArrayList(_monitorList.Keys);
                    key.Sort();
                    for (int i = 0; i < monitorCount; i++)
                    {
                        object k = key[i];
                        lstMonitors.Items[i].Text = k.ToString();
                        lstMonitors.Items[i].SubItems[1].Text = _monitorList[k].ToString();
                    }
                }
                else
                {
                    // Multi mode with no surviving monitor entries shows one empty row.
                    nudMonitor.Value = 1;
                }
            }
            else
            {
                rbSingleOrExpanded.Select();

                // Values from the file must lie within the spinner ranges: X and Y from 0 to
                // 65535, width and height from 10 to 65535.
                nudX.Value = _x;
                nudY.Value = _y;
                nudWidth.Value = _width;
                nudHeight.Value = _height;
                nudMonitor.Value = 1;
            }
        }

        /// <summary>
        /// Tag is an index into _monitorAry. The label window opens 50 pixels inside that screen's
        /// top-left corner, so it appears on the monitor that was clicked.
        /// </summary>
        private void btnMonitor_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            if ((btn != null) && (btn.Tag != null))
            {
                int index = (int)btn.Tag;

                Screen scr = _monitorAry[index];
                Rectangle rc = scr.Bounds;

                frmPreviewMonitor frmMonitor = new frmPreviewMonitor(btn.Text);
                frmMonitor.StartPosition = FormStartPosition.Manual;

                int position = 50;
                frmMonitor.Location = new Point(rc.X + position, rc.Y + position);
                frmMonitor.Show();
            }
        }

        private void btnError_Click(object sender, EventArgs e)
        {
            frmError frm = new frmError();
            frm.Show();

        }

        /// <summary>画像プレビューを表示する</summary>
        private void ShowPreview()
        {
            Rectangle screenRect = SystemInformation.VirtualScreen;
            int x = screenRect.Left;
            int y = screenRect.Top;
            int wid = screenRect.Width;
            int hgt = screenRect.Height;

            float screenAspect = (float)wid / hgt;

            Graphics g = pnPreview.CreateGraphics();
            Size graphicsSize = pnPreview.Size;
            float graphicsAspect = (float)graphicsSize.Width / graphicsSize.Height;

            // いったんすべてのコントロールを削除して、新たにクリエイトする
            pnPreview.Controls.Clear();

            float scale = 0;
            int moveX = 0;
            int moveY = 0;
            if (screenAspect > graphicsAspect)
            {
                scale = (float)graphicsSize.Width / wid;
                moveY = (int)((graphicsSize.Height - hgt * scale) / 2.0);
            }
            else
            {
                scale = (float)graphicsSize.Height / hgt;
                moveX = (int)((graphicsSize.Width - wid * scale) / 2.0);
            }

            // A negative desktop origin (a monitor left of or above the primary) is shifted in, so
            // the leftmost or topmost screen starts at the letterbox edge.
            if (x < 0)
            {
                moveX += (int)(-x * scale);
            }
            if (y < 0)
            {
                moveY += (int)(-y * scale);
            }


            for (int i = 0; i < _monitorAry.Count; i++)
            {
                Screen scr = _monitorAry[i];
                Rectangle rect = scr.Bounds;
                int rectX = (int)(rect.X * scale) + moveX;
                int rectY = (int)(rect.Y * scale) + moveY;
                int rectW = (int)(rect.Width * scale);
                int rectH = (int)(rect.Height * scale);
                Button btn = new Button();
                // Tag is the index into _monitorAry. Index 0 (primary) gets LABEL_PRIMARY; the
                // others are numbered from 1 in the InitMonitorAry order.
                btn.Tag = i;
                btn.BackColor = Color.Black;
                btn.ForeColor = Color.Yellow;
                btn.Bounds = new Rectangle(rectX, rectY, rectW, rectH);
                btn.Font = new Font("Arial", 9.0F, FontStyle.Bold);
                btn.Text = (i > 0) ? i.ToString() : Program.resourceManager.GetString("LABEL_PRIMARY");
                btn.Click += new EventHandler(btnMonitor_Click);
                pnPreview.Controls.Add(btn);

                // Single mode labels the top-left corner and the corner one past the bottom-right.
                // A screen at (1920,0,1920,1080) shows "X : 1920 / Y : 0" and "X : 3840 / Y :
                // 1080".
                if (rbSingleOrExpanded.Checked)
                {
                    string leftStrings = string.Format("X : {0}\r\nY : {1}", rect.X, rect.Y);
                    string rightStrings = string.Format("X : {0}\r\nY : {1}", rect.X + rect.Width, rect.Y + rect.Height);

                    // 選択状態の画面サイズを表示する
                    Label lbl = new Label();
                    lbl.Parent = btn;
                    lbl.BackColor = Color.Transparent;
                    lbl.ForeColor = Color.White;
                    Font labelFont = new Font("Arial", 9.0F);
                    lbl.Font = labelFont;
                    lbl.Text = leftStrings;

                    int margin = 10;
                    lbl.Location = new Point(margin, margin);
                    lbl.Height = 50;
                    btn.Controls.Add(lbl);

                    Label lbl2 = new Label();
                    lbl2.Parent = btn;
                    lbl2.BackColor = Color.Transparent;
                    lbl2.ForeColor = Color.White;
                    lbl2.Font = labelFont;
                    lbl2.Text = rightStrings;
                    Size size2 = TextRenderer.MeasureText(rightStrings, lbl2.Font);
                    // The measured text size places the second label 10 pixels in from the
                    // button's bottom-right corner.
                    lbl2.Location = new Point(rectW - size2.Width - margin, rectH - size2.Height - margin);
                    lbl2.Height = 50;
                    btn.Controls.Add(lbl2);
                    lbl2.BringToFront();
                }
                else
                {
                    // The resource string is a format string that receives the width as {0} and
                    // the height as {1}.
                    string strings = string.Format(Program.resourceManager.GetString("LABEL_WIDTH_HEIGHT"), rect.Width, rect.Height);

                    // 選択状態の画面サイズを表示する
                    Label lbl = new Label();
                    lbl.Parent = btn;
                    lbl.BackColor = Color.Transparent;
                    lbl.ForeColor = Color.White;
                    Font labelFont = new Font("Arial", 9.0F);
                    lbl.Font = labelFont;
                    lbl.Text = strings;

                    lbl.Location = new Point(5, 5);
                    lbl.Width = 300;
                    lbl.Height = 50;
                    btn.Controls.Add(lbl);
                }
            }
        }

        /// <summary>シェイプの表示</summary>
        private void frmMain_Shown(object sender, EventArgs e)
        {
            // Draws the preview once the panel is shown at its final size, then applies the
            // settings loaded during Load.
            ShowPreview();

            SettingData();
        }

        /// <summary>
        /// Single or expanded mode: shows the rectangle inputs, hides the monitor table, and
        /// redraws the preview with coordinate labels.
        /// </summary>
        private void rbSingleOrExpanded_CheckedChanged(object sender, EventArgs e)
        {
            gbAppearance.Visible = true;
            gbSetStartingPage.Visible = false;


            ShowPreview();
        }

        /// <summary>
        /// Multi mode: shows the monitor table, hides the rectangle inputs, and redraws the preview
        /// with size labels.
        /// </summary>
        private void rbMulti_CheckedChanged(object sender, EventArgs e)
        {
            gbAppearance.Visible = false;
            gbSetStartingPage.Visible = true;

            ShowPreview();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the Static Page section and then the Frame section to designEi.dat.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string fileName = string.Format("{0}\\designEi.dat", _strRootPath);
            //設定情報の保存
            //第一BNK ［Static Page］
            //一旦、Static Pageの情報は削除する

            foreach (string key in _staticPageList.Keys)
            {
                Common.WritePrivateProfileString("Static Page", key, null, fileName);
            }

            //その後、Staticページを書き込む
            {
                StringBuilder sbInitpage = new StringBuilder(255);
                Common.GetPrivateProfileString("InitPage", "InitPage", "", sbInitpage, 255, fileName);

                //静的画面一覧書き込み処理
                if (lstStaticPages.Items.Count > 0)
                {
                    for (int i = 0; i < lstStaticPages.Items.Count; i++)
                    {
                        string page = lstStaticPages.Items[i].SubItems[1].Text;

                        // A static page may not be the start page. For example, InitPage
                        // "Main.pgx" and row "MAIN" match. Saving stops here: earlier rows are
                        // already written and the Frame section is left unchanged.
                        if (page.ToUpper() + ".PGX" == sbInitpage.ToString().ToUpper())
                        {
                            MessageBox.Show(sbInitpage.ToString() + Program.resourceManager.GetString("MSG_STARTPAGE_WARNING"));
                            return;
                        }

                        string section;
                        if (i == 0)
                        {
                            section = "Top";
                        }
                        else if (i == 1)
                        {
                            section = "Bottom";
                        }
                        else if (i == 2)
                        {
                            section = "Left";
                        }
                        else if (i == 3)
                        {
                            section = "Right";
                        }
                        else
                        {
                            section = string.Format("Added{0}", i - 3);
                        }
                        ListViewItem lv = lstStaticPages.Items[i];
                        string key = lv.SubItems[1].Text;

                        Common.WritePrivateProfileString("Static Page", section, key, fileName);
                    }

                    // Visible is false while this list's tab is not selected, so the count message
                    // appears only for the tab on screen. Empty rows are written but not counted.
                    if (lstStaticPages.Visible == true)
                    {
                        int cnt = 0;
                        for (int i = 0; i < lstStaticPages.Items.Count; i++)
                        {
                            string page = lstStaticPages.Items[i].SubItems[1].Text;
                            if (page.Length > 0)
                            {
                                cnt++;
                            }
                        }
                        MessageBox.Show(Program.resourceManager.GetString("MSG_STATIC_PAGE") + cnt + Program.resourceManager.GetString("MSG_PAGE_SAVED"));
                    }

                    //マルチモニタ書き込み処理
                    if (lstMonitors.Visible == true)
                    {
                        int cnt = 0;
                        for (int i = 0; i < lstMonitors.Items.Count; i++)
                        {
                            string page = lstMonitors.Items[i].SubItems[1].Text;
                            if (page.Length > 0)
                            {
                                cnt++;
                            }
                        }
                        MessageBox.Show(Program.resourceManager.GetString("MSG_MULTIMONITOR") + cnt + Program.resourceManager.GetString("MSG_PAGE_SAVED"));
                    }
                }
            }

            //第二BNK ［Frame］
            {
                // MultiMon is written first; the two modes then clear each other's keys.
                int multiMon = rbMulti.Checked ? 1 : 0;
                Common.WritePrivateProfileString("Frame", "MultiMon", multiMon.ToString(), fileName);

                if (multiMon == 1)
                {
                    for (int i = 1; i <= MAX_MONITOR; i++)
                    {
                        Common.WritePrivateProfileString("Frame", string.Format("Monitor{0}", i), null, fileName);
                    }
                    // Rows with a blank number or blank page are skipped. Row "3"/"B" writes
                    // Monitor3=B, and a later row with the same number overwrites an earlier one.
                    foreach (ListViewItem lv in lstMonitors.Items)
                    {
                        if (lv.Text.Length != 0 && int.Parse(lv.Text) > 0 && lv.SubItems[1].Text.Length > 0)
                        {
                            Common.WritePrivateProfileString("Frame", string.Format("Monitor{0}", lv.Text), lv.SubItems[1].Text, fileName);
                        }
                    }
                    Common.WritePrivateProfileString("Frame", "X", null, fileName);
                    Common.WritePrivateProfileString("Frame", "Y", null, fileName);
                    Common.WritePrivateProfileString("Frame", "Width", null, fileName);
                    Common.WritePrivateProfileString("Frame", "Height", null, fileName);
                }
                else
                {
                    for (int i = 0; i < MAX_MONITOR; i++)
                    {
                        Common.WritePrivateProfileString("Frame", string.Format("Monitor{0}", i + 1), null, fileName);
                    }
                    int x = (int)nudX.Value;
                    Common.WritePrivateProfileString("Frame", "X", x.ToString(), fileName);

                    int y = (int)nudY.Value;
                    Common.WritePrivateProfileString("Frame", "Y", y.ToString(), fileName);

                    int width = (int)nudWidth.Value;
                    Common.WritePrivateProfileString("Frame", "Width", width.ToString(), fileName);

                    int height = (int)nudHeight.Value;
                    Common.WritePrivateProfileString("Frame", "Height", height.ToString(), fileName);
                }
            }
        }

        /// <summary>
        /// Reloads everything for the chosen folder in the same order as Load. The preview is not
        /// redrawn because the screens are unchanged; cancelling keeps the current folder.
        /// </summary>
        private void btnFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                _strRootPath = dialog.SelectedPath;
                _strRootPath = _strRootPath.TrimEnd(new char[] { '\\' });
                makePageLists();

                GetDesignEI();

                SettingData();

            }
        }

        /// <summary>
        /// Another process can send a project path in WM_COPYDATA. It is normalized like the start
        /// argument and reloaded, an empty path is ignored, and the message is never passed to the
        /// base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                string path = _msgReceiver.ReceiveMsg(ref m);
                if (path.Length > 0)
                {
                    _strRootPath = path;
                    _strRootPath = _strRootPath.Replace("[sp]", " ");
                    _strRootPath = _strRootPath.TrimEnd(new char[] { '\\' });
                    makePageLists();

                    GetDesignEI();

                    SettingData();

                }
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// New rows are numbered from 1. Each one looks up the integer key i+1 in _staticPageList
        /// and shows an empty name if that lookup gives no string; lowering the count removes rows
        /// from the end.
        /// </summary>
        private void nudStaticPageCnt_ValueChanged(object sender, EventArgs e)
        {
            int count = (int)nudStaticPageCnt.Value;
            int countList = lstStaticPages.Items.Count;

            if (count > countList)
            {
                for (int i = countList; i < count; i++)
                {
                    string number = (i + 1).ToString();
                    ListViewItem lv = lstStaticPages.Items.Add(number);
                    string s = _staticPageList[i + 1] as string;
                    if (s == null)
                    {
                        s = "";
                    }
                    lv.SubItems.Add(s);
                }
            }
            else if (count < countList)
            {
                for (int i = countList - 1; i >= count; i--)
                {
                    lstStaticPages.Items.RemoveAt(i);
                }
            }
            lstStaticPages.SetComboHide();
        }

        /// <summary>
        /// Adds blank rows, whose number and page are picked in the table, or trims rows from the
        /// end, so the row count matches the spinner.
        /// </summary>
        private void nudMonitor_ValueChanged(object sender, EventArgs e)
        {
            int count = (int)nudMonitor.Value;
            if (count > MAX_MONITOR)
            {
                count = MAX_MONITOR;
                nudMonitor.Value = count;
            }

            int countList = lstMonitors.Items.Count;

            if (count > countList)
            {
                for (int i = countList; i < count; i++)
                {
                    ListViewItem lv = lstMonitors.Items.Add("");
                    lv.SubItems.Add("");
                }
            }
            else if (count < countList)
            {
                for (int i = countList - 1; i >= count; i--)
                {
                    lstMonitors.Items.RemoveAt(i);
                }
            }
            lstMonitors.SetComboHide();
        }

        /// <summary>
        /// Screens may have been added, removed or moved, so the order is rebuilt before the
        /// preview, keeping button tags and _monitorAry in step.
        /// </summary>
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            InitMonitorAry();

            ShowPreview();
        }

        /// <summary>
        /// Insertion sort of the screens: the primary is placed at index 0, and each other screen
        /// goes before the first non-primary with a greater Left, or with the same Left and a
        /// greater Top. For example, screens at (1920,0), (−1920,0) and (1920,−1080) end up after
        /// the primary as (−1920,0), (1920,−1080), (1920,0).
        /// </summary>
        protected void InitMonitorAry()
        {
            _monitorAry.Clear();

            for (int i = 0; i < Screen.AllScreens.Length; ++i)
            {
                Screen scr = Screen.AllScreens[i];
                if (scr.Primary == true)
                {
                    _monitorAry.Insert(0, scr);
                }
                else
                {
                    bool isAdd = false;
                    for (int j = 0; j < _monitorAry.Count; ++j)
                    {
                        if (_monitorAry[j].Primary == false)
                        {
                            // プライマリーモニタの場合は、screens[0]に所属しているので
                            // プライマリー以外の比較となる

                            if (scr.Bounds.Left < _monitorAry[j].Bounds.Left)
                            {
                                _monitorAry.Insert(j, scr);
                                isAdd = true;
                                break;
                            }
                            else if (scr.Bounds.Left == _monitorAry[j].Bounds.Left)
                            {
                                if (scr.Bounds.Top < _monitorAry[j].Bounds.Top)
                                {
                                    _monitorAry.Insert(j, scr);
                                    isAdd = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (isAdd == false)
                    {
                        _monitorAry.Add(scr);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a label window on every screen, using the same numbering as the preview buttons,
        /// so each monitor can be matched to its button. Windows on non-primary screens are made
        /// square using their height.
        /// </summary>
        private void OnIdentifyBtnClick(object sender, EventArgs e)
        {
            for (int i = 0; i < _monitorAry.Count; i++)
            {
                string strings = (i > 0) ? i.ToString() : Program.resourceManager.GetString("LABEL_PRIMARY");
                frmPreviewMonitor frmMonitor = new frmPreviewMonitor(strings);
                frmMonitor.StartPosition = FormStartPosition.Manual;

                int position = 50;
                frmMonitor.Location = new Point(_monitorAry[i].Bounds.X + position, _monitorAry[i].Bounds.Y + position);
                if (i > 0)
                {
                    frmMonitor.Size = new Size(frmMonitor.Size.Height, frmMonitor.Size.Height);
                }
                frmMonitor.Show();
            }
        }
    }
}
