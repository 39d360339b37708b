namespace FTPLibraryNS
{
    /// <summary>
    /// A set of possible errors that could result from the update requests performed on a
    /// file or folder on the File System.
    /// </summary>
    public enum UpdateError
    {
        /// <summary>
        /// The update was successful.
        /// </summary>
        Success = 0,
        /// <summary>
        /// A general error occurred that prohibited the update. A typical example for this
        /// is a permissions related error that results in der update being denied.
        /// </summary>
        GeneralError = 1,
        /// <summary>
        /// A memory allocation failed while attempting to perform the update. This may be
        /// a result of a quota restriction, or insufficient memory on the device.
        /// </summary>
        InsufficientMemoryError = 2,
        /// <summary>
        /// The update could not be performed because a currently running update has a higher
        /// priority.
        /// </summary>
        /// <remarks>
        /// Priority information is purely for heuristic information in determining which file
        /// in folder should be updated first. No guarantees are made on update order.
        /// </remarks>
        NoPriorityAccess = 3,
        /// <summary>
        /// An unknown error occurred. This is an internal error and the synchronization will
        /// stop when this error occurs.
        /// </summary>
        Unknown = 4095,
    }
}

namespace ManagedFTPProvider
{
    /// <summary>
    /// A set of possible errors that could result from file operation request.
    /// </summary>
    public enum GeneralError
    {
        /// <summary>
        /// Success.
        /// </summary>
        [System.ComponentModel.Description("Success.")]
        Success = 0,
        /// <summary>
        /// Fail to download a file.
        /// </summary>
        [System.ComponentModel.Description("Fail to download from Android.")]
        DownloadError = 1,
        /// <summary>
        /// Fail to upload a file.
        /// </summary>
        [System.ComponentModel.Description("Fail to upload to Android.")]
        UploadError = 2,
        /// <summary>
        /// Fail to delete a file on Android.
        /// </summary>
        [System.ComponentModel.Description("Fail to delete on Android.")]
        DeleteRemoteError = 3,
        /// <summary>
        /// Fail to make a directory on Android.
        /// </summary>
        [System.ComponentModel.Description("Fail to make directory on Android.")]
        MakeRemoteDirError = 4,
        /// <summary>
        /// Fail to delete a directory on Android.
        /// </summary>
        [System.ComponentModel.Description("Fail to delete directory on Android.")]
        DeleteRemoteDirError = 5,
        /// <summary>
        /// Fail to delete a file locally.
        /// </summary>
        [System.ComponentModel.Description("Fail to delete locally.")]
        DeleteError = 6,
        /// <summary>
        /// Fail to make a directory locally.
        /// </summary>
        [System.ComponentModel.Description("Fail to make directory locally.")]
        MakeDirError = 7,
        /// <summary>
        /// Fail to delete a directory locally.
        /// </summary>
        [System.ComponentModel.Description("Fail to delete directory locally.")]
        DeleteDirError = 8,
        /// <summary>
        /// An unknown error occurred. This is an internal error and the synchronization will
        /// stop when this error occurs.
        /// </summary>
        [System.ComponentModel.Description("Unknown error.")]
        Unknown = 4095,
    }
}
