/*
 * Sends a form-encoded HTTP POST and reports the outcome as a SortedList holding a "Success" flag
 * and, on success, a "Body" string. The private constructor and the static instance mean every
 * caller shares one object reached through getInstance. The user agent is set only when the URL
 * matches the server-name pattern, and credentials are attached only when both the user name and
 * the password are non-empty. Only a 201 Created response counts as success. Other statuses go to
 * ExceptionHandler and give Success=false, while exceptions thrown by the network calls reach the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using LORROLIO.Exceptions;

namespace LORROLIO.Communications
{
    class NewsCommunication
    {
        private static NewsCommunication s_instance = new NewsCommunication();

        public static NewsCommunication getInstance()
        {
            return s_instance;
        }

        private NewsCommunication()
        {
        }

        public SortedList POSTRequest(String url, String postData, String userName, String password)
        {
            SortedList sl = new SortedList();

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // SERVER_NAME is used as a regular-expression pattern, so it only has to occur
            // somewhere in the URL, and any regex metacharacters in it are treated as pattern
            // syntax.
            Regex regex = new Regex(CommunicationService.SERVER_NAME);
            Match match = regex.Match(url);
            if (match.Success == true)
            {
                Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                StringBuilder stbUA = new StringBuilder("aiStream/WM6 ").Append(ver.Major).Append('.').Append(ver.Minor).Append('.').Append(ver.Build);
                request.UserAgent = stbUA.ToString();
            }

            if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(password))
            {
                NetworkCredential myNetworkCredential = new NetworkCredential(userName, password);

                CredentialCache myCredentialCache = new CredentialCache();
                myCredentialCache.Add(new System.Uri(url), "Basic", myNetworkCredential);

                request.Credentials = myNetworkCredential;
            }

            // проверка на наличие POST переменных
            if (!String.IsNullOrEmpty(postData))
            {
                Encoding encoding = Encoding.UTF8;

                // The length is the UTF-8 byte count, not the character count. For example, a
                // two-byte Cyrillic letter adds 2, and the write below sends exactly this many
                // bytes.
                request.ContentLength = encoding.GetByteCount(postData);
                Stream myStream = null;
                try
                {
                    request.AllowWriteStreamBuffering = true;
                    // The 15-second timeout is set only when there is a body to send, so a POST
                    // without data keeps the request's default timeout.
                    request.Timeout = 15000;
                    myStream = request.GetRequestStream();
                    myStream.Write(encoding.GetBytes(postData), 0, (int)request.ContentLength);
                }
                finally
                {
                    // The stream is closed in finally so that it is released even when the write
                    // throws.
                    if (myStream != null) myStream.Close();
                }
            }

            String body;
            using (WebResponse response = request.GetResponse())
            {
                // Any status other than 201, including 200 OK, is treated as a failure here.
                if (HttpStatusCode.Created != ((HttpWebResponse)response).StatusCode)
                {
                    ExceptionHandler.Handle(this, new Exception(((HttpWebResponse)response).StatusDescription));
                    sl.Add("Success", false);
                }
                else
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    body = sr.ReadToEnd();

                    sl.Add("Success", true);
                    sl.Add("Body", body);
                }
            }

            return sl;
        }

    }
}
