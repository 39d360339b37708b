/*
 * Wraps one Pocket Outlook session to list, filter, fetch, add, update and delete contacts and
 * appointments, and to move contact pictures through temporary JPEG files. Methods taking ref
 * strErrorMsg and nReturnCode report failure by setting the exception message and code 5 instead
 * of throwing, and leave both untouched on success, so callers must set them before the call. The
 * Add methods return the stored item's id as a string, which GetContact and GetAppointment parse
 * back to an int. Adding or updating a recurring appointment that fails is tried again with its
 * recurrence pattern cleared.
 */
namespace PimSync
{
    using System;
    
    using Microsoft.WindowsMobile.PocketOutlook;
    using System.Drawing;
    using log4Alririo;
    using System.IO;
    
    internal class CPOOMSync
    {
        /// <summary>
        /// Created with the instance and shared by every method, so all items come from and go to
        /// this one session.
        /// </summary>
        private OutlookSession m_OutlookSession = new OutlookSession();

        public ContactCollection GetAllContacts()
        {
           return this.m_OutlookSession.Contacts.Items;
        }

        public ContactCollection GetAllContactsByRestrict(string query)
        {
            try
            {
                // Any exception from Restrict, such as a malformed query string, yields null
                // instead of a collection, so callers must check for null.
                return this.m_OutlookSession.Contacts.Items.Restrict(query);
            }
            catch
            {
                return null;
            }           
        }

        /// <summary>
        /// The GUID in the name keeps repeated calls from overwriting each other's files. The
        /// result is empty only if building the path itself throws.
        /// </summary>
        public string GetContactPhotoToFile(Image Picture)
        {
            // The path is returned even if the save fails, so the file may not hold a picture.
            string localPath = string.Empty;
            try
            {
                // Construct a temporary file name which contains photo contents.
                localPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
                Picture.Save(localPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                return localPath;    
            }
            catch (Exception)
            {
            }

            return localPath;
        }

        public void SetContactPhotoFromFile(string strLocalPhotoPath, ref Contact contact, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                // The file at strLocalPhotoPath is not deleted here, so the caller still owns any
                // temp file made by GetContactPhotoToFile.
                contact.SetPicture(strLocalPhotoPath); 
            }
            catch (Exception ex)
            {                
                strErrorMsg = ex.Message;
                nReturnCode = 5;
            }
        }

        /// <summary>
        /// Search & get contact with sepically item id.
        /// </summary>
        /// <param name="strItemId">The local item id</param>
        /// <returns></returns>
        public Contact GetContact(string strItemId, ref string strErrorMsg, ref int nReturnCode)
        {
            Contact contact = null;
            try
            {
                // Convert.ToInt32 throws on non-numeric text or values beyond the Int32 range.
                // Those errors become code 5 and a null return.
                contact = new Contact(new ItemId(Convert.ToInt32(strItemId)));  
                
            }
            catch(Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
            }

            return contact;

        }

        public string AddContact(Contact newContact, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                // The cast reaches the Add overload that returns the new item's index. That index
                // is then used to read back the stored item's ItemId, whose string form GetContact
                // accepts.
                int index = ((PimItemCollection)m_OutlookSession.Contacts.Items).Add(newContact);
                return m_OutlookSession.Contacts.Items[index].ItemId.ToString();
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
                // The empty id goes with code 5 to mark failure.
                return string.Empty;
            }
        }

        public void UpdateContact(Contact updateContact, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                updateContact.Update();
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
            }
        }

        public void DeleteContact(Contact delContact, ref string strErrorMsg, ref int nReturnCode)
        {

            try
            {
                delContact.Delete();
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
            }
        }

        public AppointmentCollection GetAllAppointments()
        {
            return this.m_OutlookSession.Appointments.Items;
        }

        public AppointmentCollection GetAllAppointmentsByRestrict(string query)
        {
            try
            {
                return this.m_OutlookSession.Appointments.Items.Restrict(query);
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Search & get appointment with sepically item id.
        /// </summary>
        /// <param name="strItemId"></param>
        /// <returns></returns>
        public Appointment GetAppointment(string strItemId, ref string strErrorMsg, ref int nReturnCode)
        {
            Appointment app = null;
            try
            {
                app = new Appointment(new ItemId(Convert.ToInt32(strItemId)));

            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
            }

            return app;

        }

        public string AddAppointment(Appointment newAppointment, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                int index = ((PimItemCollection)m_OutlookSession.Appointments.Items).Add(newAppointment);
                return m_OutlookSession.Appointments.Items[index].ItemId.ToString();
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
                // A non-recurring appointment keeps the error and code 5 and returns an empty id.
                if (!newAppointment.IsRecurring)
                {
                    return string.Empty;
                }
                // For a recurring appointment, the pattern is cleared and the error and code are
                // reset before the retry. The caller then sees only the retry's outcome, which is
                // code 5 and its message if it fails too.
                newAppointment.RecurrencePattern.Clear();
                strErrorMsg = string.Empty;
                nReturnCode = 0;
                return AddAppointment(newAppointment, ref strErrorMsg, ref nReturnCode);
            }
        }

        public void UpdateAppointment(Appointment updateAppointment, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                updateAppointment.Update();
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
                if (!updateAppointment.IsRecurring)
                {
                    return;
                }
                // Same fallback as AddAppointment: the recurrence is dropped, the error state is
                // reset, and the update is tried again, which reports its own failure.
                updateAppointment.RecurrencePattern.Clear();
                strErrorMsg = string.Empty;
                nReturnCode = 0;
                UpdateAppointment(updateAppointment, ref strErrorMsg, ref nReturnCode);
               
            }
        }

        public void DeleteAppointment(Appointment delAppointment, ref string strErrorMsg, ref int nReturnCode)
        {

            try
            {
                delAppointment.Delete();
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                nReturnCode = 5;
            }
        }
    }


}
