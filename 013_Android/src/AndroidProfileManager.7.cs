using System;

namespace Android
{
    public partial class AndroidProfileManager
    {
        /// <summary>What ended a sync before its time.</summary>
        public enum SyncCanceller
        {
            Undefined = 0,
            CancelByUser,
            CancelByPowerSuspend,
            CancelByConnectionDisconnect
        }
    }
}
