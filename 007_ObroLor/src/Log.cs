/*
 * Writes diagnostic text logs and XML sync-history records under the user's or the common
 * application data folder. IsWriteLog decides once whether WriteLog writes anything. It checks a
 * marker file for administrators on Windows major version 6 and a registry value otherwise, and it
 * sets the admin flag that WriteLog reads to pick its folder. The WriteXML overloads append one
 * summary section per sync to a shared XML file, and WriteDetailXML appends item sections to a
 * per-Guid file in the same folder. All methods share the static LogPath field, which each one
 * reassigns before use, and exceptions inside their try blocks are swallowed.
 */
using System;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.IO;
using System.Xml;

namespace Utilities
{
    public class Log
    {
        /// <summary>
        /// Serializes the appends to a .log file across threads inside WriteLog; the XML writers do
        /// not take this lock.
        /// </summary>
        private static object syncObj = new object();

        /// <summary>
        /// Error codes that the plug-ins record in the sync history (ErrorCodes holds their texts).
        /// </summary>
        public const int Code_NoValidAddressAvailable = 0x0003;
        public const int Code_NoPIMSynDependency = 0x0017;
        public const int Code_FotaIsUpgradingWhenDoSyncing = 0x0019;
        /// <summary>
        /// WriteXML formats codes as four hex digits, so this value is stored as 0x0FFF.
        /// </summary>
        public const int Code_UndefinedError = 0x0FFF;

        /// <summary>
        /// Target folder shared by every writer; each method reassigns it from the OS version, so
        /// this initial value only stands until some branch assigns it.
        /// </summary>
        private static String LogPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + @"\Alririo\EvreLin\Log";

        /// <summary>
        /// Name of the summary file in the LogWindow folder that both WriteXML overloads append to.
        /// </summary>
        private static String XmlFile = "EvreLinLogWindow.xml";

        /// <summary>
        /// Set once the getter has decided; after that IsWriteLog returns the cached _IsWriteLog
        /// without touching the registry or file system again.
        /// </summary>
        private static bool IsWriteLogInit = false;

        private static bool _IsWriteLog = false;

        /// <summary>
        /// Set only by IsWriteLog's administrator branch; WriteLog reads it to write into the
        /// common application data folder instead of the per-user one.
        /// </summary>
        private static bool _IsAdmin = false;

        /// <summary>
        /// The first call does the detection and caches the result, so later changes to the marker
        /// file or registry are not seen until the process restarts.
        /// </summary>
        public static bool IsWriteLog
        {
            get
            {
                if (IsWriteLogInit)
                    return _IsWriteLog;

                OperatingSystem os = Environment.OSVersion;

                // The administrator check is made only on Windows major version 6; other versions
                // go straight to the registry test.
                if (os.Version.Major == 6)
                {
                    AppDomain domain = Thread.GetDomain();
                    // Makes Thread.CurrentPrincipal a WindowsPrincipal for the current Windows
                    // identity, which the cast below relies on.
                    domain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

                    StringBuilder builder = new StringBuilder();

                    WindowsPrincipal pricipal = Thread.CurrentPrincipal as WindowsPrincipal;
                    // For an administrator the marker file below alone decides; a
                    // non-administrator falls through to the per-user registry check.
                    if (pricipal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        Console.WriteLine("Is Admin");
                        _IsAdmin = true;

                        _IsWriteLog = false;
                        StringBuilder logConfigPath = new StringBuilder();

                        logConfigPath.Append(SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_COMMON_APPDATA));
                        // If the common folder path comes back empty, logging stays off rather
                        // than probing a relative path.
                        if (logConfigPath.Length > 0)
                        {
                            logConfigPath.Append(@"\Alririo\EvreLin\WriteLog");
                            // Only the file's existence matters; its content is never read.
                            if (File.Exists(logConfigPath.ToString()))
                            {
                                _IsWriteLog = true;
                            }
                        }

                        Console.WriteLine("logConfig: " + logConfigPath.ToString() + ((_IsWriteLog == true) ? " Exists" : " not Exists"));
                        IsWriteLogInit = true;
                        return _IsWriteLog;
                    }
                }

                // Logging is on when the current user's application key has a value named
                // WriteLog, whatever its data or type; a missing key or value caches false.
                Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.CurrentUser;
                try
                {
                    Microsoft.Win32.RegistryKey regWriteLog = reg.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (regWriteLog == null)
                    {
                        IsWriteLogInit = true;
                        _IsWriteLog = false;
                        return false;
                    }

                    // A null array is treated like an empty one, so logging stays off.
                    String[] regValNames = regWriteLog.GetValueNames();
                    if (regValNames == null)
                    {
                        IsWriteLogInit = true;
                        _IsWriteLog = false;
                        return false;
                    }

                    foreach (String regKeyName in regValNames)
                    {
                        if (regKeyName == "WriteLog")
                        {
                            IsWriteLogInit = true;
                            _IsWriteLog = true;
                            return true;
                        }
                    }
                    IsWriteLogInit = true;
                    _IsWriteLog = false;
                    return false;
                }
                catch (Exception)
                {
                    // Any registry error, such as denied access to the key, turns logging off and
                    // caches that result.
                    reg.Close();
                    IsWriteLogInit = true;
                    _IsWriteLog = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends one line to &lt;project&gt;.log in the form [Level][local time]message, for
        /// example [Warning][current time]Disk low. Does nothing when IsWriteLog is false, and any
        /// failure, including directory creation, is swallowed so the caller never sees an
        /// exception.
        /// </summary>
        public static void WriteLog(String project, Level level, String message)
        {
            // Must run before the _IsAdmin test below, because only the IsWriteLog getter sets
            // that flag.
            if (IsWriteLog == false) return;
            try
            {
                if (_IsAdmin)
                {
                    // Administrators log straight into the application folder under common app
                    // data, without the Log subfolder.
                    LogPath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_COMMON_APPDATA) + @"\Alririo\EvreLin";
                }
                else
                {
                    OperatingSystem os = Environment.OSVersion;
                    // Version 5.1 uses the roaming %APPDATA% and major version 6 uses
                    // %LOCALAPPDATA%; on any other version LogPath keeps whatever an earlier call,
                    // possibly a WriteXML one, left in it.
                    if (os.Version.Major == 5 && os.Version.Minor == 1)
                    {
                        LogPath = Environment.ExpandEnvironmentVariables("%APPDATA%") + @"\Alririo\EvreLin\Log\";
                    }
                    else if (os.Version.Major == 6)
                    {
                        LogPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + @"\Alririo\EvreLin\Log\";
                    }
                }
                DirectoryInfo logDir = new DirectoryInfo(LogPath);
                if (!logDir.Exists)
                {
                    logDir.Create();
                }
                lock (syncObj)
                {
                    // The file is opened in append mode and closed before the lock is released, so
                    // each call adds exactly one line and holds no handle afterwards.
                    TextWriter syncWriter = TextWriter.Synchronized(new StreamWriter(LogPath + @"\" + project + ".log", true));
                    StringBuilder builder = new StringBuilder();
                    // A Level value not listed here gets no tag, so its line starts with the
                    // timestamp.
                    switch (level)
                    {
                        case Level.Debug:
                            builder.Append("[Debug]");
                            break;
                        case Level.Info:
                            builder.Append("[Info]");
                            break;
                        case Level.Warning:
                            builder.Append("[Warning]");
                            break;
                        case Level.Error:
                            builder.Append("[Error]");
                            break;
                        case Level.Critical:
                            builder.Append("[Critical]");
                            break;
                    }
                    builder.Append("[" + DateTime.Now.ToString() + "]");

                    builder.Append(message);
                    syncWriter.WriteLine(builder.ToString());
                    syncWriter.Flush();
                    syncWriter.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends one sync summary to the shared XML file in the LogWindow folder and names the
        /// section with a fresh random Guid. The file becomes a Log root with section children,
        /// each holding entry elements for ProfileName, SyncTime, Status and ErrorCode.
        /// </summary>
        public static void WriteXML(String profile_name, DateTime sync_time, Status status, Int32 error_code)
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major == 5 && os.Version.Minor == 1)
            {
                LogPath = String.Format(@"{0}\Alririo\EvreLin\Log\LogWindow\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
            }
            else if (os.Version.Major == 6)
            {
                LogPath = String.Format(@"{0}\Alririo\EvreLin\Log\LogWindow\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
            }

            // Created outside the try, so an error creating the folder reaches the caller, unlike
            // errors while reading or saving the file.
            DirectoryInfo logDir = new DirectoryInfo(LogPath);
            if (!logDir.Exists)
            {
                logDir.Create();
            }

            try
            {
                String target_path = String.Format("{0}\\{1}", LogPath, XmlFile);
                XmlDocument doc = new XmlDocument();
                // Stops XmlDocument from resolving external DTDs or entities while it loads the
                // existing file.
                doc.XmlResolver = null;
                try
                {
                    // Only a missing file is recreated; a file that exists but does not parse goes
                    // to the outer catch, and the record is dropped.
                    doc.Load(target_path);
                }
                catch (FileNotFoundException)
                {
                    // Writes an XML declaration and an empty Log root, so the reload below yields
                    // a DocumentElement to append to.
                    XmlTextWriter writer = new XmlTextWriter(target_path, System.Text.Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    writer.WriteStartElement("Log");
                    writer.Close();
                    doc.Load(target_path);
                }

                XmlNode parentNode = doc.DocumentElement;
                XmlElement section = doc.CreateElement("section");
                section.SetAttribute("name", Guid.NewGuid().ToString());

                XmlElement entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "ProfileName");
                XmlText text = doc.CreateTextNode(profile_name);
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "SyncTime");
                // Stored as a Windows FILETIME number (100-nanosecond ticks since 1601, UTC); a
                // reader converts it back with DateTime.FromFileTimeUtc.
                text = doc.CreateTextNode(sync_time.ToFileTimeUtc().ToString());
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "Status");
                // A cancellation is recorded as Failed unless error_code is 14. For example,
                // Cancelled with 0x0017 is saved as Failed, while Cancelled with 14 stays
                // Cancelled.
                if (status == Status.Cancelled && error_code != 14)
                {
                    status = Status.Failed;
                }
                text = doc.CreateTextNode(status.ToString());
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "ErrorCode");
                // Gives at least four uppercase hex digits: 23 becomes 0x0017, while 0x12345
                // prints as 0x12345.
                String Description = String.Format("0x{0:X4}", error_code);
                text = doc.CreateTextNode(Description);
                entry.AppendChild(text);
                section.AppendChild(entry);

                parentNode.AppendChild(section);
                // The whole document is rewritten on every call, so the cost grows with the number
                // of sections already saved.
                doc.Save(target_path);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same as the other overload except that the caller's guid names the section. Passing the
        /// same Guid to WriteDetailXML puts that sync's item details in &lt;guid&gt;.xml next to
        /// the summary file.
        /// </summary>
        public static void WriteXML(String profile_name, DateTime sync_time, Status status, Int32 error_code, Guid guid)
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major == 5 && os.Version.Minor == 1)
            {
                LogPath = String.Format(@"{0}\Alririo\EvreLin\Log\LogWindow\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
            }
            else if (os.Version.Major == 6)
            {
                LogPath = String.Format(@"{0}\Alririo\EvreLin\Log\LogWindow\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
            }

            DirectoryInfo logDir = new DirectoryInfo(LogPath);
            if (!logDir.Exists)
            {
                logDir.Create();
            }

            try
            {
                String target_path = String.Format("{0}\\{1}", LogPath, XmlFile);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    doc.Load(target_path);
                }
                catch (FileNotFoundException)
                {
                    XmlTextWriter writer = new XmlTextWriter(target_path, System.Text.Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    writer.WriteStartElement("Log");
                    writer.Close();
                    doc.Load(target_path);
                }

                XmlNode parentNode = doc.DocumentElement;
                XmlElement section = doc.CreateElement("section");
                section.SetAttribute("name", guid.ToString());

                XmlElement entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "ProfileName");
                XmlText text = doc.CreateTextNode(profile_name);
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "SyncTime");
                text = doc.CreateTextNode(sync_time.ToFileTimeUtc().ToString());
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "Status");
                if (status == Status.Cancelled && error_code != 14)
                {
                    status = Status.Failed;
                }
                text = doc.CreateTextNode(status.ToString());
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "ErrorCode");
                String Description = String.Format("0x{0:X4}", error_code);
                text = doc.CreateTextNode(Description);
                entry.AppendChild(text);
                section.AppendChild(entry);

                parentNode.AppendChild(section);
                doc.Save(target_path);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends one item record, with ItemName and Description entries, to a detail file named
        /// after guid in the LogWindow folder, creating it with an empty Log root on first use.
        /// Each section gets its own random Guid name, so repeated items are kept as separate
        /// sections.
        /// </summary>
        public static void WriteDetailXML(Guid guid, String item_name, String description)
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major == 5 && os.Version.Minor == 1)
            {
                LogPath = String.Format(@"{0}\Alririo\EvreLin\Log\LogWindow\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
            }
            else if (os.Version.Major == 6)
            {
                LogPath = String.Format(@"{0}\Alririo\EvreLin\Log\LogWindow\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
            }

            DirectoryInfo logDir = new DirectoryInfo(LogPath);
            if (!logDir.Exists)
            {
                logDir.Create();
            }

            try
            {
                // The Guid's default string form, 32 hex digits in hyphenated groups, becomes the
                // file name.
                String target_path = String.Format("{0}\\{1}.xml", LogPath, guid);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    doc.Load(target_path);
                }
                catch (FileNotFoundException)
                {
                    XmlTextWriter writer = new XmlTextWriter(target_path, System.Text.Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    writer.WriteStartElement("Log");
                    writer.Close();
                    doc.Load(target_path);
                }

                XmlNode parentNode = doc.DocumentElement;
                XmlElement section = doc.CreateElement("section");
                section.SetAttribute("name", Guid.NewGuid().ToString());

                XmlElement entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "ItemName");
                XmlText text = doc.CreateTextNode(item_name);
                entry.AppendChild(text);
                section.AppendChild(entry);

                entry = doc.CreateElement("entry");
                entry.SetAttribute("name", "Description");
                // CreateTextNode text is escaped on save, so description may contain < or &
                // without breaking the file.
                text = doc.CreateTextNode(description);
                entry.AppendChild(text);
                section.AppendChild(entry);

                parentNode.AppendChild(section);
                doc.Save(target_path);
            }
            catch (Exception) { }
        }
    }
}
