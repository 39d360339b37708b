/*
 * Writes per-user diagnostic logs and XML sync history under the user's application data folder.
 * WriteLog appends one tagged, timestamped line to a per-project text file, but only when the
 * registry flag read through IsWriteLog is set; that flag is read once and cached. The WriteXML
 * overloads append a section describing one sync run to a shared history file. WriteDetailXML
 * appends item sections to a separate file named after a run's Guid, so the Guid passed to the
 * second WriteXML overload links a run to its detail file. Each XML write loads the whole file,
 * adds one section and saves it back, and most errors are caught and discarded.
 */
using System;
using System.IO;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using Microsoft.Win32;

[assembly: CLSCompliantAttribute(false)]
namespace TelriRen
{
    /// <summary>
    /// Severity levels, where the later members are aliases that share the five base values; for
    /// example Verbose and All both equal Debug (1) and reach the [Debug] case in WriteLog.
    /// </summary>
    public enum Level {
        Debug=1,
        Info=2,
        Warning=3,
        Error=4,
        Critical=5,
        // the names the engine's files use
        DEBUG = Debug,
        Verbose = Debug,
        Level1 = Debug,
        All = Debug,
        INFO = Info,
        Status = Info,
        E_WARNING = Warning,
        ERROR = Error,
        EXCEPTION = Error,
        FatalError = Critical,
        high = Error,
    } 

    /// <summary>
    /// WriteXML stores these through ToString, so the member names appear verbatim in the XML and
    /// renaming one changes the file contents.
    /// </summary>
    public enum Status
    {
        Completed = 1,
        Failed = 2,
        Cancelled = 3,
        Conflict = 4,
    }
	public class Log
	{
        /// <summary>
        /// Serialises WriteLog's open-append-close sequence across threads within this process.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// The write methods reassign this shared static on matching OS versions, to the Log folder
        /// or its LogWindow subfolder; on other versions the value left by the previous call is
        /// kept.
        /// </summary>
        private static string LogPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\Log";
        private static string XmlFile = "EvreLinLogWindow.xml";
        /// <summary>
        /// The cached result of the registry lookup, valid only once IsWriteLogInit is true.
        /// </summary>
        private static bool _IsWriteLog;
        /// <summary>
        /// Once this is set, later registry changes are not seen until the process restarts.
        /// </summary>
        private static bool IsWriteLogInit = false;
        /// <summary>
        /// True only if the application key exists and holds a value named WriteLog; the value's
        /// data is never read, so even a WriteLog value of 0 turns logging on.
        /// </summary>
        public static bool IsWriteLog
        {
            get 
            {
                if (IsWriteLogInit == true)
                {
                    return _IsWriteLog;
                }
                else
                {
                    RegistryKey hklm = Registry.CurrentUser;
                    try
                    {
                        // 判斷該項目是否有啟動
                        RegistryKey appRun = hklm.OpenSubKey("Software\\Alririo\\EvreLin", true);

                        if (appRun == null)
                        {
                            IsWriteLogInit = true;
                            _IsWriteLog = false;
                            return false;
                        }

                        // A key with no values yields an empty array, which passes through the
                        // loop and caches false.
                        string[] runList = appRun.GetValueNames();
                        if (runList == null)
                        {
                            IsWriteLogInit = true;
                            _IsWriteLog = false;
                            return false;
                        }

                        foreach (string item in runList)
                        {
                            if (item == "WriteLog")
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
                        // Any registry error turns logging off for the rest of the process,
                        // because the result is cached as initialised.
                        hklm.Close();
                        IsWriteLogInit = true;
                        _IsWriteLog = false;
                        return false;
                    }
                }
            }
        }

		/// <summary>
		/// Appends a line such as [Warning][time]message to &lt;LogPath&gt;\&lt;project&gt;.log;
		/// the time uses DateTime.Now with the current culture's default format.
		/// </summary>
		public static void WriteLog(string project, Level level, string message)
		{
            if (IsWriteLog == false)
            {
                return;
            }

			try
			{
                System.OperatingSystem os = System.Environment.OSVersion;
                if ((os.Version.Major == 5) && (os.Version.Minor == 1)) // XP
                {
                    LogPath = Environment.ExpandEnvironmentVariables("%APPDATA%") + "\\Alririo\\EvreLin\\Log\\";
                }
                else if(os.Version.Major == 6) // Vista and Win7
                {
                    LogPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\Log\\";
                }

                // Create does nothing when the folder already exists, so repeated calls are
                // harmless.
                DirectoryInfo info = new DirectoryInfo(LogPath);
				if (!info.Exists)
				{
                    info.Create();
				}

				lock (syncObj)
				{
					// Append mode creates the file if it is missing and otherwise adds to its end;
					// each call builds its own writer, so the surrounding lock is what keeps lines
					// from different threads from interleaving.
					TextWriter tw = TextWriter.Synchronized(new StreamWriter(LogPath+ "\\" + project + ".log", true));
					StringBuilder strbld = new StringBuilder();

					// A level outside 1 to 5 matches no case, and the line is written with no
					// level tag.
					switch (level)
					{
						case Level.Debug:
							strbld.Append("[Debug]");
							break;
						case Level.Info:
							strbld.Append("[Info]");
							break;
						case Level.Warning:
							strbld.Append("[Warning]");
							break;
						case Level.Error:
							strbld.Append("[Error]");
							break;
						case Level.Critical:
							strbld.Append("[Critical]");
							break;
					}

					strbld.Append("["+DateTime.Now.ToString()+"]");

					strbld.Append(message);

					tw.WriteLine(strbld.ToString());
                    tw.Flush();
					tw.Close();
				}
                
			}
			catch(Exception ex)
			{
			}
		}

        /// <summary>
        /// Appends one run section to the shared EvreLinLogWindow.xml in the LogWindow subfolder,
        /// named by a new Guid that is not returned, so the section cannot be matched to a
        /// WriteDetailXML file.
        /// </summary>
        public static void WriteXML(string profile_name,  DateTime sync_time, Status status, int error_code)
        {
            System.OperatingSystem os = System.Environment.OSVersion;
            if ((os.Version.Major == 5) && (os.Version.Minor == 1)) // XP
            {
                LogPath = String.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
            }
            else if(os.Version.Major == 6) // Vista and Win7
            {
                LogPath = String.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
            }
            
            // This runs outside the try, so a failure to create the folder reaches the caller,
            // unlike errors in the later steps.
            DirectoryInfo info = new DirectoryInfo(LogPath);
            if (!info.Exists)
            {
                info.Create();
            }

            try
            {
                string xmlLogPath = String.Format("{0}\\{1}", LogPath, XmlFile);
                XmlDocument xmld = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities.
                xmld.XmlResolver = null;
                try
                {
                    // A missing file is created as an empty Log root with a UTF-8 declaration and
                    // then loaded, so DocumentElement is not null afterwards; any other load
                    // error, such as malformed XML, goes to the outer catch and nothing is
                    // written.
                    xmld.Load(xmlLogPath);
                }
                catch (FileNotFoundException)
                { 
                    XmlTextWriter xmlw = new XmlTextWriter(xmlLogPath, Encoding.UTF8);
                    xmlw.Formatting = Formatting.Indented;
                    xmlw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    xmlw.WriteStartElement("Log");
                    xmlw.Close(); 
                    xmld.Load(xmlLogPath);
                }

                // The resulting layout is Log > section[name] > entry[name] with text, one section
                // per call.
                XmlNode rootNode = xmld.DocumentElement;

                // create a element 'section'
                XmlElement elementSec = xmld.CreateElement("section");
              
                elementSec.SetAttribute("name", Guid.NewGuid().ToString() );

                // create a element 'entry' in 'section'
                XmlElement EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "ProfileName");
                XmlText AttribNode = xmld.CreateTextNode(profile_name);
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);


                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "SyncTime");
                // The "u" pattern writes yyyy-MM-dd HH:mm:ssZ without converting the time to UTC
                // first.
                AttribNode = xmld.CreateTextNode(sync_time.ToString("u"));
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);

                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "Status");
                // Cancelled is kept only when error_code is 0xE: (Cancelled, 0x5) is written as
                // Failed, while (Cancelled, 0xE) stays Cancelled, and other statuses pass through
                // unchanged.
                if (status == Status.Cancelled)
                {
                    if (error_code != 0xE)
                    {
                        status = Status.Failed;
                    }
                }
                    AttribNode = xmld.CreateTextNode(status.ToString());
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);

                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "ErrorCode");
                // X4 pads the code to at least four hex digits, so 14 becomes 0x000E and 255
                // becomes 0x00FF; a negative code prints all eight digits, so -1 becomes
                // 0xFFFFFFFF.
                string str = string.Format("0x{0:X4}", error_code);
                AttribNode = xmld.CreateTextNode(str);
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);
                    

                rootNode.AppendChild(elementSec);
                // Save rewrites the entire file with the new section last, so the file grows by
                // one section per call.
                xmld.Save(xmlLogPath);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Behaves like the other overload except that the section takes the caller's guid as its
        /// name, which matches the &lt;guid&gt;.xml file WriteDetailXML writes; reusing a guid
        /// produces two sections with the same name.
        /// </summary>
        public static void WriteXML(string profile_name, DateTime sync_time, Status status, int error_code, Guid guid)
        {
            System.OperatingSystem os = System.Environment.OSVersion;
            if ((os.Version.Major == 5) && (os.Version.Minor == 1)) // XP
            {
                LogPath = String.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
            }
            else if (os.Version.Major == 6) // Vista and Win7
            {
                LogPath = String.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
            }

            DirectoryInfo info = new DirectoryInfo(LogPath);
            if (!info.Exists)
            {
                info.Create();
            }

            try
            {
                string xmlLogPath = String.Format("{0}\\{1}", LogPath, XmlFile);
                XmlDocument xmld = new XmlDocument();
                xmld.XmlResolver = null;
                try
                {
                    xmld.Load(xmlLogPath);
                }
                catch (FileNotFoundException)
                {
                    XmlTextWriter xmlw = new XmlTextWriter(xmlLogPath, Encoding.UTF8);
                    xmlw.Formatting = Formatting.Indented;
                    xmlw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    xmlw.WriteStartElement("Log");
                    xmlw.Close();
                    xmld.Load(xmlLogPath);
                }

                XmlNode rootNode = xmld.DocumentElement;

                // create a element 'section'
                XmlElement elementSec = xmld.CreateElement("section");

                elementSec.SetAttribute("name", guid.ToString());

                // create a element 'entry' in 'section'
                XmlElement EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "ProfileName");
                XmlText AttribNode = xmld.CreateTextNode(profile_name);
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);


                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "SyncTime");
                AttribNode = xmld.CreateTextNode(sync_time.ToString("u"));
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);

                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "Status");
                // The same rule as the other overload applies: Cancelled survives only with error
                // code 0xE and otherwise becomes Failed.
                if (status == Status.Cancelled)
                {
                    if (error_code != 0xE)
                    {
                        status = Status.Failed;
                    }
                }
                AttribNode = xmld.CreateTextNode(status.ToString());
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);

                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "ErrorCode");
                string str = string.Format("0x{0:X4}", error_code);
                AttribNode = xmld.CreateTextNode(str);
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);


                rootNode.AppendChild(elementSec);
                xmld.Save(xmlLogPath);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends an ItemName/Description section to a per-run file in LogWindow, creating it with
        /// an empty Log root if absent, so repeated calls with one guid collect all that run's
        /// items in one file.
        /// </summary>
        public static void WriteDetailXML(Guid guid, string item_name, string description)
        {
            System.OperatingSystem os = System.Environment.OSVersion;
            if ((os.Version.Major == 5) && (os.Version.Minor == 1)) // XP
            {
                LogPath = String.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
            }
            else if (os.Version.Major == 6) // Vista and Win7
            {
                LogPath = String.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
            }

            DirectoryInfo info = new DirectoryInfo(LogPath);
            if (!info.Exists)
            {
                info.Create();
            }

            try
            {
                // Guid's default string is the 36-character hyphenated form, the same text the
                // second WriteXML overload uses as the section name, which is what links the two
                // files.
                string xmlLogPath = String.Format("{0}\\{1}.xml", LogPath, guid);
                XmlDocument xmld = new XmlDocument();
                xmld.XmlResolver = null;
                try
                {
                    xmld.Load(xmlLogPath);
                }
                catch (FileNotFoundException)
                {
                    XmlTextWriter xmlw = new XmlTextWriter(xmlLogPath, Encoding.UTF8);
                    xmlw.Formatting = Formatting.Indented;
                    xmlw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    xmlw.WriteStartElement("Log");
                    xmlw.Close();
                    xmld.Load(xmlLogPath);
                }

                XmlNode rootNode = xmld.DocumentElement;

                // create a element 'section'
                XmlElement elementSec = xmld.CreateElement("section");

                // Each detail section gets its own new Guid as a name, unrelated to the guid that
                // names the file.
                elementSec.SetAttribute("name", Guid.NewGuid().ToString());

                // create a element 'entry' in 'section'
                XmlElement EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "ItemName");
                XmlText AttribNode = xmld.CreateTextNode(item_name);
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);


                EntryElement = xmld.CreateElement("entry");
                EntryElement.SetAttribute("name", "Description");
                AttribNode = xmld.CreateTextNode(description);
                EntryElement.AppendChild(AttribNode);
                elementSec.AppendChild(EntryElement);

                rootNode.AppendChild(elementSec);
                // As with the history file, the whole document is rewritten and the new item is
                // appended after the earlier ones.
                xmld.Save(xmlLogPath);
            }
            catch (Exception ex)
            {
            }
        }
	}
}
