/*
 * Builds a throwaway install for the tests: a unique temp folder with an install directory and an
 * APPDATA tree, plus the registry keys the tool reads. The constructor clears the keys and writes
 * InstallDir and PortalURL, tests add values and files through the helpers, and Dispose clears the
 * keys again and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using FaxServiceTester.Utils;
using Microsoft.Win32;

namespace FaxServiceTester.Tests
{
    /// <summary>
    /// A fax install laid out in a temp folder, with APPDATA pointed at its profiles tree and the
    /// product's and Skype's registry keys cleared, then removed again.
    /// </summary>
    internal sealed class StandInInstall : IDisposable
    {
        public const string FaxKey = @"Software\Galvira Software\Fax";
        public const string PolicyKey = @"SOFTWARE\Policies\Skype\Phone";
        public const string SkypeClsidKey = @"Software\Classes\Skype4COM.Application\CLSID";
        public const string SkypeId = "{11111111-2222-3333-4444-555555555555}";

        /// <summary>
        /// A GUID in "N" format, 32 hex digits, keeps each instance's folder apart from leftovers.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "faxtest-" + Guid.NewGuid().ToString("N"));
        public readonly string InstallDir;

        public StandInInstall()
        {
            InstallDir = Path.Combine(Root, "install");
            Directory.CreateDirectory(InstallDir);
            // APPDATA is set for the whole process, so profile paths resolve under Root; the tests
            // run one at a time.
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "appdata"));
            // Clearing first removes keys left by an earlier run that did not reach Dispose.
            ClearRegistry();
            SetFax("InstallDir", InstallDir);
            SetFax("PortalURL", "http://localhost/");
        }

        public string ProfilePath(string profile, string file)
        {
            // Nested two-argument Combine calls build Root/appdata/.../Profiles/profile/file.
            return Path.Combine(Path.Combine(Path.Combine(Path.Combine(Root, "appdata"), @"Galvira Software\Fax\Profiles"), profile), file);
        }

        public string Write(string path, string text)
        {
            // Parent folders are created, so any depth of path can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void WriteScanner(string script)
        {
            // The scanner is a shell script with a shebang line, so the tool can start it as a
            // process.
            string path = Write(Path.Combine(InstallDir, "ScanFax.exe"), "#!/bin/sh\n" + script + "\n");
            // Waiting for chmod makes the script executable before the test runs the checks.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        public void SetFax(string name, string value)
        {
            RegistryUtil.WriteToRegistry(Registry.CurrentUser, FaxKey, name, value);
        }

        public void Dispose()
        {
            ClearRegistry();
            // Deletes the folder recursively, including every file the tests wrote.
            Directory.Delete(Root, true);
        }

        private static void ClearRegistry()
        {
            Registry.CurrentUser.DeleteSubKeyTree(FaxKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(SkypeClsidKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            // Both the plain and the Wow6432Node CLSID keys are removed, since tests write either
            // one.
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + SkypeId, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"Wow6432Node\CLSID\" + SkypeId, false);
        }
    }
}
