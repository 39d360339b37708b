using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuotedPrintable
{
    /// <summary>QUOTED-PRINTABLE (RFC 2045) over UTF-8, as vCard 2.1 and the iCalendar lines use it.</summary>
    public class QuotedPrintable
    {
        /// <summary>Encodes every byte outside printable ASCII, and '=', as =XX.</summary>
        public static string Encode(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                if (b >= 33 && b <= 126 && b != '=' || b == ' ')
                {
                    sb.Append((char)b);
                }
                else
                {
                    sb.Append('=').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        /// <summary>Decodes =XX sequences and removes soft line breaks (= at a line's end).</summary>
        public static string Decode(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            text = text.Replace("=\r\n", string.Empty).Replace("=\n", string.Empty);
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                int value;
                if (text[i] == '=' && i + 2 < text.Length && int.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    bytes.Add((byte)value);
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
                }
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
