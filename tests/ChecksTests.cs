/*
 * Runs Form1's start-up checks against a StandInInstall and asserts on the report they write into
 * textBox1. FormDriver returns that text once the closing message box appears. Each test first
 * lays out registry values, files and a shell-script scanner, so that the report lines can be
 * predicted. The using block then clears the registry keys and deletes the temp folder, even when
 * an assertion fails.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FaxServiceTester.Utils;
using Microsoft.Win32;
using Xunit;

namespace FaxServiceTester.Tests
{
    public class ChecksTests
    {
        [Fact]
        public void ReportShowsEverySectionOfTheInstall()
        {
            using (StandInInstall install = new StandInInstall())
            {
                // Each value is stored as its own name plus "-value", so one loop below can check
                // every line.
                string[] values = { "DownloadedUpdate", "ExtraID", "FileToUpload", "InstalledVersion", "LastDRM", "Log", "ToolGUID" };
                foreach (string name in values)
                    install.SetFax(name, name + "-value");
                // The policy values live under LocalMachine; 1 and 0 are expected verbatim in the
                // report.
                using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(StandInInstall.PolicyKey))
                {
                    policy.SetValue("DisableApi", 1, RegistryValueKind.DWord);
                    policy.SetValue("DisableFileTransfer", 0, RegistryValueKind.DWord);
                }
                string skypeDll = Path.Combine(install.Root, "Skype4COM.dll");
                File.Copy(typeof(Form1).Assembly.Location, skypeDll);
                // The report follows the chain from the CLSID under the user's classes to the
                // InprocServer32 path under ClassesRoot.
                RegistryUtil.WriteToRegistry(Registry.CurrentUser, StandInInstall.SkypeClsidKey, "", StandInInstall.SkypeId);
                RegistryUtil.WriteToRegistry(Registry.ClassesRoot, @"CLSID\" + StandInInstall.SkypeId + @"\InprocServer32", "", skypeDll);
                File.Copy(typeof(Form1).Assembly.Location, Path.Combine(install.InstallDir, "fax.exe"));
                install.Write(Path.Combine(install.InstallDir, "update.log"), "update log line");
                // The scanner exits with 3 when called with -check, and the report is expected to
                // show that code.
                install.WriteScanner("[ \"$1\" = -check ] && exit 3");
                install.Write(install.ProfilePath("default", "fax.log"), "fax log line");
                install.Write(install.ProfilePath("default", "prefs.js"), "user_pref(\"a\", 1);");
                install.Write(Path.Combine(install.InstallDir, @"defaults/preferences/fax.js"), "pref(\"global\", 2);");

                string report = FormDriver.ShowAndRunChecks(new Form1());

                Assert.Contains("Fax.exe: " + Path.Combine(install.InstallDir, "fax.exe") + "\r\n", report);
                foreach (string name in values)
                    Assert.Contains(name.Replace("DownloadedUpdate", "DowloadedUpdate") + ": " + name + "-value\r\n", report);
                Assert.Contains("FaxPath: " + install.InstallDir + "\r\n", report);
                Assert.Contains("PortalURL: http://localhost/\r\n", report);
                Assert.Contains("DisableApi: 1\r\nDisableFileTransfer: 0\r\n", report);

                Assert.Contains("Skype4Com CLSID: " + StandInInstall.SkypeId + "\r\nSkype4Com location: " + skypeDll + "\r\nSkype4Com version: 1.0.0.0\r\n", report);
                Assert.Contains("unable to load Skype4Com", report);

                // The executable is listed with a version and change time, the text log with a
                // change time only.
                Assert.Matches(@"\r\n fax\.exe \(Version: 1\.0\.0\.0 changed: [^)]+\)\r\n", report);
                Assert.Matches(@"\r\n update\.log \(changed: [^)]+\)\r\n", report);

                Assert.Contains("Pinging Server: localhost\r\nServer responded in ", report);
                Assert.Contains("ScannerAvailable returns: 3\r\n", report);
                Assert.Contains("Logfile (" + install.ProfilePath("default", "fax.log") + "):\r\nfax log line\r\n", report);
                Assert.Contains("Users Preferences (" + install.ProfilePath("default", "prefs.js") + "):\r\nuser_pref(\"a\", 1);\r\n", report);
                Assert.Contains("):\r\npref(\"global\", 2);\r\n", report);
                // Environment.NewLine precedes the extra "\r\n", so the expected text matches
                // whatever newline the platform uses.
                Assert.Contains("Logfile: update.log (" + Path.Combine(install.InstallDir, "update.log") + "):" + Environment.NewLine + "\r\nupdate log line\r\n", report);
                Assert.DoesNotContain("Exception occurred", report);
            }
        }

        [Fact]
        public void FaultsOfOneSectionLeaveTheOthersRunning()
        {
            using (StandInInstall install = new StandInInstall())
            {
                install.SetFax("PortalURL", "not a url");
                RegistryUtil.WriteToRegistry(Registry.CurrentUser, StandInInstall.SkypeClsidKey, "", StandInInstall.SkypeId);
                // The CLSID is registered only under Wow6432Node, and the location is still
                // expected to be found there.
                RegistryUtil.WriteToRegistry(Registry.ClassesRoot, @"Wow6432Node\CLSID\" + StandInInstall.SkypeId + @"\InprocServer32", "", typeof(Form1).Assembly.Location);
                // The scanner sleeps 10 seconds, longer than the tool waits, so a TIMEOUT error is
                // expected instead of an exit code.
                install.WriteScanner("exec sleep 10");
                // Profile "nolog" has preferences but no fax.log, giving "not found!" for its log.
                install.Write(install.ProfilePath("nolog", "prefs.js"), "user_pref(\"b\", 1);");
                install.Write(Path.Combine(install.InstallDir, "defaults/preferences/fax.js"), "pref(\"global\", 2);");
                install.Write(Path.Combine(install.InstallDir, "scan.log"), "scan log line");

                string report = FormDriver.ShowAndRunChecks(new Form1());

                // The constructor cleared the policy key and this test writes none, so both values
                // show the default 999.
                Assert.Contains("DisableApi: 999\r\nDisableFileTransfer: 999\r\n", report);
                Assert.Contains("Skype4Com location: " + typeof(Form1).Assembly.Location + "\r\nSkype4Com version: 1.0.0.0\r\n", report);
                Assert.Contains("Error: ScanFax TIMEOUT\r\n", report);
                Assert.Contains("Logfile (" + install.ProfilePath("nolog", "fax.log") + "):\r\nnot found! in ", report);
                Assert.Contains("user_pref(\"b\", 1);\r\n", report);
                Assert.Contains("pref(\"global\", 2);\r\n", report);
                Assert.Contains("scan log line\r\n", report);
            }
        }

        [Fact]
        public void EmptyInstallFolderHasNoLogfile()
        {
            using (StandInInstall install = new StandInInstall())
            {
                string report = FormDriver.ShowAndRunChecks(new Form1());

                // With only InstallDir and PortalURL set and an empty install folder, no log is
                // found.
                Assert.Contains("No logfile found\r\n", report);
            }
        }

        [Fact]
        public void CheckRunsTheTestsAgainIntoAClearedReport()
        {
            using (StandInInstall install = new StandInInstall())
            {
                Form1 form = new Form1();
                FormDriver.ShowAndRunChecks(form);

                // After the first run, btnCheck starts the checks again and waits for the closing
                // box anew.
                string report = FormDriver.RunUntilTestsDone(form, FormDriver.Control<Button>(form, "btnCheck").PerformClick);

                // A single "Starting tests" and a single "Tests done" show that the report was
                // cleared rather than appended to.
                Assert.Single(Regex.Matches(report, "Starting tests"));
                Assert.Single(Regex.Matches(report, "Tests done"));
                form.Dispose();
            }
        }
    }
}
