/*
 * Adapts the generic sync provider to file records, identifying each record by its path name.
 */
using CallaTo;

namespace SyncEngine
{
  public abstract class FileProvider : GenericSyncProvider<CallaTo.FileRecord>
  {
    public FileProvider(string uri): base(uri)
    {}

    protected override string GetItemUri(CallaTo.FileRecord fileRecord)
    {
      // A record's item URI is its path name as text.
      return fileRecord.strPathName.ToString();
    }
  }
}
