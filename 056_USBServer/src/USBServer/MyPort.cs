/*
 * Opens a named serial COM port for overlapped I/O, sets it to 115200 baud with 8 data bits, and
 * starts a background thread that receives framed packets from it. The reader thread waits for
 * comm events and scans the incoming bytes for a five-byte sync sequence. After the sync it
 * decodes one opcode byte and a four-byte big-endian payload length, then streams the payload into
 * a uniquely named file under a receive folder. Each complete payload is queued as a mailbox entry
 * and announced to a window with PostMessage; Read then hands out the entry whose size matches.
 * Write sends a payload behind its own five-byte prefix. StopRead and Dispose signal a shared
 * manual-reset stop event that ends the waits in both the reader thread and Write, and then close
 * the port.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Utilities;

namespace USBServer
{
    /// <summary>
    /// Owns one serial port handle, the reader thread bound to it, and the queue of received
    /// payloads. m_hWND is the window that receives the WM_ANDROID and WM_RECV notifications posted
    /// by the reader thread. The constructor must succeed in opening the port before the thread
    /// starts. StopRead (or Dispose) must come last, because it closes the handle that Write and
    /// the reader thread use.
    /// </summary>
    public class MyPort : IDisposable
    {
        /// <summary>
        /// 8. Windows CE: The function cancels all pending write operations.
        /// </summary>
        public const int PURGE_TXABORT = 0x0001;
        /// <summary>
        /// 8. Windows CE: The function cancels all pending read operations.
        /// </summary>
        public const int PURGE_RXABORT = 0x0002;
        /// <summary>
        /// 8. Windows CE: The function clears the output buffer.
        /// </summary>
        public const int PURGE_TXCLEAR = 0x0004;
        /// <summary>
        /// 8. Windows CE: The function clears the input buffer.
        /// </summary>
        public const int PURGE_RXCLEAR = 0x0008;
        /// <summary>
        /// 13. Overlapped structure : (ERROR_IO_INCOMPLETE)
        /// The overlapped I/O event is not in a signaled state.
        /// </summary>
        public const int ERROR_IO_INCOMPLETE = 996;
        /// <summary>
        /// 13. Overlapped structure : (ERROR_IO_PENDING)
        /// The overlapped I/O operation is in progress.
        /// </summary>
        public const int ERROR_IO_PENDING = 997;
        //-----------------------------------------------------------------
        // Predefined
        //-----------------------------------------------------------------
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-waitforsingleobject
        /// </summary>
        private const uint INFINITE = 0xFFFFFFFF;
        //-----------------------------------------------------------------
        public IntPtr m_hWND;
        /// <summary>
        /// Port handle returned by CreateFile. It is left at an invalid value when every open
        /// attempt fails, and it is set to zero by StopRead; Write checks for both cases before
        /// writing.
        /// </summary>
        public IntPtr m_pComHandle;

        /// <summary>
        /// Port name as passed in. It is used for the device path, the names of the read and write
        /// events, the names of received files and the posted messages.
        /// </summary>
        public string m_strComName;
        /// <summary>
        /// Loop flag for DoRead. It is cleared by StopRead and by the reader's own error paths, so
        /// the main loop ends on its next test.
        /// </summary>
        public bool m_bDoReading;
        /// <summary>
        /// Background thread running DoRead. It is created before the port is opened but only
        /// started once the port is configured, so a failed open never runs it.
        /// </summary>
        public Thread PortThreading;

        /// <summary>
        /// Queue of COMMailBox entries. The reader thread adds entries and Read removes them; each
        /// entry points to a payload file on disk rather than holding the bytes.
        /// </summary>
        public ArrayList m_ComRecvBox;
        /// <summary>
        /// Manual-reset stop event, second entry in every wait array. Once StopRead sets it, it
        /// stays signalled, so every later wait in DoRead or Write returns index 1 at once.
        /// </summary>
        private IntPtr m_pHandleComStop;

        /// <summary>
        /// Static, so it is shared by all instances; each constructor overwrites it according to
        /// the OS major version.
        /// </summary>
        private static string RECV_PATH;
        //----------------------------------------------------------------------
        // PInvoke declarations for serial Port Reading.
        // https://learn.microsoft.com/en-us/windows/win32/api/commapi/
        // https://learn.microsoft.com/en-us/windows/win32/api/fileapi/
        // https://learn.microsoft.com/en-us/windows/win32/api/synchapi/
        // https://learn.microsoft.com/en-us/windows/win32/api/ioapiset/
        // https://learn.microsoft.com/en-us/windows/win32/api/errhandlingapi/
        // https://learn.microsoft.com/en-us/windows/win32/api/handleapi/
        // https://learn.microsoft.com/en-us/windows/win32/api/processthreadsapi/
        //----------------------------------------------------------------------
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFile(// https://learn.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-createfilea
            string lpFileName,
            EFileAccess dwDesiredAccess,
            EFileShare dwShareMode,
            IntPtr lpSecurityAttributes,
            ECreationDisposition dwCreationDisposition,
            EFileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile
            );

        /// <summary>
        /// Releases the port handle and the event handles created by CreateEvent.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(// https://learn.microsoft.com/en-us/windows/win32/api/handleapi/nf-handleapi-closehandle
            IntPtr hObject);

        /// <summary>
        /// Fills a COMMPROP structure with the driver's limits and capabilities for the open port.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetCommProperties(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-getcommproperties
            IntPtr hFile,
            ref COMMPROP lpCommProp
            );
        /// <summary>
        /// Sets the driver's recommended input and output queue sizes in bytes.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetupComm( // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setupcomm
            IntPtr hFile,
            uint dwInQueue,
            uint dwOutQueue
            );
        /// <summary>
        /// Applies a DCB to the port. The constructor reads the current DCB first, so fields it
        /// does not touch keep their present values.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetCommState(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setcommstate
            IntPtr hFile,
            ref DCB lpDCB);
        /// <summary>
        /// Reads the port's current settings into a DCB.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetCommState(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-getcommstate
            IntPtr hFile,
            ref DCB lpDCB
            );
        /// <summary>
        /// Fills a DCB from a mode string in the form used by the Windows mode command.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool BuildCommDCB(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-buildcommdcbw
            string lpDef,
            ref DCB lpDCB
            );
        /// <summary>
        /// Reads the port's current timeouts. The constructor calls it before overriding the fields
        /// it cares about.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetCommTimeouts(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-getcommtimeouts
            IntPtr port,
            ref COMMTIMEOUTS timeOut
            );
        /// <summary>
        /// Applies read and write timeouts in milliseconds.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetCommTimeouts(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setcommtimeouts
            IntPtr port,
            ref COMMTIMEOUTS timeOut
            );
        /// <summary>
        /// Like BuildCommDCB, but it also fills timeouts from the same definition string.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool BuildCommDCBAndTimeouts(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-buildcommdcbandtimeoutsw
            string lpDef,
            ref DCB lpDCB,
            ref COMMTIMEOUTS lpCommTimeouts
            );

        /// <summary>
        /// With a non-zero lpOverlapped on a handle opened as Overlapped, it can return false with
        /// ERROR_IO_PENDING. In that case lpNumberOfBytesRead is not final, and the count must be
        /// fetched with GetOverlappedResult after the event signals.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(// https://learn.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-readfile
            IntPtr hFile,
            Byte[] lpBuffer,
            int nNumberOfBytesToRead,
            ref int lpNumberOfBytesRead,
            IntPtr lpOverlapped
            );
        /// <summary>
        /// Same overlapped contract as ReadFile: a false result with ERROR_IO_PENDING means the
        /// write is still running and the buffer and OVERLAPPED must stay valid.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(// https://learn.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-writefile
            IntPtr hFile,
            Byte[] lpBuffer,
            int nNumberOfBytesToWrite,
            ref int lpNumberOfBytesWritten,
            IntPtr lpOverlapped
            );
        /// <summary>
        /// Blocks until buffered output has been sent to the device.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool FlushFileBuffers(
            IntPtr hFile
            );
        /// <summary>
        /// Takes a combination of the PURGE_ constants. The abort flags cancel pending overlapped
        /// reads or writes, and the clear flags discard queued bytes.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool PurgeComm(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-purgecomm
            IntPtr hFile,
            uint dwFlags
            );
        /// <summary>
        /// Reads the set of comm events currently being monitored.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetCommMask( // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-getcommmask
            IntPtr hFile,
            ref uint dwEvtMask
            );
        /// <summary>
        /// Selects which comm events WaitCommEvent reports. StopRead passes 0, which completes any
        /// WaitCommEvent still pending.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetCommMask(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setcommmask
            IntPtr hFile,
            uint dwEvtMask
            );
        /// <summary>
        /// pEvtMask is a raw pointer because, in overlapped mode, the driver writes the event bits
        /// there after the call has returned; the memory must outlive the wait.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WaitCommEvent(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-waitcommevent
            IntPtr hFile,
            IntPtr pEvtMask, //uint* lpdwEvtMask,
            IntPtr lpOverlapped
            );

        /// <summary>
        /// Waits on one handle; INFINITE waits with no timeout.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(// https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-waitforsingleobject
            IntPtr hHandle,
            uint dwMilliseconds 
	    );
	    /// <summary>
	    /// Fetches the byte count of a finished overlapped operation. With bWait false it does not
	    /// block, and it fails with ERROR_IO_INCOMPLETE if the operation is still running.
	    /// </summary>
	    [DllImport("kernel32.dll", SetLastError = true)]
	    public static extern bool GetOverlappedResult(// https://learn.microsoft.com/en-us/windows/win32/api/ioapiset/nf-ioapiset-getoverlappedresult
	        IntPtr hHandle,
	        IntPtr lpOverlapped,
	        ref int lpNumberOfBytesRead,
            bool bWait
            );


        /// <summary>
        /// With bWaitAll false, it returns the index of the first signalled handle. DoRead and
        /// Write compare the result with 0 (port or I/O event) and 1 (stop event); any other value
        /// is a failure or an abandoned wait.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForMultipleObjects(// https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-waitformultipleobjects
            uint nCount,
            IntPtr[] hHandle,// Ptr Array
            bool bWaitAll,
            uint dwMilliseconds
            ); 
        /// <summary>
        /// A named event is created, or opened if that name already exists. The event names here
        /// are derived from the port name.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr CreateEvent(// https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-createeventa
            IntPtr hEvent,
            bool bManualReset,
            bool bInitialState,
            string lpName
            );
        /// <summary>
        /// Signals an event; a manual-reset event stays signalled until ResetEvent.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr SetEvent(// https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-setevent
            IntPtr hEvent
            );
        /// <summary>
        /// Returns a manual-reset event to non-signalled. This must happen before the next wait, or
        /// that wait returns at once.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr ResetEvent(// https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-resetevent
            IntPtr hEvent
            );
        /// <summary>
        /// Clears any pending line error and fills COMSTAT, whose cbInQue gives the count of
        /// received bytes not yet read.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool ClearCommError(// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-clearcommerror
            IntPtr hFile,
            ref uint lpErrors,
            ref COMSTAT lpStat
            );

        /// <summary>
        /// Returns the calling thread's last Win32 error code.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetLastError();//  https://learn.microsoft.com/en-us/windows/win32/api/errhandlingapi/nf-errhandlingapi-getlasterror

        /// <summary>
        /// Queues a message to the window's thread and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll ",
             CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(// https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-postmessage
            IntPtr hwnd,
            int wMsg,
            IntPtr wParam,
            IntPtr lParam);
        

        /// <summary>
        /// Opens and configures the port, then starts the reader thread. On a failed open it logs
        /// and returns early, leaving the thread unstarted and the handle invalid.
        /// </summary>
        public MyPort(string strComName,IntPtr hWND)
        {
            // Defaults are set before the arguments are stored, so every field has a value even if
            // an early return follows.
            m_hWND = IntPtr.Zero;
            m_pComHandle = IntPtr.Zero;
            m_strComName = String.Empty;
            // Must be true before the thread starts, or DoRead's loop would not run at all.
            m_bDoReading = true;
            m_ComRecvBox = new ArrayList();

            // Zero until CreateEvent runs below; it stays zero if the open fails.
            m_pHandleComStop = new IntPtr();

            m_hWND = hWND;
            m_strComName = strComName;


            // The thread is only created here; Start is called after the port and the stop event
            // exist.
            PortThreading = new Thread(new ThreadStart(DoRead));
            // A background thread does not keep the process alive when the foreground threads end.
            PortThreading.IsBackground = true;

            // Major version 5 or lower selects the XP receive folder, and 6 or higher selects the
            // other one; the two tests together cover every version.
            if (USBDef.osver.Version.Major <= 5)// XP
            {
                RECV_PATH =  USBDef.RECV_XP_PATH;
            }
            else if (USBDef.osver.Version.Major >= 6)// Win 7/10
            {
                RECV_PATH = USBDef.RECV_NT_PATH;
            }

            // Holds the result of each configuration call. Only PurgeComm's result is checked.
            bool bResult;
            // Retry counter. It is decremented before each attempt and the loop runs while it is
            // still 0 or more, so there are up to six attempts: 4, 3, 2, 1, 0 and -1. Each failed
            // attempt waits one second.
            int ComTry = 5;
            do
            {
                // Counts down before the attempt, which is why six tries come from a start value
                // of 5.
                ComTry--;
                // Opens the device namespace path for the port, e.g. COM12 becomes \\.\COM12, with
                // exclusive access and the Overlapped flag. The Overlapped flag is what lets every
                // later ReadFile, WriteFile and WaitCommEvent return ERROR_IO_PENDING instead of
                // blocking.
                m_pComHandle = CreateFile(
                                    @"\\.\"+m_strComName,
                                    EFileAccess.GenericRead | EFileAccess.GenericWrite,
                                    EFileShare.None,
                                    IntPtr.Zero,
                                    ECreationDisposition.OpenExisting,
                                    EFileAttributes.Overlapped,
                                    IntPtr.Zero);
                // CreateFile reports failure as INVALID_HANDLE_VALUE, which is -1, so a test of 0
                // or below catches it.
                if (m_pComHandle.ToInt32() <= 0)
                {
                    int iReturn = GetLastError();
                    Log.WriteLog("USBComm", Level.INFO, "AndroidInitCOM, CreateFile fail: " + iReturn);
                    // Gives the device a second, for example while it is still enumerating, before
                    // the next attempt.
                    Thread.Sleep(1000);
                }
            } while ((m_pComHandle.ToInt32() <= 0) && ComTry >= 0);

            // Reached after all six attempts have failed; the constructor ends without starting
            // the reader thread.
            if (m_pComHandle.ToInt32() <= 0)
            {
                int iReturn = GetLastError();
                Log.WriteLog("USBComm", Level.INFO, "AndroidInitCOM, CreateFile fail: " + iReturn);
                return;
            }

            //[1] Purge any information in the buffer
            UInt32 dwFlagsAndAttributes; // PURGEFLAG 
            // Clears both driver queues, so bytes left from an earlier session are not taken as
            // the start of a frame.
            dwFlagsAndAttributes = PURGE_TXCLEAR | PURGE_RXCLEAR;
            // A failed purge is logged but does not stop the setup.
            bResult = PurgeComm(m_pComHandle, dwFlagsAndAttributes);
            if (!bResult)
            {                
                int iReturn = GetLastError();
                Log.WriteLog("USBComm", Level.INFO, "AndroidInitCOM, PurgeComm fail: " + iReturn);                
            }
            // The flag value logged is 12, which is PURGE_TXCLEAR (4) combined with PURGE_RXCLEAR
            // (8).
            Log.WriteLog("USBComm", Level.INFO, "AndroidInitCOM, PurgeComm with flag =  " + dwFlagsAndAttributes);   

            //[2] Set the communication timeouts
            COMMTIMEOUTS cto = new COMMTIMEOUTS();
            // The current timeouts are read first; the fields set below replace them.
            bResult = GetCommTimeouts(m_pComHandle, ref cto);
            // Allows up to 10 seconds between two received bytes before a read completes.
            cto.ReadIntervalTimeout = 10000;
            // The total read timeout is the multiplier times the requested bytes plus the
            // constant. For example, a 1024-byte chunk gets 100 × 1024 + 10000 = 112400 ms.
            cto.ReadTotalTimeoutMultiplier = 100;
            // The fixed part of that total read timeout.
            cto.ReadTotalTimeoutConstant = 10000;
            //Just to make sure these constant are initialized
            cto.WriteTotalTimeoutMultiplier = 100;
            // The same formula applies to writes; a 1029-byte Write gets 100 × 1029 + 10000 =
            // 112900 ms.
            cto.WriteTotalTimeoutConstant = 10000;
            // The result is stored but not tested, so a rejected timeout setting goes unnoticed.
            bResult = SetCommTimeouts(m_pComHandle, ref cto);

            //[4] Set the communication mode and status
            DCB dcb = new DCB();
            // The current DCB is read first, so flow-control flags and special characters keep the
            // driver's values.
            bResult = GetCommState(m_pComHandle, ref dcb);
            // 115200 baud, 8 data bits, parity 0 and StopBits 1. Read the parity and stop-bit
            // codes with the DCB field comments below.
            dcb.BaudRate = 115200;
            dcb.ByteSize = 8;
            dcb.Parity = 0;
            dcb.StopBits = 1;
            // The result is stored but not tested.
            bResult = SetCommState(m_pComHandle, ref dcb);

            // https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-createeventa
            m_pHandleComStop = CreateEvent(
                IntPtr.Zero,
                true,
                false,
                String.Empty);
            // The stop event is created just above as manual-reset and initially clear; it must
            // exist before the thread starts, because DoRead places it in its wait arrays.
            PortThreading.Start();
        }

        /// <summary>
        /// Shuts the port down. It clears the loop flag, wakes every wait on the stop event,
        /// cancels pending I/O and closes the handle. It is called from Dispose and from DoRead
        /// itself when DSR changes.
        /// </summary>
        public void StopRead()
        {
            // Communication port has been closed or the monitoring has been terminated
            m_bDoReading = false;
            // The event is signalled before the handle is closed, so a thread blocked in
            // WaitForMultipleObjects wakes on index 1 instead of staying on the port's I/O.
            SetEvent(m_pHandleComStop);
            Log.WriteLog("USBComm", Level.INFO, "StopReading...");
            // A zero mask completes any pending WaitCommEvent, so the reader thread is not left
            // waiting on the port.
            SetCommMask(m_pComHandle, 0);

            // Aborts pending overlapped reads and writes and clears both queues before the handle
            // is closed.
            bool result = PurgeComm(m_pComHandle, PURGE_TXABORT | PURGE_RXABORT | PURGE_TXCLEAR | PURGE_RXCLEAR);//強制斷開連線了
            if (!result)
            {
                int iReturn = GetLastError();
                Log.WriteLog("USBComm", Level.INFO, "StopRead, PurgeComm fail: " + iReturn);
            }
            // After this, m_pComHandle is zero, so Write returns false without touching the port.
            CloseHandle(m_pComHandle);
            m_pComHandle = IntPtr.Zero;
            Log.WriteLog("USBComm", Level.INFO, "MyPort StopRead finish");
        }
        //
        /// <summary>
        /// 強制MyPort要Dispose,嘗試解掉StopRead的無窮等待問題
        /// Port_Read read small size file , Port will Cause WriteFile stop lock , https://learn.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-writefile
        /// </summary>
        public void Dispose()
        {
            // Dispose shuts the port down through StopRead, and the finalizer routes through the
            // same path.
            Log.WriteLog("USBComm", Level.INFO, "MyPort Dispose");
            this.StopRead();
            // Stops the finalizer from running StopRead a second time after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~MyPort()
        {
            // Runs only if Dispose was never called, since Dispose suppresses finalization.
            this.Dispose();
        }
        //
        /// <summary>
        /// 設定READ不做read時，用備用的Event來通知
        /// </summary>
        public void DoRead()
        {
            // For Rx
            OVERLAPPED olRead = new OVERLAPPED();
            // Manual-reset event, initially clear and named after the port. It is shared by
            // WaitCommEvent and every ReadFile in this method, so it must be reset after each
            // completion.
            olRead.hEvent = CreateEvent(IntPtr.Zero, true, false, m_strComName + "_In");
            // Prepare the OVERLAPPED structure
            olRead.Internal = UIntPtr.Zero;
            // The Internal and offset fields start at zero; offsets mean nothing for a serial
            // device.
            olRead.InternalHigh = UIntPtr.Zero;
            // Offset fields are zeroed along with the rest of the structure.
            olRead.Offset = 0;
            // High offset word is zeroed as well.
            olRead.OffsetHigh = 0;
            // The OVERLAPPED lives in unmanaged memory because the driver writes to it after
            // ReadFile or WaitCommEvent returns. A managed struct could move or be out of scope by
            // then.
            IntPtr pOverlappedRead = Marshal.AllocHGlobal(Marshal.SizeOf(olRead));
            // Copies the prepared structure, including hEvent, into that unmanaged block. From
            // here on, the block and not the managed olRead is what the driver uses.
            Marshal.StructureToPtr(olRead, pOverlappedRead, true);

            // Create Pointer
            IntPtr[] m_hComEvent = new IntPtr[2];
            // Index 0 of the wait array is the I/O event, so a wait result of 0 means a comm event
            // or read finished.
            m_hComEvent[0] = olRead.hEvent;
            // Index 1 is the stop event, so a wait result of 1 means StopRead was called.
            m_hComEvent[1] = m_pHandleComStop;

            //For dwCommModemStatus
            UInt32 dwCommModemStatus = 0;
            // Holds the comm event bits to act on. Setting it to 1 in the queued-data branch
            // equals EV_RXCHAR and skips the wait.
            bool result;
            // Receives line error flags from ClearCommError; the loop reads only comstate from
            // those calls.
            UInt32 dwErrors = 0;
            // Filled by each ClearCommError call; cbInQue decides whether data is already waiting.
            COMSTAT comstate = new COMSTAT();

            // Four bytes of unmanaged memory for the event mask, which WaitCommEvent fills
            // asynchronously.
            IntPtr ipEvtMask = Marshal.AllocHGlobal(Marshal.SizeOf(dwCommModemStatus));
            
            UInt32 dwEvtMask;
            // Monitors received characters, DSR changes and line errors. No branch below handles
            // EV_ERR on its own, so an error-only event just goes around the loop again.
            dwEvtMask = (UInt32)(EvtMask.EV_RXCHAR | EvtMask.EV_DSR | EvtMask.EV_ERR);
            // The port name is passed as a BSTR in lParam of the startup notification.
            IntPtr pPortName = Marshal.StringToBSTR(m_strComName);
            // Fixed wParam value sent with the startup notification.
            IntPtr ipPortName = new IntPtr(0x8000);
            // Tells the window that this port's reader thread is running, before the first wait.
            PostMessage(m_hWND, USBDef.WM_ANDROID, ipPortName, pPortName);

            // Nine-byte window searched for the sync sequence. After a match, its first five bytes
            // are rebuilt into opcode plus length.
            byte[] sync_Header_Buffer = new byte[9]; 
            // Landing buffer for each ReadFile during sync search and header completion; its bytes
            // are then copied into the window.
            byte[] sync_Header_Buffer_Copy = new byte[9]; 
            // Five-byte sync sequence that marks the start of a received frame.
            byte[] sync_OPCode = { 0x2B, 0x24, 0x29, 0x2A, 0x3E };//>*)$+
            // Nine bytes for the first read of a frame and five for each following slide of the
            // window.
            Int32 iBytesToRead = 9;
            // Position of the sync in the window, 0 to 4 when found, or -1.
            Int32 indexOfHeader = 0;
            // Byte count from a synchronous ReadFile, or from GetOverlappedResult when the read
            // pended.
            Int32 iByteReadComFinished = 0;
            // Last WaitForMultipleObjects result: 0 for the I/O event, 1 for the stop event,
            // anything else is a failure.
            uint dwRet = 0;



            // One pass handles one comm event, or one batch of already queued bytes, and at most
            // one frame.
            while (this.m_bDoReading)
            {
                // The mask is zeroed before each wait, so bits from the previous event are not
                // read again if this wait ends another way.
                Marshal.WriteInt32(ipEvtMask, 0);
                // Checking the queue first avoids waiting for an EV_RXCHAR that already fired for
                // bytes that are still unread.
                result = ClearCommError(m_pComHandle, ref dwErrors, ref comstate);
                
                // Bytes are already queued, so the wait is skipped and the EV_RXCHAR path runs
                // directly.
                if (comstate.cbInQue > 0)//出現資料已經送到但是沒有讀的狀態
                {
                    // 1 is the EV_RXCHAR bit.
                    dwCommModemStatus = 1;
                    // Logs cbOutQue, the output queue count, even though the test above is on
                    // cbInQue.
                    Log.WriteLog("USBComm", Level.INFO, "comstate.cbOutQue= " + comstate.cbOutQue);
                }
                else
                {

                    // The mask is set on every pass; StopRead clears it to 0, so it has to be
                    // restored before each wait.
                    result = SetCommMask(m_pComHandle, dwEvtMask);
                    if (!result)
                    {
                        int iReturn = GetLastError();
                        Log.WriteLog("USBComm", Level.INFO, "SetCommMask error: " + iReturn);
                        break;
                    }
                    // Starts an overlapped wait whose event bits land in ipEvtMask;
                    // ERROR_IO_PENDING is the normal result.
                    result = WaitCommEvent(m_pComHandle, ipEvtMask, pOverlappedRead);
                    if (!result)
                    {
                        // Marshal.GetLastWin32Error is used because the import sets SetLastError.
                        int iReturn = Marshal.GetLastWin32Error();
                        if (iReturn != ERROR_IO_PENDING)
                        {
                            Log.WriteLog("USBComm", Level.INFO, "WaitCommEvent error: " + iReturn);
                            // Any error other than pending ends the reader loop.
                            break;
                        }
                    }
                    // Blocks with no timeout; only a comm event or StopRead ends it.
                    dwRet = WaitForMultipleObjects(2, m_hComEvent, false, INFINITE);
                    if (dwRet == 0)//m_hComEvent[0] event1= OVERLAPPED.hEvent 
                    {
                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns, start to read");
                    }
                    else if (dwRet == 1)//m_hComEvent[1] event2= m_pHandleComStop
                    {
                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns, stop DoRead thread");
                        // Closes the read event here and again after the loop.
                        CloseHandle(olRead.hEvent);
                        break;
                    }
                    else
                    {
                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns: " + dwRet);
                        // For a failed or abandoned wait, the loop re-arms the mask and starts a
                        // new wait.
                        continue;
                    }
                    
                    // The event is manual-reset; without this reset, the next wait would return 0
                    // at once.
                    ResetEvent(olRead.hEvent);
                    
                    // The event bits are final only now that the wait has completed.
                    dwCommModemStatus = (UInt32)Marshal.ReadInt32(ipEvtMask);
                    Log.WriteLog("USBComm", Level.INFO, "dwCommModemStatus = " + dwCommModemStatus);
                }
                // Handles a frame: sync search, then opcode and length, then payload to file.
                if ((dwCommModemStatus & (UInt32)EvtMask.EV_RXCHAR) != 0)
                {
                    // Re-checks the queue, because EV_RXCHAR can fire for bytes that a previous
                    // frame's reads already consumed.
                    result = ClearCommError(m_pComHandle, ref dwErrors, ref comstate);
                    if (comstate.cbInQue > 0)
                    {
                        // Set only when the sync sequence is found. Otherwise the loop either
                        // leaves on an error with m_bDoReading cleared, or keeps reading.
                        bool bHeaderFound = false;
                        while (true)
                        {

                            // The first read of a frame asks for 9 bytes; later slides ask for 5.
                            // This blocks only as long as the read timeouts allow.
                            result = ReadFile(m_pComHandle, sync_Header_Buffer_Copy, iBytesToRead, ref iByteReadComFinished, pOverlappedRead);
                            if (!result)
                            {
                                int iReturn = Marshal.GetLastWin32Error();

                                if (iReturn == ERROR_IO_PENDING)
                                {
                                    //[1-2-3-3]
                                    dwRet = WaitForMultipleObjects(2, m_hComEvent, false, INFINITE);
                                    if (dwRet == 0)
                                    {
                                        // bWait is false because the wait has already finished.
                                        // iByteReadComFinished receives the real count.
                                        result = GetOverlappedResult(m_hComEvent[0], pOverlappedRead, ref iByteReadComFinished, false);
                                        if (result)
                                        {
                                            Log.WriteLog("USBComm", Level.INFO, "Read RecvBuf, size= " + iByteReadComFinished);
                                        }
                                        else
                                        {
                                            iReturn = GetLastError();
                                            Log.WriteLog("USBComm", Level.INFO, "Read RecvBuf, GetOverlappedResult fail: " + iReturn);
                                            // A failed read stops the reader. The main loop ends
                                            // at its next test, after the continue below.
                                            m_bDoReading = false;
                                            // Leaves the search with bHeaderFound false.
                                            break;
                                        }
                                    }
                                    else if (dwRet == 1)
                                    {
                                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns, stop DoRead thread");
                                        // StopRead was called; the loop exits the same way.
                                        m_bDoReading = false;
                                        break;
                                    }
                                    else
                                    {
                                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns: " + dwRet);
                                        // Reissues the same ReadFile.
                                        continue;
                                    }
                                }
                                else
                                {
                                    Log.WriteLog("USBComm", Level.INFO, "ReadFile exception: " + iReturn);
                                    // Any error other than pending stops the reader.
                                    m_bDoReading = false;
                                    break;
                                }

                            }
                            else
                            {
                                Log.WriteLog("USBComm", Level.INFO, "Read RecvBuf, size= " + iByteReadComFinished);
                            }
                            // Clears the read event before the next overlapped operation.
                            ResetEvent(olRead.hEvent);

                            // The new bytes land at offset 9 - iBytesToRead: offset 0 for the
                            // first 9-byte read, and offset 4 after the window has slid.
                            Array.Copy(sync_Header_Buffer_Copy, 0, sync_Header_Buffer, 9 - iBytesToRead, iBytesToRead);
                            // Each byte decodes to one ASCII character, so the string index equals
                            // the byte index in the window.
                            indexOfHeader = Encoding.ASCII.GetString(sync_Header_Buffer).IndexOf(Encoding.ASCII.GetString(sync_OPCode));

                            if (indexOfHeader != -1)
                            {
                                bHeaderFound = true;
                                break;
                            }

                            // No match, so the window slides by 5. Positions 5 to 8 move to 0 to 3
                            // and positions 4 to 8 are cleared, keeping the last four bytes so a
                            // sync split across reads is still found. For example, [b0..b8]
                            // becomes [b5,b6,b7,b8,0,0,0,0,0] and the next 5 bytes fill positions
                            // 4 to 8.
                            iBytesToRead = 5;
                            // Shifts the last four bytes of the window to its front.
                            Array.Copy(sync_Header_Buffer, iBytesToRead, sync_Header_Buffer, 0, 9 - iBytesToRead);
                            // Clears the five positions that the next 5-byte read will fill.
                            Array.Clear(sync_Header_Buffer, 4, 5);

                            Log.WriteLog("USBComm", Level.INFO, "Drop until received correct header: " + BitConverter.ToString(sync_Header_Buffer));
                        }
                        if (bHeaderFound)
                        {
                            // Restores the 9-byte read for the next frame's sync search.
                            iBytesToRead = 9;

                            // Anayslis of Combine OPcode 
                            Log.WriteLog("USBComm", Level.INFO, "Start index = " + indexOfHeader);
                            Log.WriteLog("USBComm", Level.INFO, "After array copy to HeaderBuf = " + BitConverter.ToString(sync_Header_Buffer));
                        }
                        else
                        {
                            // Only the error exits reach here, and they have cleared m_bDoReading,
                            // so the main loop ends.
                            continue;
                        }

                        // The frame's next five bytes are the opcode and then four length bytes. 4
                        // - indexOfHeader of them already follow the sync in the window and move
                        // to the front, and indexOfHeader + 1 more are then read. For example,
                        // index 2 moves positions 7 and 8 to 0 and 1 and reads 3 bytes. Index 4
                        // moves nothing and reads all 5.
                        if ((4 - indexOfHeader) > 0)
                        {
                            Array.Copy(sync_Header_Buffer, indexOfHeader + 5, sync_Header_Buffer, 0, 4 - indexOfHeader);
                        }
                        // If indexOfHeader = 4 , then dont have to do other reading , finish header reading!

                        result = ReadFile(m_pComHandle, sync_Header_Buffer_Copy, indexOfHeader + 1, ref iByteReadComFinished, pOverlappedRead);
                        // Completion of the header uses the same overlapped pattern as the sync
                        // search.
                        if (!result)
                        {

                            int iReturn = Marshal.GetLastWin32Error();
                            if (iReturn == ERROR_IO_PENDING)
                            {
                                //[1-2-3-3]
                                dwRet = WaitForMultipleObjects(2, m_hComEvent, false, INFINITE);
                                if (dwRet == 0)
                                {
                                    result = GetOverlappedResult(m_hComEvent[0], pOverlappedRead, ref iByteReadComFinished, false);
                                    if (result)
                                    {
                                        Log.WriteLog("USBComm", Level.INFO, "Read RecvBuf, size= " + iByteReadComFinished);
                                    }
                                    else
                                    {
                                        iReturn = GetLastError();
                                        Log.WriteLog("USBComm", Level.INFO, "Read RecvBuf, GetOverlappedResult fail: " + iReturn);
                                        m_bDoReading = false;
                                        // This break leaves the main loop itself, not an inner
                                        // loop.
                                        break;
                                    }
                                }
                                else if (dwRet == 1)
                                {
                                    Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns, stop DoRead thread");
                                    m_bDoReading = false;
                                    // Stop requested; this break also leaves the main loop.
                                    break;
                                }
                                else
                                {
                                    Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns: " + dwRet);
                                    // Goes back to the top of the main loop and drops the header
                                    // bytes gathered so far.
                                    continue;
                                }
                            }
                            else
                            {
                                Log.WriteLog("USBComm", Level.INFO, "ReadFile exception: " + iReturn);
                                // Also restarts the main loop and drops the partial header.
                                continue;
                            }

                        }
                        else
                        {
                            Log.WriteLog("USBComm", Level.INFO, "Read RecvBuf, size= " + iByteReadComFinished);
                        }
                        // Clears the read event before the payload reads.
                        ResetEvent(olRead.hEvent);
                        // Places the new bytes right after the bytes already moved, so positions 0
                        // to 4 hold the opcode and four length bytes. For example, index 2 gives
                        // new bytes at 2, 3 and 4.
                        Array.Copy(sync_Header_Buffer_Copy, 0, sync_Header_Buffer, 4 - indexOfHeader, indexOfHeader + 1);
                        Log.WriteLog("USBComm", Level.INFO, "Sync header found, after copy to HeaderBuf: " + BitConverter.ToString(sync_Header_Buffer));


                        // Position 0 of the rebuilt header is the opcode.
                        byte[] OPCodeBuf = new byte[1];
                        // The opcode is copied out before the buffers are cleared below.
                        OPCodeBuf[0] = sync_Header_Buffer[0];
                        Log.WriteLog("USBComm", Level.INFO, "OPCode: " + BitConverter.ToString(OPCodeBuf));
                        
                        // Payload 
                        byte[] BufToInt = new byte[4];
                        // Reverses positions 1 to 4, so BitConverter on a little-endian host reads
                        // them as big-endian. For example, header bytes 00 00 04 00 become 00 04
                        // 00 00, which gives 1024.
                        BufToInt[0] = sync_Header_Buffer[4];
                        BufToInt[1] = sync_Header_Buffer[3];
                        BufToInt[2] = sync_Header_Buffer[2];
                        BufToInt[3] = sync_Header_Buffer[1];
                        Log.WriteLog("USBComm", Level.INFO, "Transformed size: " + BitConverter.ToString(BufToInt));
                        // A leading byte of 0x80 or above gives a negative size.
                        Int32 iPyloadsSize = BitConverter.ToInt32(BufToInt, 0);
                        Log.WriteLog("USBComm", Level.INFO, "Header shows that PayLoad size= " + iPyloadsSize.ToString());
                        // Both buffers are cleared so the next frame starts from a blank window.
                        Array.Clear(sync_Header_Buffer_Copy, 0, 9);
                        // Clearing the window as well keeps old bytes out of the next match.
                        Array.Clear(sync_Header_Buffer, 0, 9);
                        // A negative size is dropped, and the main loop waits for the next frame.
                        // A size of 0 passes, so the loop below is skipped and an empty file is
                        // queued.
                        if (iPyloadsSize < 0)
                        {
                            Log.WriteLog("USBComm", Level.INFO, "Invalid PayLoad size in header, packet dropped: " + iPyloadsSize.ToString());
                            continue;
                        }
                        //---------------------------------------
                        DirectoryInfo folder = new DirectoryInfo(RECV_PATH);
                        // The receive folder is created on first use.
                        if (folder.Exists == false)
                        {
                            // Creates the folder when it is missing.
                            folder.Create();
                        }
                        // The name is the receive folder, the port name, an underscore and a
                        // 32-hex-digit GUID, so each payload gets its own file.
                        string FilePath = RECV_PATH + @"\" + m_strComName + "_" + Guid.NewGuid().ToString("N");
                        // The payload streams to disk in chunks instead of being held in memory.
                        FileStream fs = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.Write);
                        // Bytes written so far; the loop ends only when this equals the declared
                        // size, or on an error break.
                        int iCurrSize = 0;
                        // Chunk buffer for the payload reads.
                        byte[] Tempbuf = new byte[1024];
                        // Ends when every declared byte has been written. Error and stop paths
                        // leave early by break.
                        while (iCurrSize != iPyloadsSize)
                        {
                            // Clears the read event before each overlapped read.
                            ResetEvent(olRead.hEvent);
                            // Clearing is not needed for correctness, because only tempSize bytes
                            // are written to the file.
                            Array.Clear(Tempbuf, 0, 1024);
                            int tempSize = 0;
                            // Reads 1024 bytes at a time and the remainder last. For example, 2500
                            // bytes are read as 1024, 1024 and 452.
                            int IntCountRemain = iPyloadsSize - iCurrSize;
                            // The last, short chunk requests only the bytes still owed, so no
                            // bytes of the next frame are read.
                            if (IntCountRemain < 1024)
                            {
                                result = ReadFile(m_pComHandle, Tempbuf, (IntCountRemain), ref tempSize, pOverlappedRead);
                                Log.WriteLog("USBComm", Level.INFO, "iLastToRead = " + IntCountRemain);
                            }
                            else
                            {
                                result = ReadFile(m_pComHandle, Tempbuf, 1024, ref tempSize, pOverlappedRead);
                            }
                            if (!result)
                            {
                                int iReturn = Marshal.GetLastWin32Error();
                                if (iReturn != ERROR_IO_PENDING)
                                {
                                    Log.WriteLog("USBComm", Level.INFO, "ReadFile exception: " + iReturn);
                                    // On a hard read error, the partial file stays on disk and
                                    // nothing is queued or posted.
                                    break;
                                }
                                else
                                {
                                    Log.WriteLog("USBComm", Level.INFO, "ReadFile waiting for event...");
                                    dwRet = WaitForMultipleObjects(2, m_hComEvent, false, INFINITE);
                                    if (dwRet == 0)
                                    {
                                        result = GetOverlappedResult(m_hComEvent[0], pOverlappedRead, ref tempSize, false);
                                        Log.WriteLog("USBComm", Level.INFO, "ReadFile finish waiting");
                                        if (result)
                                        {
                                            Log.WriteLog("USBComm", Level.INFO, "ReadFile finish waiting, tmpSize= " + tempSize);
                                            // Only the real count is written, so a short read
                                            // keeps the file exact.
                                            fs.Write(Tempbuf, 0, tempSize);
                                            iCurrSize += tempSize;
                                        }
                                        else
                                        {
                                            iReturn = GetLastError();
                                            Log.WriteLog("USBComm", Level.INFO, "ReadFile finish waiting, Read PayLoad return fail: " + iReturn);
                                            break;
                                        }
                                    }
                                    else if (dwRet == 1)
                                    {
                                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns, stop DoRead thread");
                                        // Stop requested: the partial file is closed and left
                                        // unposted, and the main loop ends after the DSR check.
                                        m_bDoReading = false;
                                        break;
                                    }
                                    else
                                    {
                                        // For a failed wait, the loop reissues the read for the
                                        // same remaining count.
                                        Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns: " + dwRet);
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteLog("USBComm", Level.INFO, "Read PayLoad return success, tmpSize= " + tempSize);
                                // A synchronous completion is handled the same way as a pended
                                // one.
                                fs.Write(Tempbuf, 0, tempSize);
                                iCurrSize += tempSize;
                            }
                        }
                        // The file is closed before it is announced, so the window can open it.
                        fs.Close();
                        IntPtr hComName;
                        IntPtr FileSize;
                        // Only a complete payload is queued and announced; a short one leaves just
                        // the file.
                        if (iCurrSize == iPyloadsSize)
                        {
                            // BSTR with the port name, carried in wParam.
                            hComName = Marshal.StringToBSTR(this.m_strComName);
                            // Payload size carried in lParam. Read matches on this size.
                            FileSize = new IntPtr(iPyloadsSize);
                            byte OPCodeTemp = OPCodeBuf[0];

                            // The entry is queued before the message is posted, so it already
                            // exists when the window handles WM_RECV.
                            m_ComRecvBox.Add(new COMMailBox(OPCodeTemp, m_strComName, FilePath, iPyloadsSize));
                            // Returns without waiting; the window is expected to call Read with
                            // this size.
                            PostMessage(m_hWND, USBDef.WM_RECV, hComName, FileSize);
                        }
                    }
                    else
                    {
                        // EV_RXCHAR arrived but the queue was empty, for example when an earlier
                        // frame's reads consumed the bytes. Only the output queue count is logged.
                        Log.WriteLog("USBComm", Level.INFO, "comstate.cbOutQue= " + comstate.cbOutQue);
                    }
                }//end of if IPyload
                // A DSR change is treated as the end of the connection.
                if ((dwCommModemStatus & (UInt32)EvtMask.EV_DSR) != 0)
                {
                    result = ClearCommError(m_pComHandle, ref dwErrors, ref comstate);
                    Log.WriteLog("USBComm", Level.INFO, "EV_DSR with comstate.cbInQue= " + comstate.cbInQue);
                    Log.WriteLog("USBComm", Level.INFO, "EV_DSR with comstate.cbOutQue= " + comstate.cbOutQue);
                    // StopRead runs on the reader thread itself; it closes the port and clears the
                    // flag before the break.
                    StopRead();
                    break;
                }
            }//end of main while loop
            // Releases the read event.
            CloseHandle(olRead.hEvent);
        }// end of Read
        //
        //
        public bool Read(ref byte OPCode, ref string PayloadPath, int nSize)
        {
            // Any exception, including one from the queue changing during the search, is logged
            // and gives false.
            try
            {
                Log.WriteLog("USBComm", Level.INFO, "Read");
                // Returns the oldest queued entry whose size equals nSize, so two frames of the
                // same size are handed out in arrival order.
                foreach (COMMailBox Box in m_ComRecvBox)
                {
                    // Size is the only key. Opcode and port are not compared.
                    if (Box.m_iSize == nSize)
                    {
                        Log.WriteLog("USBComm", Level.INFO, "Read: size= " + Box.m_iSize);
                        OPCode = Box.OPCode;
                        PayloadPath = Box.m_strPath;                       
                        // Removing inside foreach is harmless here because the method returns
                        // before the enumerator moves again.
                        m_ComRecvBox.Remove(Box);
                        return true;
                    }
                    else
                    {
                        Log.WriteLog("USBComm", Level.INFO, "Read: (Box.m_iSize) " + Box.m_iSize
                            + "!= (nSize)" + nSize.ToString());
                        continue;
                    }
                }
                // No entry had that size; the arguments passed by ref are left unchanged.
                return false;
            }
            catch (Exception ex)
            {
                // Logs the exception message and reports no match.
                Log.WriteLog("USBComm", Level.INFO, "Read exception: "+ex.Message);
                return false;
            }
        }// end of Func
        //
        //
        public bool Write(byte[] PayLoad, int nSize, ref int nSizeToRead)
        {
            
            // Five-byte prefix put in front of every outgoing payload. Its last byte, 0x3C,
            // differs from the 0x3E that ends the sequence DoRead searches for.
            byte[] sync_OPCode = {0x2B, 0x24, 0x29, 0x2A, 0x3C };//>*)$+ 加5byte 
            // Frame is the prefix plus the first nSize bytes of PayLoad; no opcode or length is
            // added. For example, nSize 100 sends 105 bytes.
            byte[] WriteBuf = new byte[nSize+5];
            // Prefix occupies bytes 0 to 4.
            Array.Copy(sync_OPCode, 0, WriteBuf, 0, 5);
            // Payload follows at byte 5; PayLoad must hold at least nSize bytes, or Array.Copy
            // throws before any I/O.
            Array.Copy(PayLoad, 0, WriteBuf, 5, nSize);
            // Holds the write result and the return value; it starts as false.
            bool iReturn = false;
            Log.WriteLog("USBComm", Level.INFO, "WriteFile with size " + (nSize+5));
            OVERLAPPED olWrite = new OVERLAPPED();
            // Manual-reset write event named after the port, created fresh for each call and
            // closed at the end.
            olWrite.hEvent = CreateEvent(IntPtr.Zero, true, false, m_strComName + "_Out");
            olWrite.Internal = UIntPtr.Zero;
            olWrite.InternalHigh = UIntPtr.Zero;
            olWrite.Offset = 0;
            olWrite.OffsetHigh = 0;
            // Unmanaged OVERLAPPED for this write, because the driver uses it after WriteFile
            // returns.
            IntPtr pLengthWritten = Marshal.AllocHGlobal(Marshal.SizeOf(olWrite));
            // Copies the prepared structure, including hEvent, into the unmanaged block.
            Marshal.StructureToPtr(olWrite, pLengthWritten, true);
            // Same pairing as in DoRead: index 0 is this write's event and index 1 is the stop
            // event, so StopRead also ends a blocked Write.
            IntPtr[] m_OWriteEvtMask = new IntPtr[2];
            m_OWriteEvtMask[0] = olWrite.hEvent;
            m_OWriteEvtMask[1] = m_pHandleComStop;
            // Rejects a port that was never opened or has been closed by StopRead.
            if (m_pComHandle.ToInt32() <=0)
            {
                Log.WriteLog("USBComm", Level.INFO, "WriteFile to null com port" );
                // The OVERLAPPED block is freed on this early return.
                Marshal.FreeHGlobal(pLengthWritten);
                // Returns false.
                return iReturn;
            }
            try
            {
                // Receives the byte count on a synchronous completion, or from
                // GetOverlappedResult.
                int iLengthWrite = 0;
                // This unmanaged int is not passed to WriteFile, and it is freed at the end of the
                // try block.
                IntPtr pLengthToWrite = Marshal.AllocHGlobal(Marshal.SizeOf(iLengthWrite));
                Marshal.StructureToPtr(iLengthWrite, pLengthToWrite, true);
                // Writes the whole frame as one overlapped request.
                iReturn = WriteFile(m_pComHandle, WriteBuf, nSize+5, ref iLengthWrite, pLengthWritten);
                if (!iReturn)
                {
                    UInt32 dwReturn;
                    int temp; 
                    // Marshal.GetLastWin32Error is used because WriteFile sets SetLastError.
                    int iError = Marshal.GetLastWin32Error();
                    // Any error other than pending is logged, and the method returns false.
                    if (iError != ERROR_IO_PENDING)
                    {
                        Log.WriteLog("USBComm", Level.INFO, "WriteFile to " + m_pComHandle + " failed: " + iError);
                    }
                    else
                    {
                        // Waits with no timeout; the timeouts set in the constructor bound the
                        // write itself.
                        dwReturn = WaitForMultipleObjects(2, m_OWriteEvtMask, false, INFINITE);
                        if (dwReturn == 0)
                        {
                            // bWait is false because the wait has already finished.
                            iReturn = GetOverlappedResult(m_OWriteEvtMask[0], pLengthWritten, ref iLengthWrite, false);
                            if (iReturn)
                            {
                                Log.WriteLog("USBComm", Level.INFO, "WriteFile success");
                            }
                            else
                            { 
                                // Error code from the failed GetOverlappedResult.
                                temp = Marshal.GetLastWin32Error();
                                //N Failed to get overlapped result: 996
                                if (temp == ERROR_IO_INCOMPLETE)//996 找到貌似成功得案例
                                {  
                                    // ERROR_IO_INCOMPLETE, 996, is counted as success here.
                                    iReturn = true;
                                }
                                // Logged with "failed" even in the 996 case that returns true.
                                Log.WriteLog("USBComm", Level.INFO, "WriteFile failed: " + temp);                                
                            }
                        }
                        else if (dwReturn == 1)
                        {
                            Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns, stop Write");
                            // A stop during the write gives false.
                            iReturn = false;
                            // The write may still be under way: its OVERLAPPED is not freed.
                            pLengthWritten = IntPtr.Zero;
                        }
                        else
                        {
                            Log.WriteLog("USBComm", Level.INFO, "WaitForMultipleObjects returns: " + dwReturn);
                            // A failed or abandoned wait also gives false, and the OVERLAPPED is
                            // not freed.
                            iReturn = false;
                            // Zeroing the pointer leaves the still-running write its OVERLAPPED.
                            pLengthWritten = IntPtr.Zero;
                        }
                    }
                }
                else
                {
                    // Synchronous completion; iLengthWrite holds the count.
                    Log.WriteLog("USBComm", Level.INFO, "WriteFile return success");
                }
                // Releases the unused int buffer.
                Marshal.FreeHGlobal(pLengthToWrite);
            }
            catch (Exception ex)
            {
                // Exceptions inside the try are logged; iReturn keeps the last value set.
                Log.WriteLog("USBComm", Level.INFO, "WriteFile exception: " + ex.Message);
            }
            // The write event is closed on every path after the handle check.
            CloseHandle(olWrite.hEvent);
            // Frees the OVERLAPPED unless a branch above zeroed the pointer.
            Marshal.FreeHGlobal(pLengthWritten);
            // True on synchronous or confirmed completion, or on the 996 case.
            return iReturn;
        }// end of write
        //
        internal class COMMailBox
        {
            /// <summary>
            /// Opcode byte taken from the frame header.
            /// </summary>
            public byte OPCode;
            /// <summary>
            /// Port name the frame arrived on.
            /// </summary>
            public string COMNum;
            /// <summary>
            /// Copy of the payload bytes for the first two constructors; null for entries made with
            /// a file path.
            /// </summary>
            public byte[] Content;
            /// <summary>
            /// Payload size and the key Read searches by.
            /// </summary>
            public int m_iSize;
            /// <summary>
            /// Path of the payload file; set only by the file-path constructor, which is the one
            /// DoRead uses.
            /// </summary>
            public string m_strPath;
            /// <summary>
            /// Copies Content, and takes the size from its length.
            /// </summary>
            public COMMailBox(byte OPCode, string COM, byte[] Content)
            {
                // Stores the opcode.
                this.OPCode = OPCode;
                // Stores the port name.
                this.COMNum = COM;
                // Size equals the copied length.
                this.m_iSize = Content.Length;
                // A fresh array, so later changes to the caller's buffer do not reach the entry.
                this.Content = new byte[Content.Length];
                // Copies the caller's bytes into it.
                Content.CopyTo(this.Content, 0);
            }
            /// <summary>
            /// Copies Content, but records nSize as the size, which need not equal Content.Length.
            /// </summary>
            public COMMailBox(byte OPCode, string COM, byte[] Content, int nSize)
            {
                // Stores the opcode.
                this.OPCode = OPCode;
                // Stores the port name.
                this.COMNum = COM;
                // Size comes from nSize, not from the array.
                this.m_iSize = nSize;
                // A fresh array as large as Content.
                this.Content = new byte[Content.Length];
                // Copies all of Content.
                Content.CopyTo(this.Content, 0);
            }
            /// <summary>
            /// Records a payload stored on disk; Content stays null.
            /// </summary>
            public COMMailBox(byte OPCode, string COM, string FilePath, int nSize)
            {
                // Stores the opcode.
                this.OPCode = OPCode;
                // Stores the port name.
                this.COMNum = COM;
                // Declared payload size, which equals the file's length when DoRead queues the
                // entry.
                this.m_iSize = nSize;
                // File written by DoRead.
                this.m_strPath = FilePath;
            }
        }
        #region Packaging of structures used by Port Reading functions.
        // Declaring structures used by Port Reading using PInvoke.
        // A description of all the structures' fields can be found at
        //------------------------------------------------
        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-comstat 
        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-commprop
        // https://learn.microsoft.com/en-us/windows/win32/api/minwinbase/ns-minwinbase-overlapped
        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-commtimeouts
        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-dcb
        //------------------------------------------------
        //
        public struct COMMPROP
        {
            /// <summary>
            /// Fields follow the Win32 COMMPROP order so the marshaller can lay them out
            /// sequentially.
            /// </summary>
            public UInt16 wPacketLength;
            public UInt16 wPacketVersion;
            public Int32 dwServiceMask;
            public Int32 dwReserved1;
            public Int32 dwMaxTxQueue;
            public Int32 dwMaxRxQueue;
            public Int32 dwMaxBaud;
            public Int32 dwProvSubType;
            public Int32 dwProvCapabilities;
            public Int32 dwSettableParams;
            public Int32 dwSettableBaud;
            public UInt16 wSettableData;
            public UInt16 wSettableStopParity;
            public Int32 dwCurrentTxQueue;
            public Int32 dwCurrentRxQueue;
            public Int32 dwProvSpec1;
            public Int32 dwProvSpec2;
            public string wcProvChar;
        }//END OF PORT spec info
        //
        public struct OVERLAPPED
        {
            /// <summary>
            /// Field order matches Win32 OVERLAPPED; DoRead and Write copy it to unmanaged memory
            /// before use.
            /// </summary>
            public UIntPtr Internal;
            public UIntPtr InternalHigh;
            public UInt32 Offset;
            public UInt32 OffsetHigh;
            public IntPtr hEvent;
        }
        //
        public struct COMMTIMEOUTS
        {
            /// <summary>
            /// All five values are in milliseconds; see the constructor for the values chosen.
            /// </summary>
            public UInt32 ReadIntervalTimeout;
            public UInt32 ReadTotalTimeoutMultiplier;
            public UInt32 ReadTotalTimeoutConstant;
            public UInt32 WriteTotalTimeoutMultiplier;
            public UInt32 WriteTotalTimeoutConstant;
        }
        //
        public struct DCB
        {           
            /// <summary>
            /// Size of the DCB; GetCommState runs before SetCommState, so the structure is filled
            /// by the driver first.
            /// </summary>
            public Int32 DCBlength;		/* sizeof(DCB)   */
            public Int32 BaudRate;		/* Baudrate at which running       */
            /// <summary>
            /// Packs the Win32 DCB bit fields, such as binary mode, parity checking and flow
            /// control, into one 32-bit word.
            /// </summary>
            public UInt32 flags;
            public UInt16 wReserved;	/* not currently used              */
            public UInt16 XonLim;		/* Transmit XON threshold          */
            public UInt16 XoffLim;		/* Transmit XOFF threshold         */
            public Byte ByteSize;		/* Number of bits/byte, 4-8        */
            public Byte Parity;			/* 0-4=None,Odd,Even,Mark,Space    */
            public Byte StopBits;		/* 0,1,2 = 1, 1.5, 2               */
            /// <summary>
            /// The character fields are declared with the C# char type.
            /// </summary>
            public char XonChar;		/* Tx and Rx XON character         */
            public char XoffChar;		/* Tx and Rx XOFF character        */
            public char ErrorChar;		/* Error replacement character     */
            public char EofChar;		/* End of Input character          */
            public char EvtChar;		/* Received Event character        */
            public UInt16 wReserved1;	/* reserved;                       */
        }//end of dcb status
        //
        public struct COMSTAT
        {
            /// <summary>
            /// Masks for the bit fields packed into Flags.
            /// </summary>
            public const UInt32 fCtsHold = 0x1;
            public const UInt32 fDsrHold = 0x2;
            public const UInt32 fRlsdHold = 0x4;
            public const UInt32 fXoffHold = 0x8;
            public const UInt32 fXoffSent = 0x10;
            public const UInt32 fEof = 0x20;
            public const UInt32 fTxim = 0x40;

            /// <summary>
            /// Bit fields tested with the constants above.
            /// </summary>
            public UInt32 Flags;// DCB. see USBDef
            /// <summary>
            /// Bytes received but not yet read; DoRead decides from this value whether to skip the
            /// wait or read a frame.
            /// </summary>
            public UInt32 cbInQue;//  https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-comstat
            /// <summary>
            /// Bytes still waiting to be sent.
            /// </summary>
            public UInt32 cbOutQue;
        }
        #endregion
        //
        #region Enums used by Port Reading functions.
        // Define enumerations used by the reading functions.
        [Flags]
        public enum PURGEFLAG : uint
        {
            /// <summary>
            /// Same values as the PURGE_ constants at the top of the class.
            /// </summary>
            PURGE_TXABORT = 0x0001,
            PURGE_RXABORT = 0x0002,
            PURGE_TXCLEAR = 0x0004,
            PURGE_RXCLEAR = 0x0008, 
        }
        [Flags]
        public enum WAITEVENT : uint
        {
            /// <summary>
            /// WaitForMultipleObjects returns WAIT_OBJECT_0 plus the index of the signalled handle;
            /// DoRead and Write test 0 and 1 directly.
            /// </summary>
            WAIT_OBJECT_0   = 0,
            /// <summary>
            /// Returned only when the wait has a finite timeout.
            /// </summary>
            WAIT_TIMEOUT    = 0x0102,
            /// <summary>
            /// Failure result; DoRead and Write treat any value other than 0 or 1 as a failed or
            /// abandoned wait.
            /// </summary>
            WAIT_FAILED     = 0xFFFFFFFF,
            /// <summary>
            /// Abandoned-wait result; it falls into the same non-0, non-1 case.
            /// </summary>
            WAIT_ABANDONED  = 0x00000080,
        }

        [Flags]
        public enum EFileAccess : uint
        {
            //
            //  Generic Access Rights
            //

            GenericRead = 0x80000000,
            /// <summary>
            /// Combined with GenericRead for the port, so one handle serves both reading and
            /// writing.
            /// </summary>
            GenericWrite = 0x40000000,
            /// <summary>
            /// Execute access right.
            /// </summary>
            GenericExecute = 0x20000000,
            /// <summary>
            /// Full access right.
            /// </summary>
            GenericAll = 0x10000000,
        }
        //
        [Flags]
        public enum EFileShare : uint
        {
            /// <summary>
            /// Passed for the port, giving exclusive access: any other open of the same port fails
            /// while this handle is open.
            /// </summary>
            None = 0x00000000,
            /// <summary>
            /// Enables subsequent open operations on an object to request read access. 
            /// Otherwise, other processes cannot open the object if they request read access. 
            /// If this flag is not specified, but the object has been opened for read access, the function fails.
            /// </summary>
            Read = 0x00000001,
            /// <summary>
            /// Enables subsequent open operations on an object to request write access. 
            /// Otherwise, other processes cannot open the object if they request write access. 
            /// If this flag is not specified, but the object has been opened for write access or has a file mapping with write access, the function fails.
            /// </summary>
            Write = 0x00000002,
            /// <summary>
            /// Enables subsequent open operations on an object to request delete access. 
            /// Otherwise, other processes cannot open the object if they request delete access.
            /// If this flag is not specified, but the object has been opened for delete access, the function fails.
            /// 
            /// Windows Server 2003 and Windows XP: Delete access allows both delete and rename operations.
            /// </summary>
            Delete = 0x00000004
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            /// <summary>
            /// Plain file attributes; the serial port open uses only the flag bits further down.
            /// </summary>
            Readonly = 0x00000001,
            /// <summary>
            /// Hidden attribute.
            /// </summary>
            Hidden = 0x00000002,
            /// <summary>
            /// System attribute.
            /// </summary>
            System = 0x00000004,
            /// <summary>
            /// Directory attribute.
            /// </summary>
            Directory = 0x00000010,
            /// <summary>
            /// Archive attribute.
            /// </summary>
            Archive = 0x00000020,
            /// <summary>
            /// Device attribute.
            /// </summary>
            Device = 0x00000040,
            /// <summary>
            /// Normal attribute.
            /// </summary>
            Normal = 0x00000080,
            /// <summary>
            /// Temporary attribute.
            /// </summary>
            Temporary = 0x00000100,
            /// <summary>
            /// Sparse file attribute.
            /// </summary>
            SparseFile = 0x00000200,
            /// <summary>
            /// Reparse point attribute.
            /// </summary>
            ReparsePoint = 0x00000400,
            /// <summary>
            /// Compressed attribute.
            /// </summary>
            Compressed = 0x00000800,
            /// <summary>
            /// Offline attribute.
            /// </summary>
            Offline = 0x00001000,
            /// <summary>
            /// Not content-indexed attribute.
            /// </summary>
            NotContentIndexed = 0x00002000,
            /// <summary>
            /// Encrypted attribute.
            /// </summary>
            Encrypted = 0x00004000,
            /// <summary>
            /// Write-through flag.
            /// </summary>
            Write_Through = 0x80000000, // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-createfilea
            /// <summary>
            /// The only attribute the constructor passes; without it, ReadFile, WriteFile and
            /// WaitCommEvent would block instead of returning ERROR_IO_PENDING.
            /// </summary>
            Overlapped = 0x40000000,
            /// <summary>
            /// No-buffering flag.
            /// </summary>
            NoBuffering = 0x20000000,
            /// <summary>
            /// Random-access hint.
            /// </summary>
            RandomAccess = 0x10000000,
            /// <summary>
            /// Sequential-scan hint.
            /// </summary>
            SequentialScan = 0x08000000,
            /// <summary>
            /// Delete-on-close flag.
            /// </summary>
            DeleteOnClose = 0x04000000,
            /// <summary>
            /// Backup-semantics flag.
            /// </summary>
            BackupSemantics = 0x02000000,
            /// <summary>
            /// POSIX-semantics flag.
            /// </summary>
            PosixSemantics = 0x01000000,
            /// <summary>
            /// Open-reparse-point flag.
            /// </summary>
            OpenReparsePoint = 0x00200000,
            /// <summary>
            /// Open-no-recall flag.
            /// </summary>
            OpenNoRecall = 0x00100000,
            /// <summary>
            /// First-pipe-instance flag.
            /// </summary>
            FirstPipeInstance = 0x00080000
        }

        [Flags]
        public enum ECreationDisposition : uint
        {
            /// <summary>
            /// Creation dispositions are plain values rather than bits, despite the Flags
            /// attribute.
            /// </summary>
            New = 1,
            /// <summary>
            /// Always creates, replacing an existing file.
            /// </summary>
            CreateAlways = 2,
            /// <summary>
            /// Used for the port, since a device can only be opened, not created.
            /// </summary>
            OpenExisting = 3,
            /// <summary>
            /// Opens, or creates when missing.
            /// </summary>
            OpenAlways = 4,
            /// <summary>
            /// Opens and truncates an existing file.
            /// </summary>
            TruncateExisting = 5
        }
        
        [Flags]
        public enum EvtMask : uint
        {
            /// <summary>
            /// Triggers the frame-reading path in DoRead.
            /// </summary>
            EV_RXCHAR = 0x0001,	/* Any Character received */
            /// <summary>
            /// Fires on the event character set in the DCB.
            /// </summary>
            EV_RXFLAG = 0x0002,	/* Received certain character */
            /// <summary>
            /// Fires when the transmit queue empties.
            /// </summary>
            EV_TXEMPTY = 0x0004,	/* Transmitt Queue Empty */
            /// <summary>
            /// CTS change event.
            /// </summary>
            EV_CTS = 0x0008,	/* CTS changed state */
            /// <summary>
            /// DoRead treats this as disconnection and calls StopRead.
            /// </summary>
            EV_DSR = 0x0010,	/* DSR changed state */
            /// <summary>
            /// RLSD change event.
            /// </summary>
            EV_RLSD = 0x0020,	/* RLSD changed state */
            /// <summary>
            /// Break signal event.
            /// </summary>
            EV_BREAK = 0x0040,	/* BREAK received */
            /// <summary>
            /// Included in DoRead's mask, but no branch acts on it alone.
            /// </summary>
            EV_ERR = 0x0080,	/* Line status error occurred */
            /// <summary>
            /// Ring signal event.
            /// </summary>
            EV_RING = 0x0100	/* Ring signal detected */
        }
        #endregion
        //-----------------------------------------
    }
}
