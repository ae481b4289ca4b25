using System;
using System.Net.Sockets;

using LORROLIO.Exceptions;
using LORROLIO.Models;
using LORROLIO.Utils;

namespace LORROLIO.Communications {
    /// <summary>
    /// Singleton for the update requests; every request sends the stored user name and password.
    /// </summary>
    class AutoUpdateCommunication {

        //URL
        private static string REQUEST_APP_LAST_VERSION = "/subscription/clientVersion/wm";
        
        //Files Size
        public static long APP_DOWNLOAD_SIZE = 0;

        //Singleton instance
        private static AutoUpdateCommunication _instance = new AutoUpdateCommunication();

        /// <summary>
        /// Singleton method
        /// </summary>
        /// <returns>Instance of this class</returns>
        public static AutoUpdateCommunication getInstance() {
            return _instance;
        }

        /// <summary>
        /// Constructor
        /// All request will be HTTP REST
        /// </summary>
        private AutoUpdateCommunication() {
        }

        /**
        * This method connect to the back-off-end and download the version.xml
        * The information collected is the last version of the aplication
        * @return AppUpdateInfo
        */
        public AppUpdateInfo getAppUpdate() {
            
            //Format string is PROTOCOL + SERVER_NAME + /subscription/clientVersion/wm
            String connection = CommunicationService.PROTOCOL + CommunicationService.SERVER_NAME + REQUEST_APP_LAST_VERSION;
            //Get Fedd Back Response
            CommunicationService comm = new CommunicationService();

            Object result = null;
            AppUpdateInfo appInfo = null;

            ISerializer serializer = new AppVersionXMLSerializer();

            // The URL is PROTOCOL, SERVER_NAME and the path joined with no separators added.
            result = comm.GETRequest(connection, Settings.getSettings().UserName, Settings.getSettings().UserPassword, serializer);
            // A null or differently typed result leaves appInfo null, so callers must handle null.
            if (result is AppUpdateInfo)
                appInfo = (AppUpdateInfo)result;

            return appInfo;
        }

        /// <summary>
        /// Download CAB file from server
        /// </summary>
        /// <returns>CAB Downloaded?</returns>
        public bool downloadCabFile(String url) {
            CommunicationService comm = new CommunicationService();
            // One shared serializer instance is reused for every download.
            CabSerializer serializer = CabSerializer.getInstance();
            Object result = null;

            result = comm.GETRequest(url, Settings.getSettings().UserName, Settings.getSettings().UserPassword, serializer);

            // This unboxing expects the serializer to return a boxed bool; a null or any other
            // result throws here.
            return (Boolean)result;

        }
    }
}
