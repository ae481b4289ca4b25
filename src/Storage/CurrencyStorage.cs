/*
 * Static helpers that load or save the whole CurrencyRate array in a single call, each through a
 * fresh SQLCurrencyDataAccess; a loaded object of another type makes the cast throw.
 */
using LORROLIO.Models;

namespace LORROLIO.Storage
{
    class CurrencyStorage
    {
        public static CurrencyRate[] loadCurrencyRates()
        {
            SQLCurrencyDataAccess sql = new SQLCurrencyDataAccess();
            return (CurrencyRate[])sql.getObject("", "");
        }

        public static void saveCurrencyRates(CurrencyRate[] myCurrencies)
        {
            SQLCurrencyDataAccess sql = new SQLCurrencyDataAccess();
            sql.setObject("", "", myCurrencies);
        }

    }
}
