/*
 * Checks the registration state that RegistrationTools keeps under the current user: the saved
 * result, the partner results, the welcome-wizard flag and the per-uid expiration-card flags. It
 * also checks the system id derived from the machine's ProductId. Each test starts from the state
 * that TestState.Reset clears.
 */
using System;
using InstallerLib.Registration;
using Microsoft.Win32;
using Xunit;

namespace InstallerLib.Tests
{
    public class RegistryStateTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public RegistryStateTests()
        {
            TestState.Reset();
        }

        [Fact]
        public void SkipAndPostponeAreStoredAndReadBack()
        {
            // With nothing stored, the saved result reads NotRegistered.
            Assert.Equal(RegistrationResult.NotRegistered, RegistrationTools.SavedRegistrationResult);

            RegistrationTools.SkipRegistration();
            Assert.Equal(RegistrationResult.Skipped, RegistrationTools.SavedRegistrationResult);

            // A later call replaces the earlier state rather than adding to it.
            RegistrationTools.PostponeRegistration();
            Assert.Equal(RegistrationResult.Postponed, RegistrationTools.SavedRegistrationResult);
        }

        [Fact]
        public void PartnerStatesReadBackUnderTheirOwnNames()
        {
            RegistrationTools.AncestryRegistrationResult = AncestryRegistrationResult.Registered;
            RegistrationTools.FamilySearchRegistrationResult = FSRegistrationResult.Postponed;
            RegistrationTools.TreeVaultRegistrationResult = TVRegistrationResult.NotInterested;
            RegistrationTools.TreeVaultAccountActivated = 1;
            RegistrationTools.RegistrationStateInfo = RegistrationTools.RegistrationStateInfoType.Trial;

            Assert.Equal(AncestryRegistrationResult.Registered, RegistrationTools.AncestryRegistrationResult);
            Assert.Equal(FSRegistrationResult.Postponed, RegistrationTools.FamilySearchRegistrationResult);
            Assert.Equal(TVRegistrationResult.NotInterested, RegistrationTools.TreeVaultRegistrationResult);
            Assert.Equal(1, RegistrationTools.TreeVaultAccountActivated);
            // Setting the partner states leaves the product's own saved result untouched.
            Assert.Equal(RegistrationResult.NotRegistered, RegistrationTools.SavedRegistrationResult);
            // A Trial state counts as a subscription; New_Account below does not.
            Assert.True(RegistrationTools.AncestryAccountHasSubscription());

            RegistrationTools.RegistrationStateInfo = RegistrationTools.RegistrationStateInfoType.New_Account;
            Assert.False(RegistrationTools.AncestryAccountHasSubscription());
        }

        [Fact]
        public void WelcomeWizardFlagIsStoredAsOneOrZero()
        {
            // Reads false before anything is stored, then follows each write.
            Assert.False(RegistrationTools.TV2WelcomeWizardShown);

            RegistrationTools.TV2WelcomeWizardShown = true;
            Assert.True(RegistrationTools.TV2WelcomeWizardShown);

            RegistrationTools.TV2WelcomeWizardShown = false;
            Assert.False(RegistrationTools.TV2WelcomeWizardShown);
        }

        [Fact]
        public void ExpirationCardFlagIsKeptPerUid()
        {
            RegistrationTools.SetTVExpirationCardShownFlag("user-a", TVExpirationCardShown.AboutToExpire);
            RegistrationTools.SetTVExpirationCardShownFlag("user-b", TVExpirationCardShown.Expired);

            Assert.Equal(TVExpirationCardShown.AboutToExpire, RegistrationTools.GetTVExpirationCardShownFlag("user-a"));
            Assert.Equal(TVExpirationCardShown.Expired, RegistrationTools.GetTVExpirationCardShownFlag("user-b"));
            // A uid that was never set reads None, and setting one uid leaves the other uid's flag
            // as it was.
            Assert.Equal(TVExpirationCardShown.None, RegistrationTools.GetTVExpirationCardShownFlag("user-c"));
        }

        [Fact]
        public void SystemIdIsTheGuidOfTheProductIdsMD5()
        {
            // Writes ProductId into the 64-bit view of HKLM; the finally block puts the machine's
            // own value back.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            // Spelled as RegistrationTools spells it: Mono keeps one cached key per spelling.
            using (RegistryKey key = baseKey.CreateSubKey(@"SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                object machineProductId = key.GetValue("ProductId");
                try
                {
                    // The MD5 of "abc" is 900150983cd24fb0d6963f7d28e17f72.
                    key.SetValue("ProductId", "abc");
                    // The expected Guid is the MD5 bytes in the order new Guid(byte[]) reads them:
                    // 90 01 50 98 becomes 98500190, 3c d2 becomes d23c, 4f b0 becomes b04f, and
                    // the last eight bytes stay as they are.
                    Assert.Equal(new Guid("98500190-d23c-b04f-d696-3f7d28e17f72"), RegistrationTools.GetSystemId());

                    key.DeleteValue("ProductId");
                    // Without a ProductId there is no system id.
                    Assert.Null(RegistrationTools.GetSystemId());
                }
                finally
                {
                    // Restores a value only if one existed; otherwise the deletion above stands.
                    if (machineProductId != null)
                    {
                        key.SetValue("ProductId", machineProductId);
                    }
                }
            }
        }
    }
}
