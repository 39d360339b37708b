/*
 * Stores contacts and calendar items as text files in one local directory, one .vcf or .ics file
 * per item id, and tracks each id's sync status in an in-memory dictionary. Reading an item copies
 * lines from its file up to the vCard or vCalendar end marker. Writing an item overwrites its file
 * and marks the id unmodified. ParseChangeList first resets every tracked id to unmodified, then
 * applies the create, edit and delete codes listed in ChangeList.txt. Deleting an item removes
 * both its file and its tracking entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyncEngine;

namespace RemoteSyncCommandManager
{
    public class LocalCommandManager : PIMCommandManager
    {
        /// <summary>
        /// Maps each item id to its status; WriteItemData, ParseChangeList and DeleteItem each
        /// change it, and keys are matched exactly and case-sensitively.
        /// </summary>
        private Dictionary<string, ITEM_STATUS> _dictionaryChangeList;
        /// <summary>
        /// Prefix joined by plain concatenation in front of every item and change-list file name,
        /// so it must end with a path separator.
        /// </summary>
        private string _strDefaultPath;

        /// <summary>
        /// Passes a null directory, which makes the other constructor use its fixed default
        /// directory.
        /// </summary>
        public LocalCommandManager(string strServer, int nPort)
            : this(strServer, nPort, null)
        {
        }

        public LocalCommandManager(string strServer, int nPort, string strDefaultPath)
        {
            _dictionaryChangeList = new Dictionary<string, ITEM_STATUS>();

            // A null or empty directory falls back to the default; any other value is kept exactly
            // as given, with no separator appended.
            if (!String.IsNullOrEmpty(strDefaultPath))
            {
                _strDefaultPath = strDefaultPath;
            }
            else
            {
                _strDefaultPath = @"C:\Users\admin\Desktop\";
            }
        }

        /// <summary>
        /// Runs on the finalizer thread whenever the garbage collector reclaims the object, not at
        /// a predictable point.
        /// </summary>
        ~LocalCommandManager()
        {
            Console.WriteLine("LocalCommandManager's Destructor");
            _dictionaryChangeList.Clear();
        }

        protected override byte[] HandleCommand(USBServer.USBServer.OPCode opCode, byte[] bytesRequest, ref RemoteDeviceError enumErrorCode)
        {
            return null;
        }

        /// <summary>
        /// Any sync type other than CONTACTS or CALENDAR returns null, the same result a failed
        /// read gives.
        /// </summary>
        private string[] GetItemData(string strFilepath, SYNC_TYPE syncType)
        {
            if (SYNC_TYPE.CONTACTS == syncType)
            {
                return GetVCardData(strFilepath);
            }
            else if (SYNC_TYPE.CALENDAR == syncType)
            {
                return GetICSData(strFilepath);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the lines up to and including the first "END:VCALENDAR", or every line if that
        /// marker never appears. Any exception, such as a missing file, returns null, while an
        /// empty file gives an empty array.
        /// </summary>
        private string[] GetICSData(string strFilepath)
        {
            string strBuffer;
            List<string> dataList = new List<string>();
            try
            {
                StreamReader sr = new StreamReader(strFilepath);
                // The marker test runs after the line is added, so the end marker is part of the
                // result.
                do
                {
                    strBuffer = sr.ReadLine();
                    if (strBuffer == null)
                    {
                        break;
                    }
                    dataList.Add(strBuffer);
                } while ("END:VCALENDAR" != strBuffer);

                sr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

            return dataList.ToArray();
        }

        /// <summary>
        /// Works like GetICSData but stops at "END:VCARD", so a file holding two cards yields only
        /// the first.
        /// </summary>
        private string[] GetVCardData(string strFilepath)
        {
            string strBuffer;
            List<string> dataList = new List<string>();
            try
            {
                StreamReader sr = new StreamReader(strFilepath);
                do
                {
                    strBuffer = sr.ReadLine();
                    if (strBuffer == null)
                    {
                        break;
                    }
                    dataList.Add(strBuffer);
                } while ("END:VCARD" != strBuffer);

                sr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

            return dataList.ToArray();
        }


        private bool WriteItemData(string strEventID, string[] szItemData, SYNC_TYPE syncType)
        {
            // An empty id or empty data returns false before any file is opened.
            if (0 == strEventID.Length || 0 == szItemData.Length)
            {
                return false;
            }
            string strPath;
            if (SYNC_TYPE.CONTACTS == syncType)
            {
                strPath = _strDefaultPath+strEventID+".vcf";
            }
            else if (SYNC_TYPE.CALENDAR == syncType)
            {
                strPath = _strDefaultPath + strEventID + ".ics";
            }
            else
            {
                return false;
            }

            try
            {
                // Passing false replaces any existing file instead of appending to it.
                StreamWriter sw = new StreamWriter(strPath, false, System.Text.Encoding.UTF8);
                foreach (string strData in szItemData)
                { 
                    sw.Write(strData);
                    // Each line is terminated with the inherited Crlf value, including the last
                    // one.
                    sw.Write(Crlf);
                }
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            // Dictionary.Add throws on an existing key, so any old entry is removed first. This
            // step runs only after a successful write, so a failed write leaves the status
            // unchanged.
            if (_dictionaryChangeList.ContainsKey(strEventID))
            {
                _dictionaryChangeList.Remove(strEventID);
            }
            _dictionaryChangeList.Add(strEventID, ITEM_STATUS.NON_MODIFIED);

            return true;
        }

        private bool ParseChangeList()
        {
            string strChangeListPath = _strDefaultPath + "ChangeList.txt";
            StreamReader sr = new StreamReader(strChangeListPath);
            char[] delimiterChars = {' '};
            string[] fields = null;
            List<string> keyList = new List<string>();
            // Keys are copied into a list first, because changing a dictionary while enumerating
            // it throws.
            foreach (KeyValuePair<string, ITEM_STATUS> iterItem in _dictionaryChangeList)
            {
                keyList.Add(iterItem.Key);
            }
            foreach (string strKey in keyList)
            {
                _dictionaryChangeList.Remove(strKey);
                _dictionaryChangeList.Add(strKey, ITEM_STATUS.NON_MODIFIED);
            }

            try
            {
                string strBuffer;

                // The last space-separated field is the status code, and the fields before it are
                // rejoined with single spaces to form the id. For example, "Team Meeting 1" marks
                // "Team Meeting" as EDIT. Lines with fewer than two fields are skipped.
                do
                {
                    strBuffer = sr.ReadLine();
                    // If the file ends before "END:CHANGELIST", ReadLine returns null and Split
                    // throws. The catch below then returns false, and the entries already applied
                    // stay in place.
                    fields = strBuffer.Split(delimiterChars);
                    if (fields.Length >= 2)
                    {
                        string strEventID = fields[0];

                        for (int iIndex = 1; iIndex < fields.Length - 1; iIndex++)
                        {
                            strEventID = strEventID + " " + fields[iIndex];
                        }
                        switch (fields[fields.Length - 1])
                        { 
                            case "0":
                                if (_dictionaryChangeList.ContainsKey(strEventID))
                                {
                                    _dictionaryChangeList.Remove(strEventID);
                                }
                                _dictionaryChangeList.Add(strEventID, ITEM_STATUS.CREATE);
                                break;
                            case "1":
                                if (_dictionaryChangeList.ContainsKey(strEventID))
                                {
                                    _dictionaryChangeList.Remove(strEventID);
                                }
                                _dictionaryChangeList.Add(strEventID, ITEM_STATUS.EDIT);
                                break;
                            case "2":
                                if (_dictionaryChangeList.ContainsKey(strEventID))
                                {
                                    _dictionaryChangeList.Remove(strEventID);
                                }
                                _dictionaryChangeList.Add(strEventID, ITEM_STATUS.DELETE);
                                break;
                            // For an unrecognised code, continue jumps to the loop condition and
                            // leaves that id's status as it was.
                            default:
                                continue;
                        }
                    }
                   
                } while ("END:CHANGELIST" != strBuffer);

                sr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                sr.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// A file that does not exist is not an error. The tracking entry is removed, and true is
        /// returned, unless the delete throws.
        /// </summary>
        private bool DeleteItem(string strEventID, SYNC_TYPE syncType)
        {
            string strPath;
            if (SYNC_TYPE.CONTACTS == syncType)
            {
                strPath = _strDefaultPath + strEventID + ".vcf";
            }
            else if (SYNC_TYPE.CALENDAR == syncType)
            {
                strPath = _strDefaultPath + strEventID + ".ics";
            }
            else
            {
                return false;
            }
            try
            {
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            if (_dictionaryChangeList.ContainsKey(strEventID))
            {
                _dictionaryChangeList.Remove(strEventID);
            }
            return true;
        }
    }
}
