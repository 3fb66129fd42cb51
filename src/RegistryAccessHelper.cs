/*
 * Creates a new RegistryAccess on each call, so callers do not share an open key.
 */
namespace InstallerLib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class RegistryAccessHelper
    {
        public static IRegistryAccess CreateInstance()
        {
            return new RegistryAccess();
        }
    }
}
