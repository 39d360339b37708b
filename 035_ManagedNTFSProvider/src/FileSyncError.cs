using System.ComponentModel;

namespace ManagedNTFSProvider
{
  /// <summary>
  /// File sync error
  /// </summary>
  public enum FileSyncError
  {
    /// <summary>
    /// Failed to download file from remote device
    /// </summary>
    [Description("Failed to download file from remote device.")]
    FailDownloadFile = 0x6013,

    /// <summary>
    /// Failed to upload file to remote device.
    /// </summary>
    [Description("Failed to upload file to remote device.")]
    FailUploadFile = 0x6014,

    /// <summary>
    /// Failed to delete file on remote device.
    /// </summary>
    [Description("Failed to delete file on remote device.")]
    FailDeleteRemoteFile = 0x6015,

    /// <summary>
    /// Failed to create directory on remote device.
    /// </summary>
    [Description("Failed to create directory on remote device.")]
    FailCreateRemoteDir = 0x6016,

    /// <summary>
    /// Failed to delete directory on remote device.
    /// </summary>
    [Description("Failed to delete directory on remote device.")]
    FailDeleteRemoteDir = 0x6017,

    /// <summary>
    /// Failed to delete file on local device.
    /// </summary>
    [Description("Failed to delete local file.")]
    FailDeleteLocalFile = 0x6018,

    /// <summary>
    /// Failed to create directory on local device.
    /// </summary>
    [Description("Failed to create local directory.")]
    FailCreateLocalDir = 0x6019,

    /// <summary>
    /// Failed to delete directory on local device.
    /// </summary>
    [Description("Failed to delete local directory.")]
    FailDeleteLocalDir = 0x601A
  }
}
