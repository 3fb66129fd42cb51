using Microsoft.Win32;

namespace InstallerLib
{
    /// <summary>
    /// Reads the installed product's entry under HKLM.
    /// </summary>
    public class RegistryManager
    {
        private const string FTMInstallPath = @"SOFTWARE\The Software GarriVik Company\FTM";

        public static readonly RegistryManager Default = new RegistryManager();

        /// <summary>
        /// Returns null when the install key is missing in the chosen view.
        /// </summary>
        public FTMInstallEntry GetFTMInstallEntry(bool use64BitView)
        {
            IRegistryAccess reg = RegistryAccessHelper.CreateInstance();
            if (!reg.OpenSubkey(RegistryHive.LocalMachine, use64BitView ? RegistryView.Registry64 : RegistryView.Registry32, FTMInstallPath))
            {
                return null;
            }
            try
            {
                return new FTMInstallEntry { LanguageUICode = reg.GetKeyValue("LanguageUICode") as string };
            }
            finally
            {
                reg.CloseKey();
            }
        }
    }

    public class FTMInstallEntry
    {
        public string LanguageUICode;
    }
}
