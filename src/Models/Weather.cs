/*
 * A plain data holder for one forecast point: date, cloud cover, pressure, temperature, humidity,
 * falls, wind speed and direction, part of day and storm, each stored in a field behind a get/set
 * property. SiteID and Drops carry [XmlIgnore], so XmlSerializer leaves them out of the XML it
 * writes or reads, while the other public properties take part.
 */
using System;
using System.Xml.Serialization;
using LORROLIO.Utils;

namespace LORROLIO.Models
{
    public class Weather
    {
        /// <summary>
        /// Not restored from XML, so after deserialization it keeps this empty default until code
        /// assigns it.
        /// </summary>
        string m_siteId = "";
        [XmlIgnore]
        public string SiteID
        {
            get { return m_siteId; }
            set { m_siteId = value; }
        }
        /// <summary>
        /// Holds DateTime.MinValue until assigned.
        /// </summary>
        DateTime m_date;        
        public DateTime Date
        {
            get { return m_date; }
            set { m_date = value; }
        }

        int m_cloudCover;
        public int CloudCover
        {
            get { return m_cloudCover; }
            set { m_cloudCover = value; }
        }
        int m_pressure;
        public int Pressure
        {
            get { return m_pressure; }
            set { m_pressure = value; }
        }
        float m_temperature;
        public float Temperature
        {
            get { return m_temperature; }
            set { m_temperature = value; }
        }
        int m_humidity;
        public int Humidity
        {
            get { return m_humidity; }
            set { m_humidity = value; }
        }
        int m_falls;
        public int Falls
        {
            get { return m_falls; }
            set { m_falls = value; }
        }
        float m_drops;
        /// <summary>
        /// Like SiteID, kept out of XML, so it stays 0 after deserialization.
        /// </summary>
        [XmlIgnore]
        public float Drops
        {
            get { return m_drops; }
            set { m_drops = value; }
        }
        float m_windSpeed;
        public float WindSpeed
        {
            get { return m_windSpeed; }
            set { m_windSpeed = value; }
        }
        int m_windDirection;
        public int WindDirection
        {
            get { return m_windDirection; }
            set { m_windDirection = value; }
        }
        int m_partOfDay;
        public int PartOfDay
        {
            get { return m_partOfDay; }
            set { m_partOfDay = value; }
        }
        int m_storm;
        public int Storm
        {
            get { return m_storm; }
            set { m_storm = value; }
        }

        
    }
}
