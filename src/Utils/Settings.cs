/*
 * A single shared settings object in which each property reads or writes one named key through the
 * SQL-backed IDataAccess, always passing null as the first argument. Every value is stored as a
 * string. Numbers, booleans and intervals are written with String.Format, and dates with the
 * invariant culture so they parse back the same way on any device locale. Getters return a
 * fallback when the stored object is not a string: 0, false, an empty TimeSpan, or 1 January 1800
 * for dates. A malformed string makes Parse throw instead. Nothing is cached, so every get or set
 * is a separate data-access call.
 */
using System;
using System.Globalization;
using Microsoft.WindowsCE.Forms;
using LORROLIO.Storage;

namespace LORROLIO.Utils
{
    class Settings
    {
        /// <summary>
        /// The data-access instance is fetched once, when the singleton is created, and reused for
        /// every key.
        /// </summary>
        IDataAccess m_data = SQLSettingsDataAccess.getInstance();
        CultureInfo provider;

        private static Settings s_instance = new Settings();

        private Settings()
        {
            // The invariant culture is used only for dates, so a date written under one regional
            // setting still parses under another.
            provider = CultureInfo.InvariantCulture;
        }

        public static Settings getSettings()
        {
            return s_instance;
        }

        /// <summary>
        /// Turns a missing value, or one of any non-string type, into null, which the getters then
        /// map to their defaults.
        /// </summary>
        private string getString(object obj)
        {
            if (obj is string)
            {
                return (string)obj;
            }
            else
            {
                return null;
            }
        }

        public string UserName
        {
            get
            {
                return getString(m_data.getObject(null, "name"));
            }
            set
            {
                m_data.setObject(null, "name", value);
            }
        }

        public string UserPassword
        {
            get
            {
                return getString(m_data.getObject(null, "passwd"));
            }
            set
            {
                m_data.setObject(null, "passwd", value);
            }
        }

        public int MaxNewsOnChannel
        {
            get
            {
                object o = m_data.getObject(null, "max_news_on_channel");
                if (o is string)
                {
                    return Int32.Parse((string)o);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                m_data.setObject(null, "max_news_on_channel", String.Format("{0}", value));
            }
        }

        public int MaxChannel
        {
            get
            {
                object o = m_data.getObject(null, "max_channel");
                if (o is string)
                {
                    return Int32.Parse((string)o);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                m_data.setObject(null, "max_channel", String.Format("{0}", value));
            }
        }

        public DateTime UpdateLast
        {
            get
            {
                string str = getString(m_data.getObject(null, "update_last"));
                if (str != null)
                {
                    return DateTime.Parse(str, provider);
                }
                else
                {
                    // This fixed early date stands for a value that was never set, and it is
                    // earlier than any date that could have been stored.
                    return new DateTime(1800, 1, 1);
                }
            }
            set
            {
                m_data.setObject(null, "update_last", value.ToString(provider));
            }
        }

        public TimeSpan UpdateInterval
        {
            get
            {
                object o = m_data.getObject(null, "update_interval");
                if (o is string)
                {
                    // This reads back what the setter writes; for example, 90 minutes is stored as
                    // "01:30:00" and parsed into the same interval.
                    return TimeSpan.Parse((string)o);
                }
                else
                {
                    // A missing interval comes back as zero length.
                    return new TimeSpan();
                }
            }
            set
            {
                m_data.setObject(null, "update_interval", String.Format("{0}", value));
            }
        }

        public int UpdateFrom
        {
            get
            {
                object o = m_data.getObject(null, "update_from");
                if (o is string)
                {
                    return Int32.Parse((string)o);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                m_data.setObject(null, "update_from", String.Format("{0}", value));
            }
        }

        public int UpdateTo
        {
            get
            {
                object o = m_data.getObject(null, "update_to");
                if (o is string)
                {
                    return Int32.Parse((string)o);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                m_data.setObject(null, "update_to", String.Format("{0}", value));
            }
        }

        public bool AutoUpdateApp
        {
            get
            {
                object o = m_data.getObject(null, "auto_update_app");
                if (o is string)
                {
                    // Boolean.Parse accepts the "True" or "False" text that String.Format produces
                    // in the setter.
                    return Boolean.Parse((string)o);
                }
                else
                {
                    return false;
                }
            }
            set
            {
                m_data.setObject(null, "auto_update_app", String.Format("{0}", value));
            }
        }

        public DateTime LastAutoUpdateApp
        {
            get
            {
                string str = getString(m_data.getObject(null, "last_auto_update_app"));
                if (str != null)
                {
                    return DateTime.Parse(str, provider);
                }
                else
                {
                    // Like UpdateLast, a missing value returns the 1800 date.
                    return new DateTime(1800, 1, 1);
                }
            }
            set
            {
                m_data.setObject(null, "last_auto_update_app", value.ToString(provider));
            }
        }

        public string TwitterKeyToken
        {
            get
            {
                // The token strings are stored and returned exactly as given, with no
                // transformation.
                return getString(m_data.getObject(null, "twitter_key_token"));
            }
            set
            {
                m_data.setObject(null, "twitter_key_token", value);
            }
        }

        public string TwitterKeyTokenSecret
        {
            get
            {
                return getString(m_data.getObject(null, "twitter_key_token_secret"));
            }
            set
            {
                m_data.setObject(null, "twitter_key_token_secret", value);
            }
        }

        public string WeatherHash
        {
            get
            {
                return getString(m_data.getObject(null, "user_weather_hash"));
            }
            set
            {
                m_data.setObject(null, "user_weather_hash", value);
            }
        }

    }
}
