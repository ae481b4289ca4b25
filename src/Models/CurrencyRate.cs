/*
 * Holds one currency quote: a symbol, a rate quoted per nominal units, dates and a change value,
 * with helpers that divide by the nominal to get per-unit figures.
 */
using System;

namespace LORROLIO.Models
{
	class CurrencyRate
	{
		public string symbol="";
		public float rate=0;
		public DateTime date;
		public DateTime lastUpdate;
		public float nominal=1;
		public float delta=0;

        public CurrencyRate()
        {
            symbol = "";
            rate = 0;
            this.date = new DateTime(1800, 1, 1);
        }
		public CurrencyRate(string symbol)
		{
            this.symbol = symbol;
			this.date = new DateTime(1800, 1, 1);
			this.lastUpdate = new DateTime(1800, 1, 1);
		}
		public CurrencyRate(string symbol, float rate, DateTime date, float nominal)
		{
			this.symbol = symbol;
			this.rate = rate;
			this.date=date;
			this.nominal=nominal;
		}
		public float getAbsValue()
		{
			// For rate 45.6 and nominal 100 this returns 0.456.
			return this.rate/this.nominal;
		}
		public float getAbsDelta()
		{
			return this.delta/this.nominal;
		}
	}
}
