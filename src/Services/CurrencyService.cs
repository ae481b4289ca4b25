using System;
using System.Collections.Generic;
using System.Text;
using LORROLIO.Models;
using LORROLIO.Storage;
using LORROLIO.Communications;
using LORROLIO.Utils;

namespace LORROLIO.Services
{
    /// <summary>
    /// Singleton that keeps the user's three currencies (in CurrencyStorage) and the list of
    /// available currencies. The rouble "RUR" is the base: it is never requested and its rate is 1.
    /// Slow work runs on AsyncAction objects, whose status changes are passed on through
    /// AsyncStatusChanged.
    /// </summary>
    class CurrencyService : IAsyncService, IUpdateable
    {
        public event FeedsChangedHandler onCurrencyRateUpdated = null;
        public event FeedsChangedHandler onCurrencyListUpdated = null;
        public event AsyncServiceDelegate AsyncStatusChanged = null;

        const string BASE_SYMBOL = "RUR";
        const string REQUEST_RATES = "/currency/rates/";
        const string REQUEST_LIST = "/currency/list";

        void RaiseCurrencyRateUpdated()
        {
            if (onCurrencyRateUpdated != null)
                onCurrencyRateUpdated(this);
        }

        void RaiseCurrencyListUpdated()
        {
            if (onCurrencyListUpdated != null)
                onCurrencyListUpdated(this);
        }

        //Реализация синглтона
        static CurrencyService _instance = new CurrencyService();

        public static CurrencyService getInstance()
        {
            return _instance;
        }

        private CurrencyService()
        {
            UpdateRateAction = new AsyncAction(updateRate);
            ChangeCurrencyAction = new AsyncAction(changeCurrency);
            CurrencyListAction = new AsyncAction(updateCurrencyList);

            UpdateRateAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            ChangeCurrencyAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            CurrencyListAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
        }

        void AsyncAction_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            m_status = status;
            if (AsyncStatusChanged != null)
                AsyncStatusChanged(sender, status);
        }

        private Currency[] m_currencies = null;

        /// <summary>
        /// The user's three currencies as stored. Before anything is stored: the rouble, the
        /// dollar and the euro without rates or dates, so the form shows zeros until rates arrive.
        /// </summary>
        public CurrencyRate[] getMyCurrencies()
        {
            CurrencyRate[] rates = CurrencyStorage.loadCurrencyRates();
            if (rates == null)
                rates = new CurrencyRate[] { new CurrencyRate(BASE_SYMBOL), new CurrencyRate("USD"), new CurrencyRate("EUR") };
            return rates;
        }

        /// <summary>
        /// Обновить курсы своих валют
        /// </summary>
        public void updateRateAsync()
        {
            UpdateRateAction.Message = "Обновление курсов валют";
            UpdateRateAction.start();
        }

        /// <summary>
        /// One request for every stored symbol except the base. A currency the reply lacks keeps
        /// its old rate.
        /// </summary>
        void updateRate(AsyncAction async)
        {
            CurrencyRate[] rates = getMyCurrencies();
            List<string> symbols = new List<string>();
            foreach (CurrencyRate r in rates)
                if (r.symbol != BASE_SYMBOL && !symbols.Contains(r.symbol))
                    symbols.Add(r.symbol);

            CurrencyRate[] fetched = fetchRates(symbols);
            if (async.cancelFlag)
                return;

            for (int i = 0; i < rates.Length; i++)
            {
                CurrencyRate found = findRate(fetched, rates[i].symbol);
                if (found != null)
                    rates[i] = found;
            }
            for (int i = 0; i < rates.Length; i++)
                if (rates[i].symbol == BASE_SYMBOL)
                    rates[i] = baseRate(rates);
            CurrencyStorage.saveCurrencyRates(rates);
            RaiseCurrencyRateUpdated();
        }

        /// <summary>
        /// Доступные валюты; null, пока список не получен. Первый запрос запускает его получение,
        /// по окончании - onCurrencyListUpdated.
        /// </summary>
        public Currency[] getCurrencyList()
        {
            if (m_currencies == null)
            {
                CurrencyListAction.Message = "Получение списка валют";
                CurrencyListAction.start();
            }
            return m_currencies;
        }

        void updateCurrencyList(AsyncAction async)
        {
            string url = CommunicationService.PROTOCOL + CommunicationService.SERVER_NAME + REQUEST_LIST;
            object res = new CommunicationService().GETRequest(url, Settings.getSettings().UserName,
                Settings.getSettings().UserPassword, new CurrencyListXMLSerializer());
            if (res is Currency[])
            {
                m_currencies = (Currency[])res;
                RaiseCurrencyListUpdated();
            }
        }

        /// <summary>
        /// Заменить валюту oldSymbol на позиции position валютой newSymbol с ее курсом
        /// </summary>
        public void changeCurrencyAsync(string oldSymbol, string newSymbol, int position)
        {
            ChangeCurrencyAction.Message = "Замена " + oldSymbol + " на " + newSymbol;
            ChangeCurrencyAction.state.Add(newSymbol);
            ChangeCurrencyAction.state.Add(position);
            ChangeCurrencyAction.start();
        }

        /// <summary>
        /// The other positions are kept as stored. The new currency is saved only once its rate is
        /// fetched; one missing from the reply comes without a rate.
        /// </summary>
        void changeCurrency(AsyncAction async)
        {
            string symbol = (string)async.state[0];
            int position = (int)async.state[1];

            CurrencyRate[] rates = getMyCurrencies();
            CurrencyRate rate;
            if (symbol == BASE_SYMBOL)
            {
                rate = baseRate(rates);
            }
            else
            {
                rate = findRate(fetchRates(new List<string>(new string[] { symbol })), symbol);
                if (rate == null)
                    rate = new CurrencyRate(symbol);
            }
            if (async.cancelFlag)
                return;

            rates[position] = rate;
            CurrencyStorage.saveCurrencyRates(rates);
            RaiseCurrencyRateUpdated();
        }

        /// <summary>
        /// Rates of the symbols from the feed server, with the stored credentials. No symbols, no
        /// request.
        /// </summary>
        private CurrencyRate[] fetchRates(List<string> symbols)
        {
            if (symbols.Count == 0)
                return new CurrencyRate[0];

            StringBuilder sb = new StringBuilder();
            sb.Append(CommunicationService.PROTOCOL).Append(CommunicationService.SERVER_NAME).Append(REQUEST_RATES);
            sb.Append(String.Join(",", symbols.ToArray()));
            object res = new CommunicationService().GETRequest(sb.ToString(), Settings.getSettings().UserName,
                Settings.getSettings().UserPassword, new CurrencyRateXMLSerializer());
            if (res is CurrencyRate[])
                return (CurrencyRate[])res;
            return new CurrencyRate[0];
        }

        private static CurrencyRate findRate(CurrencyRate[] rates, string symbol)
        {
            foreach (CurrencyRate r in rates)
                if (r.symbol == symbol)
                    return r;
            return null;
        }

        /// <summary>
        /// The rouble at rate 1 per 1, dated like the first other currency among the given rates.
        /// </summary>
        private static CurrencyRate baseRate(CurrencyRate[] others)
        {
            DateTime date = new DateTime(1800, 1, 1);
            foreach (CurrencyRate r in others)
                if (r.symbol != BASE_SYMBOL)
                {
                    date = r.date;
                    break;
                }
            CurrencyRate rate = new CurrencyRate(BASE_SYMBOL, 1, date, 1);
            rate.lastUpdate = DateTime.Now.AddHours(-1);
            return rate;
        }

        /// <summary>
        /// The IUpdateable entry points map onto the rates update and its cancel.
        /// </summary>
        public void update()
        { updateRateAsync(); }
        public void cancelUpdate()
        { UpdateRateAction.cancel(); }

        public AsyncStatus getStatus()
        { return m_status; }

        AsyncStatus m_status = new AsyncStatus();

        #region AsyncActions defenition
        AsyncAction UpdateRateAction = null;
        AsyncAction ChangeCurrencyAction = null;
        AsyncAction CurrencyListAction = null;
        #endregion
    }
}
