using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share the current user's registry and files, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallerLib.Tests
{
    /// <summary>
    /// Clears what RegistrationTools keeps under the current user, so each test starts from nothing.
    /// </summary>
    internal static class TestState
    {
        // Spelled as RegistrationTools spells it: Mono keeps one cached key per spelling.
        public const string UserDataPath = @"System\\Components\\{C36FF387-CB42-405C-893F-91C64618193C}";

        public static string CompanyFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\The Software GarriVik Company";
            }
        }

        public static void Reset()
        {
            RegistryAccessHelper.CreateInstance().DeleteSubkey(RegistryHive.CurrentUser, RegistryView.Registry32, UserDataPath);
            foreach (string name in new[] { @"\UInfoFtm7E1.dic", @"\UInfoFtm7E8.dat" })
            {
                File.Delete(CompanyFolder + name);
            }
        }
    }
}
