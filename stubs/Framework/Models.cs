// Stand-in for the maker's news models, as the feeds of the news-server stand-in carry them (JSON).
using System.Collections.Generic;

namespace ValmeTec.Phone.Common.Models
{
    public enum EntityType
    {
        Article,
        Network
    }

    public enum NewsItemType
    {
        RegularNews
    }

    public class EntityModel
    {
        public EntityType Type { get; set; }
        public string Id { get; set; }
        public string Headline { get; set; }
        public string Snippet { get; set; }
        public string Url { get; set; }
        public string Source { get; set; }
    }

    /// <summary>A category of the today feed: its articles.</summary>
    public class CategoryModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<EntityModel> Articles { get; set; }
    }

    public class NewsClusterDefinition
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class HeroModel
    {
        public string Headline { get; set; }
        public string WideImage { get; set; }
        public string MediumImage { get; set; }
    }

    public enum SourceType
    {
        News,
        Vertical,
        Publisher,
        Rss
    }

    public class SourceModel
    {
        public string Id { get; set; }
        public string FeedName { get; set; }
        public string Region { get; set; }
        public SourceType Type { get; set; }
        public string Featured_hash { get; set; }
        public bool IsNotFeatured { get; set; }
        public string Query { get; set; }
    }

    public class RegionSourceInfoModel
    {
        public string Market { get; set; }
        public string Name { get; set; }
    }
}
