using System;

namespace EvreLin
{	/// <summary>
    /// For Show Data Used, Struct to hold Last Sync Result
	/// </summary>
    public struct STLastSyncData
	{
		/// <summary>
		/// Pairs a sync time string with its result code for display, in the same form
		/// CSyncPartnership uses for its last sync fields.
		/// </summary>
		public string strLastSyncTime;
		public int nLastSyncResult;

		/// <summary>
		/// Structure Constructor
		/// </summary>
		/// <param name="lastsynctime">Sync Time</param>
		/// <param name="lastsyncresult">Sync Result</param>
		public STLastSyncData( string lastsynctime, int lastsyncresult )
		{	strLastSyncTime = lastsynctime;
			nLastSyncResult = lastsyncresult;
		}
    }

	/// <summary>
    /// For Show Data Used, Struct to Data Item
	/// </summary>
    public struct STDataItem
	{
		/// <summary>
		/// Type and status are raw integer codes; this struct only carries them and does no
		/// checking of their values.
		/// </summary>
		public int nType;
		public int nStatus;

		/// <summary>
		/// Structure Constructor
		/// </summary>
		/// <param name="type">Data Type</param>
		/// <param name="status">Data Status</param>
		public STDataItem( int type, int status )
		{	nType = type;
			nStatus = status;
		}
	}
}
