/*
 * Holds what one transfer works with: either a data path with a URI, or a stream with an optional
 * URI. The values are set only by the constructors and are exposed read-only.
 */
using System;

namespace ManagedFTPProvider
{
    class TransferMechanism
    {
        System.IO.Stream dataStream;
        string uri;
        string dataPath;

        /// <summary>
        /// DataStream stays null here.
        /// </summary>
        public TransferMechanism(string dataPath, string uri)
        {
            this.dataPath = dataPath;
            this.uri = uri;
        }

        /// <summary>
        /// Both Uri and DataPath stay null here.
        /// </summary>
        public TransferMechanism(System.IO.Stream dataStream)
        {
            this.dataStream = dataStream;
        }

        /// <summary>
        /// DataPath stays null here.
        /// </summary>
        public TransferMechanism(System.IO.Stream dataStream, string uri)
        {
            this.dataStream = dataStream;
            this.uri = uri;
        }

        public string DataPath
        {
            get { return dataPath; }
        }

        public System.IO.Stream DataStream
        {
            get { return dataStream; }
        }

        public string Uri
        {
            get { return uri; }
        }
    }
}
