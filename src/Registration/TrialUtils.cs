/*
 * Builds the trial link URL for the installed product's UI language. It keeps LCID_US when there
 * is no install entry, the language code is empty, or the code does not parse. Example: code
 * "1031" selects 1031, while "de-DE" fails int parsing and keeps LCID_US.
 */
using TaldaTor.Shared.LocationConfiguration;
using System.Globalization;

namespace InstallerLib.Registration
{
    public static class TrialUtils
    {
        private const int LCID_US = 1033;
        public static string GetTrialLink()
        {
            int productLCID = LCID_US;
            var installEntry = InstallerLib.RegistryManager.Default.GetFTMInstallEntry(false);
            if (installEntry != null && !string.IsNullOrEmpty(installEntry.LanguageUICode))
            {
                int lcidDetected;
                if (int.TryParse(installEntry.LanguageUICode, out lcidDetected))
                {
                    productLCID = lcidDetected;
                }
            }
            // GetCultureInfo throws CultureNotFoundException for an LCID it does not know.
            using (var locationSet = LocationProvider.Current.CreateLocationSet(CultureInfo.GetCultureInfo(productLCID)))
            {
                return locationSet.FamilyTreeMakerTrialLinkURL.AbsoluteUri;
            }
        }
    }
}
