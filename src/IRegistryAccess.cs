/*
 * Declares a contract for Windows registry work: deleting, opening or creating a subkey by hive
 * and 32/64-bit view, then reading or writing values by name alone.
 */
using Microsoft.Win32;

namespace InstallerLib
{
    /// <summary>
    /// Hides this interface from COM even if the assembly is COM-visible.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IRegistryAccess
    {
        void DeleteSubkey(RegistryHive key, RegistryView view, string subkey);
        bool OpenSubkey(RegistryHive key, RegistryView view, string subkey);
        bool CreateSubkey(RegistryHive key, RegistryView view, string subkey);
        object GetKeyValue(string keyName);
        object GetKeyValue(string keyName, object defaultValue);
        void SetKeyValue(string keyName, object keyValue, RegistryValueKind valueKind);
        void CloseKey();
    }
}
