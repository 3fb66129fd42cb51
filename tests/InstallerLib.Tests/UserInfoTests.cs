/*
 * Checks that SaveUserInfo and LoadUserInfo round-trip a string dictionary through a file, and
 * that a file holding another type loads as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using InstallerLib.Registration;
using Xunit;

namespace InstallerLib.Tests
{
    public class UserInfoTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance; Dispose deletes it along with its contents.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "user.dic");

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void UserInfoRoundTrips()
        {
            // Includes a null value, which must survive the round trip.
            var info = new Dictionary<string, string> { { "t_firstname", "Ann" }, { "l_country", null } };

            RegistrationTools.SaveUserInfo(info, path);

            Assert.Equal(info, RegistrationTools.LoadUserInfo(path));
        }

        [Fact]
        public void FileOfAnotherTypeLoadsAsNull()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, new Dictionary<string, int> { { "t_firstname", 1 } });
            }

            // For a dictionary of the wrong type, LoadUserInfo returns null instead of throwing.
            Assert.Null(RegistrationTools.LoadUserInfo(path));
        }
    }
}
