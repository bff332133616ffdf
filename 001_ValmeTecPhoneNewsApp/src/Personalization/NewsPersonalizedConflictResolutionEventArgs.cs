/*
 * Event data with three flags recording whether categories, sources and topics changed; each
 * defaults to false.
 */
using System;

namespace ValmeTec.Phone.NewsApp.Personalization
{
    public class NewsPersonalizedConflictResolutionEventArgs : EventArgs
    {
        public bool CategoriesChanged { get; set; }
        public bool SourcesChanged { get; set; }
        public bool TopicsChanged { get; set; }
    }
}
