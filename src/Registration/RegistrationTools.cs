/*
 * Sends the user's registration form to a server and keeps registration state for the user.
 * SendRegistrationForm saves the form dictionary to a hidden binary file and marks the stored
 * result. It then downloads an XML config naming the post address and the success address, and
 * posts the form through SubmitHTML. When that fails, the encoded body is kept in a hidden file
 * that CheckRegistrationInfoAndSendIfNeedAsync later resends and deletes on success. Status flags
 * live as DWORD values under one subkey of HKEY_CURRENT_USER; getters read them through the shared
 * _registryAccess, while most setters open the key with Microsoft.Win32.Registry directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
namespace InstallerLib.Registration
{
    public class RegistrationTools
    {
        /// <summary>
        /// Stored as an int under the State value. 0 (Skipped) is also what a missing value or key
        /// reads as, and Get14DayTrialUserState sends each member's name.
        /// </summary>
        public enum RegistrationStateInfoType
        {
            Skipped = 0,
            Trial,
            No_Trial,
            New_Account,
        }

        /// <summary>
        /// NoConnect means the config download or the body write failed; InvalidResult covers an
        /// empty form and a post that did not end on the success address.
        /// </summary>
        public enum SendRegistrationResult
        {
            Succeed,
            NoConnect,
            InvalidResult,
        }

        /// <summary>
        /// Every registry read in this class except GetSystemId first opens RegistryDataPath on
        /// this one instance.
        /// </summary>
        private static IRegistryAccess _registryAccess = RegistryAccessHelper.CreateInstance();
        /// <summary>
        /// Config parsed from the downloaded XML: post is the address the form is posted to, okurl
        /// the address that marks success, refInfo the Referer header, and data text appended to
        /// the body.
        /// </summary>
        private class RegistrationInfo
        {
            public string data;
            public string okurl;
            public string post;
            public string refInfo;

            /// <summary>
            /// All four must be non-blank. A config whose root matched but lacked a child fails
            /// here, so SendRegistrationForm reports InvalidResult rather than NoConnect.
            /// </summary>
            public bool IsValid()
            {
                return !String.IsNullOrWhiteSpace(data) && !String.IsNullOrWhiteSpace(okurl) && !String.IsNullOrWhiteSpace(post) && !String.IsNullOrWhiteSpace(refInfo);
            }
        }

        /// <summary>
        /// Limits LoadUserInfo's deserialization to a string dictionary and the types it is
        /// serialized with, including the default string comparer. Any other type, or a type from
        /// an assembly other than mscorlib, throws SerializationException, which LoadUserInfo turns
        /// into null.
        /// </summary>
        private sealed class UserInfoSerializationBinder : SerializationBinder
        {
            private static readonly Type[] sAllowedTypes =
            {
                typeof(Dictionary<string, string>),
                typeof(KeyValuePair<string, string>),
                typeof(KeyValuePair<string, string>[]),
                typeof(string),
                EqualityComparer<string>.Default.GetType(),
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = null;
                // Only the part before the first comma is compared, so any mscorlib version and
                // key token passes this check; Type.GetType with false returns null instead of
                // throwing.
                if (assemblyName != null && assemblyName.Split(',')[0].Trim() == "mscorlib")
                {
                    type = Type.GetType(typeName + ", " + assemblyName, false);
                }
                if (type == null || Array.IndexOf(sAllowedTypes, type) < 0)
                {
                    throw new SerializationException("Unexpected type in user info: " + typeName);
                }
                return type;
            }
        }

        private const string kInfoRegistryValueName = "Info2019";
        private const string kStateRegistryValueName = "State";
        private const string kFSRegistryValueName = "FamilySearch";
        private const string kTVRegistryValueName = "TreeVault";
        private const string kTVAccountActivatedValueName = "TVAccountActivatedValueName";
        private const string kAncRegistryValueName = "Ancestry";
        private const string kTV2WelcomeWizardShownValueName = "TV20WW"; // If you rename this flag, please double check that you changed all other places in FMT and installer code
        /// <summary>
        /// One subkey under HKEY_CURRENT_USER holds every value name above plus the per-user card
        /// flags.
        /// </summary>
        private const string RegistryDataPath = @"System\\Components\\{C36FF387-CB42-405C-893F-91C64618193C}";

        /// <summary>
        /// Fire-and-forget: the task's result is discarded, and any exception it throws is not
        /// observed by the caller.
        /// </summary>
        public static void SendRegistrationFormAsync(Dictionary<string, string> userInfo)
        {
            Task.Factory.StartNew(
                ()=>
                    {
                        SendRegistrationForm(userInfo);
                    }
                );
        }

        /// <summary>
        /// Order matters: the dictionary and the stored result are saved before any network call,
        /// so they persist even when sending fails. A null or empty form returns InvalidResult and
        /// saves nothing.
        /// </summary>
        public static SendRegistrationResult SendRegistrationForm(Dictionary<string, string> userInfo)
        {
            if (userInfo == null || userInfo.Count == 0)
            {
                return SendRegistrationResult.InvalidResult;
            }

            SaveRegistrationInfo(userInfo);
            // A stored NotIntereset choice is kept; any other stored result becomes Registered.
            if (SavedRegistrationResult != RegistrationResult.NotIntereset)
            {
                SavedRegistrationResult = RegistrationResult.Registered;
            }
            StringBuilder sb = new StringBuilder();
            // Builds the urlencoded body. Empty values are dropped, exactly "True" becomes 1,
            // "False" in any case is dropped, and values but not keys are URL-encoded. For example
            // t_firstname "Ann", c_privacy "True", c_send_mc_ftm "False" and l_state "" in that
            // order give "t_firstname=Ann&c_privacy=1"; a lowercase "true" is sent as is.
            foreach (KeyValuePair<string, string> item in userInfo)
            {
                if (!String.IsNullOrEmpty(item.Value))
                {
                    // Convert True to 1
                    string v = object.Equals(item.Value, "True") ? "1" : item.Value;
                    // Skip False
                    if (String.Compare(v, "False", StringComparison.InvariantCultureIgnoreCase) == 0)
                        continue;
                    if (sb.Length > 0)
                    {
                        sb.Append("&");
                    }
                    sb.AppendFormat("{0}={1}", item.Key, HttpUtility.UrlEncode(v));
                }
            };
            string configURL = RegistrationInfoURL;
            bool connectionFailed = false;
            // A null config, from a failed download or unusable XML, counts as a connection
            // failure and skips the post.
            RegistrationInfo regInfo = DownloadRegistrationConfig(configURL);
            if (regInfo == null)
            {
                connectionFailed = true;
            }

            bool result = false;
            if (!connectionFailed)
            {
                result = SubmitHTML(regInfo, sb.ToString(), ref connectionFailed);
            }
            if (!result)
            {
                try
                {
                    // The pending body is saved without the special keys or the config's data;
                    // SubmitHTML adds them when CheckRegistrationInfoAndSendIfNeedAsync resends
                    // it. The old file is deleted first because it was made hidden, and
                    // File.WriteAllText refuses to overwrite a hidden file. Failures here are
                    // ignored.
                    Directory.CreateDirectory(new FileInfo(RegistrationFormPath).DirectoryName);
                    if (File.Exists(RegistrationFormPath))
                    {
                        File.Delete(RegistrationFormPath);
                    }
                    File.WriteAllText(RegistrationFormPath, sb.ToString());
                    File.SetAttributes(RegistrationFormPath, File.GetAttributes(RegistrationFormPath) | FileAttributes.Hidden);
                }
                catch
                {
                }                
            }
            if (!result)
            {
                if (connectionFailed)
                {
                    return SendRegistrationResult.NoConnect;
                }
                return SendRegistrationResult.InvalidResult;
            }
            else
            {
                return SendRegistrationResult.Succeed;
            }
        }

        public static void PostponeRegistration()
        {
            SavedRegistrationResult = RegistrationResult.Postponed;
        }

        public static void SkipRegistration()
        {
            SavedRegistrationResult = RegistrationResult.Skipped;
        }

        /// <summary>
        /// Saves without an extra access rule, to the per-user path that GetRegistrationInfo reads.
        /// </summary>
        public static void SaveRegistrationInfo(Dictionary<string, string> userInfo)
        {
            SaveUserInfo(userInfo, RegistrationInfoPath, null);
        }

        /// <summary>
        /// A null dictionary is a no-op. Only IOException is swallowed; other exceptions, such as
        /// UnauthorizedAccessException, reach the caller.
        /// </summary>
        public static void SaveUserInfo(Dictionary<string, string> userInfo, string path, System.Security.AccessControl.FileSystemAccessRule fileFullAccessRule = null)
        {
            if (userInfo == null)
            {
                return;
            }
            try
            {
                // Creates the folder first. The file is hidden after writing, and the access rule,
                // when given, is added to the file's existing access list.
                Directory.CreateDirectory(new FileInfo(path).DirectoryName);
                using (FileStream stream = File.OpenWrite(path))
                {
                    SaveUserInfo(userInfo, stream);
                }
                if (fileFullAccessRule != null)
                {
                    System.Security.AccessControl.FileSecurity fSecurity = System.IO.File.GetAccessControl(path, System.Security.AccessControl.AccessControlSections.Access);
                    fSecurity.AddAccessRule(fileFullAccessRule);
                    File.SetAccessControl(path, fSecurity);
                }
                File.SetAttributes(path, File.GetAttributes(path) | System.IO.FileAttributes.Hidden);
            }
            catch (IOException ex)
            {
            }
        }

        /// <summary>
        /// Serializes the whole dictionary with BinaryFormatter; LoadUserInfo reads it back through
        /// the restricting binder.
        /// </summary>
        private static void SaveUserInfo(Dictionary<string, string> userInfo, Stream stream)
        {
            if (userInfo == null)
            {
                return;
            }
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, userInfo);
        }

        #region HTTP Parsing
        /// <summary>
        /// Returns null when the download fails or returns nothing, when the text is not XML, or
        /// when the root is not named registration in any case. Children named data, okurl, post
        /// and ref fill the fields case-insensitively; other children are ignored, and a repeated
        /// name keeps its last value.
        /// </summary>
        private static RegistrationInfo DownloadRegistrationConfig(string configURL)
        {
            RegistrationInfo regInfo = null;

            // The system proxy settings are used, so the download goes through the user's
            // configured proxy.
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            string result = String.Empty;

            WebClient webClient = new WebClient();
            webClient.Proxy = systemProxy;
            try
            {
                result = webClient.DownloadString(configURL);
            }
            catch (WebException)
            {
            }
            catch (Exception exc)
            {
            }
            finally
            {
                if (webClient != null)
                {
                    webClient.Dispose();
                }
            }
            if (!String.IsNullOrEmpty(result))
            {
                try
                {
                    XmlDocument regDoc = new XmlDocument();
                    // A null resolver stops the parser from fetching any external DTD or entity
                    // the text refers to.
                    regDoc.XmlResolver = null;
                    regDoc.LoadXml(result);
                    if (regDoc != null && regDoc.DocumentElement != null && regDoc.DocumentElement.Name.ToLower().Equals("registration"))
                    {
                        regInfo = new RegistrationInfo();
                        foreach (XmlNode element in regDoc.DocumentElement.ChildNodes)
                        {
                            string elementName = element.Name.ToLower();
                            if (elementName.Equals("data"))
                            {
                                regInfo.data = element.InnerText;
                            }
                            else if (elementName.Equals("okurl"))
                            {
                                regInfo.okurl = element.InnerText;
                            }
                            else if (elementName.Equals("post"))
                            {
                                regInfo.post = element.InnerText;
                            }
                            else if (elementName.Equals("ref"))
                            {
                                regInfo.refInfo = element.InnerText;
                            }
                        }
                    }

                }
                catch (Exception exc)
                {
                }
            }
            return regInfo;
        }

        private static Version AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }


        /// <summary>
        /// Appends the build, product version, OS string, product id and trial state as extra form
        /// fields; the first four are URL-encoded. c_tv_activation is added only when the stored
        /// activation value is exactly 1. Registry values are read at send time, so a resent body
        /// reports the current state.
        /// </summary>
        private static string AddSpecialKeysValues(string dataToSend)
        {
            if (String.IsNullOrEmpty(dataToSend))
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder(dataToSend);
            sb.AppendFormat("&h_build={0}", HttpUtility.UrlEncode(FTMBuild));
            sb.AppendFormat("&l_kpver={0}", HttpUtility.UrlEncode(FTMProductVersion));
            sb.AppendFormat("&h_win={0}", HttpUtility.UrlEncode(OSVersion));
            sb.AppendFormat("&l_product={0}", HttpUtility.UrlEncode(FTMProductID));
            sb.AppendFormat("&l_ancestry={0}", Get14DayTrialUserState());
            if (TreeVaultAccountActivated == 1) {
                sb.AppendFormat("&c_tv_activation={0}", TreeVaultAccountActivated);
            }

            return sb.ToString();
        }

        public static string OSVersion
        {
            get
            {
                return Environment.OSVersion.ToString();
            }
        }

        public static string FTMBuild
        {
            get
            {
                return AssemblyVersion.Revision.ToString();
            }
        }

        public static string FTMProductVersion
        {
            get
            {
                return String.Format("{0}.{1}.{2}", AssemblyVersion.Major, AssemblyVersion.Minor, AssemblyVersion.Build);
            }
        }

        /// <summary>
        /// Short application name from the assembly's resources.
        /// </summary>
        public static string FTMProductID
        {
            get
            {
                return InstallerLib.Properties.Resources.ShortAppName;
            }
        }

        /// <summary>
        /// Out-of-range stored values fall to the default branch and are reported as Skipped.
        /// </summary>
        private static string Get14DayTrialUserState()
        {
            switch (RegistrationStateInfo)
            {
                case RegistrationStateInfoType.Skipped:
                    return "Skipped";
                case RegistrationStateInfoType.Trial:
                    return "Trial";
                case RegistrationStateInfoType.No_Trial:
                    return "No_Trial";
                case RegistrationStateInfoType.New_Account:
                    return "New_Account";
                default:
                    return "Skipped";

            }
        }

        /// <summary>
        /// Success means the request's final address, after redirects, equals okurl exactly.
        /// regInfo.data is appended with no separator, so any "&amp;" it needs must be part of
        /// data. When the body cannot be written, connectionFailed is set and false is returned at
        /// once; an empty final address sets it too.
        /// </summary>
        private static bool SubmitHTML(RegistrationInfo regInfo, string dataToSend, ref bool connectionFailed)
        {
            // An invalid config or empty body returns false without marking a connection failure.
            if (regInfo == null || !regInfo.IsValid() || String.IsNullOrWhiteSpace(dataToSend))
            {
                return false;
            }

            // Special keys come first, then the config's data text.
            dataToSend = AddSpecialKeysValues(dataToSend);
            dataToSend += regInfo.data;

            var url = regInfo.post;

            System.IO.Stream reqStream = null;
            // Posts to the config's post address with ref as Referer and follows redirects, so
            // Address ends up as the last redirect target.
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Referer = regInfo.refInfo;
            httpRequest.AllowAutoRedirect = true;
            httpRequest.ContentType = "application/x-www-form-urlencoded";
            httpRequest.Method = "POST";
            httpRequest.ProtocolVersion = HttpVersion.Version10;

            var dataBytes = Encoding.UTF8.GetBytes(dataToSend);
            try
            {
                httpRequest.ContentLength = dataBytes.Length;
                reqStream = httpRequest.GetRequestStream();
                reqStream.Write(dataBytes, 0, dataBytes.Length);
            }
            catch (WebException webExc)
            {
                connectionFailed = true;
            }
            catch (Exception exc)
            {
                connectionFailed = true;
            }
            finally
            {
                if (reqStream != null)
                {
                    reqStream.Close();
                }
            }
            if (connectionFailed)
            {
                return false;
            }


            // The event must exist before BeginGetResponse, because the callback may run before
            // that call returns. Each call has its own event, so a send and a resend can run at
            // once. The calling thread blocks until GetResponseCallback signals; after the
            // request's Timeout the request is aborted, which makes the callback run.
            var allDoneEvent = new ManualResetEvent(false);
            httpRequest.BeginGetResponse(ar => GetResponseCallback(ar, allDoneEvent), httpRequest);
            if (!allDoneEvent.WaitOne(httpRequest.Timeout))
            {
                httpRequest.Abort();
                // The second wait has no limit, so the callback has set the event before it is
                // closed below; closing it first would make that Set fail.
                allDoneEvent.WaitOne();
            }
            allDoneEvent.Close();


            string validAddress = regInfo.okurl;
            if (String.IsNullOrEmpty(httpRequest.Address.OriginalString))
            {
                connectionFailed = true;
            }
            // Ordinal string equality: okurl must match the final address text exactly, including
            // case and any trailing slash.
            return object.Equals(httpRequest.Address.OriginalString, validAddress);

        }

        /// <summary>
        /// Ends and closes the response, so that the connection is given back, then signals.
        /// </summary>
        private static void GetResponseCallback(IAsyncResult ar, ManualResetEvent allDoneEvent)
        {
            WebResponse response = null;
            try
            {
                // AsyncState is the request passed to BeginGetResponse. A WebException for an
                // error status still carries that response, which is closed as well; other
                // exceptions leave it null. All exceptions are caught, so Set is always reached
                // and the waiting thread is released.
                response = ((HttpWebRequest)ar.AsyncState).EndGetResponse(ar);
            }
            catch (WebException webExc)
            {
                response = webExc.Response;
            }
            catch (Exception exc)
            {
            }
            if (response != null)
            {
                response.Close();
            }
            allDoneEvent.Set();
        }
        #endregion

        /// <summary>
        /// Resends, on a worker task, a body left by a failed SendRegistrationForm. Nothing happens
        /// without the file or the config. The file is deleted only when the post reaches okurl, so
        /// otherwise it stays for the next call. Exceptions from reading or deleting stay inside
        /// the task.
        /// </summary>
        public static void CheckRegistrationInfoAndSendIfNeedAsync()
        {
            Task task = new Task(() =>
            {
                if (File.Exists(RegistrationFormPath))
                {
                    RegistrationInfo regInfo = DownloadRegistrationConfig(RegistrationInfoURL);
                    if (regInfo == null)
                    {
                        return;
                    }
                    bool connectFail = false;
                    string registrationData = File.ReadAllText(RegistrationFormPath);
                    if (SubmitHTML(regInfo, registrationData, ref connectFail))
                    {
                        File.Delete(RegistrationFormPath);
                    }
                }
            }
            );
            task.Start();
        }

        public static Dictionary<string, string> GetRegistrationInfo()
        {
            return LoadUserInfo(RegistrationInfoPath);
        }

        /// <summary>
        /// Returns null when the file is absent, cannot be deserialized, holds a type the binder
        /// rejects, or is not a string dictionary; the stream is closed in each of these cases.
        /// Errors opening the file are not caught and reach the caller.
        /// </summary>
        public static Dictionary<string, string> LoadUserInfo(string path)
        {
            Dictionary<string, string> dictionary = null;
            if (File.Exists(path))
            {
                FileStream stream = File.OpenRead(path);
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Binder = new UserInfoSerializationBinder();

                try
                {
                    dictionary = bformatter.Deserialize(stream) as Dictionary<string, string>;
                }
                catch (Exception exc)
                {
                    dictionary = null;
                }
                finally
                {
                    stream.Close();
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Stored as DWORD 1 or 0. Reading returns false when the key or value is missing or any
        /// error occurs; writing creates the key if needed and ignores errors.
        /// </summary>
        public static bool TV2WelcomeWizardShown
        {
            get
            {
                try
                {
                    if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                    {
                        // Convert.ToBoolean maps a stored 0 to false and any other number to true.
                        return Convert.ToBoolean(_registryAccess.GetKeyValue(kTV2WelcomeWizardShownValueName, false));
                    }
                }
                catch (Exception exc)
                {
                }
                
                return false;
            }
            set
            {
                try
                {
                    using (Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (dataFolder != null)
                        {
                            dataFolder.SetValue(kTV2WelcomeWizardShownValueName, value ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                }
                catch (Exception exc)
                {
                }
            }
        }

        /// <summary>
        /// A missing value reads as the enum member with value 0; any error, including a null uid,
        /// returns None.
        /// </summary>
        public static TVExpirationCardShown GetTVExpirationCardShownFlag(string uid)
        {
            try
            {
                if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                {
                    return (TVExpirationCardShown)_registryAccess.GetKeyValue(MakeTVExpirationCardShownFlagValueName(uid), 0);
                }
            }
            catch (Exception exc)
            {
            }
                
            return TVExpirationCardShown.None;
        }

        /// <summary>
        /// Writes the flag as a DWORD under the hashed name for uid; errors, including a null uid,
        /// are ignored.
        /// </summary>
        public static void SetTVExpirationCardShownFlag(string uid, TVExpirationCardShown flag)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (dataFolder != null)
                    {
                        dataFolder.SetValue(MakeTVExpirationCardShownFlagValueName(uid), (int)flag, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Turns uid into "u:" followed by the 32 uppercase hex digits of its UTF-8 MD5 hash, so
        /// every uid yields a value name of the same length and the uid itself is not written.
        /// </summary>
        private static string MakeTVExpirationCardShownFlagValueName(string uid)
        {
            using (var md5 = MD5.Create())
            {
                var id = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(uid))).Replace("-", "");
                return "u:" + id;
            }
        }

        /// <summary>
        /// Getter: a missing key or any error gives NotRegistered, and a missing value gives the
        /// member with value 0. Setter: SetValue errors are ignored, but a failure creating the key
        /// is not caught and reaches the caller, such as SendRegistrationForm.
        /// </summary>
        public static RegistrationResult SavedRegistrationResult
        {
            get
            {
                try
                {
                    if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                    {
                        return (RegistrationResult)_registryAccess.GetKeyValue(kInfoRegistryValueName, 0);
                    }
                    else
                    {
                        return RegistrationResult.NotRegistered;
                    }
                }
                catch (Exception exc)
                {
                    return RegistrationResult.NotRegistered;
                }
            }
            set
            {
                Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (dataFolder != null)
                {
                    try
                    {
                        dataFolder.SetValue(kInfoRegistryValueName, (int)value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    catch (Exception exc)
                    {
                    }
                    dataFolder.Close();
                }
            }
        }

        /// <summary>
        /// Same read and write rules as SavedRegistrationResult, under its own value name.
        /// </summary>
        public static AncestryRegistrationResult AncestryRegistrationResult
        {
            get
            {
                try
                {
                    if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                    {
                        return (AncestryRegistrationResult)_registryAccess.GetKeyValue(kAncRegistryValueName, 0);
                    }
                    else
                    {
                        return AncestryRegistrationResult.NotRegistered;
                    }
                }
                catch (Exception exc)
                {
                    return AncestryRegistrationResult.NotRegistered;
                }
            }
            set
            {
                Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (dataFolder != null)
                {
                    try
                    {
                        dataFolder.SetValue(kAncRegistryValueName, (int)value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    catch (Exception exc)
                    {
                    }
                    dataFolder.Close();
                }
            }
        }

        /// <summary>
        /// Same read and write rules as SavedRegistrationResult, under its own value name.
        /// </summary>
        public static FSRegistrationResult FamilySearchRegistrationResult
        {
            get
            {
                try
                {
                    if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                    {
                        return (FSRegistrationResult)_registryAccess.GetKeyValue(kFSRegistryValueName, 0);
                    }
                    else
                    {
                        return FSRegistrationResult.NotRegistered;
                    }
                }
                catch (Exception exc)
                {
                    return FSRegistrationResult.NotRegistered;
                }
            }
            set
            {
                Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (dataFolder != null)
                {
                    try
                    {
                        dataFolder.SetValue(kFSRegistryValueName, (int)value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    catch (Exception exc)
                    {
                    }
                    dataFolder.Close();
                }
            }
        }

        /// <summary>
        /// Same read and write rules as SavedRegistrationResult, under its own value name.
        /// </summary>
        public static TVRegistrationResult TreeVaultRegistrationResult
        {
            get
            {
                try
                {
                    if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                    {
                        return (TVRegistrationResult)_registryAccess.GetKeyValue(kTVRegistryValueName, 0);
                    }
                    else
                    {
                        return TVRegistrationResult.NotRegistered;
                    }
                }
                catch (Exception exc)
                {
                    return TVRegistrationResult.NotRegistered;
                }
            }
            set
            {
                Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (dataFolder != null)
                {
                    try
                    {
                        dataFolder.SetValue(kTVRegistryValueName, (int)value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    catch (Exception exc)
                    {
                    }
                    dataFolder.Close();
                }
            }
        }

        /// <summary>
        /// Same rules as the result properties, as a plain int; a stored value that is not an int
        /// fails the cast and reads as 0. AddSpecialKeysValues reports it only when it is 1.
        /// </summary>
        public static int TreeVaultAccountActivated
        {
            get
            {
                try
                {
                    if (_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                    {
                        return (int)_registryAccess.GetKeyValue(kTVAccountActivatedValueName, 0);
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (Exception exc)
                {
                    return 0;
                }
            }
            set
            {
                Microsoft.Win32.RegistryKey dataFolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryDataPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (dataFolder != null)
                {
                    try
                    {
                        dataFolder.SetValue(kTVAccountActivatedValueName, value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    catch (Exception exc)
                    {
                    }
                    dataFolder.Close();
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, neither accessor catches exceptions, so any exception from
        /// _registryAccess reaches the caller, including a send through AddSpecialKeysValues. A
        /// missing key reads as Skipped; the setter writes only if CreateSubkey reports success.
        /// </summary>
        public static RegistrationStateInfoType RegistrationStateInfo
        {
            get
            {
                if (!_registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                {
                    return RegistrationStateInfoType.Skipped;
                }
                return (RegistrationStateInfoType)_registryAccess.GetKeyValue(kStateRegistryValueName, 0);
            }
            set
            {
                if (_registryAccess.CreateSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, RegistryDataPath))
                {
                    _registryAccess.SetKeyValue(kStateRegistryValueName, (int)value, Microsoft.Win32.RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// True for Trial or No_Trial; the stored state is read again for each comparison it needs.
        /// </summary>
        public static bool AncestryAccountHasSubscription()
        {
            return RegistrationStateInfo == RegistrationStateInfoType.No_Trial ||
                RegistrationStateInfo == RegistrationStateInfoType.Trial;
        }

        /// <summary>
        /// Holds the serialized form dictionary; the folder is created on first save.
        /// </summary>
        private static string RegistrationInfoPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\The Software GarriVik Company\UInfoFtm7E1.dic";
            }
        }

        #region Sync Core Info

        public static string SyncReporInfoPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\The Software GarriVik Company\UISyncReporFtm7E1.dic";
            }
        }

        #endregion

        /// <summary>
        /// Holds the encoded body of a failed send until a resend succeeds.
        /// </summary>
        private static string RegistrationFormPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\The Software GarriVik Company\UInfoFtm7E8.dat";
            }
        }

        public static string FirstRunTracingInfoPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\The Software GarriVik Company\33DD2A69-FC3A-4C51-A92D-1152977E806E.part";
            }
        }

        /// <summary>
        /// Taken from the current location configuration; the cast requires that provider to
        /// implement ILocationSet, or an InvalidCastException is thrown.
        /// </summary>
        private static string RegistrationInfoURL
        {
            get
            {
                return ((TaldaTor.Shared.LocationConfiguration.ILocationSet)TaldaTor.Shared.LocationConfiguration.LocationProvider.Current).RegistrationInfoURL.AbsoluteUri;
            }
        }

        /// <summary>
        /// Allows full control to the well-known Everyone group (WorldSid); SaveUserInfo can add
        /// such a rule to the saved file's access list.
        /// </summary>
        public static System.Security.AccessControl.FileSystemAccessRule GetFullAccessRightsRule()
        {
            return new System.Security.AccessControl.FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid,null), System.Security.AccessControl.FileSystemRights.FullControl,System.Security.AccessControl.AccessControlType.Allow);
        }

        /// <summary>
        /// Derives a Guid from the Windows ProductId in the 64-bit view of HKEY_LOCAL_MACHINE: the
        /// MD5 hash of its UTF-8 text becomes the Guid bytes, so the same ProductId always gives
        /// the same Guid. Returns null when the key cannot be opened or the value is empty or not a
        /// string. Uses its own registry accessor and closes the key even when reading throws.
        /// </summary>
        public static Guid? GetSystemId()
        {
            IRegistryAccess reg = RegistryAccessHelper.CreateInstance();

            if(reg.OpenSubkey(Microsoft.Win32.RegistryHive.LocalMachine,Microsoft.Win32.RegistryView.Registry64,@"SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                try
                {
                    string data = reg.GetKeyValue("ProductId") as string;
                    
                    if(!string.IsNullOrEmpty(data))
                    {
                        using(MD5 sum = MD5.Create())
                        {
                            var hash = sum.ComputeHash(Encoding.UTF8.GetBytes(data));
                            byte[] bytes = new byte[16];

                            // MD5 yields 16 bytes, so Math.Min copies the whole hash.
                            Array.Copy(hash,bytes,Math.Min(hash.Length,bytes.Length));
                            return new Guid(bytes);
                        }
                    }
                }
                finally
                {
                    reg.CloseKey();
                }
            }

            return null;
        }

    }
}
