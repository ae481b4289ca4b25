/*
 * Holds one site's ID, name, country, area, region and last update time, all set by the
 * constructor. Only Id and Updated can be changed afterwards; the other properties are read-only.
 */
using System;
using LORROLIO.Services;
using LORROLIO.Exceptions;

namespace LORROLIO.Models
{
    public class Site
    {
        private string m_id = null;
        private string m_name;
        private string m_country;
        private string m_area;
        private string m_region;
        private DateTime m_updated;

        /// <summary>
        /// Stores the arguments as given without checks, so any of them may be null.
        /// </summary>
        public Site(string ID, string name, string country, string area, string region, DateTime updated)
        {
            m_id = ID;
            m_name = name;
            m_country = country;
            m_area = area;
            m_region = region;
            m_updated = updated;
        }

        /// <summary>
        /// site ID
        /// </summary>
        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        /// <summary>
        /// site name
        /// </summary>
        public string Name { get { return m_name; } }
        /// <summary>
        /// site country
        /// </summary>
        public string Country { get { return m_country; } }
        /// <summary>
        /// site area
        /// </summary>
        public string Area { get { return m_area; } }
        /// <summary>
        /// site region
        /// </summary>
        public string Region { get { return m_region; } }
        /// <summary>
        /// site last updated
        /// </summary>
        public DateTime Updated
        {
            get { return m_updated; }
            set { m_updated = value; }
        }

        
    }
}
