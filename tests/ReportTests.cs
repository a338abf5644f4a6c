/*
 * Tests btnReport. Two UploadServer listeners on free loopback ports stand in for the servers
 * named by ApiURL and DevApiURL, and each stores uploads in its own folder under the install root.
 * A test first runs the checks, then fills in the username and notes, clicks the button, and
 * checks which message boxes opened and which files arrived.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace FaxServiceTester.Tests
{
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the registry is already
        /// cleared when the URLs are set below.
        /// </summary>
        private readonly StandInInstall _install = new StandInInstall();
        private readonly string _apiFolder;
        private readonly string _devFolder;
        private readonly HttpListener _api;
        private readonly HttpListener _dev;

        public ReportTests()
        {
            _apiFolder = Path.Combine(_install.Root, "api");
            _devFolder = Path.Combine(_install.Root, "dev");
            int apiPort = FreePort();
            int devPort = FreePort();
            // Start creates each folder, so Directory.GetFiles works even when nothing was
            // uploaded.
            _api = UploadServer.Program.Start(apiPort, _apiFolder);
            _dev = UploadServer.Program.Start(devPort, _devFolder);
            _install.SetFax("ApiURL", "http://127.0.0.1:" + apiPort);
            _install.SetFax("DevApiURL", "http://127.0.0.1:" + devPort);
        }

        public void Dispose()
        {
            // Stopping the listeners makes GetContext fail, which ends their serving threads.
            _api.Stop();
            _dev.Stop();
            _install.Dispose();
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick an unused port, which is read back and released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Form1 CheckedForm(string username)
        {
            Form1 form = new Form1();
            FormDriver.ShowAndRunChecks(form);
            // Both text boxes are private fields, reached through FormDriver.Control by
            // reflection.
            FormDriver.Control<TextBox>(form, "txtSkypeHandle").Text = username;
            FormDriver.Control<TextBox>(form, "textBox2").Text = "my notes";
            return form;
        }

        [Fact]
        public void EmptyUsernameIsRefused()
        {
            Form1 form = CheckedForm("");

            // An empty username is refused with one "Error" box, and nothing reaches either
            // server.
            Assert.Equal(new[] { "Error" }, FormDriver.Click(form, "btnReport"));
            Assert.Empty(Directory.GetFiles(_apiFolder));
            Assert.Empty(Directory.GetFiles(_devFolder));
            form.Dispose();
        }

        [Fact]
        public void TestersReportToTheDevServerOthersToTheApiServer()
        {
            foreach (string username in new[] { "tester_one", "jane doe" })
            {
                // A successful report closes the tool, so each pass runs on a thread of its own.
                FormDriver.OnOwnThread(delegate ()
                {
                    Form1 form = CheckedForm(username);
                    string report = FormDriver.Control<TextBox>(form, "textBox1").Text;

                    Assert.Equal(new[] { "Done" }, FormDriver.Click(form, "btnReport"));
                    // The server names the file "<username>_<type>", and the type sent is
                    // TEST_REPORT; "tester_one" is expected on the dev server and "jane doe" on
                    // the API server.
                    string stored = Path.Combine(username == "tester_one" ? _devFolder : _apiFolder, username + "_TEST_REPORT");
                    // The upload holds the whole report, followed by a Notes section with the
                    // typed notes.
                    Assert.StartsWith(report, File.ReadAllText(stored));
                    Assert.EndsWith("\r\nNotes: \r\nmy notes", File.ReadAllText(stored));
                    Assert.True(form.IsDisposed);
                });
            }
            // After both passes each server holds exactly one file.
            Assert.Single(Directory.GetFiles(_apiFolder));
            Assert.Single(Directory.GetFiles(_devFolder));
        }

        [Fact]
        public void UnreachableServerGivesTheErrorAndTheToolStaysOpen()
        {
            // A freshly freed port has no listener, so the upload fails.
            _install.SetFax("ApiURL", "http://127.0.0.1:" + FreePort());
            Form1 form = CheckedForm("jane doe");

            Assert.Equal(new[] { "Error" }, FormDriver.Click(form, "btnReport"));
            // The report stops at the sending line, and the form stays shown.
            Assert.EndsWith("Sending data to support team...\r\n", FormDriver.Control<TextBox>(form, "textBox1").Text);
            Assert.Empty(Directory.GetFiles(_apiFolder));
            Assert.False(form.IsDisposed);
            Assert.True(form.Visible);
            form.Dispose();
        }
    }
}
