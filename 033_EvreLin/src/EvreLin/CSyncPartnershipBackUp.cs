namespace EvreLin
{	/// <summary>
    /// Sync Partnership's Backup Class
    /// </summary>
    public class CSyncPartnershipBackUp
	{
		/// <summary>
		/// Holds just the identity and the per-type last sync times taken from a CSyncPartnership,
		/// so that those values can be put back later.
		/// </summary>
		public string m_strPartnershipGUID;
		public string m_strAccountName;
		public string m_strLastSyncTimeContact;
		public string m_strLastSyncTimeCalendar;

		/// <summary>
		/// Partnership Constructor
		/// </summary>
		public CSyncPartnershipBackUp()
		{	m_strPartnershipGUID = "";						// type: guid -{XXXXXXXXXX-XXXX-XXXX-XXXXXXXXXX}, for example, {35B08527-418D-4695-B077-6461E8986317}
			m_strAccountName = "";
			m_strLastSyncTimeContact = "";
			m_strLastSyncTimeCalendar = "";}
	}
}
