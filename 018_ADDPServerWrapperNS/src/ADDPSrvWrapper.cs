/*
 * Wraps a native server object in a managed class: the constructor gets a pointer from
 * UnsafeNativeMethods.NewADDPServer, and each public method passes that pointer and its arguments
 * to the matching native call and returns the native result unchanged. String arguments are copied
 * into unmanaged UTF-16 buffers with Marshal.StringToHGlobalUni and freed as soon as the native
 * call returns. Strings coming back from native code are copied into managed strings. Dispose
 * deletes the native object through DeleteADDPServer and nulls the pointer, so a second Dispose
 * does nothing. The forwarding methods use the pointer as it stands, so call them only between
 * construction and Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace ADDPServerWrapperNS
{
    public class ADDPSrvWrapper : IDisposable
    {
        /// <summary>
        /// Plain data holder with public fields and no behavior of its own.
        /// </summary>
        public class DeviceInfo
        {
            public string PCName;
            public string UserName;
            public string IPAddr;
            public Guid DeviceGuid;
            public UInt32 DevType;
            public byte DevInfo;
            public double OSVer;
            public int State;
            public bool bKeepAlive;
        }

        /// <summary>
        /// Native server instance. The constructor sets it once, and AddpFinalize resets it to
        /// null. That null is what lets repeated disposal skip the delete.
        /// </summary>
        private unsafe ADDPServer* ADDPSrv;

        /// <summary>
        /// Creates the native server object that every call forwards and Dispose deletes.
        /// </summary>
        public unsafe ADDPSrvWrapper()
        {
            // Every other member forwards this pointer, so the native object must exist before any
            // of them is called.
            ADDPSrv = UnsafeNativeMethods.NewADDPServer();
        }

        /// <summary>
        /// Releases the native object at most once. The null check returns early when the object is
        /// already deleted.
        /// </summary>
        private unsafe void AddpFinalize()
        {
            if (ADDPSrv != null)
            {
                ADDPServer* pSrv = ADDPSrv;
                UnsafeNativeMethods.DeleteADDPServer(pSrv, 1u);
                // Clearing the field keeps a later Dispose from deleting the same native object
                // twice.
                ADDPSrv = null;
            }
        }

        public int Init(IntPtr hHandle)
        {
            int nRtn;
            unsafe
            {
                // The managed window handle is reinterpreted as the native HWND pointer type
                // without any copying. IntPtr.Zero becomes a null HWND.
                HWND__* arg1 = (HWND__*)hHandle.ToPointer();
                // Returns the native status code unchanged. The wrapper gives it no meaning of its
                // own.
                nRtn = UnsafeNativeMethods.Init(ADDPSrv, arg1);
            }
            return nRtn;

        }

        public string GetSelfGUID()
        {
            string DeviceGUID = null;
            unsafe
            {
                char* pGUID = UnsafeNativeMethods.GetSelfGUID(ADDPSrv);

                // Copies characters up to the first null terminator into a managed string. The
                // native buffer stays native-owned and is not freed here.
                DeviceGUID = new string(pGUID);
            }

            return DeviceGUID;
        }

        public String GetGUIDProfileSendFrom()
        {
            String strGUID;

            unsafe
            {
                char* strtmp = UnsafeNativeMethods.GetGUIDProfileSendFrom(ADDPSrv);
                // A null native result is turned into string.Empty, so callers never receive null
                // from this method.
                if (strtmp == null)
                    return string.Empty;
                strGUID = new string(strtmp);
            }
            return strGUID;
        }

        public Boolean Server_start()
        {
            Boolean returnValue;
            unsafe
            {
                returnValue = UnsafeNativeMethods.Server_start(ADDPSrv);
            }
            return returnValue;

        }

        public Boolean Server_stop()
        {
            Boolean returnValue;
            unsafe
            {
                returnValue = UnsafeNativeMethods.Server_stop(ADDPSrv);

            }
            return returnValue;
        }

        /* Pairing System */
        public int Start_Pairing(string StrGUID, string StrPIN, uint TO)
        {
            int returnValue;

            unsafe
            {
                // Each StringToHGlobalUni call allocates a null-terminated UTF-16 copy in
                // unmanaged memory. A null string yields a null pointer, which is passed to native
                // code as is.
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrGUID);
                char* ptrPIN = (char*)Marshal.StringToHGlobalUni(StrPIN);

                returnValue = UnsafeNativeMethods.Start_Pairing(ADDPSrv, ptrGUID, ptrPIN, TO);
                // Both buffers are freed right after the call returns. They are valid only for the
                // duration of the native call, so native code must copy any text it keeps.
                Marshal.FreeHGlobal((IntPtr)ptrGUID);
                Marshal.FreeHGlobal((IntPtr)ptrPIN);

            }
            return returnValue;
        }

        public int Cancel_Pairing()
        {
            int returnValue;
            unsafe
            {
                returnValue = UnsafeNativeMethods.Cancel_Pairing(ADDPSrv);
            }
            return returnValue;

        }

        /* Profile System */
        public void UnknownClientTriggerSync()
        {
            unsafe
            {
                // Fire-and-forget call: any native result is ignored and nothing is returned.
                UnsafeNativeMethods.UnknownClientTriggerSync(ADDPSrv);
            }
        }


        public int ProfileDelete(string StrUID)
        {
            int returnValue;

            unsafe
            {
                // Same allocate, call, free sequence as the other string-taking methods. The UID
                // is passed where the native signature takes a GUID pointer.
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrUID);
                returnValue = UnsafeNativeMethods.ProfileDelete(ADDPSrv, ptrGUID);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);
            }
            return returnValue;
        }

        public int ReplyProfileDeleted()
        {
            int returnValue;
            unsafe
            {
                returnValue = UnsafeNativeMethods.ReplyProfileDeleted(ADDPSrv);
            }
            return returnValue;
        }


        public int ReplyProfileSendFail(uint dwErr)
        {
            int returnValue;
            unsafe
            {
                // The caller's error code is forwarded to native code untouched.
                returnValue = UnsafeNativeMethods.ReplyProfileSendFail(ADDPSrv, dwErr);
            }
            return returnValue;
        }

        public int ReplyProfileDelFail(uint dwErr)
        {
            int returnValue;
            unsafe
            {
                returnValue = UnsafeNativeMethods.ReplyProfileDelFail(ADDPSrv, dwErr);
            }
            return returnValue;
        }

        /* Service System */
        public int SyncCancel(string StrUID)
        {
            int returnValue;


            unsafe
            {
                // The buffer lives only across the SyncCancel call, following the same rule as
                // Start_Pairing.
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrUID);
                returnValue = UnsafeNativeMethods.SyncCancel(ADDPSrv, ptrGUID);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);

            }
            return returnValue;
        }

        public int SyncCancelReply(uint dwResult)
        {
            int returnValue;

            unsafe
            {
                returnValue = UnsafeNativeMethods.SyncCancelReply(ADDPSrv, dwResult);
            }
            return returnValue;

        }

        public int Start_Connect(string StrGUID)
        {
            int returnValue;

            unsafe
            {
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrGUID);

                returnValue = UnsafeNativeMethods.Start_Connect(ADDPSrv, ptrGUID);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);

            }
            return returnValue;
        }

        public int Init_Sync(string StrGUID, int SyncType)
        {
            int returnValue;

            unsafe
            {
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrGUID);

                // SyncType is passed through as a raw int. Its valid values are decided by the
                // native side, not checked here.
                returnValue = UnsafeNativeMethods.Init_Sync(ADDPSrv, ptrGUID, SyncType);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);
            }
            return returnValue;
        }

        public int Interrupt_InitSync()
        {
            int returnValue;

            unsafe
            {
                returnValue = UnsafeNativeMethods.Interrupt_InitSync(ADDPSrv);
            }
            return returnValue;
        }


        public Boolean isExist(string StrGUID, Boolean bPaired)
        {
            bool returnValue;

            unsafe
            {
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrGUID);

                // bPaired picks which list the native lookup searches. The GUID buffer is freed
                // once the answer is known.
                returnValue = UnsafeNativeMethods.isExist(ADDPSrv, ptrGUID, bPaired);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);

            }
            return returnValue;
        }

        public Boolean isExistByIP(string StrIP, Boolean bPaired)
        {
            bool returnValue;

            unsafe
            {
                // Same lookup as isExist, except that it is keyed by the IP text instead of a
                // GUID.
                char* ptrIP = (char*)Marshal.StringToHGlobalUni(StrIP);

                returnValue = UnsafeNativeMethods.isExistByIP(ADDPSrv, ptrIP, bPaired);
                Marshal.FreeHGlobal((IntPtr)ptrIP);

            }
            return returnValue;
        }

        public Boolean InsertRD(string StrGUID, string StrPcName, Boolean bPaired)
        {
            bool returnValue;

            unsafe
            {
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrGUID);
                // Two separate allocations are made, and both are freed after the call whatever
                // its result.
                char* ptrPcName = (char*)Marshal.StringToHGlobalUni(StrPcName);

                returnValue = UnsafeNativeMethods.InsertRD(ADDPSrv, ptrGUID, ptrPcName, bPaired);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);
                Marshal.FreeHGlobal((IntPtr)ptrPcName);
            }
            return returnValue;
        }

        public Boolean InsertRD(RDInfo NewRD, Boolean bPaired)
        {
            bool returnValue;

            unsafe
            {
                // This overload hands the RDInfo value to native code directly, with no string
                // marshaling done by the wrapper.
                returnValue = UnsafeNativeMethods.InsertRD(ADDPSrv, NewRD, bPaired);
            }
            return returnValue;
        }

        public Boolean UpdateRD(RDInfo RD, Boolean bPaired)
        {
            bool returnValue;

            unsafe
            {
                // Mirrors the RDInfo InsertRD overload, with the same bPaired list choice.
                returnValue = UnsafeNativeMethods.UpdateRD(ADDPSrv, RD, bPaired);
            }
            return returnValue;
        }

        public Boolean DeleteRD(string StrGUID, Boolean bPaired)
        {
            bool returnValue;

            unsafe
            {
                char* ptrGUID = (char*)Marshal.StringToHGlobalUni(StrGUID);

                // Deletes by GUID from the list selected by bPaired, then frees the temporary
                // buffer.
                returnValue = UnsafeNativeMethods.DeleteRD(ADDPSrv, ptrGUID, bPaired);
                Marshal.FreeHGlobal((IntPtr)ptrGUID);
            }
            return returnValue;
        }


        public Boolean CleanPairedList()
        {
            bool returnValue;
            unsafe
            {
                // Returns the native success flag without further checks.
                returnValue = UnsafeNativeMethods.CleanPairedList(ADDPSrv);

            }
            return returnValue;
        }
        /// <summary>
        /// The native object is released only when disposing is true. The class declares no
        /// finalizer, so Dispose is the only path that frees it.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.AddpFinalize();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Called after a successful release, so that any finalizer a subclass adds will not
            // run for an already disposed instance.
            GC.SuppressFinalize(this);
        }
    }

}
