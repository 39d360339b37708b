/*
 * Exposes the Windows Contacts store to the sync framework, running all ContactManager work on one
 * dedicated STA background thread. Each public request writes its action and inputs into shared
 * fields, signals workThreadStart, blocks on workThreadDone, then reads the result back from
 * shared fields such as _changes, _aContact, _retBool or _wContact. The worker loop waits for the
 * start signal, dispatches on _action, logs any exception and clears the results, then signals
 * done. Start must have run first (the constructor calls it); once Release sets the stop flag,
 * requests return null, empty or false without signalling the worker.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Communications.Contacts;
using System.IO;
using QUARARO;
using TelriRen;

namespace RemoteSyncServer
{
    /// <summary>
    /// Selects the branch the worker runs; None or any unmatched value falls to default, does
    /// nothing and still signals completion.
    /// </summary>
    public enum WorkAction
    {
        None = 0, GetChange, GetItem, CreateItem, SaveItem, Remove, GetDataStatus
    }

    public class WindowsContactsProvider : SyncProvider<BraraRo.ContactRecord>
    {
        #region Private Data
        /// <summary>
        /// Creates a ContactManager on first access; it is only read inside the worker, so the
        /// manager is built on the STA thread.
        /// </summary>
        ContactManager _mgr
        {
            get
            {
                if (mgr == null)
                {
                    mgr = new ContactManager();
                }
                return mgr;
            }
        }
        ContactManager mgr;

        /// <summary>
        /// Request and result slots: a public method fills them on the caller thread before
        /// signalling, and the worker reads and overwrites them.
        /// </summary>
        WorkAction _action;
        string _wContactID = string.Empty;
        IEnumerable<Contact> _wContacts;
        Contact _wContact;
        BraraRo.ContactRecord _aContact;

        /// <summary>
        /// Threshold for change detection, compared with each contact file's UTC last-write time.
        /// </summary>
        DateTime _lastTime = DateTime.MinValue;
        /// <summary>
        /// Caller's list of ids from the previous sync; GetChange removes matched ids from this
        /// same list, so leftovers mean deleted contacts.
        /// </summary>
        List<String> _oldTable;
        List<ChangeInfo> _changes;
        /// <summary>
        /// Caller's list, cleared and refilled in place by GetDataStatus.
        /// </summary>
        List<string> _Exist;
        bool _retBool;

        private Thread workTh;
        /// <summary>
        /// True means no worker loop is running; starting as true lets the first Start proceed.
        /// </summary>
        private bool workThStop = true;
        /// <summary>
        /// Start is reset by the worker after waking, done is reset by the caller after waking, so
        /// each signal serves one request.
        /// </summary>
        private ManualResetEvent workThreadStart = new ManualResetEvent(false);
        private ManualResetEvent workThreadDone = new ManualResetEvent(false);
        #endregion

        #region Construction/Destruction
        public WindowsContactsProvider()
        {
            Start();
        }
        #endregion

        #region QUARARO Method
        /// <summary>
        /// Returns early if a worker is already running; resetting both events first keeps a stale
        /// signal from triggering or ending a request.
        /// </summary>
        public override void Start()
        {
            if (!workThStop)
                return;

            workThStop = false;
            workThreadStart.Reset();
            workThreadDone.Reset();
            workThStop = false;

            workTh = new Thread(new ThreadStart(OnWorkTh));
            workTh.IsBackground = true;
            // The apartment state must be set before the thread starts; if it cannot be STA, this
            // logs and throws.
            if (!workTh.TrySetApartmentState(ApartmentState.STA))
            {
                Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Cannot create STA thread!");
                throw new Exception("Cannot create STA thread!");
            }

            workTh.Start();
        }

        /// <summary>
        /// Sets the flag, then signals start so a worker blocked in WaitOne wakes, sees the flag
        /// and leaves its loop; it does not wait for the thread to end.
        /// </summary>
        public override void Release()
        {
            workThStop = true;
            workThreadStart.Set();
            workTh = null;
        }

        private void OnWorkTh()
        {
            // Clearing mgr makes the first action build a new ContactManager on this thread.
            mgr = null;
            while (!workThStop)
            {
                workThreadStart.WaitOne();
                workThreadStart.Reset();
                // Re-checks the flag after waking, because Release also signals start.
                if (workThStop)
                    break;

                try
                {
                #region Parse Action
                switch (_action)
                {
                    case WorkAction.GetChange:
                        // Dropping the manager forces a fresh one, so the enumeration reads the
                        // store as it is now.
                        mgr = null;
                        _wContacts = _mgr.GetContactCollection();
                        _changes = new List<ChangeInfo>();
                        // Example: _oldTable {A,B}, store holds A (written after _lastTime) and C;
                        // A gives Replace, C gives Create, then B is left over and gives Remove.
                        foreach (Contact contact in _wContacts)
                        {
                            string path = contact.Path;
                            FileInfo file = new FileInfo(path);
                            
                            if (_oldTable.Remove(contact.Id))
                            {
                                // A known contact whose file was not written after _lastTime
                                // produces no entry.
                                if (file.LastWriteTimeUtc > _lastTime)
                                    _changes.Add(new ChangeInfo(contact.Id, ChangeKind.Replace));
                            }
                            else
                            {
                                _changes.Add(new ChangeInfo(contact.Id, ChangeKind.Create));
                            }
                        }

                        // Ids still here after the loop were not found in the store.
                        foreach (string str in _oldTable)
                            _changes.Add(new ChangeInfo(str, ChangeKind.Remove));
                        break;
                    case WorkAction.CreateItem:
                        // Stays false unless the add completes, so CreateItem returns an empty id
                        // on conversion failure.
                        _retBool = false;
                        _wContact = new Contact();
                        try
                        {
                            if (!BraraRo.ConvertWindowContact.ContactRecord2WindowContact(_aContact, ref _wContact))
                                throw new Exception("Cannot convert the ContactRecord to a WindowsContacts!");
                        }
                        catch (Exception e)
                        {
                            Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Fail in ContactRecord2WindowContact, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                            SendSPError(25);
                            // Leaves the switch, skipping AddContactByRef.
                            break;
                        }

                        // CreateItem reads the new id from _wContact after this call.
                        _mgr.AddContactByRef(ref _wContact);
                        _retBool = true;
                        break;
                    case WorkAction.GetItem:
                        _wContact = new Contact();
                        // The out argument replaces the fresh Contact with the stored one when
                        // found.
                        _retBool = _mgr.TryGetContact(_wContactID, out _wContact);
                        if (_retBool)
                        {
                            _aContact = new BraraRo.ContactRecord();
                            try
                            {
                                if (!BraraRo.ConvertWindowContact.WindowContact2ContactRecord(_wContact, ref _aContact))
                                    throw new Exception("Cannot convert the WindowsContacts to an ContactRecord!");
                            }
                            catch (Exception e)
                            {
                                Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Fail in WindowContact2ContactRecord, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                                SendSPError(7);
                                // A null record is how GetItem reports failure to its caller.
                                _aContact = null;
                            }
                        }
                        else
                        {
                            Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Cannot find the contact with Id: " + _wContactID);
                            SendSPError(23);
                            _aContact = null;
                        }
                        break;
                    case WorkAction.SaveItem:
                        _wContact = new Contact();
                        _retBool = _mgr.TryGetContact(_wContactID, out _wContact);
                        if (_retBool)
                        {
                            try
                            {
                                // Converts the incoming record onto the existing contact, then
                                // commits it.
                                if (!BraraRo.ConvertWindowContact.ContactRecord2WindowContact(_aContact, ref _wContact))
                                    throw new Exception("Cannot convert the ContactRecord to a WindowsContacts!");
                            }
                            catch (Exception e)
                            {
                                Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Fail in ContactRecord2WindowContact, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                                SendSPError(25);
                                _retBool = false;
                                // Leaves the switch with _retBool false, so the commit is skipped.
                                break;
                            }

                            _wContact.CommitChanges();
                            _retBool = true;
                        }
                        else
                        {
                            Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Cannot find the contact with Id: " + _wContactID);
                            // _retBool is already false from TryGetContact, so SaveItem reports
                            // failure.
                            SendSPError(7);
                        }
                        break;
                    case WorkAction.Remove:
                        // Remove's result becomes DeleteItem's return value.
                        _retBool = _mgr.Remove(_wContactID);
                        break;
                    case WorkAction.GetDataStatus:
                        mgr = null;
                        _wContacts = _mgr.GetContactCollection();
                        // Filling the caller's list in place is how the ids reach the caller.
                        _Exist.Clear();
                        foreach (Contact contact in _wContacts)
                        {
                            _Exist.Add(contact.Id);
                        }
                        break;
                    default:
                        break;
                }
                #endregion
                }
                catch (Exception e)
                {
                    // Any failure is logged with the action name, and the results are cleared so
                    // the caller sees false or null.
                    Log.WriteLog("rssWindowsContactsProvider", Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Fail in action " + _action + ", Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                    _retBool = false;
                    _aContact = null;
                    _changes = null;
                }

                // Done is signalled after every pass, failures included, so the blocked caller
                // always resumes.
                workThreadDone.Set();
            }
        }

        /// <summary>
        /// Returns the change list, or null if the worker is stopped or the pass threw.
        /// </summary>
        public override List<ChangeInfo> GetChange(DateTime lastTime, List<string> oldTable)
        {
            _action = WorkAction.GetChange;
            _lastTime = lastTime;
            _oldTable = oldTable;
            // Inputs are stored before this check, but nothing is signalled while stopped.
            if (workThStop)
                return null;
            workThreadStart.Set();    // Start Work
            workThreadDone.WaitOne(); // Wait Work Done
            // Reset here so the next request waits for its own completion.
            workThreadDone.Reset();

            return _changes;
        }
        
        /// <summary>
        /// Returns the converted record, or null if the id is not found or conversion fails.
        /// </summary>
        public override BraraRo.ContactRecord GetItem(string Id)
        {
            _action = WorkAction.GetItem;
            _wContactID = Id;
            if (workThStop)
                return null;
            workThreadStart.Set();    // Start Work
            workThreadDone.WaitOne(); // Wait Work Done
            workThreadDone.Reset();

            return _aContact;
        }
        
        /// <summary>
        /// Returns the new contact's id, or an empty string on any failure.
        /// </summary>
        public override string CreateItem(BraraRo.ContactRecord tc)
        {
            _action = WorkAction.CreateItem;
            _aContact = tc;
            if (workThStop)
                return string.Empty;
            workThreadStart.Set();    // Start Work
            workThreadDone.WaitOne(); // Wait Work Done
            workThreadDone.Reset();

            if (_retBool)
                return _wContact.Id;
            else
                return string.Empty;
        }
        
        public override bool SaveItem(string Id, BraraRo.ContactRecord tc)
        {
            // Forwards to the ref overload; the updated id is discarded.
            return SaveItem(ref Id, tc);
        }
        
        public override bool SaveItem(ref string Id, BraraRo.ContactRecord tc)
        {
            _action = WorkAction.SaveItem;
            _wContactID = Id;
            _aContact = tc;
            if (workThStop)
                return false;
            workThreadStart.Set();    // Start Work
            workThreadDone.WaitOne(); // Wait Work Done
            workThreadDone.Reset();

            if (_retBool == true)
                Id = _wContact.Id;
            return _retBool;
        }
        
        public override bool DeleteItem(string Id)
        {
            _action = WorkAction.Remove;
            _wContactID = Id;
            if (workThStop)
                return false;
            workThreadStart.Set();    // Start Work
            workThreadDone.WaitOne(); // Wait Work Done
            workThreadDone.Reset();

            return _retBool;
        }
        
        public override void GetDataStatus(ref DateTime LastSyncTime, ref List<string> Exist)
        {
            // Stamped with the current UTC time before the store is read, even when the worker is
            // stopped.
            LastSyncTime = DateTime.Now.ToUniversalTime();

            _action = WorkAction.GetDataStatus;
            _Exist = Exist;
            if (workThStop)
                return;
            workThreadStart.Set();    // Start Work
            workThreadDone.WaitOne(); // Wait Work Done
            workThreadDone.Reset();
        }
        #endregion
    }
}
