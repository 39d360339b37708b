/*
 * Answers device capability questions by reading a tab-separated table file in the application's
 * startup folder one line at a time. The public methods only choose which columns to consult. Sync
 * checks find the row whose first field equals the device name exactly and require "1" in the
 * chosen column. USB path, COM hardware ID and USB storage checks look through every row for a
 * prefix that the target string starts with. Each call reopens and rereads the file, and an
 * exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using TelriRen;

namespace SyncCapability
{
    public class CapabilityDatabase
    {
        /// <summary>
        /// The leading backslash is needed because this path is joined to Application.StartupPath
        /// by plain string concatenation.
        /// </summary>
        private const string _DatabaseFileName = "\\Data\\SyncCapability.db";
        private static string[] _Separator = new string[1] { "\t" };

        /// <summary>
        /// Each value is the zero-based index of a field in a split line, so the member order must
        /// match the column order in the file.
        /// </summary>
        private enum Column
        {
            DeviceName = 0,
            AndroidUsbPath,
            AndroidUsbPath_DebugDisable,
            AndroidComHWID,
            AndroidComHWID_DebugDisable,
            AndroidUsbStorage,
            AndroidUsbStorage_DebugDisable,
            SyncContacts,
            SyncCalendar,
            SyncFile,
        }

        /// <summary>
        /// True only when the device's row holds exactly "1" in the SyncContacts column. Any other
        /// text, a missing row or a read error gives false.
        /// </summary>
        public static bool IsSyncContactsSupport(string strDeviceName)
        {
            return IsSyncSupport(strDeviceName, Column.SyncContacts);
        }

        public static bool IsSyncCalendarSupport(string strDeviceName)
        {
            return IsSyncSupport(strDeviceName, Column.SyncCalendar);
        }

        public static bool IsSyncFileSupport(string strDeviceName)
        {
            return IsSyncSupport(strDeviceName, Column.SyncFile);
        }

        /// <summary>
        /// Tries AndroidUsbPath before AndroidUsbPath_DebugDisable in each row. For example, a
        /// stored value "ABC" and a target "abcdef" give the prefix "abc", which upper-cases to
        /// "ABC", so the result is true and strUsbPath is "abc".
        /// </summary>
        public static bool IsUsbPathSupport(string strTarget, out string strUsbPath)
        {
            List<Column> lstColumn = new List<Column>();
            lstColumn.Add(Column.AndroidUsbPath);
            lstColumn.Add(Column.AndroidUsbPath_DebugDisable);
            return IsTargetSupport(lstColumn, strTarget, out strUsbPath);
        }

        public static bool IsComHWIDSupport(string strTarget, out string strComHWID)
        {
            List<Column> lstColumn = new List<Column>();
            lstColumn.Add(Column.AndroidComHWID);
            lstColumn.Add(Column.AndroidComHWID_DebugDisable);
            return IsTargetSupport(lstColumn, strTarget, out strComHWID);
        }

        public static bool IsUsbStorageSupport(string strTarget, out string strUsbStorage)
        {
            List<Column> lstColumn = new List<Column>();
            lstColumn.Add(Column.AndroidUsbStorage);
            lstColumn.Add(Column.AndroidUsbStorage_DebugDisable);
            return IsTargetSupport(lstColumn, strTarget, out strUsbStorage);
        }

        /// <summary>
        /// Returns false if an exception is thrown before a match, such as a missing file or a row
        /// with fewer fields than the requested column.
        /// </summary>
        private static bool IsSyncSupport(string strDeviceName, Column column)
        {
            bool bFound = false;
            string[] values = null;
            string strLine = null;

            try
            {
                string filename = Application.StartupPath + _DatabaseFileName;
                StreamReader sr = new StreamReader(filename);
                while ((strLine = sr.ReadLine()) != null)
                {
                    values = strLine.Split(_Separator, StringSplitOptions.None);
                    // The comparison is case-sensitive. The first row with this name decides the
                    // result, and later rows with the same name are never read.
                    if (strDeviceName == values[(int)Column.DeviceName])
                    {
                        if (values[(int)column].Equals("1") == false)
                        {
                            break;
                        }

                        bFound = true;
                        break;
                    }
                }
                sr.Close();
            }
            catch (Exception e)
            {
                // Records the method name, the message and both stack traces. The result keeps the
                // value it had when the exception was thrown.
                Log.WriteLog("SyncCapability", Level.Info, MethodBase.GetCurrentMethod().Name
                    + ", Exception: " + e.Message
                    + "\r\nStackTrace: " + e.StackTrace
                    + "\r\nInnerException: " + (e.InnerException != null ? e.InnerException.Message : "")
                    + "\r\nInnerStackTrace: " + (e.InnerException != null ? e.InnerException.StackTrace : ""));
            }

            return bFound;
        }

        /// <summary>
        /// Rows are scanned in file order, and within a row the columns are tried in list order.
        /// The first prefix match stops the scan. strGotValue holds the target's prefix in its
        /// original case, and is null when nothing matched.
        /// </summary>
        private static bool IsTargetSupport(List<Column> lstColumn, string strTaget, out string strGotValue)
        {
            bool bFound = false;
            string[] values = null;
            string strLine = null;
            string strDbValue = null;

            strGotValue = null;
            try
            {
                string filename = Application.StartupPath + _DatabaseFileName;
                StreamReader sr = new StreamReader(filename);
                while ((strLine = sr.ReadLine()) != null)
                {
                    values = strLine.Split(_Separator, StringSplitOptions.None);
                    foreach (Column column in lstColumn)
                    {
                        strDbValue = values[(int)column];

                        //the default DB value is empty if not specified, to skip this check
                        if (strDbValue.Length == 0)
                        {
                            bFound = false;
                        }
                        else if (strTaget == null || strTaget.Length < strDbValue.Length)
                        {
                            bFound = false;
                        }
                        else
                        {
                            strGotValue = strTaget.Substring(0, strDbValue.Length);
                            // Only the target is upper-cased, so stored values must be upper case
                            // to ever match.
                            bFound = strGotValue.ToUpperInvariant().Equals(strDbValue);
                        }
                        Log.WriteLog("USBComm", Level.Info, strDbValue + " v.s " + strGotValue + ", found? " + bFound);

                        if (bFound == true)
                        {
                            break;
                        }
                        // Clears the prefix taken from a failed comparison so that it is not
                        // returned through the out parameter.
                        strGotValue = null;
                    }
                    
                    // Carries the inner loop's match out of the row loop so that later rows are
                    // not read.
                    if (bFound == true)
                    {
                        break;
                    }
                }
                sr.Close();
            }
            catch (Exception e)
            {
                Log.WriteLog("SyncCapability", Level.Info, MethodBase.GetCurrentMethod().Name
                    + ", Exception: " + e.Message
                    + "\r\nStackTrace: " + e.StackTrace
                    + "\r\nInnerException: " + (e.InnerException != null ? e.InnerException.Message : "")
                    + "\r\nInnerStackTrace: " + (e.InnerException != null ? e.InnerException.StackTrace : ""));
            }

            return bFound;
        }
    }
}
