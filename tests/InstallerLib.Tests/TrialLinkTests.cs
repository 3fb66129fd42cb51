/*
 * Checks that the trial link follows the LanguageUICode stored under the product's HKLM key in the
 * 32-bit view. It also checks the link used when the value is not a code or the key is missing.
 */
using System;
using InstallerLib.Registration;
using Microsoft.Win32;
using Xunit;

namespace InstallerLib.Tests
{
    public class TrialLinkTests
    {
        private const string InstallPath = @"SOFTWARE\The Software GarriVik Company\FTM";

        [Fact]
        public void TrialLinkFollowsTheInstalledLanguage()
        {
            // A fixed base address makes the expected links exact.
            Environment.SetEnvironmentVariable("LOCATION_BASE_URL", "http://localhost/");
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (RegistryKey key = baseKey.CreateSubKey(InstallPath))
                    {
                        key.SetValue("LanguageUICode", "1031");
                    }
                    Assert.Equal("http://localhost/trial/de-DE", TrialUtils.GetTrialLink());

                    using (RegistryKey key = baseKey.CreateSubKey(InstallPath))
                    {
                        key.SetValue("LanguageUICode", "German");
                    }
                    // A non-numeric value falls back to en-US, the same link given after the
                    // finally block removes the key.
                    Assert.Equal("http://localhost/trial/en-US", TrialUtils.GetTrialLink());
                }
                finally
                {
                    baseKey.DeleteSubKeyTree(InstallPath, false);
                }
                Assert.Equal("http://localhost/trial/en-US", TrialUtils.GetTrialLink());
            }
        }
    }
}
