using System.Collections.Generic;
using Microsoft.Synchronization;

namespace RemotePIMProvider
{
    /// <summary>
    /// A provider whose items are on a device reached through a PIM command manager: the engine
    /// hands it what the device must hear about (progress, conflicts, skipped items, errors) and
    /// releases its command manager after a sync.
    /// </summary>
    public interface IRemotePIMProvider
    {
        void CleanUpRemoteCommandManager(bool bForcely);
        void RemoteProgressReport(SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork);
        bool ConflictReport(List<QUARARO.ConflictInfo> conflictList, ref List<QUARARO.ConflictResolutionSave> resList);
        bool SkippedItemsReport(List<QUARARO.SkippedItem> skipList);
        bool ErrorCodeReport(int error);
        bool IsSupportBatch();
    }
}
