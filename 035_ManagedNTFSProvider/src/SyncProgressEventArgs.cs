/*
 * Carries one progress report from a sync session: the constructor stores the reporting provider,
 * session stage and work counts, and read-only properties hand them back unchanged.
 */
using System;
using Microsoft.Synchronization;

namespace ManagedNTFSProvider
{
  public class SyncProgressEventArgs : EventArgs
  {
    private SyncProviderPosition _providerPosition;
    private SessionProgressStage _stage;
    private uint _totalWork;
    private uint _completedWork;

    /// <summary>
    /// Takes completed work before total work, the reverse of the field order; both are uint, so
    /// swapping them at a call site still compiles.
    /// </summary>
    public SyncProgressEventArgs(SyncProviderPosition providerPosition, SessionProgressStage stage, uint completedWork, uint totalWork)
    {
      _providerPosition = providerPosition;
      _stage = stage;
      _completedWork = completedWork;
      _totalWork = totalWork;
    }

    public SyncProviderPosition ReportingProvider
    {
      get
      {
        return _providerPosition;
      }
    }

    public SessionProgressStage Stage
    {
      get
      {
        return _stage;
      }
    }

    public uint CompletedWork
    {
      get
      {
        return _completedWork;
      }
    }

    public uint TotalWork
    {
      get
      {
        return _totalWork;
      }
    }
  }
}
