using System;
using System.Collections.Generic;
using LORROLIO.Models;
using LORROLIO.Storage;
using LORROLIO.Communications;
using LORROLIO.Utils;

namespace LORROLIO.Services
{
    /// <summary>
    /// Singleton that keeps the user's weather sites (m_sites) and their stored forecasts. Slow
    /// work runs on AsyncAction objects, whose status changes are passed on through
    /// AsyncStatusChanged. The weather service is registered once, before the first request, and
    /// its hash is kept in Settings.WeatherHash.
    /// </summary>
    class WeatherService : IAsyncService, IUpdateable
    {
        public event SimpleDelegate OnSiteAdded = null;
        public event SimpleDelegate OnSiteDeleted = null;
        public event SimpleDelegate OnCitiesFound = null;
        public event WeatherUpdatedHandler OnWeatherUpdated = null;
        public event AsyncServiceDelegate AsyncStatusChanged = null;

        void RaiseSiteAdded()
        {
            if (OnSiteAdded != null)
                OnSiteAdded();
        }

        void RaiseSiteDeleted()
        {
            if (OnSiteDeleted != null)
                OnSiteDeleted();
        }

        void RaiseCitiesFound()
        {
            if (OnCitiesFound != null)
                OnCitiesFound();
        }

        void RaiseWeatherUpdated(string siteId)
        {
            if (OnWeatherUpdated != null)
                OnWeatherUpdated(this, siteId);
        }

        void RaiseAsyncStatusChanged(object sender, AsyncStatus status)
        {
            if (AsyncStatusChanged != null)
                AsyncStatusChanged(sender, status);
        }

        //Реализация синглтона
        static WeatherService _instance = new WeatherService();

        public static WeatherService getInstance()
        {
            return _instance;
        }

        /// <summary>
        /// A null result from storage is taken as an empty list.
        /// </summary>
        private WeatherService()
        {
            List<Site> sites = WeatherStorage.loadSites();
            m_sites = sites != null ? sites : new List<Site>();

            SearchCityAction = new AsyncAction(searchCity);
            AddSiteAction = new AsyncAction(addSite);
            UpdateSiteAction = new AsyncAction(updateSite);
            UpdateSitesAction = new AsyncAction(updateSites);

            SearchCityAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            AddSiteAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            UpdateSiteAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            UpdateSitesAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
        }

        void AsyncAction_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            m_status = status;
            RaiseAsyncStatusChanged(sender, status);
        }

        private List<Site> m_sites = null;
        private List<Site> m_foundSites = null;

        /// <summary>
        /// A copy of the user's sites, so a list being changed by a worker thread is never
        /// enumerated.
        /// </summary>
        public List<Site> Sites
        {
            get { lock (m_sites) return new List<Site>(m_sites); }
        }

        /// <summary>
        /// The cities of the last search; null before the first one.
        /// </summary>
        public List<Site> FoundSites
        {
            get { return m_foundSites; }
        }

        /// <summary>
        /// The stored forecast points of the site, or null when none are stored.
        /// </summary>
        public List<Weather> GetWeatherForSite(Site site)
        {
            return WeatherStorage.loadWeatherPoints(site.Id);
        }

        /// <summary>
        /// Removes the site and its points from storage.
        /// </summary>
        public void deleteSite(string id)
        {
            lock (m_sites)
                m_sites.RemoveAll(delegate(Site s) { return s.Id == id; });
            WeatherStorage.deleteSite(id);
            saveSites();
            RaiseSiteDeleted();
        }

        /// <summary>
        /// Ищет города, чье название начинается с name; по окончании OnCitiesFound
        /// </summary>
        public void searchCityAsync(string name)
        {
            SearchCityAction.Message = "Поиск города " + name;
            SearchCityAction.state.Add(name);
            SearchCityAction.start();
        }

        void searchCity(AsyncAction async)
        {
            checkRegistration();
            m_foundSites = WeatherCommunication.getInstance().searchCity((string)async.state[0]);
            RaiseCitiesFound();
        }

        /// <summary>
        /// Добавляет город и загружает для него прогноз
        /// </summary>
        public void addSiteAsync(Site site)
        {
            AddSiteAction.Message = "Добавление города " + site.Name;
            AddSiteAction.state.Add(site);
            AddSiteAction.start();
        }

        /// <summary>
        /// The site is saved and announced before its forecast is fetched, so a failed fetch
        /// leaves it in the list without points. A site already kept is only updated.
        /// </summary>
        void addSite(AsyncAction async)
        {
            Site site = (Site)async.state[0];
            bool known;
            lock (m_sites)
            {
                known = m_sites.Exists(delegate(Site s) { return s.Id == site.Id; });
                if (!known)
                    m_sites.Add(site);
            }
            if (!known)
            {
                saveSites();
                RaiseSiteAdded();
            }
            checkRegistration();
            updateWeather(site.Id);
        }

        /// <summary>
        /// Обновить прогноз одного города
        /// </summary>
        public void updateSiteAsync(string id)
        {
            UpdateSiteAction.Message = "Обновление погоды";
            UpdateSiteAction.state.Add(id);
            UpdateSiteAction.start();
        }

        void updateSite(AsyncAction async)
        {
            checkRegistration();
            updateWeather((string)async.state[0]);
        }

        /// <summary>
        /// Обновить прогнозы всех городов
        /// </summary>
        public void updateSitesAsync()
        {
            UpdateSitesAction.Message = "Обновление погоды";
            UpdateSitesAction.start();
        }

        /// <summary>
        /// Cancellation is checked between sites. Each site gets its own in-process and done status
        /// around its refresh.
        /// </summary>
        void updateSites(AsyncAction async)
        {
            checkRegistration();
            foreach (Site site in Sites)
            {
                if (async.cancelFlag)
                    return;

                m_status = new AsyncStatus("Обновление погоды " + site.Name, true);
                RaiseAsyncStatusChanged(this, m_status);

                updateWeather(site.Id);

                m_status.isInProcess = false;
                RaiseAsyncStatusChanged(this, m_status);
            }
        }

        public void cancelUpdateSite()
        {
            UpdateSiteAction.cancel();
        }

        public void cancelUpdateSites()
        {
            UpdateSitesAction.cancel();
        }

        /// <summary>
        /// Fetches and stores the forecast of one site and marks the site updated. A site no longer
        /// kept (deleted meanwhile) gets nothing stored.
        /// </summary>
        private void updateWeather(string siteId)
        {
            List<Weather> weather = WeatherCommunication.getInstance().getWeather(siteId);
            if (weather == null)
                return;

            Site site;
            lock (m_sites)
                site = m_sites.Find(delegate(Site s) { return s.Id == siteId; });
            if (site == null)
                return;

            WeatherStorage.saveWeatherPoints(siteId, weather);
            // Like the other updated marks, an hour behind the clock.
            site.Updated = DateTime.Now.AddHours(-1);
            saveSites();
            RaiseWeatherUpdated(siteId);
        }

        /// <summary>
        /// Registers with the weather service once and keeps the hash it assigns.
        /// </summary>
        private void checkRegistration()
        {
            Settings settings = Settings.getSettings();
            if (String.IsNullOrEmpty(settings.WeatherHash))
            {
                string hash = WeatherCommunication.getInstance().getWeatherHash();
                if (!String.IsNullOrEmpty(hash))
                    settings.WeatherHash = hash;
            }
        }

        private void saveSites()
        {
            WeatherStorage.saveSites(Sites);
        }

        /// <summary>
        /// The IUpdateable entry points map onto the update of all sites and its cancel.
        /// </summary>
        public void update()
        { updateSitesAsync(); }
        public void cancelUpdate()
        { cancelUpdateSites(); }

        public AsyncStatus getStatus()
        { return m_status; }

        AsyncStatus m_status = new AsyncStatus();

        #region AsyncActions defenition
        AsyncAction SearchCityAction = null;
        AsyncAction AddSiteAction = null;
        AsyncAction UpdateSiteAction = null;
        AsyncAction UpdateSitesAction = null;
        #endregion
    }
}
