using System;
using System.Reflection;

using OpenNETCF.Win32;

namespace LORROLIO.Utils {
    public class Utils {
        /**
         * This funcion return the xml version of the aplication
         * */
        public static String GetVersion() {            
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
        }
    }
}
