/*
 * Declares path-based file existence and text reads; ComVisible(false) hides the interface from
 * COM.
 */
namespace InstallerLib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IFileAccess
    {
        bool Exists(string path);
        string ReadAllText(string path);
        string[] ReadAllLines(string path);
    }
}
