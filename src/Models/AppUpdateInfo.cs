/*
 * Holds a version string and update URL, comparing instances by version alone.
 */
namespace LORROLIO.Models
{
    class AppUpdateInfo
    {
        string m_version;
        string m_updateUrl;

        public string Version { get { return m_version; } set { m_version = value; } }
        public string UpdateUrl { get { return m_updateUrl; } set { m_updateUrl = value; } }
        /// <summary>
        /// Same reference is equal; otherwise casts obj, so a non-AppUpdateInfo or null argument
        /// throws.
        /// </summary>
        public bool equals(object obj)
        {
            if (this == obj)
                return true;
            else if (((AppUpdateInfo)obj).m_version.Equals(this.m_version))
                return true;
            else
                return false;
        }
    }
}
