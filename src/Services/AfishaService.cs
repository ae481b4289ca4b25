/*
 * Keeps the local list of subscribed feeds in step with a subscription server and local storage,
 * and reports changes through events. Public starter methods set a message, put any arguments into
 * an AsyncAction's state list and start it. The private worker of the same name then reads those
 * arguments back by index, calls SubscriptionService or FeedService, mostly writes through
 * AfishaStorage, and raises the matching event. All workers share and replace the in-memory
 * m_feeds list, and every action's status changes are forwarded through AsyncStatusChanged. A
 * single instance is created by the static field and reached through getInstance.
 */
using System;
using System.Collections.Generic;
using LORROLIO.Models;
using LORROLIO.Communications;
using LORROLIO.Storage;
using LORROLIO.Exceptions;

namespace LORROLIO.Services
{
	class AfishaService : IRSSService, IAsyncService
	{
		/// <summary>
		/// Loads the stored feeds, or starts an empty list if storage returns null. It binds each
		/// private worker to its AsyncAction and routes every action's status changes through one
		/// handler.
		/// </summary>
		private AfishaService()
		{
			Feed[] feeds = AfishaStorage.loadFeeds() ;
			if ( feeds != null ) m_feeds = new List<Feed>( feeds ) ;
			else m_feeds = new List<Feed>();
			UpdateSubscribeCategoryAction = new AsyncAction( updateSubscribeCategory );
			SubscribeAsyncAction = new AsyncAction( subscribeChannel );
			UpdateChannelContentAction = new AsyncAction( updateChannelContent );
			UpdateMyChannelsAction = new AsyncAction( updateMyChannels );
			RemoveChannelAction = new AsyncAction( removeChannelAsync );

			UpdateSubscribeCategoryAction.AsyncStatusChanged += new AsyncServiceDelegate( AsyncAction_AsyncStatusChanged ) ;
			SubscribeAsyncAction.AsyncStatusChanged += new AsyncServiceDelegate( AsyncAction_AsyncStatusChanged ) ;
			UpdateChannelContentAction.AsyncStatusChanged += new AsyncServiceDelegate( AsyncAction_AsyncStatusChanged ) ;
			UpdateMyChannelsAction.AsyncStatusChanged += new AsyncServiceDelegate( AsyncAction_AsyncStatusChanged ) ;
			RemoveChannelAction.AsyncStatusChanged += new AsyncServiceDelegate( AsyncAction_AsyncStatusChanged ) ;
		}

		/// <summary>
		/// m_status keeps the status object last reported by any action. The original sender is
		/// passed on so listeners can tell the actions apart.
		/// </summary>
		private void AsyncAction_AsyncStatusChanged( object sender, AsyncStatus status )
		{
			m_status = status ;
			RaiseAsyncStatusChanged( sender, status ) ;
		}

		public static AfishaService getInstance()
		{
			return _instance ;
		}

		/// <summary>
		/// Reloads from storage and replaces m_feeds, so any in-memory changes that were not saved
		/// are dropped.
		/// </summary>
		public Feed[] getMyChannels()
		{ 
			Feed[] feeds = AfishaStorage.loadFeeds();
			m_feeds = new List<Feed>( feeds );

			return feeds;
		}

		public void updateMyChannels()
		{
			UpdateMyChannelsAction.Message = "Обновление списка каналов" ;
			UpdateMyChannelsAction.start();
		}
	
		public void updateMyChannelsAsync()
		{
			UpdateMyChannelsAction.Message = "Обновление списка каналов" ;
			UpdateMyChannelsAction.start();
		}

		/// <summary>
		/// Runs in two phases. First it reconciles the feed list with the server; failures go to
		/// ExceptionHandler and do not stop the run. Then it reloads feeds from storage and
		/// refreshes each one's content in turn.
		/// </summary>
		private void updateMyChannels( AsyncAction async )
		{
			AsyncAction channelUpdateAction = new AsyncAction( null );
			try
			{
				updateChannelList( async );
			}
			catch ( Exception e )
			{
				ExceptionHandler.Handle( this, e );
			}

			// кол-во каналов может поменяться
			Feed[] feeds = getMyChannels();
			if ( feeds == null ) return;
			m_feeds = new List<Feed>( feeds );

			// One helper action is reused as the argument carrier, with state[0] overwritten for
			// each feed. The outer action's cancel flag is checked before each feed, and m_status
			// is flagged busy around each refresh so listeners see per-feed progress.
			foreach( Feed feed in feeds )
			{
				if ( async.cancelFlag ) return;
				
				m_status.isInProcess = true;
				m_status.Message = "Обновление канала " + feed.getTitle();
				RaiseAsyncStatusChanged( m_status );
				if ( channelUpdateAction.state.Count == 0 ) channelUpdateAction.state.Add( feed );
				else channelUpdateAction.state[ 0 ] = feed;
				updateChannelContent( channelUpdateAction );
				m_status.isInProcess = false;
				RaiseAsyncStatusChanged( m_status );
			}
		}

		/// <summary>
		/// Compares server collections with m_feeds using m_sync_res marks: -1 means local only, 0
		/// means on both sides, 1 means server only. Example: local A, B and server B, C give A =
		/// -1, B = 0, C = 1. C becomes a new Feed, and removeMarkedFeeds then deletes A, leaving B
		/// and C. A null server result, including after a WebException, skips reconciliation but
		/// still raises OnMyFeedsUpdated.
		/// </summary>
		private void updateChannelList( AsyncAction async )
		{
			Collection[] subscribable = null ;
			try { subscribable = SubscriptionService.getInstance().myFeeds( "afisha" ) ; }
			catch ( System.Net.WebException e ) { ExceptionHandler.Handle( this, e ); }
			if ( subscribable == null )
			{
				RaiseMyFeedsUpdated();
			}
			else
			{
				List<Collection> serverCollections = new List<Collection>( subscribable );

				if ( async != null && async.cancelFlag ) return;

				List<Feed> localFeeds = new List<Feed>( ) ;
				// Every local feed starts at -1 and is reset to 0 below only if the server lists
				// its id.
				for ( int i = 0 ; i < m_feeds.Count ; i++ )
				{
					m_feeds[i].m_sync_res = -1 ;
					localFeeds.Add( m_feeds[i] ) ;
				}
				
				for ( int i = 0 ; i < serverCollections.Count ; i++ )
				{
					serverCollections[i].m_sync_res =  1 ;
					for ( int j = 0 ; j < m_feeds.Count ; j++ )
					{
						if ( m_feeds[j].getId() == serverCollections[i].m_feedId )
						{
							serverCollections[i].m_sync_res = m_feeds[j].m_sync_res = 0 ;
							break;
						}
					}
				}
				for ( int i = 0 ; i < serverCollections.Count ; i++ )
				{
					if ( serverCollections[i].m_sync_res == 1 )
					{
						Feed tmp = new Feed( serverCollections[i].m_feedId, serverCollections[i].m_title ) ;
						tmp.m_sync_res = 1 ;
						localFeeds.Add( tmp ) ;
					}
				}
				removeMarkedFeeds( localFeeds, async );
				RaiseMyFeedsUpdated();
			}
		}
		
		/// <summary>
		/// Loops over a copy so that items can be removed from feedList meanwhile. Each -1 feed is
		/// deleted from storage and announced, then the remaining feeds are saved and become
		/// m_feeds.
		/// </summary>
		private void removeMarkedFeeds( List<Feed> feedList, AsyncAction async )
		{
			List<Feed> localFeeds = new List<Feed>( feedList );
			for ( int i = 0 ; i < localFeeds.Count ; i++ )
			{
				if ( localFeeds[ i ].m_sync_res == -1 )
				{
					AfishaStorage.deleteFeed( localFeeds[i].getId() );
					feedList.Remove( localFeeds[i] );
					RaiseFeedDeleted( localFeeds[i].getId() );
				}
			}
			AfishaStorage.saveFeeds( feedList.ToArray() ) ;
			m_feeds = feedList;
		}

		/// <summary>
		/// The per-feed refreshes inside updateMyChannels stop at the outer action's cancel check,
		/// not through UpdateChannelContentAction.
		/// </summary>
		public void cancelUpdateMyChannels()
		{
			UpdateMyChannelsAction.cancel();
			UpdateChannelContentAction.cancel();
		}

		public void removeChannelAsync( string id, string title )
		{
			RemoveChannelAction.Message = "Удаление канала " + id;
			RemoveChannelAction.state.Add( id );
			RemoveChannelAction.start();
		}

		/// <summary>
		/// The server unsubscribe runs first. If it throws, the feed stays in storage and in
		/// m_feeds, and the error goes to ExceptionHandler.
		/// </summary>
		private void removeChannelAsync( AsyncAction async )
		{
			object id = async.state[ 0 ];
			if ( id != null && id is string )
			{
				try
				{
					SubscriptionService.getInstance().unsubscribe( (string)id );
					AfishaStorage.deleteFeed( (string)id );
					m_feeds.RemoveAll( delegate( Feed f ) { return f.getId() == (string)id; } );
					RaiseFeedDeleted( (string)id );
				}

				catch ( Exception e )
				{
					ExceptionHandler.Handle( this, e );
				}			
			}
		}

		public void subscribeChannelAsync( string feedId, string feedTitle )
		{
			SubscribeAsyncAction.Message = "Добавление канала " + feedTitle;
			SubscribeAsyncAction.state.Add( feedId );
			SubscribeAsyncAction.state.Add( feedTitle );
			SubscribeAsyncAction.start();
		}

		/// <summary>
		/// Subscribes on the server, appends the feed to m_feeds and saves the list. It then
		/// fetches the feed's content inline through a new helper action, so OnFeedSubscribed fires
		/// before OnFeedContentUpdated.
		/// </summary>
		private void subscribeChannel( AsyncAction async )
		{
			if ( async.state[0] is string && async.state[1] is string )
			{
				try
				{
					string feedId = (string)async.state[0];
					SubscriptionService.getInstance().subscribe( feedId );
					Feed feed = new Feed( feedId, ( string )async.state[1] );
					m_feeds.Add( feed );
					AfishaStorage.saveFeeds( m_feeds.ToArray() );
					RaiseFeedSubscribed( feedId );
					AsyncAction channelUpdateAction = new AsyncAction( null );
					channelUpdateAction.state.Add( feed );
					updateChannelContent( channelUpdateAction );
				}
				catch ( Exception e )
				{
					ExceptionHandler.Handle( this, e );
				}
			}
		}

		/// <summary>
		/// Removes from the caller's list, in place, collections whose feed id matches a subscribed
		/// feed, and returns what remains as an array.
		/// </summary>
		public Collection[] filterSubscribable( List<Collection> subscribable )
		{
			foreach( Feed feed in m_feeds )
				for ( int i = 0 ; i < subscribable.Count ; i++ )
				{
					if ( feed.getId() == subscribable[ i ].m_feedId ) subscribable.RemoveAt( i );
				}

			
			return subscribable.ToArray();
		}

		public void updateChannelContentAsync( Feed feed )
		{
			UpdateChannelContentAction.Message = "Обновление канала " + feed.getTitle();
			UpdateChannelContentAction.state.Add( feed );
			UpdateChannelContentAction.start();
		}

		/// <summary>
		/// Fetches up to 1000 entries for the feed in state[0]. A WebException, which leaves
		/// entries null, or a cancellation returns before anything is saved. Otherwise the entries
		/// are saved and the counts are recomputed; for example, 10 entries with 3 read give a
		/// count of 10 and 7 unread. The updated time is set to one hour before now, and the
		/// matching m_feeds item is replaced before the list is saved.
		/// </summary>
		private void updateChannelContent( AsyncAction async )
		{
			if ( async.state[ 0 ] is Feed )
			{
				int count = 1000;
				Feed feed = ( Feed )async.state[ 0 ];
				List<Entry> entries = null;
				try
				{
					entries = new List<Entry>( FeedService.getInstance().top( feed.getId(), count ) ) ;
				}
				catch ( System.Net.WebException e ) { ExceptionHandler.Handle( this, e ); }

				if ( async.cancelFlag || entries==null ) return;

				AfishaStorage.saveFeedContent( entries.ToArray() );

				int unreaded = 0;
				foreach ( Entry e in entries )
					if ( !e.m_read ) unreaded++;
				feed.setCount( entries.Count );
				feed.setUnreaded( unreaded );
				feed.setUpdated( DateTime.Now.AddHours( -1 ) );
				for ( int i = 0; i < m_feeds.Count; i++ )
				{
					if ( m_feeds[ i ].getId() == feed.getId() )
					{
						m_feeds[ i ] = feed;
						break;
					}
				}
				
				AfishaStorage.saveFeeds( m_feeds.ToArray() );
				RaiseFeedContentUpdated( feed.getId() );
			}
		}

		public void cancelChannelContentAsync()
		{
			UpdateChannelContentAction.cancel();
		}

		/// <summary>
		/// The whole feed is reloaded and saved back, so the arguments supply only ids. With
		/// lastEntry null, only the entry with firstEntry's id changes. Otherwise entries from
		/// firstEntry's position onward are set up to and including lastEntry's id, or to the end.
		/// Example: ids 1 to 5 with first 2 and last 4 mark 2, 3 and 4.
		/// </summary>
		public void setEntriesRead( Entry firstEntry, Entry lastEntry, bool read )
		{
			if ( firstEntry == null ) return;
			// Загружаем все поля, чтобы при сохранении джун не запутался
			Entry[] entries = AfishaStorage.loadFeedContent( firstEntry.m_feedId );
			if ( entries.Length == 0 ) return;
			if ( lastEntry == null )
			{
				for ( int i = 0; i < entries.Length; i++ )
				{
					if ( firstEntry.m_id == entries[ i ].m_id )
					{
						entries[ i ].m_read = read;
					}
				}
			}
			else
			{
				for ( int i = 0; i < entries.Length; i++ )
				{
					if ( firstEntry.m_id == entries[ i ].m_id )
					{
						for ( int j = i; j < entries.Length; j++ ) 
						{
							entries[ j ].m_read = read;
							if ( entries[ j ].m_id == lastEntry.m_id ) break;
						}
						break;
					}
				}
			}

			AfishaStorage.saveFeedContent( entries );
			RaiseFeedContentUpdated( firstEntry.m_feedId );
		}

		/// <summary>
		/// Marks the range from the first to the last stored entry, which raises
		/// OnFeedContentUpdated. OnFeedUpdated is raised even when the feed has no entries.
		/// </summary>
		public void setFeedRead( string feedId )
		{
			// Грузим все поля, чтобы при сохранении джун не запутался
			Entry[] entries = AfishaStorage.loadFeedContent( feedId );
			if ( entries.Length > 0 )
				setEntriesRead( entries[0], entries[entries.Length-1], true );
			RaiseFeedUpdated( feedId );
		}

		/// <summary>
		/// Returns the entry after the first stored entry with the same id, or null when that entry
		/// is last or absent.
		/// </summary>
		public Entry getNextEntry( Entry entry )
		{
			if ( entry == null ) return null;
			Entry[] entries = AfishaStorage.loadFeedContent( entry.m_feedId );
			for ( int i = 0; i < entries.Length; i++ )
			{
				if ( entries[ i ].m_id == entry.m_id )
				{
					if ( i < entries.Length - 1 )
					{
						return entries[ i + 1 ];
					}
				}
			}
			return null;
		}

		public Entry getPreviousEntry( Entry entry )
		{
			if ( entry == null ) return null;
			Entry[] entries = AfishaStorage.loadFeedContent( entry.m_feedId );
			for ( int i = 0; i < entries.Length; i++ )
			{
				if ( entries[ i ].m_id == entry.m_id )
				{
					if ( i != 0 )
					{
						return entries[ i - 1 ];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Deletes the entry from storage only; the feed counts held in m_feeds are not recomputed
		/// here.
		/// </summary>
		public void removeEntry( Entry entry )
		{
			AfishaStorage.deleteEntry( entry.m_id );
			RaiseFeedContentUpdated( entry.m_feedId );
		}

		public void updateSubscribeCategory( string category )
		{
			UpdateSubscribeCategoryAction.Message = "Получение доступных каналов" ;
			UpdateSubscribeCategoryAction.state.Add( category );
			UpdateSubscribeCategoryAction.start();
		}

		/// <summary>
		/// The finally block raises OnSubscribableUpdated even when the request fails. A
		/// WebException leaves m_workspaces at its previous value, and getSubscribeCategory returns
		/// that array.
		/// </summary>
		private void updateSubscribeCategory( AsyncAction async )
		{
			if ( async.state[0] is string )
			{
				try 
				{ 
					try
					{
						m_workspaces = SubscriptionService.getInstance().workspaces( (string)async.state[ 0 ] );
					}
					catch( System.Net.WebException e ) { ExceptionHandler.Handle( this, e ) ; }
				}
				finally
				{
					RaiseSubscribableUpdated();
				}
			}
		}

		public Workspace[] getSubscribeCategory()
		{
			return m_workspaces;
		}

		#region IRSSService Members

		public event FeedsChangedHandler OnMyFeedsUpdated = null;
		public event FeedsChangedHandler OnSubscribableUpdated = null;
		public event FeedModifiedHandler OnFeedUpdated = null;
		public event FeedModifiedHandler OnFeedContentUpdated = null;
		public event FeedModifiedHandler OnFeedDeleted = null;
		public event FeedModifiedHandler OnFeedSubscribed = null;
		
		/// <summary>
		/// Each raiser checks for subscribers, because invoking a null event delegate throws.
		/// </summary>
		private void RaiseMyFeedsUpdated() { if ( OnMyFeedsUpdated != null ) OnMyFeedsUpdated( this ); }
		private void RaiseSubscribableUpdated() { if ( OnSubscribableUpdated != null ) OnSubscribableUpdated( this ); }
		private void RaiseFeedUpdated( string feedId ) { if ( OnFeedUpdated != null ) OnFeedUpdated( this, feedId ); }
		private void RaiseFeedContentUpdated( string feedId ) { if ( OnFeedContentUpdated != null ) OnFeedContentUpdated( this, feedId ); }
		private void RaiseFeedDeleted( string feedId ) { if ( OnFeedDeleted != null ) OnFeedDeleted( this, feedId ); }
		private void RaiseFeedSubscribed( string feedId ) { if ( OnFeedSubscribed != null ) OnFeedSubscribed( this, feedId ); }
		
		#endregion

		#region IAsyncService Members

		public event AsyncServiceDelegate AsyncStatusChanged = null;

		/// <summary>
		/// Reports this service as the sender; updateMyChannels uses it for per-feed progress.
		/// </summary>
		private void RaiseAsyncStatusChanged( AsyncStatus status ) { RaiseAsyncStatusChanged( this, status ); }

		private void RaiseAsyncStatusChanged( object sender, AsyncStatus status ) { if ( AsyncStatusChanged != null ) this.AsyncStatusChanged( sender, status ); }
			

		public AsyncStatus getStatus()
		{
			return m_status;
		}

		#endregion

		private List<Feed> m_feeds = null;
		private Workspace[] m_workspaces = null;
		/// <summary>
		/// The static initializer runs the private constructor once. Instance field initializers
		/// such as m_status run before its body.
		/// </summary>
		private static AfishaService _instance = new AfishaService() ;
		
		private AsyncStatus m_status = new AsyncStatus();
		private AsyncAction UpdateSubscribeCategoryAction = null ;
		private AsyncAction SubscribeAsyncAction = null ;
		private AsyncAction UpdateChannelContentAction = null ;
		private AsyncAction UpdateMyChannelsAction = null ;
		private AsyncAction RemoveChannelAction = null;
		
		public Entry[] getFeedContent( String feedId )
		{
			return AfishaStorage.loadFeedContent( feedId );
		}

		/// <summary>
		/// Always reports silent, and setSilent below ignores its argument.
		/// </summary>
		public bool isSilent()
		{
			return true;
		}

		public void setSilent( bool isSilent )
		{
			
		}
	}
}
