/*
 * Turns an XML stream of currency rates into a CurrencyRate array. deserialize walks the whole
 * document and hands every element named Rate to parseRate, which reads that element's children
 * into one new object. Parsing errors go to ExceptionHandler, and whatever rates were read before
 * the error are still returned.
 */
using System;
using System.Xml;
using LORROLIO.Models;
using LORROLIO.Exceptions;
using System.Collections.Generic;
using System.IO;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Parser of xml with currency rate to CurrencyRate object
    /// </summary>
    class CurrencyRateXMLSerializer : ISerializer
    {
        public void serialize(object obj, Stream stream)
        {
        }

        public object deserialize(Stream stream)
        {
            XmlTextReader reader = new XmlTextReader(stream);
            // With no resolver, external resources that the document references are not fetched.
            reader.XmlResolver = null;

            List<CurrencyRate> rates = new List<CurrencyRate>();
            try
            {
                while (reader.Read())
                {
                    if (reader.Name == "Rate")
                    {
                        rates.Add(parseRate(reader));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported rather than rethrown, so a malformed document yields the
                // rates parsed so far, which may be an empty array.
                ExceptionHandler.Handle(this, e);
            }

            CurrencyRate[] ret = new CurrencyRate[rates.Count];

            for (int i = 0; i < rates.Count; i++)
            {
                ret[i] = rates[i];

            }

            return ret;
        }

        /// <summary>
        /// Parse xml node with currency rate
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        /// <returns>CurrencyRate object</returns>
        private CurrencyRate parseRate(XmlTextReader reader)
        {
            CurrencyRate rate = new CurrencyRate();

            // The subtree reader limits the loop to this Rate element; child values are read
            // through the outer reader, which shares its position.
            XmlReader subreader = reader.ReadSubtree();
            while (subreader.Read())
            {
                switch (subreader.LocalName)
                {
                    case ("Symbol"):
                        rate.symbol = reader.ReadString();
                        break;
                    case ("Date"):
                        // Date text is parsed with the current culture's rules, and each Date
                        // element also stamps lastUpdate as one hour before now.
                        rate.date = DateTime.Parse(reader.ReadString());
                        rate.lastUpdate = DateTime.Now.AddHours(-1.0);
                        break;
                    case ("Value"):
                        // Value, Nominal and Delta must be valid float text, or the exception ends
                        // the whole parse.
                        rate.rate = reader.ReadElementContentAsFloat();
                        break;
                    case ("Nominal"):
                        rate.nominal = reader.ReadElementContentAsFloat();
                        break;
                    case ("Delta"):
                        rate.delta = reader.ReadElementContentAsFloat();
                        break;
                }
            }
            return rate;
        }
    }
}
