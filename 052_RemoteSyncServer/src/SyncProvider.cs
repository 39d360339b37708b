/*
 * Defines a base for sync data sources: the untyped class reports numeric errors through an event,
 * and the generic class adds the operations a source must supply to list changes and to read,
 * create, save and delete items of one transfer type. Errors go to subscribers when any exist and
 * otherwise become exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using QUARARO;

namespace RemoteSyncServer
{
    public abstract class SyncProvider
    {
        protected SyncProvider()
        {
        }

        public delegate void ErrorEventHandler(object sender, int error);

        private ErrorEventHandler SPErrorEvent;
        /// <summary>
        /// Both accessors are synchronized on the instance, so adding and removing handlers from
        /// different threads do not race.
        /// </summary>
        public event ErrorEventHandler SPError
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                SPErrorEvent += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                SPErrorEvent -= value;
            }

        }

         /// <summary>
         /// With no subscribers this throws instead, with the code as at least four hex digits: 26
         /// gives "0x001A".
         /// </summary>
         public void SendSPError(int error)
         {
             if (SPErrorEvent != null)
             {
                 SPErrorEvent(this, error);
                 return;
             }

             throw new Exception(String.Format("0x{0:X4}", error));
         
         }





        public virtual void Start()
        {
        }

        public virtual void Release()
        {
        }
    }

    public abstract class SyncProvider<TransferClass> : SyncProvider
    {

        public abstract List<ChangeInfo> GetChange(DateTime lastTime, List<string> oldTable);
        public abstract TransferClass GetItem(string Id);
        public abstract string CreateItem(TransferClass tc);
        public abstract bool SaveItem(string Id, TransferClass tc);
        public abstract bool DeleteItem(string Id);
        public abstract void GetDataStatus(ref DateTime LastSyncTime, ref List<string> Exist);

        /// <summary>
        /// This default passes Id on and leaves it unchanged; an override can write a new Id back
        /// to the caller.
        /// </summary>
        public virtual bool SaveItem(ref string Id, TransferClass tc)
        {
            return SaveItem(Id, tc);
        }
    }
}
