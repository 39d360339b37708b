/*
 * Carries a read-only snapshot of sync progress for an event: the reporting provider, the sync
 * type, the stage, and the completed and total work counts, all fixed at construction.
 */
using System;

namespace SyncEngine
{
    public class SyncProgressEventArgs : EventArgs
    {
        private string _provider;
        private string _type;
        private SyncProgressStage _stage;
        private uint _totalWork;
        private uint _completedWork;

        /// <summary>
        /// completedWork comes before totalWork in the argument order, and both are stored as
        /// given, so a caller computing a percentage must handle a total of zero.
        /// </summary>
        public SyncProgressEventArgs(string provider, string type, SyncProgressStage stage, uint completedWork, uint totalWork)
        {
            _provider = provider;
            _type = type;
            _stage = stage;
            _totalWork = totalWork;
            _completedWork = completedWork;
        }

        public string ReportingProvider
        {
            get
            {
                return _provider;
            }
        }

        public string SyncType
        {
            get
            {
                return _type;
            }
        }

        public SyncProgressStage Stage
        {
            get
            {
                return _stage;
            }
        }

        public uint TotalWork
        {
            get
            {
                return _totalWork;
            }
        }

        public uint CompletedWork
        {
            get
            {
                return _completedWork;
            }
        }
    }
}
