/*
 * Tracks whether the machine reports an internet connection, polling the WinINet connected-state
 * call on BackgroundWorker threads and raising NetworkConnected or NetworkDisconnected only when a
 * result differs from the last reported state. One shared instance is created on demand; its
 * constructor runs a first probe, and that probe's completion reports the initial state and
 * subscribes to the system's network change notifications. An address change resets a shared retry
 * counter and starts a chain of probes, each worker sleeping and then launching the next. An
 * availability change feeds the system's own availability flag through the same compare-and-raise
 * completion path.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using Utilities;

namespace Google
{
    public class NetworkConnection
    {
        private static NetworkConnection _Instance = null;

        public event EventHandler NetworkConnected;
        public event EventHandler NetworkDisconnected;

        private const String _GoogleHttpServer = "http://www.google.com";
        private const String _GoogleDnsHost = "www.google.com";
        /// <summary>
        /// Last state reported to subscribers; it starts false, so a first probe returning false
        /// raises no event.
        /// </summary>
        private bool _ConnectToGoogle;
        /// <summary>
        /// Number of probes run per address change, spaced MAX_TRY_LATENCY milliseconds apart.
        /// </summary>
        private static int MAX_TRY_TIMES = 15;
        private static int MAX_TRY_LATENCY = 1000;
        /// <summary>
        /// Remaining probes in the current chain; it starts at 0, so the constructor's probe
        /// decrements it to -1 and does not retry.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// Availability flag copied from the last NetworkAvailabilityChanged event, read back by a
        /// worker.
        /// </summary>
        private bool _NetworkIsConnect;
        /// <summary>
        /// Guards _retryCount, which workers and the address callback change from different
        /// threads.
        /// </summary>
        private object _threadLock = new Object();

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        
        public NetworkConnection()
        {
            _ConnectToGoogle = false;
            // Only this first worker completes through backgroundWorker_RunWorkerCompleted, which
            // also adds the change subscriptions.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        public static NetworkConnection GetInstance()
        {
            // The first call creates the instance, starting its probe; later calls return the same
            // object.
            if (_Instance == null)
            {
                _Instance = new NetworkConnection();
               
            }
            return _Instance;
        }
        
        public bool ConnectToGoogle
        {
            get { return _ConnectToGoogle; }
        }
        private void backgroundWorker_DoWork_GetNetworkAvailability(object sender, DoWorkEventArgs e)
        {
            // No new probe: the result is the flag stored by the availability handler, so its
            // completion raises an event only if that flag differs from the last reported state.
            e.Result = _NetworkIsConnect;
        }
        
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isconnected = IsConnectedToInternet();
            e.Result = isconnected;
            Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", connect?" + isconnected + ", _retryCount: " + _retryCount);
            Boolean continueRetry = false;
            // Decrement and test are done under one lock so an address change resetting the
            // counter cannot interleave with them.
            lock(_threadLock)
            {
                --_retryCount; 
                if (_retryCount > 0)
                {
                    continueRetry = true;
                }
            }
            
            // Worked example: after an address change sets 15, successive probes leave 14, 13,
            // ..., 0, so 15 probes run and the one reaching 0 stops the chain.
            if (continueRetry)
            {
                // The sleep is on this worker's thread, so its own completion fires only after the
                // pause and after the next worker has started.
                System.Threading.Thread.Sleep(MAX_TRY_LATENCY);
                backgroundWorker_ReTryStarts();
            }
        }
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Boolean isconnected = (Boolean)e.Result;
            if ( isconnected != _ConnectToGoogle )
            {
                _ConnectToGoogle = isconnected;

                if (_ConnectToGoogle)
                {
                    if (NetworkConnected != null)
                    {
                        NetworkConnected(this, null);
                    }
                }
                else
                {
                    if (NetworkDisconnected != null)
                    {
                        NetworkDisconnected(this, null);
                    }
                }
            }
            // Subscribed here, after the first probe finishes, so availability and address changes
            // are only observed once an initial state has been reported.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            lock (_threadLock)
            {
                _retryCount = MAX_TRY_TIMES; //every time we detect network change, we try to connect for maximum times.
                Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", reset _retryCount: " + _retryCount);
            }

            // A further change while a chain is running resets the shared counter and starts a
            // second chain; both decrement the same counter.
            backgroundWorker_ReTryStarts();
        }
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                Log.WriteLog("NetworkConnection", Level.DEBUG, "Network is available" );
            }
            else
            {
                Log.WriteLog("NetworkConnection", Level.DEBUG, "Network is no longer available");
            }
            // Stored before the worker starts so backgroundWorker_DoWork_GetNetworkAvailability
            // reads this event's value.
            _NetworkIsConnect = e.IsAvailable;
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork_GetNetworkAvailability);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_ReTryRunWorkerCompleted);
            worker.RunWorkerAsync();
        }
        private void backgroundWorker_ReTryStarts()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            // Retries complete through the compare-and-raise handler, not the initial one, so the
            // change subscriptions are added only once.
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_ReTryRunWorkerCompleted);
            worker.RunWorkerAsync();
        }
        private void backgroundWorker_ReTryRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Boolean isconnected = (Boolean)e.Result;
            Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", connect?" + isconnected + ", _retryCount: " + _retryCount);
            
            // Unchanged results are dropped, so a chain of 15 probes that all agree raises
            // nothing.
            if (isconnected == _ConnectToGoogle)
            {
                return;
            }
            _ConnectToGoogle = isconnected;

            if (_ConnectToGoogle)
            {
                if (NetworkConnected != null)
                {
                    NetworkConnected(this, null);
                }
            }
            else
            {
                if (NetworkDisconnected != null)
                {
                    NetworkDisconnected(this, null);
                }
            }
        }

        /// <summary>
        /// Returns true when the name resolves; any exception is logged with inner details and
        /// gives false.
        /// </summary>
        private static bool DnsGetHost(string strDnsHost)
        {
            bool Status = false;
            try
            {
                IPHostEntry IpEntry = Dns.GetHostEntry(strDnsHost);
                Status = true;
                Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", Dns.GetHostEntry on " + strDnsHost + " succeed");
            }
            catch (Exception ex)
            {
                Status = false;
                Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", Dns.GetHostEntry on " + strDnsHost + " Failed: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));  
            }
            return Status;
        }


        private static bool WebRequestHost(string strHttpServer)
        {
            bool Status = false;
            Uri MyUri = new Uri(strHttpServer);
            WebRequest WReq = WebRequest.Create(MyUri);
            WReq.Timeout = 45000;
            try
            {   
                WebResponse WResp = WReq.GetResponse();
                // ResponseUri is the address after any redirects, so a redirect to an HTTPS
                // address on port 443 gives false although a response arrived.
                if (80 == WResp.ResponseUri.Port)
                {
                    Status = true;
                }
                Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", WebReq.GetResponse on " + strHttpServer + " response Resp.ResponseUri.Port: " + WResp.ResponseUri.Port);
                WResp.Close();
                WReq = null;
                return Status;
            }
            
            catch (Exception ex)
            {
                // Any failure, including a timeout or an HTTP error status, is logged here and
                // yields false.
                Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", WebReq.GetResponse Failed: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                WReq = null;
                return false;
            }
        }

        public static bool IsConnectedToInternet()
        {
            int Desc;
            // Only the boolean is used; the flags written to Desc are discarded and 0 is passed
            // for the reserved argument.
            bool ret = InternetGetConnectedState(out Desc, 0);
            Log.WriteLog("NetworkConnection", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", InternetGetConnectedState: " + ret);
            return ret;
        }

        
    }
}
