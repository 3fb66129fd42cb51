/*
 * Declares int-backed enums for a registration flow: its steps, the outcome of each service's
 * sign-up, and which expiration card was shown.
 */
namespace InstallerLib.Registration
{
    /// <summary>
    /// Members have no explicit values, so they count up from 0; inserting one renumbers every
    /// later member.
    /// </summary>
    public enum RegistrationSteps : int { Registration, LinkToDNA, Login, ThankYouAfterLogin, FSLogin, TreeVaultLogin, AfterCreateAccount,
        TreeVaultWebViewRegister, GotoAncestry, GotoFamilySearch, Done, PreviewTreeVault, WebViewAboutTV, ConnectToTreeVault };
    public enum RegistrationResult : int { NotRegistered, Registered, Postponed, Skipped, NotIntereset };
    public enum TVRegistrationResult : int { NotRegistered, Registered, Postponed, NotInterested };
    public enum AncestryRegistrationResult : int { NotRegistered, Registered, Postponed, NotInterested};
    public enum FSRegistrationResult : int { NotRegistered, Registered, Postponed, NotInterested };
    public enum TVExpirationCardShown : int { None, AboutToExpire, Expired };
}
