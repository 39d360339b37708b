using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Calendar;
using Google.GData.Contacts;
using Microsoft.WindowsMobile.PocketOutlook;
using PimSync;
using SocketForIPC;
using log4Alririo;

namespace googlepimsync
{
    /// <summary>
    /// define local pim item  
    /// </summary>
    class CLocalPimItem
    {
        /// <summary>
        /// local poom item's Item id
        /// </summary>
        public string m_strPoomItemID;
        /// <summary>
        /// google data item selflink.href 
        /// </summary>
        public string m_strSelfUri;
        /// <summary>
        /// google data item editlink.href 
        /// </summary>
        public string m_strEditUri;
        /// <summary>
        /// 0-Insert;1-Update;2-Delete;3-Equal
        /// </summary>
        public int m_nAction;

        /// <summary>
        /// constructor
        /// </summary>
        public CLocalPimItem()
        {
            m_strPoomItemID = "";
            m_strSelfUri = "";
            m_strEditUri = "";
            m_nAction = 3;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="strPoomItemID"></param>
        /// <param name="strSelfUri"></param>
        /// <param name="strEditUri"></param>
        public CLocalPimItem(string strPoomItemID, string strSelfUri, string strEditUri, int nAction)
        {
            m_strPoomItemID = strPoomItemID;
            m_strSelfUri = strSelfUri;
            m_strEditUri = strEditUri;
            m_nAction = nAction;
        }
    }
}
