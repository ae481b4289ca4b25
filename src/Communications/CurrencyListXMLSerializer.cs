using System;
using System.Xml;
using LORROLIO.Models;
using LORROLIO.Exceptions;
using System.Collections.Generic;
using System.IO;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Parser of xml with the list of available currencies to Currency objects
    /// </summary>
    class CurrencyListXMLSerializer : ISerializer
    {
        public void serialize(object obj, Stream stream)
        {
        }

        public object deserialize(Stream stream)
        {
            XmlTextReader reader = new XmlTextReader(stream);
            reader.XmlResolver = null;

            List<Currency> currencies = new List<Currency>();
            // As with the rates, a parse error is reported through ExceptionHandler and the
            // currencies read up to that point are returned.
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Currency")
                    {
                        currencies.Add(parseCurrency(reader));
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(this, e);
            }

            return currencies.ToArray();
        }

        /// <summary>
        /// Parse xml node with currency symbol and title attributes
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        /// <returns>Currency object</returns>
        private Currency parseCurrency(XmlTextReader reader)
        {
            Currency currency = new Currency();
            currency.symbol = reader.GetAttribute("symbol");
            currency.title = reader.GetAttribute("title");
            return currency;
        }
    }
}
