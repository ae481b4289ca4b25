using System.Collections.Generic;
using LORROLIO.Models;

namespace LORROLIO.Services
{
    public delegate void FeedsChangedHandler(object sender);
    public delegate void FeedModifiedHandler(object sender, string feedId);

    /// <summary>
    /// A channel service of one category (news or afisha) as the channel forms use it: the
    /// subscribed channels, the channels offered for subscription, and the stored entries.
    /// </summary>
    public interface IRSSService
    {
        event FeedsChangedHandler OnMyFeedsUpdated;
        event FeedsChangedHandler OnSubscribableUpdated;
        event FeedModifiedHandler OnFeedUpdated;
        event FeedModifiedHandler OnFeedContentUpdated;
        event FeedModifiedHandler OnFeedDeleted;
        event FeedModifiedHandler OnFeedSubscribed;

        Feed[] getMyChannels();
        void updateMyChannelsAsync();
        void cancelUpdateMyChannels();
        void removeChannelAsync(string id, string title);
        void subscribeChannelAsync(string feedId, string feedTitle);
        Collection[] filterSubscribable(List<Collection> subscribable);

        void updateChannelContentAsync(Feed feed);
        void cancelChannelContentAsync();
        void setEntriesRead(Entry firstEntry, Entry lastEntry, bool read);
        void setFeedRead(string feedId);
        Entry getNextEntry(Entry entry);
        Entry getPreviousEntry(Entry entry);
        void removeEntry(Entry entry);

        void updateSubscribeCategory(string category);
        Workspace[] getSubscribeCategory();
        Entry[] getFeedContent(string feedId);
    }
}
