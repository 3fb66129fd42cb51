/*
 * Checks that a form survives a round trip through its field dictionary, and how dictionary values
 * are read back into flags.
 */
using System.Collections.Generic;
using InstallerLib.Registration;
using Xunit;

namespace InstallerLib.Tests
{
    public class RegistrationFormTests
    {
        [Fact]
        public void FormRoundTripsThroughDictionary()
        {
            FTMRegistrationForm form = FTMRegistrationForm.CreateDefault();
            form.FirstName = "  Ann ";
            form.LastName = " ";
            form.Email = "ann@example.org ";
            form.Country = "DE";
            form.RegistrationAgreement = true;
            form.Newsletter = false;

            // Flags become the strings "True" and "False", and names come back trimmed, so the
            // blank " " returns empty.
            Dictionary<string, string> fields = form.ToDictionary();
            var read = new FTMRegistrationForm(fields);

            Assert.Equal("True", fields["c_privacy"]);
            Assert.Equal("False", fields["c_iaminterested29_enews"]);
            Assert.Equal("Ann", read.FirstName);
            Assert.Equal(string.Empty, read.LastName);
            Assert.Equal("ann@example.org", read.Email);
            Assert.Equal("DE", read.Country);
            Assert.True(read.RegistrationAgreement);
            // Never set above, so it is true because CreateDefault leaves it true.
            Assert.True(read.FreeUpdates);
            Assert.False(read.Newsletter);
        }

        [Fact]
        public void FlagIsTrueOnlyForTrueInAnyCase()
        {
            // "TRUE" reads as set while "1" does not. Keys absent from the dictionary read false
            // for flags and null for names.
            var read = new FTMRegistrationForm(new Dictionary<string, string>
            {
                { "c_privacy", "TRUE" },
                { "c_send_mc_ftm", "1" },
            });

            Assert.True(read.RegistrationAgreement);
            Assert.False(read.SchoolGroupLicenses);
            Assert.False(read.Newsletter);
            Assert.Null(read.FirstName);
        }
    }
}
