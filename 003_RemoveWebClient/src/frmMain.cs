/*
 * Removes one ActiveX control from the machine after the user confirms, by deleting its registry
 * entries under HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER and then its installed files and folders.
 * The Remove button handler runs five steps in a fixed order, and each step appends a numbered
 * record and a separator to the form's text box, which serves as the log. Every key path is built
 * from one CLSID constant. DeleteOCX reads the installed file path into a field just before
 * deleting that key, and DeleteFiles relies on that field afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace RemoveWebClient
{
    /// <summary>
    /// Remove a Web Client(ActiveX)
    /// </summary>
    public class frmMain : System.Windows.Forms.Form
    {
        #region Construct and Finalize

        // Registry Key of Web ActiveX Client Program.
        // For all machine.
        private const string _strRegiKey = "{C3F78F93-81E0-4790-8173-9790816BD54B}";

        // The full path of the installed ocx file.
        private string _strInstalledFile = "";

        /// <summary>
        /// InitializeComponent never assigns this container, so it stays null and Dispose has
        /// nothing to release through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnRemove;
        /// <summary>
        /// Multiline log that every step appends to; the Remove handler resets its text at the
        /// start of each confirmed run.
        /// </summary>
        private System.Windows.Forms.TextBox txtOutput;

        // True-64bit or False-32bit
        private bool _is64bit = false;

        /// <summary>
        /// Designer pattern: managed components are released only when disposing is true, and the
        /// base form is always disposed.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion 

        #region InitializeComponent

        /// <summary>
        /// Builds the fixed-size tool window with the log box above the Remove button and wires the
        /// button's Click event to btnRemove_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRemove = new System.Windows.Forms.Button();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(403, 294);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 38);
            this.btnRemove.TabIndex = 1;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(12, 12);
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtOutput.Size = new System.Drawing.Size(466, 276);
            this.txtOutput.TabIndex = 6;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(491, 338);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.btnRemove);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmMain";
            this.Text = "Remove a web client (ActiveX program)";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion InitializeComponent

        public frmMain()
        {
            InitializeComponent();

            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this flag follows the
            // bitness of the process rather than the OS. A 32-bit process on 64-bit Windows gets
            // false and relies on Windows to redirect SOFTWARE to the 32-bit view itself.
            _is64bit = (IntPtr.Size == 8);
        }

        /// <summary>
        /// Step [1] removes the control's Code Store Database distribution-unit key, which lives
        /// under HKEY_LOCAL_MACHINE.
        /// </summary>
        private void DeleteActiveXControlInfo()
        {
            // For ActiveX Control  //CmnWebClient
            // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Code Store Database\Distribution Units\{C3F78F93-81E0-4790-8173-9790816BD54B}
            string strRegiPath = @"SOFTWARE\";

            // A 64-bit process sees the native registry view, so the 32-bit branch has to be named
            // explicitly; the resulting path is SOFTWARE\Wow6432Node\Microsoft\Code Store
            // Database\Distribution Units\ followed by the CLSID.
            if (_is64bit)
                strRegiPath = string.Format(@"{0}Wow6432Node\",
                                            strRegiPath);

            strRegiPath = string.Format(
                @"{0}Microsoft\Code Store Database\Distribution Units\{1}",
                strRegiPath, _strRegiKey);


            txtOutput.Text += string.Format("[1] {0}\r\n", strRegiPath);

            // The key is opened only to test that it exists, because OpenSubKey returns null for a
            // missing key. It is closed before the tree is deleted so that no open handle is held
            // on it.
            RegistryKey regi = Registry.LocalMachine.OpenSubKey(strRegiPath,
                RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (regi != null)
            {
                regi.Close();
                // delete sub-keys and values.
                Registry.LocalMachine.DeleteSubKeyTree(strRegiPath);
                txtOutput.Text += "[Result] Delete.\r\n";
            }
            else
                txtOutput.Text += "[Result] Can't find the key\r\n";

            // The separator is written as two literals in one line; the other steps append the
            // same pair.
            txtOutput.Text += @"======================================";
            txtOutput.Text += @"===================================" + "\r\n";

        }

        /// <summary>
        /// Step [2] removes the per-user add-on settings key, so it affects only the account
        /// running this form.
        /// </summary>
        private void DeleteAddonSetting()
        {
            // For ActiveX Control  //CmnWebClient
            // HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Ext\Settings\{C3F78F93-81E0-4790-8173-9790816BD54B}
            string strRegiPath = @"Software\Microsoft\Windows\CurrentVersion\Ext\" +
                    @"Settings\";
            // No Wow6432Node switch is applied here, because this HKEY_CURRENT_USER path is built
            // the same way for both bitnesses.
            strRegiPath += _strRegiKey;

            txtOutput.Text += string.Format("[2] {0}\r\n", strRegiPath);

            RegistryKey regi = Registry.CurrentUser.OpenSubKey(strRegiPath,
                RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (regi != null)
            {
                regi.Close();
                // delete sub-keys and values.
                Registry.CurrentUser.DeleteSubKeyTree(strRegiPath);
                txtOutput.Text += "[Result] Delete.\r\n";
            }
            else
                txtOutput.Text += "[Result] Can't find the key\r\n";

            txtOutput.Text += @"======================================";
            txtOutput.Text += @"===================================" + "\r\n";
        }

        /// <summary>
        /// Step [3] is the same as step [2] but targets the Ext\Stats key instead of Ext\Settings.
        /// </summary>
        private void DeleteAddonStats()
        {
            // For ActiveX Control  //CmnWebClient
            // HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Ext\Stats\{C3F78F93-81E0-4790-8173-9790816BD54B}
            string strRegiPath = @"Software\Microsoft\Windows\CurrentVersion\Ext\" +
                    @"Stats\";
            strRegiPath += _strRegiKey;

            txtOutput.Text += string.Format("[3] {0}\r\n", strRegiPath);
            RegistryKey regi = Registry.CurrentUser.OpenSubKey(strRegiPath,
                RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (regi != null)
            {
                regi.Close();
                // delete sub-keys and values.
                Registry.CurrentUser.DeleteSubKeyTree(strRegiPath);
                txtOutput.Text += "[Result] Delete.\r\n";
            }
            else
                txtOutput.Text += "[Result] Can't find the key\r\n";

            txtOutput.Text += @"======================================";
            txtOutput.Text += @"===================================" + "\r\n";
        }

        /// <summary>
        /// Step [4] deletes the control's CLSID registration and, first, saves the file path that
        /// DeleteFiles needs. It must run before DeleteFiles, because once the key is gone the path
        /// can no longer be read.
        /// </summary>
        private void DeleteOCX()
        {

            // For ActiveX Control  //CmnWebClient
            // HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{C3F78F93-81E0-4790-8173-9790816BD54B}\InprocServer32
            string strOCXPath = @"SOFTWARE\Classes\";

            if (_is64bit)
                strOCXPath = string.Format(@"{0}Wow6432Node\",
                                            strOCXPath);

            strOCXPath = string.Format(@"{0}CLSID\{1}",
                strOCXPath, _strRegiKey);

            txtOutput.Text += string.Format("[4] {0}\r\n", strOCXPath);

            // The default value of the InprocServer32 subkey holds the path of the in-process
            // server file, which is the ocx itself.
            string strInProcPath = string.Format(@"{0}\InprocServer32", strOCXPath);

            RegistryKey regiOCX = Registry.LocalMachine.OpenSubKey(strInProcPath,
               RegistryKeyPermissionCheck.ReadWriteSubTree);
            // SET DEFAULT : CMNWEBCLIENT INSTALLED PATH
            string strOCXFile = "";
            if (regiOCX != null)
            {
                strOCXFile = Convert.ToString(regiOCX.GetValue(""));
                regiOCX.Close();

                // Convert.ToString turns a missing value into an empty string, and an empty value
                // leaves _strInstalledFile as it was. Because the field lives on the form, a later
                // click reuses the path found by an earlier one.
                if (strOCXFile != null && strOCXFile.Length > 0)
                    _strInstalledFile = strOCXFile;
            }

            // DeleteSubKeyTree throws ArgumentException when the key does not exist. That case is
            // swallowed, and the result line below is written in either case.
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(strOCXPath);
            }
            catch (ArgumentException)
            { }

            txtOutput.Text += "[Result] Delete.\r\n";

            txtOutput.Text += @"======================================";
            txtOutput.Text += @"===================================" + "\r\n";

        }

        /// <summary>
        /// Step [5] deletes files in three passes: the folder named by the registry path captured
        /// in step [4], then fixed folders on the system drive under DORLALIO and under WELROZA.
        /// The fixed passes run even when no registry path was found.
        /// </summary>
        private void DeleteFiles()
        {
            txtOutput.Text += "[5] Finding files...\r\n";

            string strDirPath = "";

            // If step [4] found no path in this click or in an earlier one, the registry-based
            // pass is skipped.
            if (_strInstalledFile != null && _strInstalledFile.Length > 0)
            {
                // Only the folder holding the ocx is taken, and when it is the control's own
                // that whole folder is deleted recursively. For example,
                // C:\X\CmnWebClient\CmnWebClient.ocx gives C:\X\CmnWebClient.
                strDirPath = Path.GetDirectoryName(_strInstalledFile);

                // GetDirectoryName returns null for a root path, so both the null check and
                // Directory.Exists must pass before anything is touched.
                if (strDirPath != null && Directory.Exists(strDirPath))
                {
                    try
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(strDirPath);

                        // clear read-only attribute
                        FileInfo[] subFiles = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);

                        foreach (FileInfo subFile in subFiles)
                        {
                            // A recursive Directory.Delete fails on read-only files, so every
                            // attribute is reset first. An UnauthorizedAccessException or an
                            // IOException, such as a file still in use, is written to the log.
                            subFile.Attributes = FileAttributes.Normal;
                        }

                        // Prevent from WebCtrlFile Driver Delete

                        int nIndex = strDirPath.IndexOf("WebCtrlFile", StringComparison.OrdinalIgnoreCase);

                        // The IndexOf check ignores case and matches anywhere in the path.
                        // Attributes are already cleared even when deletion is skipped. Only the
                        // control's own folder, named after it or kept under WELROZA or DORLALIO,
                        // is deleted; from any other, shared, folder only the control's file is.
                        if (nIndex == -1)
                        {
                            // For example, C:\Windows\System32\CmnWebClient.ocx gives the folder
                            // name System32, which does not match CmnWebClient, and the parent
                            // name Windows, so only the ocx file is deleted. A path that contains
                            // webctrlfile in any case never gets this far.
                            string strParentDir = Path.GetFileName(Path.GetDirectoryName(strDirPath));
                            if (string.Equals(Path.GetFileName(strDirPath),
                                    Path.GetFileNameWithoutExtension(_strInstalledFile), StringComparison.OrdinalIgnoreCase)
                                || string.Equals(strParentDir, "WELROZA", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(strParentDir, "DORLALIO", StringComparison.OrdinalIgnoreCase))
                                Directory.Delete(strDirPath, true);
                            else
                                File.Delete(_strInstalledFile);
                        }
                    }
                    catch(UnauthorizedAccessException err)
                    { txtOutput.Text += string.Format("[Error] {0}\r\n", err.Message); }
                    catch(IOException err)
                    { txtOutput.Text += string.Format("[Error] {0}\r\n", err.Message); }
                    
                }
            }

            // Delete OCX Files
            // Get the path from DORLALIO or WELROZA directory on the SystemDrive.
            string strDrive = System.Environment.ExpandEnvironmentVariables(
                "%SystemDrive%");

            // %SystemDrive% expands to a drive such as "C:", giving
            // C:\DORLALIO\CmnWebClient\CmnWebClient.ocx. GetDirectoryName then leaves
            // C:\DORLALIO\CmnWebClient, which is removed whether or not the registry named it.
            strDirPath = string.Format(@"{0}\DORLALIO\CmnWebClient\CmnWebClient.ocx", strDrive);
            strDirPath = Path.GetDirectoryName(strDirPath);

            // The try is placed inside the existence check, so a missing folder writes nothing to
            // the log, while a failure writes an [Error] line and lets the next pass run.
            if (strDirPath != null && Directory.Exists(strDirPath))
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(strDirPath);

                    // clear read-only attribute
                    FileInfo[] subFiles = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);

                    foreach (FileInfo subFile in subFiles)
                    {
                        subFile.Attributes = FileAttributes.Normal;
                    }

                    // The recursive delete also removes subfolders, whose files were all cleared
                    // to Normal by the loop above.
                    Directory.Delete(strDirPath, true);
                }
                catch(UnauthorizedAccessException err)
                { txtOutput.Text += string.Format("[Error] {0}\r\n", err.Message); }
                catch(IOException err)
                { txtOutput.Text += string.Format("[Error] {0}\r\n", err.Message); }
                
            }

            // This is the same fixed location as above, under WELROZA instead of DORLALIO.
            strDirPath = string.Format(@"{0}\WELROZA\CmnWebClient\CmnWebClient.ocx", strDrive);
            strDirPath = Path.GetDirectoryName(strDirPath);

            if (strDirPath != null && Directory.Exists(strDirPath))
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(strDirPath);

                    // clear read-only attribute
                    FileInfo[] subFiles = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);

                    foreach (FileInfo subFile in subFiles)
                    {
                        subFile.Attributes = FileAttributes.Normal;
                    }

                    Directory.Delete(strDirPath, true);
                }
                catch(UnauthorizedAccessException err)
                { txtOutput.Text += string.Format("[Error] {0}\r\n", err.Message); }
                catch(IOException err)
                { txtOutput.Text += string.Format("[Error] {0}\r\n", err.Message); }
            }

            // This line is written whether or not any pass deleted something or logged an error.
            txtOutput.Text += "[Result] Delete files\r\n";

            txtOutput.Text += @"======================================";
            txtOutput.Text += @"===================================" + "\r\n";
        }

        /// <summary>
        /// Choosing No does nothing and leaves the previous log on screen.
        /// </summary>
        private void btnRemove_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Are you sure to remove it?", "Confirm",
                    System.Windows.Forms.MessageBoxButtons.YesNo)
                == DialogResult.Yes)
            {
                // Assigning the text here, instead of appending, starts a fresh log for each run.
                if (_is64bit)
                    txtOutput.Text = "64Bit Process.\r\n";
                else
                    txtOutput.Text = "32Bit Process.\r\n";

                txtOutput.Text += @"======================================";
                txtOutput.Text += @"===================================" + "\r\n";


                // The steps run in sequence on the UI thread with no try around them, so an
                // exception thrown inside a step stops the steps after it.
                DeleteActiveXControlInfo();

                DeleteAddonSetting();

                DeleteAddonStats();

                // DeleteOCX must stay before DeleteFiles, because it fills _strInstalledFile from
                // the registry just before removing that key.
                DeleteOCX();

                DeleteFiles();

                txtOutput.Text += "Remove complete!!!!!!!!!";
            }
        }
    }
}
