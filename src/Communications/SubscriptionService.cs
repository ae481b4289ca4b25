/*
 * Wraps the server's subscription endpoints: user registration, listing feeds and workspaces,
 * subscribing and unsubscribing, search subscriptions, and password restore and change. Each
 * method builds its URL from CommunicationService.PROTOCOL, SERVER_NAME and a path constant, with
 * the argument appended, and sends it through a new CommunicationService using the stored Settings
 * credentials. The only exceptions are registration, which uses the credentials it is given, and
 * password restore, which sends none. Typed GET results are checked with `is` and become null
 * otherwise. Status-only calls compare the result with HttpStatusCode.OK and throw a plain
 * Exception on anything else. subscribeSearch alone goes through NewsCommunication and reports
 * failure in its returned list instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Util;
using LORROLIO.Exceptions;

namespace LORROLIO.Communications
{
    class SubscriptionService
    {
        /// <summary>
        /// These category values are appended to the feeds paths; note that CATEGORY_RADIO sends
        /// "audio".
        /// </summary>
        public const String CATEGORY_NEWS  = "news";
        public const String CATEGORY_SEARCH = "search";
        public const String CATEGORY_AFISHA = "afisha";
        public const String CATEGORY_RADIO = "audio";
        const String REQUEST_REGISTERUSER = "/Subscription/RegisterUser";
        const String REQUEST_MYFEEDS      = "/subscription/myfeeds/";
        const String REQUEST_SUBSCRIBE    = "/subscription/subscribe/";
        const String REQUEST_UNSUBSCRIBE  = "/subscription/unsubscribe/";
        const String REQUEST_FEEDS        = "/subscription/feeds/";
        const String REQUEST_PWD_RESTORE  = "/Subscription/PwdRestore/";
        const String REQUEST_PWD_CHANGE   = "/Subscription/PwdChange/";
        const String REQUEST_SEARCH_SUBSCRIBE = "/Subscription/AddSearchFeed";
        /// <summary>
        /// This value is passed as the extra timeout argument for registration and for both
        /// password requests.
        /// </summary>
        const int REGISTER_USER_TIMEOUT = 10000;

        private static SubscriptionService s_instance = new SubscriptionService();

        public static SubscriptionService getInstance()
        {
            return s_instance;
        }

        private SubscriptionService()
        {
        }

        /// <summary>
        /// The same user name and password go both in the form body and as request credentials. The
        /// request is tried at most three times, and a retry happens only after a WebException
        /// whose status is Timeout.
        /// </summary>
        public void registerUser(string user, string password)
        {
            String _uri = CommunicationService.PROTOCOL +
                         CommunicationService.SERVER_NAME +
                         REQUEST_REGISTERUSER;
            CommunicationService communicationService = new CommunicationService();
            StringBuilder postData = new StringBuilder("user-name=");
            // Each value is URL-encoded so that characters such as & or = in a name or password
            // cannot split the form fields.
            postData.Append(URLUTF8Encoder.Encode(user)).Append("&user-password=").Append(URLUTF8Encoder.Encode(password));
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    object result = communicationService.POSTRequest(_uri, postData.ToString(), user, password, REGISTER_USER_TIMEOUT);
                    // The result has to equal the boxed HttpStatusCode.OK. The plain Exception
                    // thrown here is not a WebException, so it is not caught and leaves the loop
                    // on the first attempt.
                    if (!HttpStatusCode.OK.Equals(result))
                    {
                        throw new Exception("В процессе регистрации возникла ошибка");
                    }
                    break;
                }
                catch (WebException webEx)
                {
                    // Trace: a timeout at i=0 or i=1 is swallowed and the loop retries, while a
                    // timeout at i=2 or any other WebException status is rethrown.
                    if (webEx.Status != WebExceptionStatus.Timeout || i == 2)
                    {
                        throw webEx;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the feeds the stored user is subscribed to in the category, or null when the
        /// result is not a Collection array.
        /// </summary>
        public Collection[] myFeeds(string category)
        {
            String _uri = CommunicationService.PROTOCOL +
                CommunicationService.SERVER_NAME +
                REQUEST_MYFEEDS + category;
            CommunicationService communicationService = new CommunicationService();
            CollectionArrayXMLSerializer collectionSerializer = new CollectionArrayXMLSerializer();
            object result;
            result = communicationService.GETRequest(
                _uri, Settings.getSettings().UserName, Settings.getSettings().UserPassword, collectionSerializer);
            
            if ( result is Collection[] ) {
                return (Collection[])result;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Same as myFeeds but uses the feeds path, and likewise returns null when the result is
        /// not a Collection array.
        /// </summary>
        public Collection[] feeds(string category)
        {
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_FEEDS + category;
            CommunicationService communicationService = new CommunicationService();
            CollectionArrayXMLSerializer collectionSerializer = new CollectionArrayXMLSerializer();
            object result;
            result = communicationService.GETRequest(
                _uri, Settings.getSettings().UserName, Settings.getSettings().UserPassword, collectionSerializer);

            if ( result is Collection[] ) {
                return (Collection[])result;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Requests the same feeds URL as feeds, but deserializes the response as Workspace
        /// elements, and returns null for any other result.
        /// </summary>
        public Workspace[] workspaces(string category)
        {
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_FEEDS + category;
            CommunicationService communicationService = new CommunicationService();
            WorkspaceArrayXMLSerializer workspaceSerializer = new WorkspaceArrayXMLSerializer();
            object result;
            result = communicationService.GETRequest(
                _uri, Settings.getSettings().UserName, Settings.getSettings().UserPassword, workspaceSerializer);

            if (result is Workspace[])
            {
                return (Workspace[])result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// No serializer is passed, so the call is expected to yield a status code. The feed id is
        /// appended to the path as it is, without escaping.
        /// </summary>
        public void subscribe(string feedId)
        {
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_SUBSCRIBE + feedId;
            CommunicationService communicationService = new CommunicationService();
            object result = communicationService.GETRequest(
                _uri, Settings.getSettings().UserName, Settings.getSettings().UserPassword, null);
            
            if ( !HttpStatusCode.OK.Equals(result)) 
            {
                throw new Exception("An error occurred during subscribing.");
            }
        }

        /// <summary>
        /// Posts the URL-encoded keywords as the "words" field. Any exception is logged and turned
        /// into Success=false, so this method does not throw.
        /// </summary>
        public SortedList subscribeSearch(string keywords)
        {
            SortedList sl = new SortedList();
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_SEARCH_SUBSCRIBE;
            System.Text.StringBuilder postData = new System.Text.StringBuilder("words=");

            postData.Append(URLUTF8Encoder.Encode(keywords));

            try
            {
                NewsCommunication nc = NewsCommunication.getInstance();
                sl = nc.POSTRequest(_uri, postData.ToString(), Settings.getSettings().UserName, Settings.getSettings().UserPassword);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(this, ex);
                // If POSTRequest threw, sl is still the empty list created above, so adding
                // "Success" here cannot hit SortedList's duplicate-key exception.
                sl.Add("Success", false);
            }

            return sl;
        }

        public void unsubscribe(string feedId)
        {
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_UNSUBSCRIBE + feedId;
            CommunicationService communicationService = new CommunicationService();
            object result = communicationService.GETRequest(
                _uri, Settings.getSettings().UserName, Settings.getSettings().UserPassword, null);
            
            if ( !HttpStatusCode.OK.Equals(result)) 
            {
                throw new Exception("An error occurred during unsubscribing.");
            }
            
        }

        /// <summary>
        /// Sent with null credentials, because the user is assumed not to be able to log in. The
        /// e-mail is appended to the path unescaped.
        /// </summary>
        public void pwdRestore(string email)
        {
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_PWD_RESTORE + email;
            CommunicationService communicationService = new CommunicationService();

            object result = communicationService.GETRequest(
                _uri, null, null, null, REGISTER_USER_TIMEOUT);

            if (!HttpStatusCode.OK.Equals(result))
            {
                throw new Exception("An error occurred during restoring password.");
            }
        }

        /// <summary>
        /// Authenticates with the currently stored password. The new password is escaped with
        /// Uri.EscapeDataString because it travels in the URL path. The method either returns true
        /// or throws; it never returns false.
        /// </summary>
        public bool pwdChange(string newPwd)
        {
            String _uri = CommunicationService.PROTOCOL +
                          CommunicationService.SERVER_NAME +
                          REQUEST_PWD_CHANGE + Uri.EscapeDataString(newPwd);
            CommunicationService communicationService = new CommunicationService();

            object result = communicationService.GETRequest(
                _uri, Settings.getSettings().UserName, Settings.getSettings().UserPassword, null, REGISTER_USER_TIMEOUT);

            if (!HttpStatusCode.OK.Equals(result))
            {
                throw new Exception("An error occurred during restoring password.");
            }

            return true;
        }

    }
}
