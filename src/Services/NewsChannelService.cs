/*
 * Keeps the phone's list of subscribed news and search feeds, and their stored entries, in step
 * with the server. Public methods put their arguments into the state list of one of six
 * AsyncAction objects and start it. The matching private worker then calls SubscriptionService or
 * FeedService, writes through NewsChannelStorage and raises an event. The feed list m_feeds is
 * loaded from storage when the single instance is built and is shared by every worker. Status
 * changes from every action are copied into m_status and passed on through AsyncStatusChanged.
 */
using System;
using System.Collections.Generic;
using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Storage;
using LORROLIO.Communications;
using System.Windows.Forms;

namespace LORROLIO.Services
{
    /// <summary>
    /// Singleton: the only instance is created by the static field _instance and is reached through
    /// getInstance.
    /// </summary>
    class NewsChannelService : IRSSService, IAsyncService, IUpdateable
    {
        // События на оповещение об обновлениях
        public event FeedsChangedHandler OnMyFeedsUpdated = null;
        public event FeedsChangedHandler OnSubscribableUpdated = null;
        public event FeedModifiedHandler OnFeedUpdated = null;
        public event FeedModifiedHandler OnFeedContentUpdated = null;
        public event FeedModifiedHandler OnFeedDeleted = null;
        public event FeedModifiedHandler OnFeedSubscribed = null;
        /// <summary>
        /// Raised when the server's answer to a search subscription lacks a true Success value.
        /// </summary>
        public event SimpleDelegate OnFeedError = null;

        /// <summary>
        /// Carries status changes from any of the six actions, with the action as sender. It also
        /// carries the per-feed progress of updateMyChannels, with this service as sender.
        /// </summary>
        public event AsyncServiceDelegate AsyncStatusChanged = null;

        //Генераторы событий
        void RaiseMyFeedsUpdated()
        {
            // Each Raise method checks for subscribers first, because invoking an event that has
            // no handlers throws a NullReferenceException.
            if (OnMyFeedsUpdated != null)
            {
                OnMyFeedsUpdated(this);
            }
        }

        void RaiseSubscribableUpdated()
        {
            if (OnSubscribableUpdated != null)
            {
                OnSubscribableUpdated(this);
            }
        }

        void RaiseFeedUpdated(string feedId)
        {
            if (OnFeedUpdated != null)
            {
                OnFeedUpdated(this, feedId);
            }
        }

        void RaiseFeedContentUpdated(string feedId)
        {
            if (OnFeedContentUpdated != null)
            {
                OnFeedContentUpdated(this, feedId);
            }
        }

        void RaiseFeedDeleted(string feedId)
        {
            if (OnFeedDeleted != null)
            {
                OnFeedDeleted(this, feedId);
            }
        }

        void RaiseFeedSubscribed(string feedId)
        {
            if (OnFeedSubscribed != null)
            {
                OnFeedSubscribed(this, feedId);
            }
        }

        void RaiseFeedError()
        {
            if (OnFeedError != null)
            {
                OnFeedError();
            } 
        }

        /// <summary>
        /// Overload without a sender, used by the per-feed loop in updateMyChannels, so listeners
        /// see the service itself as the sender.
        /// </summary>
        void RaiseAsyncStatusChanged(AsyncStatus status)
        {
            RaiseAsyncStatusChanged(this, status);
        }
        void RaiseAsyncStatusChanged(object sender, AsyncStatus status) 
        {
            if (AsyncStatusChanged != null)
                AsyncStatusChanged(sender, status);
        }



        /// <summary>
        /// Upper limit on search feeds kept on the phone; updateChannelList marks new search feeds
        /// past this count for deletion. It is static and not readonly, so it can be assigned at
        /// run time.
        /// </summary>
        public static int MAX_SEARCH_NEWS = 3;

        //Реализация синглтона
        static NewsChannelService _instance = new NewsChannelService();
        /// <summary>
        /// Runs once, when the static _instance is initialised. When storage returns null, the feed
        /// list starts empty instead.
        /// </summary>
        private NewsChannelService()
        {
            Feed[] f = NewsChannelStorage.loadFeeds();
            if (f != null)
                m_feeds = new List<Feed>(f);
            else
                m_feeds = new List<Feed>();

            // Each action wraps one private worker; the public methods fill its state and start
            // it.
            UpdateSubscribeCategoryAction = new AsyncAction(updateSubscribeCategory);
            SubscribeAsyncAction = new AsyncAction(subscribeChannel);
            UpdateChannelContentAction = new AsyncAction(updateChannelContent);
            UpdateMyChannelsAction = new AsyncAction(updateMyChannels);
            RemoveChannelAction = new AsyncAction(removeChannelAsync);
            SubscribeSearchChannelAction = new AsyncAction(subscribeSearchChannel);

            // Если статус для каждого действия изменился - вызываем RaiseAsyncStatus
            UpdateSubscribeCategoryAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            SubscribeAsyncAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            UpdateChannelContentAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            UpdateMyChannelsAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            RemoveChannelAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
            SubscribeSearchChannelAction.AsyncStatusChanged += AsyncAction_AsyncStatusChanged;
        }


        /// <summary>
        /// Records the reported status so that getStatus can return it, then passes the event on
        /// with the action as sender.
        /// </summary>
        void AsyncAction_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            m_status = status;
            RaiseAsyncStatusChanged(sender, status);
        }

        public static NewsChannelService getInstance()
        {
            return _instance;
        }

        //Список каналов
        private List<Feed> m_feeds = null;
        /// <summary>
        /// Last result of updateSubscribeCategory; it stays null until that worker has run.
        /// </summary>
        private Workspace[] m_workspaces = null;

        //Список каналов
        public Feed[] getMyChannels()
        {
            // Reloads the list from storage and replaces m_feeds with it, so any in-memory changes
            // that were not saved are dropped.
            Feed[] f = NewsChannelStorage.loadFeeds();
            m_feeds = new List<Feed>(f);
            return f;
        }

        /// <summary>
        /// Обновить
        /// </summary>
        public void updateMyChannels()
        {
            // Same as updateMyChannelsAsync: it only sets the status text and starts the action,
            // and the work runs in the private updateMyChannels(AsyncAction) worker.
            UpdateMyChannelsAction.Message = "Обновление списка каналов";
            UpdateMyChannelsAction.start();
        }

        /// <summary>
        /// Обновить списка каналов
        /// </summary>
        public void updateMyChannelsAsync()
        {
            UpdateMyChannelsAction.Message = "Обновление списка каналов";
            UpdateMyChannelsAction.start();
        }

        /// <summary>
        /// Обновить список каналов - синхронно
        /// </summary>
        /// <param name="async">Асинхронное действие с параметрами:
        /// async.cancelFlag - сюда ставим true, если хотим отменить операцию
        /// </param>
        void updateMyChannels(AsyncAction async)
        {
            // This action is never started. It only holds the argument, so that
            // updateChannelContent can be called directly on this thread, one feed at a time.
            AsyncAction updateChannelAsync = new AsyncAction(null);

            // The feed list is synced with the server first, then reloaded from storage, so the
            // loop sees feeds that were added or removed there.
            updateChannelList(async);

            Feed[] nFeeds = getInstance().getMyChannels();
            if (nFeeds == null)
                return;

            m_feeds = new List<Feed>(nFeeds);

            // Cancellation is checked before each feed, so a feed that is already being refreshed
            // is finished first.
            foreach (Feed feed in nFeeds)
            {
                // Кто-то захотел взять стоп
                if (async.cancelFlag)
                    return;

                // Progress is written into m_status, the field getStatus returns, so listeners see
                // the title of the current feed.
                m_status.isInProcess = true;
                m_status.Message = "Обновление канала " + feed.getTitle();
                RaiseAsyncStatusChanged(m_status);

                // State slot 0 is reused: it is added for the first feed and overwritten for later
                // ones, because updateChannelContent reads only state[0].
                if (updateChannelAsync.state.Count == 0)
                    updateChannelAsync.state.Add(feed);
                else
                    updateChannelAsync.state[0] = feed;

                updateChannelContent(updateChannelAsync);

                m_status.isInProcess = false;
                RaiseAsyncStatusChanged(m_status);
            }
        }

        /// <summary>
        /// Merges the server's news and search subscriptions with m_feeds, using m_sync_res as a
        /// mark: -1 means delete, 0 means keep, 1 means new. Example: stored feeds A and B, server
        /// feeds B and C. A keeps -1 and is deleted, B becomes 0 and stays, and C is added as a new
        /// Feed. New search feeds beyond MAX_SEARCH_NEWS are added but marked -1, so
        /// removeMarkedFeeds drops them again.
        /// </summary>
        private void updateChannelList(AsyncAction async)
        {
            Collection[] chanNews = null,
                chanSearch = null;
            //получение списка
            chanNews = SubscriptionService.getInstance().myFeeds("news");
            chanSearch = SubscriptionService.getInstance().myFeeds("search");


            Collection[] channels = new Collection[chanNews.Length + chanSearch.Length];

            // News subscriptions fill the first chanNews.Length slots and search subscriptions
            // follow, with j counting the search ones. With 2 news and 1 search, slots 0 and 1 are
            // news and slot 2 is search.
            for (int i = 0, j = 0; i < channels.Length; i++)
            {
                if (i < chanNews.Length)
                {
                    channels[i] = chanNews[i];
                }
                if (i >= chanNews.Length)
                {
                    channels[i] = chanSearch[j];
                    j++;
                }
            }

            int num_news = chanNews.Length;

            if (channels == null)
            {
                RaiseMyFeedsUpdated();
                return;
            }

            List<Collection> m_ChannelsNew = new List<Collection>(channels);

            // Cancelling here leaves m_feeds and storage untouched, because nothing has been
            // marked yet.
            if (async != null && async.cancelFlag)
                return;

            //новый список
            List<Feed> ucf = new List<Feed>();
            // ucf starts as every stored feed; feeds the server no longer lists keep -1 and are
            // removed later.
            for (int i = 0; i < m_feeds.Count; i++)
            {
                // Отмечаем, что пока канал удалить нужно
                m_feeds[i].m_sync_res = -1;
                ucf.Add(m_feeds[i]);
            }
            for (int i = 0; i < m_ChannelsNew.Count; i++)
            {
                // Отмечаем, что канал только что подписан
                m_ChannelsNew[i].m_sync_res = 1;
                for (int j = 0; j < m_feeds.Count; j++)
                {
                    if (m_feeds[j].getId() == m_ChannelsNew[i].m_feedId)
                    {
                        // Если с момента последнего обновления m_feeds канал не был удален, то он будет обновлен.
                        // Также канал будет отмечен для сохранения в новом списке
                        m_ChannelsNew[i].m_sync_res = m_feeds[j].m_sync_res = 0;
                        break; 
                    }
                }
            }

            //обновитьсписок
            int num_searches_old = 0;
            // num_searches_old counts the search feeds already stored, so the limit is checked
            // against the old total plus the new ones. Example with MAX_SEARCH_NEWS 3 and 2 stored
            // search feeds: the first new search feed gives 1+2=3 and is kept, and the second
            // gives 2+2=4 and is marked -1.
            int num_searches = 0;
            for (int i = 0; i < m_feeds.Count; i++)
                if (m_feeds[i].getIsSearch())
                    num_searches_old++;

            for (int i = 0; i < m_ChannelsNew.Count; i++)
            {
                // Если канал новый
                if (m_ChannelsNew[i].m_sync_res == 1)
                {
                    Feed feedNew = new Feed(m_ChannelsNew[i].m_feedId, m_ChannelsNew[i].m_title);
                    feedNew.m_sync_res = 1;
                    // Position in the merged array decides the kind of feed: index num_news or
                    // above came from the search list.
                    if (i >= num_news)
                    {
                        feedNew.setIsSearch(true);
                        num_searches++;
                        if (num_searches + num_searches_old > MAX_SEARCH_NEWS)
                        {
                            // В канале закодировано то, что его будет необходимо удалить
                            feedNew.m_sync_res = -1;
                        }
                    }
                    // Feeds that already exist are not added again here, because the first loop
                    // already put them into ucf.
                    ucf.Add(feedNew);
                }
            }

            // removeMarkedFeeds also saves ucf and makes it the new m_feeds before
            // OnMyFeedsUpdated is raised.
            removeMarkedFeeds(ucf, async);
            RaiseMyFeedsUpdated();
        }

        /// <summary>
        /// Удалить фиды, которые помечены к удалению в списке каналов
        /// </summary>
        /// <param name="ucf">Список всех каналов, отобранных сервером. Из этого списка будет удалены каналы, которые необходимо удалить с телефона</param>
        private void removeMarkedFeeds(List<Feed> ucf, AsyncAction async)
        {
            // Iterates over a copy, because removing from ucf while enumerating it would throw
            // InvalidOperationException.
            List<Feed> feedList = new List<Feed>(ucf);
            foreach (Feed feed in feedList)
            {
                if (feed.m_sync_res == -1)
                {
                    // Each marked feed is deleted from storage, dropped from ucf and announced
                    // through OnFeedDeleted before the list is saved.
                    NewsChannelStorage.deleteFeed(feed.getId());
                    ucf.Remove(feed);
                    RaiseFeedDeleted(feed.getId());
                }
            }
            // The remaining feeds, both kept ones marked 0 and new ones marked 1, are written as
            // the stored list.
            NewsChannelStorage.saveFeeds(ucf.ToArray());
            m_feeds = ucf;
        }

        /// <summary>
        /// Отменить обновление списка каналов
        /// </summary>
        public void cancelUpdateMyChannels()
        {
            // Also cancels a single-feed refresh started through updateChannelContentAsync.
            UpdateMyChannelsAction.cancel();
            UpdateChannelContentAction.cancel();
        }


        /// <summary>
        /// Удаляем канал из собственного списка
        /// </summary>
        /// <param name="id">Идентификатор канала</param>
        public void removeChannelAsync(string id, string title)
        {
            // The title is used only for the status text; only the id is passed to the worker.
            if (string.IsNullOrEmpty(title))
                RemoveChannelAction.Message = "Удаление канала " + id;
            else
                RemoveChannelAction.Message = "Удаление канала " + title;
            RemoveChannelAction.state.Add(id);
            RemoveChannelAction.start();
        }

        /// <summary>
        /// Unsubscribes on the server, deletes the stored feed, removes every m_feeds entry with
        /// that id and raises OnFeedDeleted. A state[0] that is not a string does nothing.
        /// </summary>
        void removeChannelAsync(AsyncAction async)
        {
            object id = async.state[0];
            if (id != null && id is string)
            {
                SubscriptionService.getInstance().unsubscribe((string)id);
                NewsChannelStorage.deleteFeed((string)id);
                m_feeds.RemoveAll(delegate(Feed f) { return f.getId() == (string)id; });
                RaiseFeedDeleted((string)id);
            }
        }

        /// <summary>
        /// Подписываем канал
        /// </summary>
        /// <param name="channelId">Идентификатор канала</param>
        public void subscribeChannelAsync(string feedId, string feedTitle)
        {
            // State holds the id, then the title; subscribeChannel reads them as state[0] and
            // state[1].
            SubscribeAsyncAction.Message = "Добавление канала " + feedTitle;
            SubscribeAsyncAction.state.Add(feedId);
            SubscribeAsyncAction.state.Add(feedTitle);
            SubscribeAsyncAction.start();
            
        }

        /// <summary>
        /// Subscribes on the server, appends the feed to m_feeds and saves the list. It then
        /// fetches the feed's first entries on this thread through a separate action that is never
        /// started.
        /// </summary>
        void subscribeChannel(AsyncAction async)
        {
            if (async.state[0] is string && async.state[1] is string)
            {
                string feedId = (string)async.state[0];
                SubscriptionService.getInstance().subscribe(feedId);
                Feed newFeed = new Feed(feedId, (string)async.state[1]);

                m_feeds.Add(newFeed);
                NewsChannelStorage.saveFeeds(m_feeds.ToArray());

                RaiseFeedSubscribed(feedId);

                // Немедленное обновление канала
                AsyncAction newAsync = new AsyncAction(null);
                newAsync.state.Add(newFeed);
                updateChannelContent(newAsync);
            }
        }

        /// <summary>
        /// Подписка на канал поиска
        /// </summary>
        /// <param name="keywords">Путь до канала в дерево ключевых фраз</param>
        /// 
        public void subscribeSearchChannelAsync(string keywords)
        {
            SubscribeSearchChannelAction.Message = "Добавление канала " + keywords;
            SubscribeSearchChannelAction.state.Add(keywords);
            SubscribeSearchChannelAction.start();
        }

        /// <summary>
        /// Asks the server for a search feed for the keywords and reads the SortedList answer: a
        /// bool under Success and the new feed id under Body. A missing or false Success raises
        /// OnFeedError. A null or empty answer does nothing.
        /// </summary>
        void subscribeSearchChannel(AsyncAction async)
        {
            System.Collections.SortedList list;
            string keywords = (string)async.state[0];
            list = SubscriptionService.getInstance().subscribeSearch(keywords);
            if (list != null && list.Count > 0)
            {
                bool success = false;
                // IndexOfKey returns -1 when the key is absent, which leaves success false.
                int indexOf = list.IndexOfKey("Success");
                if( indexOf != -1)
                    success = (bool)list.GetByIndex(indexOf);
                if (!success)
                {
                    RaiseFeedError();
                    return;
                }
                string body = null;
                indexOf = list.IndexOfKey("Body");
                if(indexOf != -1)
                    body = (string)list.GetByIndex(indexOf);
                if (!string.IsNullOrEmpty(body))
                {
                    // Если канал с таким идентификатором уже есть, то сообщаем об этом и выходим из функции 
                    for (int j = 0; j < m_feeds.Count; j++)
                    {
                        // Only a search feed counts as a duplicate; a news feed with the same id
                        // does not. Listeners still get OnFeedSubscribed, and nothing is saved.
                        if (m_feeds[j].getId() == body && m_feeds[j].getIsSearch())
                        {
                            RaiseFeedSubscribed(body);
                            MessageBox.Show("Канал уже добавлен");
                            return;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(body))
                {
                    // The keywords become the feed's title.
                    Feed f = new Feed(body, keywords);
                    f.setIsSearch(true);
                    m_feeds.Add(f);
                    NewsChannelStorage.saveFeeds(m_feeds.ToArray());
                    // Сообщаем, что помошник и канал удачно подписались
                    RaiseFeedSubscribed(body);
                    // и обновляем канал :)
                    AsyncAction updateChannelAction = new AsyncAction(null);
                    updateChannelAction.state.Add(f);
                    updateChannelContent(updateChannelAction);
                }
            }
        }



        //Список каналов из ключевой фразы
        public Collection[] filterSubscribable(List<Collection> subscribable)
        {
            // Removes entries in place from the caller's list when their id matches a feed in
            // m_feeds, then returns what remains as an array.
            foreach (Feed feed in m_feeds)
            {
                for (int i = 0; i < subscribable.Count; i++)
                {
                    if (feed.getId() == subscribable[i].m_feedId)
                        subscribable.RemoveAt(i);
                }
            }
            return subscribable.ToArray();
        }

        /// <summary>
        /// Обновить канал
        /// </summary>
        /// <param name="feed">Канал</param>
        public void updateChannelContentAsync(Feed feed)
        {
            // The feed is appended to the action's state, and the worker reads state[0].
            UpdateChannelContentAction.Message = "Обновление канала " + feed.getTitle();
            UpdateChannelContentAction.state.Add(feed);
            UpdateChannelContentAction.start();
        }

        /// <summary>
        /// Обновление канала - синхронно
        /// </summary>
        /// <param name="async">Асинхронное действие с параметрами:
        /// async.state[0] - если не NULL, то Feed канал, который необходимо обновить,
        /// async.cancelFlag - сюда ставим true, если хотим отменить операцию
        /// </param>

        void updateChannelContent(AsyncAction async)
        {
            // Merges freshly fetched entries with stored ones, keeping at most MAX_NEWS with the
            // fetched entries first. It then writes the entries, the feed's count, its unread
            // count and its updated time back to storage and to m_feeds.
            if (async.state[0] is Feed)
            {
                int MAX_NEWS = LORROLIO.Utils.Settings.getSettings().MaxNewsOnChannel;
                bool feedChanged = true;

                Feed feed = (Feed)async.state[0];
                List<Entry> newEntries = null;
                // A feed whose updated time equals this date gets the top MAX_NEWS entries; any
                // other feed is asked only for entries since its updated time.
                DateTime splashDate = new DateTime(1800, 1, 1);
                if (feed.getUpdated().Equals(splashDate))
                {
                    newEntries = new List<Entry>(FeedService.getInstance().top(feed.getId(), MAX_NEWS));
                }
                else
                {
                    DateTime dt = feed.getUpdated();
                    // The since-time is sent as text in the form yyyy-MM-ddTHH-mm-ss, with dashes
                    // inside the time part.
                    newEntries = new List<Entry>(FeedService.getInstance().onlyNew(feed.getId(), dt.ToString("yyyy-MM-ddTHH-mm-ss"), MAX_NEWS));
                    // A search feed with nothing new keeps its old updated time, so the next
                    // request starts from the same point.
                    if (feed.getIsSearch() && newEntries.Count == 0)
                        feedChanged = false;
                }

                // Cancelling here discards the fetched entries and leaves storage and the feed as
                // they were.
                if (async.cancelFlag || newEntries == null)
                    return;

                List<Entry> currentEntries = new List<Entry>(NewsChannelStorage.loadFeedContent(feed.getId()));

                // Example with MAX_NEWS 10, 4 fetched entries and 12 stored: stored entries are
                // walked in order. A stored entry that was fetched again only passes its read mark
                // to the fetched copy. Other stored entries are appended until 10 entries are
                // held.
                int countNewEntries = newEntries.Count;
                //Добавить еще MAX_NEWS - или до полного заполнения в зависимости от того до чего дойдем раньше
                for (int i = 0; i < currentEntries.Count && newEntries.Count < MAX_NEWS; i++)
                {
                    // The request starts an hour back, so a stored entry may come again: it is kept once, with its read mark.
                    Entry again = newEntries.Find(delegate(Entry n) { return n.m_id == currentEntries[i].m_id; });
                    if (again != null) again.m_read = currentEntries[i].m_read; else
                    newEntries.Add(currentEntries[i]);
                }

                // Only happens when more than MAX_NEWS were fetched. Example with MAX_NEWS 10 and
                // 13 fetched: entries 10 to 12 are deleted from storage by id and then cut from
                // the list.
                if (MAX_NEWS < newEntries.Count)
                {
                    for (int i = MAX_NEWS; i < newEntries.Count; i++)
                        NewsChannelStorage.deleteEntry(newEntries[i].m_id);
                    newEntries.RemoveRange(MAX_NEWS, newEntries.Count - MAX_NEWS);
                }


                NewsChannelStorage.saveFeedContent(newEntries.ToArray());

                // Выставить правильные umdated/unreaded
                int unreaded = 0;
                foreach (Entry e in newEntries)
                    if (!e.m_read)
                        unreaded++;
                // The count and unread number come from the merged list after trimming.
                feed.setCount(newEntries.Count);
                feed.setUnreaded(unreaded);
                // The updated time is set one hour before now, so the next onlyNew request
                // overlaps the last hour; this is why stored entries can come back in the fill
                // loop.
                if (feedChanged)
                    feed.setUpdated(DateTime.Now.AddHours(-1));

                // Сейчас еще колдовать на m_feeds - обновить информацию о канале
                int fCount = m_feeds.Count;
                // The refreshed feed object replaces the m_feeds entry with the same id, and the
                // whole list is saved. A feed not found in m_feeds is not added to it.
                for (int i = 0; i < fCount; i++)
                {
                    if (m_feeds[i].getId() == feed.getId())
                    {
                        m_feeds[i] = feed;
                        break;
                    }
                }
                NewsChannelStorage.saveFeeds(m_feeds.ToArray());

                RaiseFeedContentUpdated(feed.getId());
            }
        }

        /// <summary>
        /// Отменить обновление списка записей на канале
        /// </summary>
        public void cancelChannelContentAsync()
        {
            UpdateChannelContentAction.cancel();
        }

        /// <summary>
        /// Отметить записи какпрочитанные/не прочитанные
        /// </summary>
        /// <param name="firstEntryId">Первая запись с которой начинать. Если NULL, то ничего не помечается</param>
        /// <param name="lastEntryId">Последняя запись, до которой помечать. Если NULL, то помечается только первая запись</param>
        /// <param name="read">true - пометить как прочитанные, false - как не прочитанные</param>
        public void setEntriesRead(Entry firstEntry, Entry lastEntry, bool read)
        {          
            // Loads the feed's stored entries, sets the read mark on the range from firstEntry to
            // lastEntry in stored order, saves them and raises OnFeedContentUpdated. Entries are
            // matched by id, not by reference. With lastEntry null, only entries with firstEntry's
            // id change. If lastEntry comes before firstEntry or is not stored, marking runs to
            // the end. Example with stored ids a,b,c,d: b to c marks b and c, while c to a marks c
            // and d.
            if (firstEntry == null)
                return;

            Entry[] entries = NewsChannelStorage.loadFeedContent(firstEntry.m_feedId);
            // When the feed has no stored entries, nothing is saved or raised.
            if (entries.Length == 0)
                return;

            if (lastEntry == null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    if (firstEntry.m_id == entries[i].m_id)
                    {
                        entries[i].m_read = read;
                    }
                }
            }
            else
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    if (firstEntry.m_id == entries[i].m_id)
                    {
                        int j = i;
                        while(j < entries.Length)
                        {
                            entries[j].m_read = read;
                            if (entries[j].m_id == lastEntry.m_id)
                            {
                                break;
                            }
                            j++;
                        }                            
                        break;
                    }
                }
            }
            NewsChannelStorage.saveFeedContent(entries);

            RaiseFeedContentUpdated(firstEntry.m_feedId);
        }


        /// <summary>
        /// Marks every stored entry read by passing the first and last stored entries as the range.
        /// OnFeedUpdated is raised even when the feed has no entries.
        /// </summary>
        public void setFeedRead(string feedId)
        {
            Entry[] entries = NewsChannelStorage.loadFeedContent(feedId);
            if (entries.Length > 0)
                setEntriesRead(entries[0], entries[entries.Length - 1], true);
            RaiseFeedUpdated(feedId);
        }

        /// <summary>
        /// Возвращает следующую запись в канале
        /// </summary>
        /// <param name="entry">запись, после которой нужно вернуть</param>
        public Entry getNextEntry(Entry entry)
        {
            // Finds the entry by id in stored order. Returns null for a null entry, for the last
            // entry, or for an id that is not stored.
            if (entry == null)
                return null;

            Entry[] entries = NewsChannelStorage.loadFeedContent(entry.m_feedId);
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i].m_id == entry.m_id && i != entries.Length - 1)
                {
                    return entries[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Возвращает предыдущую запись в канале
        /// </summary>
        /// <param name="entry">запись, до которой нужно вернуть</param>
        public Entry getPreviousEntry(Entry entry)
        {
            // Mirror of getNextEntry: returns null for a null entry, for the first entry, or for
            // an id that is not stored.
            if (entry == null)
                return null;

            Entry[] entries = NewsChannelStorage.loadFeedContent(entry.m_feedId);
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i].m_id == entry.m_id && i != 0)
                {
                    return entries[i - 1];
                }
            }
            return null;
        }


        /// <summary>
        /// Удалить запись с канала
        /// </summary>
        /// <param name="id">идентификатор записи</param>
        public void removeEntry(Entry entry)
        {
            // Deletes by entry id, then tells listeners about the entry's feed.
            NewsChannelStorage.deleteEntry(entry.m_id);
            RaiseFeedContentUpdated(entry.m_feedId);
        }

        //Доступные к подписке
        /// <summary>
        /// Обновить список доступных к подписке каналов для указанного направления
        /// </summary>
        /// <param name="category">Направление</param>
        public void updateSubscribeCategory(string category)
        {
            UpdateSubscribeCategoryAction.Message = "Получение доступных каналов";
            // The category is appended to the action's state, and the worker reads state[0].
            UpdateSubscribeCategoryAction.state.Add(category);
            UpdateSubscribeCategoryAction.start();
        }

        /// <summary>
        /// Stores the server's workspaces for the category in m_workspaces, which
        /// getSubscribeCategory returns, then raises OnSubscribableUpdated.
        /// </summary>
        void updateSubscribeCategory(AsyncAction async)
        {
            if (async.state[0] is string)
            {
                m_workspaces = SubscriptionService.getInstance().workspaces((string)async.state[0]);
                RaiseSubscribableUpdated();
            }
        }

        /// <summary>
        /// Список доступных к подписке каналов для указанного направления
        /// </summary>
        public Workspace[] getSubscribeCategory()
        {
            return m_workspaces;
        }

        //Параметры подписки 

        /// <summary>
        /// Включает/выключает SILENT обновления
        /// </summary>
        /// <param name="isSilent">true - включить</param>
        public void setSilent(bool isSilent)
        {
        }


        //Контент каналов
        /// <summary>
        /// Последние записи из канала
        /// </summary>
        /// <param name="channelId">Идентификатор канала</param>
        public Entry[] getFeedContent(string feedId)
        {
            return NewsChannelStorage.loadFeedContent(feedId);
        }

        /// <summary>
        /// update and cancelUpdate map the IUpdateable calls onto the feed-list refresh and its
        /// cancel.
        /// </summary>
        public void update()
        { updateMyChannelsAsync(); }
        public void cancelUpdate()
        { cancelUpdateMyChannels(); }

        /// <summary>
        /// Returns the status last set by any action or by the per-feed loop in updateMyChannels.
        /// </summary>
        public AsyncStatus getStatus()
        { return m_status; }

        /// <summary>
        /// Shared by all actions: each status change overwrites it.
        /// </summary>
        AsyncStatus m_status = new AsyncStatus();

        #region AsyncActions defenition
        /// <summary>
        /// Created in the constructor; each action is reused for every call of its public method.
        /// </summary>
        AsyncAction UpdateSubscribeCategoryAction = null;
        AsyncAction SubscribeAsyncAction = null;
        AsyncAction UpdateChannelContentAction = null;
        AsyncAction UpdateMyChannelsAction = null;
        AsyncAction RemoveChannelAction = null;
        AsyncAction SubscribeSearchChannelAction = null;
        #endregion
    }

}
