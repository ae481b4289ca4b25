/*
 * Scrapes two values from HTML pages using regex and manual scanning: a form's authenticity token
 * and a PIN shown in the oauth_pin div. Both methods return an empty string when a marker is
 * missing.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Twitter
{
    class HtmlParser
    {
        public static string parseAuthenticity(string s)
        {
            int begin, end;

            Regex reg1 = new Regex("input name=\"authenticity_token\"");
            Regex reg2 = new Regex("value=");

            // The pattern contains no regex metacharacters, so it matches the literal text; only
            // its first occurrence is used.
            Match m1 = reg1.Match(s);
            if (m1.Success) begin = m1.Index;
            else return "";

            Match m2 = reg2.Match(s, begin);
            if (m2.Success) end = m2.Index;
            else return "";

            // A >, < or / between the input marker and the first "value=" after it means that
            // value= lies outside this tag, so the result is empty.
            for (int i = begin; i < end; i++)
            {
                if ((s[i] == '>') || (s[i] == '<') || (s[i] == '/')) return "";
            }

            StringBuilder sb = new StringBuilder();

            bool start = false;

            // Copies the characters between the first pair of double quotes after "value=", up to
            // the end of the page when the second one is missing.
            for (int i = end; i < s.Length; i++)
            {
                if (s[i] == '"' && !start)
                {
                    start = true;
                }
                else if (start)
                {
                    if (s[i] != '"') sb.Append(s[i]);
                    else
                    {
                        break;
                    }
                }
            }

            return sb.ToString();
        }

        public static string parsePIN(string s)
        {
            int begin, end;

            Regex reg1 = new Regex("<div id=\"oauth_pin\">");
            Regex reg2 = new Regex("</div>");

            Match m1 = reg1.Match(s);
            if (m1.Success) begin = m1.Index;
            else return "";

            Match m2 = reg2.Match(s, begin);
            if (m2.Success) end = m2.Index;
            else return "";

            StringBuilder sb = new StringBuilder();

            // Keeps only the digits between the opening div and the next </div>, so whitespace and
            // markup inside it are dropped; e.g. a div holding " 12 34 " yields 1234.
            for (int i = begin; i < end; i++)
            {
                if (Char.IsDigit(s[i])) sb.Append(s[i]);
            }

            return sb.ToString();
        }
    }
}
