/*
 * Wraps RegistryKey behind IRegistryAccess and holds one open key at a time. OpenSubkey or
 * CreateSubkey opens a key in the given hive and view, the value calls read and write that key,
 * and CloseKey releases it. A call to open must succeed before any value call.
 */
using Microsoft.Win32;

namespace InstallerLib
{
    /// <summary>
    /// IRegistryAccess over RegistryKey. It holds the key that was opened or created last for the
    /// value calls, until CloseKey or until another key is opened.
    /// </summary>
    internal class RegistryAccess : IRegistryAccess
    {
        private RegistryKey openedKey;

        public void DeleteSubkey(RegistryHive key, RegistryView view, string subkey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                baseKey.DeleteSubKeyTree(subkey, false);
            }
        }

        public bool OpenSubkey(RegistryHive key, RegistryView view, string subkey)
        {
            return OpenKey(key, view, subkey, false);
        }

        public bool CreateSubkey(RegistryHive key, RegistryView view, string subkey)
        {
            return OpenKey(key, view, subkey, true);
        }

        private bool OpenKey(RegistryHive key, RegistryView view, string subkey, bool create)
        {
            // Releases the key held before, so opening a second key does not leave the first
            // handle open.
            CloseKey();
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                // The subkey handle outlives the base key that is disposed here. OpenSubKey yields
                // null for a missing key, which the result reports as false.
                openedKey = create ? baseKey.CreateSubKey(subkey) : baseKey.OpenSubKey(subkey);
            }
            return openedKey != null;
        }

        public object GetKeyValue(string keyName)
        {
            // Throws NullReferenceException when no key is open.
            return openedKey.GetValue(keyName);
        }

        public object GetKeyValue(string keyName, object defaultValue)
        {
            return openedKey.GetValue(keyName, defaultValue);
        }

        public void SetKeyValue(string keyName, object keyValue, RegistryValueKind valueKind)
        {
            openedKey.SetValue(keyName, keyValue, valueKind);
        }

        public void CloseKey()
        {
            if (openedKey != null)
            {
                openedKey.Close();
                openedKey = null;
            }
        }
    }
}
