/*
 * Checks RegistryUtil's reads and writes against a key under HKCU. xUnit builds a new instance for
 * each test and disposes it afterward, so the constructor and Dispose delete that key around every
 * test.
 */
using System;
using FaxServiceTester.Utils;
using Microsoft.Win32;
using Xunit;

namespace FaxServiceTester.Tests
{
    public class RegistryUtilTests : IDisposable
    {
        private const string TestKey = @"Software\FaxServiceTester.Tests";

        public RegistryUtilTests()
        {
            // With false, deleting a key that is absent does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
        }

        [Fact]
        public void MissingKeyOrValueGivesTheDefault()
        {
            RegistryUtil.WriteToRegistry(Registry.CurrentUser, TestKey, "Present", "x");

            Assert.Equal("default", RegistryUtil.ReadFromRegistry(Registry.CurrentUser, TestKey + @"\Missing\Deeper", "Present", "default"));
            Assert.Equal("default", RegistryUtil.ReadFromRegistry(Registry.CurrentUser, TestKey, "Absent", "default"));
            // The int overload also falls back to its default for a missing key or value.
            Assert.Equal(999, RegistryUtil.ReadFromRegistry(Registry.CurrentUser, TestKey + @"\Missing\Deeper", "Present", 999));
            Assert.Equal(999, RegistryUtil.ReadFromRegistry(Registry.CurrentUser, TestKey, "Absent", 999));
        }

        [Fact]
        public void IntReadOfAStringValueGivesTheDefault()
        {
            RegistryUtil.WriteToRegistry(Registry.CurrentUser, TestKey, "Number", "5");

            // A value written as the string "5" is not turned into 5; the int read gives the
            // default.
            Assert.Equal(999, RegistryUtil.ReadFromRegistry(Registry.CurrentUser, TestKey, "Number", 999));
        }

        [Fact]
        public void WriteToRegistryCreatesAMissingPath()
        {
            // Both missing levels, A and B, are created by the write.
            RegistryUtil.WriteToRegistry(Registry.CurrentUser, TestKey + @"\A\B", "Name", "value");

            Assert.Equal("value", RegistryUtil.ReadFromRegistry(Registry.CurrentUser, TestKey + @"\A\B", "Name", "default"));
        }
    }
}
