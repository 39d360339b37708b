/// <summary>
/// this class for file info(+path and is dob a dir)
/// </summary>
namespace CallaTo
{
    public class FileRecord
    {
        /// <summary>
        /// Defaults to false until a caller sets it, so a new record counts as a non-directory.
        /// </summary>
        private bool _bIsDir;
        public bool bIsDir
        {
            get { return _bIsDir; }
            set { _bIsDir = value; }
        }

        /// <summary>
        /// Starts as an empty string, so reads return empty rather than null until set; the setter
        /// stores any value unchecked.
        /// </summary>
        private string _strPathName = string.Empty;
        public string strPathName
        {
            get { return _strPathName; }
            set { _strPathName = value; }
        }

        /// <summary>
        /// Set separately from strPathName; nothing here keeps the two consistent.
        /// </summary>
        private string _strFullPath = string.Empty;
        public string strFullPath
        {
            get { return _strFullPath; }
            set { _strFullPath = value; }
        }
    }
}
