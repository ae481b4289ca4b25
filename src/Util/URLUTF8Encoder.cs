using System.Text;

namespace LORROLIO.Util
{
    /// <summary>
    /// URL-encodes text as UTF-8: letters, digits and - _ . ! ~ * ' ( ) stay as they are, a space
    /// becomes '+', every other byte becomes %XX.
    /// </summary>
    public class URLUTF8Encoder
    {
        const string UNRESERVED = "-_.!~*'()";

        public static string Encode(string s)
        {
            if (s == null)
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || UNRESERVED.IndexOf(c) >= 0)
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
