/*
 * Holds the registration form fields and converts them to and from a string dictionary keyed by
 * the form's field names. The constructor reads such a dictionary and ToDictionary writes one
 * back. Bool fields travel as "True"/"False" text, which the constructor parses
 * case-insensitively, so a round trip keeps each value apart from the trimming of names and email.
 * CreateDefault gives a blank form with the four opt-ins on.
 */
using System.Collections.Generic;
namespace InstallerLib.Registration
{
    /// <summary>
    /// A struct, so assigning or passing it copies all fields; changes made to a copy do not reach
    /// the original.
    /// </summary>
    public struct FTMRegistrationForm
    {
        #region Fields

        public const string FirstNameKey = "t_firstname";
        public const string LastNameKey = "t_lastname";
        public const string EmailKey = "t_email";
        public const string CountryKey = "l_country";
        public const string L_stateKey = "l_state";
        public const string OtherCountryKey = "t_country_other";

        // We do not use it in the installer, but we should save values for other programs.
        private const string L_productPrevKey = "l_product_prev";

        // How we sen the result data to registration system ("checkbox" controls in the bottom part of the page )
        private const string C_send_mc_ftmKey = "c_send_mc_ftm";
        private const string C_iaminterested29_availableKey = "c_iaminterested29_available";
        private const string C_iaminterested29_winKey = "c_iaminterested29_win";
        private const string C_iaminterested29_enewsKey = "c_iaminterested29_enews";
        private const string C_privacyKey = "c_privacy";

        #endregion

        public string FirstName;
        public string LastName;
        public string Email;
        public string Country;
        public string State;
        public string PrevVersion;
        public string OtherCountry;
        public bool RegistrationAgreement;
        public bool SchoolGroupLicenses;
        public bool NewProductAnnouncments;
        public bool FreeUpdates;
        public bool Newsletter;

        /// <summary>
        /// regInfo must not be null. A missing text key leaves its field null. A flag is true only
        /// when its value lowercases to "true", so "True" and "TRUE" count, while "1" or a missing
        /// key gives false.
        /// </summary>
        public FTMRegistrationForm(Dictionary<string, string> regInfo)
        {
            regInfo.TryGetValue(FirstNameKey, out FirstName);
            regInfo.TryGetValue(LastNameKey, out LastName);
            regInfo.TryGetValue(EmailKey, out Email);
            regInfo.TryGetValue(CountryKey, out Country);
            regInfo.TryGetValue(L_stateKey, out State);
            // The private previous-product key is read here and written back by ToDictionary, so
            // its value passes through a load and save unchanged.
            regInfo.TryGetValue(L_productPrevKey, out PrevVersion);
            regInfo.TryGetValue(OtherCountryKey, out OtherCountry);
            RegistrationAgreement = regInfo.ContainsKey(C_privacyKey) ? regInfo[C_privacyKey].ToLower().Equals("true") : false;
            SchoolGroupLicenses = regInfo.ContainsKey(C_send_mc_ftmKey) ? regInfo[C_send_mc_ftmKey].ToLower().Equals("true") : false;
            NewProductAnnouncments = regInfo.ContainsKey(C_iaminterested29_availableKey) ? regInfo[C_iaminterested29_availableKey].ToLower().Equals("true") : false;
            Newsletter = regInfo.ContainsKey(C_iaminterested29_enewsKey) ? regInfo[C_iaminterested29_enewsKey].ToLower().Equals("true") : false;
            FreeUpdates = regInfo.ContainsKey(C_iaminterested29_winKey) ? regInfo[C_iaminterested29_winKey].ToLower().Equals("true") : false;
        }

        public Dictionary<string, string> ToDictionary()
        {
            // Names and email are trimmed, and null or blank becomes empty. Country, state,
            // previous version and other-country pass through and may be null. Flags become "True"
            // or "False", which SendRegistrationForm turns into 1 or drops.
            return new Dictionary<string, string>
            {
                { FirstNameKey, string.IsNullOrWhiteSpace(FirstName) ? string.Empty : FirstName.Trim() },
                { LastNameKey, string.IsNullOrWhiteSpace(LastName) ? string.Empty : LastName.Trim() },
                { EmailKey, string.IsNullOrWhiteSpace(Email) ? string.Empty : Email.Trim() },
                { CountryKey, Country },
                { L_stateKey, State },
                { L_productPrevKey, PrevVersion },
                { OtherCountryKey, OtherCountry },
                { C_privacyKey, RegistrationAgreement.ToString() },
                { C_send_mc_ftmKey, SchoolGroupLicenses.ToString() },
                { C_iaminterested29_availableKey, NewProductAnnouncments.ToString() },
                { C_iaminterested29_enewsKey, Newsletter.ToString() },
                { C_iaminterested29_winKey, FreeUpdates.ToString() }
            };
        }

        public static FTMRegistrationForm CreateDefault()
        {
            // String fields stay null; only the agreement starts unchecked.
            return new FTMRegistrationForm
            {
                SchoolGroupLicenses = true,
                NewProductAnnouncments = true,
                Newsletter = true,
                FreeUpdates = true,
                RegistrationAgreement = false,
            };
        }
    }
}
