using System;
using System.Text;

namespace EvreLin
{
    /// <summary>
    /// Turns a partnership's password into the text kept in the registry and back: the UTF-8 bytes
    /// of the password written as Base64. An empty or null password is stored as an empty string.
    /// </summary>
    public class EncryptionDecryption
    {
        public string encode(string strPlain)
        {
            if (String.IsNullOrEmpty(strPlain))
            {
                return String.Empty;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(strPlain));
        }

        /// <summary>
        /// Text that is not Base64 (a value written by hand) is returned as it is.
        /// </summary>
        public string decode(string strEncoded)
        {
            if (String.IsNullOrEmpty(strEncoded))
            {
                return String.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(strEncoded));
            }
            catch (FormatException)
            {
                return strEncoded;
            }
        }
    }
}
