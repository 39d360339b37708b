/*
 * Pairs a Google Contacts entry with the file path of its photo, so both travel as one record.
 */
using System.Windows.Forms;
using Google.GData.Contacts;
using Google.GData.Extensions;

namespace PimSync
{
    public class CGoogleContact
    {
        public ContactEntry m_ContactEntry = new ContactEntry();
        public string m_strPhotoPath = string.Empty;

        public CGoogleContact()
        {

        }

        /// <summary>
        /// Stores both arguments as given, without null checks; the parameterless constructor
        /// instead keeps a new empty entry and an empty path.
        /// </summary>
        public CGoogleContact(ContactEntry objContactEntry, 
                              string strPhotoPath)
        {
            m_ContactEntry = objContactEntry;
            m_strPhotoPath = strPhotoPath;
        }
    }
}
