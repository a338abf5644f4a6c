/*
 * Checks that showing Form1 runs the checks and fills the report with the CPU line and a process
 * listing. The assembly attribute turns off parallel test runs, because all the tests share the
 * registry keys, APPDATA and FormDriver's caption list.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaxServiceTester.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShownRunsTheChecksIntoTheReport()
        {
            Form1 form = new Form1();
            string report = FormDriver.ShowAndRunChecks(form);

            Assert.Contains("Tests done", report);
            Match cpu = Regex.Match(report, @"CPU: .* cores: (\d+) type: .* (\d+) speed: \d+\r\n");
            Assert.True(cpu.Success, report);
            // The core count must lie between 1 and the number of logical processors.
            Assert.InRange(int.Parse(cpu.Groups[1].Value), 1, Environment.ProcessorCount);
            // The data width must match the bitness of the operating system.
            Assert.Equal(Environment.Is64BitOperatingSystem ? "64" : "32", cpu.Groups[2].Value);
            Assert.Contains("Process listing:\r\n", report);
            Assert.Contains("\r\n " + Process.GetCurrentProcess().ProcessName, report);
            // The report button is expected to be enabled once the checks are done.
            Assert.True(FormDriver.Control<Button>(form, "btnReport").Enabled);
            form.Dispose();
        }
    }
}
