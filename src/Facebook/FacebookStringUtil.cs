/*
 * Pulls values out of raw response text with plain string searches instead of a parser. getValue
 * reads the value attribute of the tag that holds name="key". getValue1, getAccessCode and
 * getAccessToken copy the text that follows a key, up to a closing quote or an ampersand.
 * normilizeUrl turns &amp; back into & and URL-encodes the result. The four extractors return an
 * empty string when the key is absent.
 */
using System;
using System.Text;

using LORROLIO.Util;

namespace LORROLIO.Facebook
{
    class FacebookStringUtil
    {
        public static string getValue(string key, string result)
        {
            // The key is wrapped as an attribute match, e.g. key email searches for name="email".
            string keyString = "name=\"" + key + "\"";
            string s1 = "/>";
            string s;

            int pos1 = result.IndexOf(keyString);
            int pos2;

            // The search for "/>" starts at the key, so s runs from name= to the end of that
            // self-closing tag; if the tag ends with a plain ">", s extends to the next "/>" found
            // later in the text.
            if (pos1 != -1) pos2 = result.IndexOf(s1, pos1);
            else return "";

            if (pos2 != -1) s = result.Substring(pos1, pos2 - pos1);
            else return "";

            // "value" is looked for only after name=, so a value attribute written before name in
            // the same tag is not seen.
            pos1 = s.IndexOf("value");
            if (pos1 != -1)
            {
                StringBuilder sb = new StringBuilder();

                bool flag = false;
                // Skips to the first quote after "value", then copies until the next quote; e.g.
                // value="abc" gives abc, and an unclosed quote copies to the end of s.
                for (int i = pos1; i < s.Length; i++)
                {
                    char c = s[i];

                    if (flag && c == '"')
                    {
                        break;
                    }
                    else if (!flag && c == '"')
                    {
                        flag = true;
                        continue;
                    }
                    else
                        if (flag)
                        {
                            sb.Append(c);
                        }
                }

                return sb.ToString();
            }
            else
                return "";
        }
        /// <summary>
        /// Copies from just after key up to the next double quote, or to the end of the text when
        /// none follows. The key must therefore end right where the value starts.
        /// </summary>
        public static string getValue1(string key, string result)
        {
            int start = result.IndexOf(key);

            if (start == -1) return "";

            StringBuilder sb = new StringBuilder();

            for (int i = start + key.Length; i < result.Length; i++)
            {
                char c = result[i];
                if (c != '"') sb.Append(c);
                else
                {
                    break;
                }
            }
            return sb.ToString();
        }


        public static string normilizeUrl(string value)
        {
            string enter = "&amp;";
            string str1 = value;
            string str2 = "";
            string s1="";
            string s2="";

            // Each pass moves the text before the next &amp; plus a single & into str2; e.g.
            // "a&amp;b&amp;c" becomes "a&b&c".
            while (true)
            {
                int pos;
                pos = str1.IndexOf(enter, 0);
                if (pos != -1)
                {
                    s1 = str1.Substring(0, pos);
                    s2 = str1.Substring(pos + enter.Length);
                    str1 = s2;
                    str2 += s1 + "&";
                }
                else
                {
                    str2 += str1;
                    break;
                }
                
            }

            // Encoding runs on the whole rebuilt string, separators included.
            return URLUTF8Encoder.Encode(str2);

        }

        public static string getAccessCode(string key, string body)
        {
            int pos = body.IndexOf(key);

            if (pos == -1) return "";
            pos += key.Length;
            StringBuilder sb = new StringBuilder();

            // A key at the very end of the body leaves nothing to copy.
            if (pos >= body.Length)
            {
                return "";
            }
            for (int i = pos; i < body.Length; i++)
            {
                char c = body[i];
                if (c == '\"')
                {
                    break;
                }
                sb.Append(c);
            }
            string s = sb.ToString().Replace("\\u0025", "%");
            return s;
        }

        public static string getAccessToken(string key, string response)
        {
            int pos = response.IndexOf(key);

            if (pos == -1) return "";

            StringBuilder sb = new StringBuilder();

            // Copies until the next & or the end of the text, as for one field of a query string;
            // e.g. key "access_token=" in "access_token=XYZ&expires=5" yields XYZ.
            for (int i = pos + key.Length; i < response.Length; i++)
            {
                char c = response[i];
                if (c != '&')
                    sb.Append(c);
                else
                {
                    break;
                }
            }
            
            return sb.ToString();
        }
    }
}
