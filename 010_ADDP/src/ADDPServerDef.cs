using System;
using System.Linq;

namespace ADDP
{
    /// <summary>
    /// Holds constants only. Both ends of an exchange compare these numbers, so changing a value
    /// means changing every place that uses it.
    /// </summary>
    class ADDPServerDef
    {
        // Window message definitions for server GUI
        public const int WM_USER = 1024;

        // Event message from ADDP service
        public const int EV_ADDP = WM_USER + 256;										//!< Event constant for ADDP
        /// <summary>
        /// Event codes count up from EV_ADDP, which is 1024 + 256 = 1280. This one is 1281 and
        /// EV_PROFERROR is 1285.
        /// </summary>
        public const int EV_PROFRECEIVED = EV_ADDP + 1;         //!< New profile received
        public const int EV_PROFSENDCOMPLETE = EV_ADDP + 2;	    //!< Profile send complete
        public const int EV_PROFDEL = EV_ADDP + 3;              //!< Profile deletion request received
        public const int EV_PROFDELCOMPLETE = EV_ADDP + 4;      //!< Profile deletion complete
        public const int EV_PROFERROR = EV_ADDP + 5;            //!< Error during profile sending or deletion
        // Status and error values for profile sending and deletion
        public const int EV_PROF_SEND = 1;                      //!< Send profile request
        /// <summary>
        /// These values only mean something alongside the event they come with. 16 here is also the
        /// value of EV_CNCT_BUSY.
        /// </summary>
        public const int EV_PROF_DEL = 2;                       //!< Delete profile request
        public const int EV_PROF_UNPAIRED = 16;                 //!< Profile sending or deletion aborted since unpaired
        public const int EV_PROF_BUSY = 17;                     //!< Profile sending or deletion aborted since other operation ongoing
        public const int EV_PROF_CONNECT = 18;                  //!< Profile sending or deletion aborted due to connection failure

        /// <summary>
        /// EV_SYNC is 1286 and EV_ERROR is 1296, so 1287 to 1295 are free.
        /// </summary>
        public const int EV_SYNC = EV_ADDP + 6;                 //!< Event constant for syncronization 
        // Cancel status
        public const int EV_CANCEL = 1;                         //!< Event constant for canceling connection request from either side
        /// <summary>
        /// Cancel values reuse 1 and 2, the same as EV_NEWRD and EV_RDALIVE. Tell them apart by the
        /// event code.
        /// </summary>
        public const int EV_CANCELREPLY = 2;
        // Error status
        public const int EV_ERROR = EV_ADDP + 16;               //!< Event constant for ADDP service errors 
        // Status
        public const int EV_NEWRD = 1;                          //!< New Remote Device found while new Pairing
        public const int EV_RDALIVE = 2;                        //!< Known Remote Device still found while new Pairing
        public const int EV_PAIRSUCC = 3;                       //!< RD succesfully paired with this host
        public const int EV_TIMEOUT = 4;                        //!< Timeout durign pairing procedure
        public const int EV_PAIRCANCEL = 5;                     //!< Pairing procedure canceled by other side
        public const int EV_PAIRFAIL = 6;                       //!< Pairing procedure failed
        public const int EV_UNPAIRED = 7;                       //!< RD unpaired
        public const int EV_CONNECTSUCC = 8;                    //!< InitiSync connection successfully done
        public const int EV_INITSYNCSUCC = 9;                   //!< Initial Sync procedure successfully done
        public const int EV_INITSYNCFAIL = 10;                  //!< Initial Sync failed
        public const int EV_STOP = 11;                          //!< InitSync procedure successfully terminated
        public const int EV_CONNECT = 12;                       //!< Operation disconnected, clean resources
        public const int EV_CLIENTSYNC = 13;                    //!< Sync server ready, client starts
        public const int EV_INITSYNCFINISH = 14;                //!< InitSync is finished
        
        /// <summary>
        /// Skips 15 and equals EV_PROF_UNPAIRED.
        /// </summary>
        public const int EV_CNCT_BUSY = 16;                     //!< Cancel for connection due to an ongoing process or unpaired

        // ADDP States
        public const UInt64 ST_IDLE = ((UInt64)0);              //!< Init state
        public const UInt64 ST_CLIENTSYNC = ((UInt64)1);        //!< Sync client starts
        public const UInt64 ST_PAIRING = ((UInt64)2);           //!< In pairing procedure
        public const UInt64 ST_CONNECTING = ((UInt64)3);        //!< InitSync connecting phase
        public const UInt64 ST_SYNCSTART = ((UInt64)4);         //!< In syncronization procedure


        /// <summary>
        /// The three ports are consecutive. Being UInt32, they need an explicit cast wherever an
        /// int port is expected.
        /// </summary>
        public const UInt32 Port_UPD_send = 20090;              //!< Port used by UDP to send messages
        public const UInt32 Port_UPD_rcv = 20091;               //!< Port used to receive UDP messages
        public const UInt32 Port_TCP = 20092;                   //!< Port for TCP connections

        /// <summary>
        /// Zero is a real error code here (timeout), not "no error".
        /// </summary>
        public const UInt32 ERR_TIMEOUT = 0;                    //!< Error code for timeouts
        public const UInt32 ERR_CANCEL = 1;                     //!< Error code for cancels
        public const UInt32 ERR_PIN = 2;                        //!< Error code for pin code problems
        public const UInt32 ERR_INTERRUPT = 3;                  //!< Error code for connection broken
        public const UInt32 ERR_UNPAIRED = 4;                   //!< Error code for unpaired RDs
        public const UInt32 ERR_INITSYNC = 5;                   //!< Error code for failed Initial Sync
        
        // Error codes
        public const int ERROR_STATE = -2;                      //!< State error
        /// <summary>
        /// Negative codes.
        /// </summary>
        public const int ERROR_PIN = -3;                        //!< Pin incorrect
        public const int ERROR_NOTEXIST = -4;                   //!< Value does not exist
        public const int ERROR_THREAD = -5;                     //!< Thread error
    }
}
