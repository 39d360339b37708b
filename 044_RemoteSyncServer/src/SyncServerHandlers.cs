using System;
using System.Reflection;
using TelriRen;
using QUARARO;

namespace RemoteSyncServer
{
    public partial class SyncServer
    {
        /// <summary>The partner gives up its session: it is no longer the syncing one.</summary>
        private void tcpServer_ResetStatus(object sender, QUARAROArgs args, ref ErrorCode error)
        {
            if (null != SyncingPartner && SyncingPartner.PartnerID != args.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            tcpServer_ResetServerStatus(sender, args, ref error);
        }

        /// <summary>A known partner asks for a sync: it is told through ActionStatusChanged (Initial).</summary>
        private void tcpServer_TriggerRemoteSync(object sender, string partnerId, SyncType type, ref ErrorCode error)
        {
            if (!_partnerStore.Has(partnerId))
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Unknown partner: " + partnerId);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            if (null != ActionStatusChanged)
            {
                ActionStatusChanged(this, partnerId, ActionStatus.Initial, appType, type, string.Empty, 0);
            }
            error = ErrorCode.SUCCESS;
        }
    }
}
