/*
 * Runs a diagnostic pass over the local fax client install and uploads the collected log to a
 * support endpoint. RunTests runs first when the form is shown and again on each Check click. It
 * logs system data, registry values, a COM object probe, a ping, a scanner check, profile and
 * preference files and log files, all through LogStr into the read-only textBox1. btnReport_Click
 * then writes that text plus the user's notes to a temp file and posts it with TimeoutWebClient.
 * _installdir, _skype and the username box are set during the run and read later, so Report is
 * enabled only after a run has finished.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;
using WMI_ProcessorInformation;
using System.Reflection;
using FaxServiceTester.Utils;

namespace FaxServiceTester
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox textBox1;

        /// <summary>
        /// Held by the form but not read or written by any method shown here.
        /// </summary>
        private object _drmInstance = null;

        /// <summary>
        /// Late-bound COM instance stored by TestSkype4Com after a successful Version call;
        /// SkypeHandle reads it and Dispose drops the reference.
        /// </summary>
        private object _skype = null;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSkypeHandle;
        private System.Windows.Forms.Button btnReport;
        private System.Windows.Forms.Button btnCheck;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private IContainer components;

        /// <summary>
        /// WebClient subclass whose only change is the per-request timeout and redirect setting
        /// applied in GetWebRequest.
        /// </summary>
        private class TimeoutWebClient : WebClient
        {
            /// <summary>
            /// Milliseconds, copied onto every request this client creates; the field starts at
            /// 60000, so it is one minute unless set.
            /// </summary>
            public int TimeOut
            {
                set { this._timeOut = value; }
                get { return this._timeOut; }
            }
            /// <summary>
            /// Called by WebClient for each upload or download, so every request gets the current
            /// TimeOut and follows redirects when it is HTTP.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = this._timeOut;
                if (request is HttpWebRequest) ((HttpWebRequest)request).AllowAutoRedirect = true;
                return request;
            }
            private int _timeOut = 60000;
        }

        /// <summary>
        /// Divider written between report sections and before the user's notes in the uploaded
        /// file.
        /// </summary>
        private string _seperator = "----------------------------------------------------------------------------------------------------------------";
        /// <summary>
        /// Filled from the registry in RunTests; stays empty when the run fails before that read.
        /// </summary>
        private string _installdir = "";

        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Combine keeps any existing callback and adds this one; a multicast delegate returns
            // the result of the last handler invoked, which is ValidateRemoteCertificate.
            ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)Delegate.Combine(ServicePointManager.ServerCertificateValidationCallback, new RemoteCertificateValidationCallback(ValidateRemoteCertificate));
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS handshake reported no policy errors at
        /// all.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only on an explicit Dispose, not from the finalizer path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }


                //release COM objects
                if (_skype != null)
                {
                    // Only drops the form's reference to the COM object; no explicit release call
                    // is made here.
                    _skype = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtSkypeHandle = new System.Windows.Forms.TextBox();
            this.btnReport = new System.Windows.Forms.Button();
            this.btnCheck = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.textBox1.Location = new System.Drawing.Point(4, 5);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(616, 310);
            this.textBox1.TabIndex = 0;
            this.textBox1.Enter += new System.EventHandler(this.textBox1_Enter);
            // 
            // textBox2
            // 
            this.textBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox2.Location = new System.Drawing.Point(4, 393);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox2.Size = new System.Drawing.Size(616, 56);
            this.textBox2.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 330);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(122, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Your DorroLor username:";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // txtSkypeHandle
            // 
            this.txtSkypeHandle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSkypeHandle.Location = new System.Drawing.Point(4, 346);
            this.txtSkypeHandle.Name = "txtSkypeHandle";
            this.txtSkypeHandle.Size = new System.Drawing.Size(616, 20);
            this.txtSkypeHandle.TabIndex = 6;
            // 
            // btnReport
            // 
            this.btnReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnReport.Location = new System.Drawing.Point(511, 464);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(102, 49);
            this.btnReport.TabIndex = 9;
            this.btnReport.Text = "Report";
            this.btnReport.UseVisualStyleBackColor = true;
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnCheck
            // 
            this.btnCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCheck.Location = new System.Drawing.Point(403, 464);
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.Size = new System.Drawing.Size(102, 49);
            this.btnCheck.TabIndex = 8;
            this.btnCheck.Text = "Check";
            this.btnCheck.UseVisualStyleBackColor = true;
            this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1, 377);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(179, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "You may enter additional notes here:";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(625, 525);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnReport);
            this.Controls.Add(this.btnCheck);
            this.Controls.Add(this.txtSkypeHandle);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FaxServiceTester";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Single-threaded apartment is needed for WinForms and for creating the COM object in
        /// TestSkype4Com.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Registered before Run so exceptions thrown on the UI thread show a message box with
            // the stack trace instead of the default dialog.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            Application.Run(new Form1());
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message + "\r\n" + e.Exception.StackTrace);
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Shown fires after the form is first displayed, so the log box is visible while the tests
        /// fill it.
        /// </summary>
        private void Form1_Shown(object sender, System.EventArgs e)
        {
            MessageBox.Show("The tests will start now. Please stand by while tests are in progress, this could take some minutes.", "FaxServiceTester", MessageBoxButtons.OK, MessageBoxIcon.Information);
            RunTests();
        }

        /// <summary>
        /// Runs on the UI thread; the DoEvents calls between steps let the window repaint and show
        /// progress while each step blocks.
        /// </summary>
        private void RunTests()
        {
            Cursor = System.Windows.Forms.Cursors.WaitCursor;
            textBox1.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            // Report stays disabled while tests run so a partial log cannot be uploaded.
            btnReport.Enabled = false;
            textBox1.Text = "";
            LogStr("Starting tests");
            // These three locals start empty so the second block still receives a string when the
            // registry block throws early.
            string clsid = "";
            string vers = "";
            string faxpath = "";
            try
            {
                PrintSystemInformation();
                Application.DoEvents();
                LogStr(_seperator);
                LogStr("Registry:");

                _installdir = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "InstallDir", "");
                string faxexe = Path.Combine(_installdir, "fax.exe");
                LogStr("Fax.exe: " + faxexe);
                vers = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "InstalledVersion", "");
                clsid = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "ToolGUID", "");
                // GetDirectoryName of the combined path yields the install folder; with an empty
                // InstallDir it is empty, and the later steps that take faxpath then fail inside
                // their own try blocks.
                faxpath = Path.GetDirectoryName(faxexe);
                LogStr("DowloadedUpdate: " + RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "DownloadedUpdate", ""));
                LogStr("ExtraID: " + RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "ExtraID", ""));
                LogStr("FileToUpload: " + RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "FileToUpload", ""));
                LogStr("InstalledVersion: " + vers);
                LogStr("LastDRM: " + RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "LastDRM", ""));
                LogStr("Log: " + RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "Log", ""));
                LogStr("FaxPath: " + faxpath);
                LogStr("PortalURL: " + RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "PortalURL", ""));
                LogStr("ToolGUID: " + clsid);
                LogStr(_seperator);

                LogStr("Skype Registry Keys: ");
                // 999 is the fallback value passed in for each policy value read here.
                int DisableApi = RegistryUtil.ReadFromRegistry(Registry.LocalMachine, @"SOFTWARE\Policies\Skype\Phone", "DisableApi", 999);
                int DisableFileTransfer = RegistryUtil.ReadFromRegistry(Registry.LocalMachine, @"SOFTWARE\Policies\Skype\Phone", "DisableFileTransfer", 999);
                LogStr("DisableApi: " + DisableApi);
                LogStr("DisableFileTransfer: " + DisableFileTransfer);
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }

            // Each step catches its own errors, so a failing step does not skip the remaining
            // steps.
            try
            {
                TestSkype4Com();
                Application.DoEvents();
                ListExtraFiles(faxpath);
                Application.DoEvents();
                PingServer();
                Application.DoEvents();

                TestScanner(faxpath);
                Application.DoEvents();
                PrintFaxLog();
                Application.DoEvents();
                PrintFaxSettings(faxpath);
                Application.DoEvents();
                AppendLogFiles(faxpath);
                Application.DoEvents();
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
            LogStr(_seperator);
            LogStr("Tests done");
            // Restores the cursors set at the start; the form also starts with a wait cursor from
            // InitializeComponent.
            Cursor = System.Windows.Forms.Cursors.Arrow;
            textBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
            btnReport.Enabled = true;
            MessageBox.Show("Tests done. Please fill in your DorroLor username and click on \"Report\" to submit the result of the tests to our support team.", "Fax Tester", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        //get Fax settings from the users preferences and the global preferences
        private void PrintFaxSettings(string path)
        {
            try
            {
                LogStr(_seperator);
                StringBuilder sb = new StringBuilder(260);
                // Fills sb with the path of the shell folder chosen by the constant; 260
                // characters is the buffer the call may write into.
                SHGetSpecialFolderPath(IntPtr.Zero, sb, 0x001a, false);
                string Appdata = sb.ToString();
                Appdata = Path.Combine(Appdata, @"Galvira Software\Fax\Profiles");

                string[] folders = Directory.GetDirectories(Appdata);
                foreach (string folder in folders)
                {
                    string profilefile = Path.Combine(folder, "prefs.js");
                    LogStr("Users Preferences (" + profilefile + "):");
                    if (File.Exists(profilefile))
                    {
                        // Normalises line endings for the TextBox: "a\nb\r\nc" becomes "a\nb\nc"
                        // and then "a\r\nb\r\nc"; without the first Replace, an existing CRLF
                        // would turn into CR CR LF.
                        LogStr(File.ReadAllText(profilefile).Replace("\r\n", "\n").Replace("\n", "\r\n"));
                    }
                    else
                    {
                        LogStr("not found! in " + Appdata);
                    }
                }
                string s = Path.Combine(path, @"defaults\preferences\fax.js");
                LogStr("Global Preferences (" + s + "):");
                // A missing global file throws here and is reported by the catch below.
                LogStr(File.ReadAllText(s).Replace("\r\n", "\n").Replace("\n", "\r\n"));
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }

        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Logs OS, browser and CPU details, then one sorted, de-duplicated line per running
        /// process.
        /// </summary>
        private void PrintSystemInformation()
        {
            try
            {
                LogStr(_seperator);
                LogStr("OS Version: " + Environment.OSVersion.ToString());
                LogStr("IE Version: " + RegistryUtil.ReadFromRegistry(Registry.LocalMachine, @"\Software\Microsoft\Internet Explorer", "Version", "<not found>"));
                LogStr("CPU: " + WMI_Processor_Information.GetCpuCaption() + " cores: " + WMI_Processor_Information.GetCpuCores() + " type: " + WMI_Processor_Information.GetCpuManufacturer() + " " + WMI_Processor_Information.GetCpuDataWidth() + " speed: " + WMI_Processor_Information.GetCpuClockSpeed());
                LogStr(_seperator);
                LogStr("Process listing:");
                Process[] allProcesses = Process.GetProcesses();
                List<string> processes = new List<string>();
                foreach (Process p in allProcesses)
                {
                    // The entry starts as just the process name so something is still logged when
                    // version lookup fails.
                    string pfile = p.ProcessName;
                    try
                    {
                        // MainModule can throw for processes the tool may not inspect; the empty
                        // catch keeps whatever pfile held at that point.
                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(p.MainModule.FileName);
                        pfile += " (";
                        if (myFileVersionInfo.FileVersion != null) pfile += myFileVersionInfo.FileVersion + " ";
                        pfile += p.MainModule.FileVersionInfo.FileDescription + " from " + p.MainModule.FileVersionInfo.CompanyName + ")";
                    }
                    catch { }
                    // Several instances of the same executable produce identical strings, so for
                    // example three identical entries collapse to one line.
                    if (!processes.Contains(pfile))
                        processes.Add(pfile);
                }
                processes.Sort();
                foreach (string p in processes)
                {
                    LogStr(" " + p);
                }
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Same profile walk as PrintFaxSettings, but dumping each profile's fax.log.
        /// </summary>
        private void PrintFaxLog()
        {
            try
            {
                LogStr(_seperator);
                StringBuilder sb = new StringBuilder(260);
                SHGetSpecialFolderPath(IntPtr.Zero, sb, 0x001a, false);
                string Appdata = sb.ToString();
                Appdata = Path.Combine(Appdata, @"Galvira Software\Fax\Profiles");

                string[] folders = Directory.GetDirectories(Appdata);
                foreach (string folder in folders)
                {
                    string logfile = Path.Combine(folder, "fax.log");
                    LogStr("Logfile (" + logfile + "):");
                    if (File.Exists(logfile))
                    {
                        LogStr(File.ReadAllText(logfile).Replace("\r\n", "\n").Replace("\n", "\r\n"));
                    }
                    else
                    {
                        LogStr("not found! in " + Appdata);
                    }
                }
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Starts ScanFax.exe with -check from the install folder and logs its exit code as the
        /// scanner result.
        /// </summary>
        private void TestScanner(string path)
        {
            LogStr(_seperator);
            LogStr("Testing Scanner:");
            try
            {
                Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = path + "\\ScanFax.exe";
                p.StartInfo.Arguments = "-check";
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.CreateNoWindow = true;
                bool sRet = p.Start();
                if (sRet)
                {
                    // Waits up to five seconds; a process still running then is killed and a
                    // timeout is logged instead of an exit code.
                    if (p.WaitForExit(5000))
                        LogStr("ScannerAvailable returns: " + p.ExitCode);
                    else
                    {
                        p.Kill();
                        LogStr("Error: ScanFax TIMEOUT");
                    }
                }
                else
                {
                    LogStr("Error starting ScanFax process");
                }
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Appends the full text of log files found directly in the install folder; subfolders are
        /// not searched.
        /// </summary>
        private void AppendLogFiles(string path)
        {
            try
            {
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(path);
                System.IO.FileInfo[] files = dir.GetFiles();
                // Only an empty folder produces this message; a folder holding files but none
                // matching the extension test logs nothing.
                if (files.Length == 0) LogStr(_seperator + System.Environment.NewLine + "No logfile found");
                foreach (System.IO.FileInfo file in files)
                    if ((file.Attributes != System.IO.FileAttributes.Directory) && (file.Extension.Contains(".log")))
                    {
                        LogStr(_seperator);
                        LogStr("Logfile: " + file.Name + " (" + file.FullName + "):" + Environment.NewLine);
                        using (StreamReader sr = File.OpenText(file.FullName))
                        {
                            LogStr(sr.ReadToEnd());
                        }
                    }
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }


        /// <summary>
        /// Lists every file in the install folder with its file version, when present, and last
        /// write time.
        /// </summary>
        private void ListExtraFiles(string path)
        {
            try
            {
                LogStr(_seperator);
                LogStr("Extra Files listing:");
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(path);
                System.IO.FileInfo[] files = dir.GetFiles();

                foreach (System.IO.FileInfo file in files)
                {
                    string s = " " + file.Name + " (";
                    // GetVersionInfo works for non-executables too; FileVersion is then null and
                    // only the change time is shown.
                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(file.FullName);
                    if (myFileVersionInfo.FileVersion != null) s += "Version: " + myFileVersionInfo.FileVersion + " ";
                    s += "changed: " + file.LastWriteTime + ")";
                    LogStr(s);
                }
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Locates the COM server through the registry and logs its version, then creates the
        /// object and reads its version and current user handle.
        /// </summary>
        private void TestSkype4Com()
        {
            LogStr(_seperator);
            LogStr("Testing Skype4Com:");
            String ComDLLPath = "";
            //examine registry, find out COM DLL class id *and* localtion.
            try
            {
                // The CLSID is read from the per-user class registration and then looked up under
                // the merged ClassesRoot view.
                string ID = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Classes\Skype4COM.Application\CLSID", "", "");
                LogStr("Skype4Com CLSID: " + ID);
                ComDLLPath = RegistryUtil.ReadFromRegistry(Registry.ClassesRoot, @"CLSID\" + ID + @"\InprocServer32", "", "");
                if (ComDLLPath == "")
                {
                    // Falls back to the 32-bit registry view when the native view has no
                    // InprocServer32 entry for that CLSID.
                    ComDLLPath = RegistryUtil.ReadFromRegistry(Registry.ClassesRoot, @"Wow6432Node\CLSID\" + ID + @"\InprocServer32", "", "");
                }
                LogStr("Skype4Com location: " + ComDLLPath);
                // An empty or missing path makes GetVersionInfo throw, and the catch below then
                // returns before any COM activation is tried.
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(ComDLLPath);
                LogStr("Skype4Com version: " + myFileVersionInfo.FileVersion);
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message);
                return;
            }

            //now initialize by specified CLSID
            try
            {
                // Uses a fixed CLSID rather than the one read above; passing true makes an
                // unregistered class throw instead of returning null.
                Type skypeType = Type.GetTypeFromCLSID(new Guid("830690FC-BF2F-47A6-AC2D-330BCB402664"), true);
                object skypeInstance = Activator.CreateInstance(skypeType);
                // Late-bound property read through IDispatch, so no interop assembly is required.
                object Version = skypeType.InvokeMember("Version", BindingFlags.Instance | BindingFlags.GetProperty, null, skypeInstance, null);
                LogStr("Skype Version: " + Version.ToString());

                // Stored only after Version succeeded, so SkypeHandle never sees a half-created
                // instance from this path.
                _skype = skypeInstance;
                // Pre-fills the username box with the handle reported by the COM object; the user
                // can still edit it before reporting.
                txtSkypeHandle.Text = SkypeHandle;

                LogStr("Current Skype Handle is: " + txtSkypeHandle.Text);
            }
            catch (Exception ex)
            {
                LogStr("unable to load Skype4Com: " + ex.Message + "\r\n" + ex.StackTrace);
                if (ex.InnerException != null) LogStr("InnerException: " + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
            }
        }

        /// <summary>
        /// Late-bound read of CurrentUserHandle; any failure, including _skype still being null,
        /// yields an empty string.
        /// </summary>
        private string SkypeHandle
        {
            get
            {
                try
                {
                    return _skype.GetType().InvokeMember("CurrentUserHandle", BindingFlags.GetProperty, null, _skype, null).ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Pings the host part of the portal URL and logs the round trip time or the failure
        /// status.
        /// </summary>
        private void PingServer()
        {
            LogStr(_seperator);
            // This reads the value under the name that is logged as "PortalURL" above, as a
            // case-sensitive store needs. The fixed default is used only when the value is
            // absent.
            string sPortalURL = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "PortalURL", "https://portal.faxservice.example");
            try
            {
                // An unparsable registry value throws here and is logged by the catch.
                Uri myURI = new Uri(sPortalURL);
                LogStr("Pinging Server: " + myURI.Host);
                System.Net.NetworkInformation.Ping myPing = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions myPingOptions = new System.Net.NetworkInformation.PingOptions();
                // Five-second timeout with a 32-byte zero payload; only the host is pinged, so the
                // URL's scheme, port and path do not matter.
                System.Net.NetworkInformation.PingReply myPingReply = myPing.Send(myURI.Host, 5000, new byte[32], myPingOptions);
                if (myPingReply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    LogStr("Server responded in " + myPingReply.RoundtripTime + "ms");
                }
                else
                {
                    LogStr("Error: " + myPingReply.Status);
                }
            }
            catch (Exception exc)
            {
                LogStr("Exception occurred: " + exc.Message + "\r\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Every test step writes through here; the whole Text is reassigned on each call, and the
        /// caret is moved to the end so the box scrolls to the newest line.
        /// </summary>
        private void LogStr(string sText)
        {
            try
            {
                // Any failure while appending is swallowed so logging can never abort a test step.
                textBox1.Text += sText + "\r\n";
                textBox1.Select(textBox1.Text.Length, 1);
                textBox1.ScrollToCaret();
            }
            catch
            {
            }
        }

        delegate string StringDelegate();

        /// <summary>
        /// Requires a username, writes the log plus notes to a temp file named after it, and
        /// uploads that file.
        /// </summary>
        private void btnReport_Click(object sender, System.EventArgs e)
        {
            if (txtSkypeHandle.Text == "")
            {
                MessageBox.Show("Please enter your DorroLor username first!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtSkypeHandle.Focus();
                return;
            }

            btnReport.Enabled = false;
            string sEmptyFile = null;
            string sTempFile = null;
            try
            {
                // GetTempFileName creates an empty file; the upload file is a second name built
                // from it, so both must be deleted afterwards.
                sEmptyFile = Path.GetTempFileName();
                sTempFile = sEmptyFile + ".def";
                // For example "tmp1A.tmp" with username "alice" gives "tmp1A.tmp.def.alice" in the
                // same temp folder.
                sTempFile = sTempFile + "." + txtSkypeHandle.Text;
                string s = textBox1.Text;
                s = s + "\r\n" + _seperator;
                s += "\r\nNotes: ";
                s = s + "\r\n" + textBox2.Text;
                File.WriteAllText(sTempFile, s);

                LogStr("Sending data to support team...");
                // The timeout subclass is used so a stalled upload fails after its TimeOut instead
                // of waiting indefinitely.
                WebClient client = new TimeoutWebClient();
                // Two listed usernames send their reports to the test endpoint (DevApiURL). Every
                // other username goes to the production endpoint (ApiURL).
                switch (txtSkypeHandle.Text)
                {
                    case "tester_one":
                    case "tester_two":
                        // The endpoint base comes from the registry value, with the fixed URL as
                        // fallback; the username is URL-encoded into the query string.
                        client.UploadFile(RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "DevApiURL", "https://dev-api.faxservice.example") + "/Internal/UploadErrorReport?username=" + HttpUtility.UrlEncode(txtSkypeHandle.Text) + "&type=TEST_REPORT", sTempFile);
                        break;
                    default:
                        // Same request as the test branch, but based on the ApiURL value.
                        client.UploadFile(RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Galvira Software\Fax", "ApiURL", "https://api.faxservice.example") + "/Internal/UploadErrorReport?username=" + HttpUtility.UrlEncode(txtSkypeHandle.Text) + "&type=TEST_REPORT", sTempFile);
                        break;
                }

                LogStr("...done");

                MessageBox.Show("The report has been sent to our support team." + "\r\n" + "Thank you!" + "\r\n\r\n" + "This tool will close now.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // After a successful upload the tool closes. On failure it stays open, with Report
                // enabled again, so the user can correct the name and retry or send the log by
                // other means.
                Application.Exit();
            }
            catch (Exception)
            {
                // Re-enabled so the user can retry after the error.
                btnReport.Enabled = true;
                MessageBox.Show("An error occured when sending the data." + "\r\n" + "Please send the contents of the log to support@faxservice.example" + "\r\n" + "Thank you!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                // Both temp files are removed once the upload is done or has failed. File.Exists
                // is false for a name that is no valid path.
                if (File.Exists(sEmptyFile)) File.Delete(sEmptyFile);
                // Application.Exit returns after posting the close, so this cleanup still runs on
                // the success path.
                if (File.Exists(sTempFile)) File.Delete(sTempFile);
            }
        }

        private void groupBox2_Enter(object sender, System.EventArgs e)
        {
        }

        private void btnSend_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Clears the log and runs the whole test sequence again.
        /// </summary>
        private void btnCheck_Click(object sender, System.EventArgs e)
        {
            RunTests();
        }

        private void label1_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Moves focus to the username box whenever the read-only log box would receive it.
        /// </summary>
        private void textBox1_Enter(object sender, System.EventArgs e)
        {
            ActiveControl = txtSkypeHandle;
        }
    }
}
