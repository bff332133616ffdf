/*
 * View model for one news topic. It holds the topic's display name, a navigation URL built from
 * that name and a page mode, and a Navigate command that opens the URL. It also holds a pair of
 * pin flags. The constructor sets those flags by searching the active shell tiles for one whose
 * navigation URI matches the topic's multinews URL. Two topics are equal when their names match,
 * ignoring case under the current culture.
 */
namespace ValmeTec.Phone.NewsApp.ViewModels
{
    using ValmeTec.Phone.Common;
    using ValmeTec.Phone.Common.Networking;
    using ValmeTec.Phone.Common.Settings;
    using ValmeTec.Phone.Common.Utils;
    using ValmeTec.Phone.Common.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using Microsoft.Phone.Shell;
    using ValmeTec.Phone.NewsApp.Resources;

    public class Topic : ViewModelBase
    {
        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value, "Name"); }
        }

        bool canPin;
        public bool CanPin
        {
            get { return this.canPin; }
            set { this.SetProperty(ref this.canPin, value, "CanPin"); }
        }

        bool canUnPin;
        public bool CanUnPin
        {
            get { return this.canUnPin; }
            set { this.SetProperty(ref this.canUnPin, value, "CanUnPin"); }
        }

        /// <summary>
        /// Navigate reads this field when it runs, so reassigning it changes where the command
        /// goes.
        /// </summary>
        public string Url;
        public EntityTypes EntityType = EntityTypes.Topic;

        public RelayCommand Navigate { get; private set; }

        public RelayCommand DeleteCommand { get; private set; }

        public RelayCommand PinCommand { get; private set; }
        public RelayCommand UnPinCommand { get; private set; }

        public enum TopicPageMode
        {
            news,
            multinews,
        }

        /// <summary>
        /// Defaults to the single-news page mode.
        /// </summary>
        public Topic(string name, INavigationService navigation)
            : this(name, navigation, TopicPageMode.news)
        {
        }

        public Topic(string name, INavigationService navigation, TopicPageMode mode)
        {
            this.Name = name;
            Url = GetDestinationUrl(name, mode);

            Navigate = new RelayCommand(_ =>
            {
                navigation.Navigate(Url, "Topic", false);
            });

            // Pin state is computed once here, so callers must call UpdatePinState after pinning
            // or unpinning a tile.
            UpdatePinState(IsTopicPinned());
        }

        public void UpdatePinState(bool isPinned)
        {
            // The two flags are always set as opposites, so exactly one pin action is offered.
            CanPin = !isPinned;
            CanUnPin = isPinned;
        }

        /// <summary>
        /// Picks the page template by mode and fills it with invariant-culture formatting.
        /// </summary>
        public string GetDestinationUrl(string name, TopicPageMode mode)
        {
            string destinationUrl = null;

            if (mode == TopicPageMode.multinews)
            {
                destinationUrl = UrlUtils.MultiNewsPageUrl;
            }
            else
            {
                destinationUrl = UrlUtils.NewsPageUrl;
            }

            // The URL-encoded name fills placeholders {0} and {1}. For example, "World Cup"
            // becomes "World+Cup". Placeholders {2} and {3} take typed and Topic, and {4} to {7}
            // are empty. A template that references an index past {7} would throw FormatException.
            return string.Format(CultureInfo.InvariantCulture, destinationUrl, WebUtility.UrlEncode(name), WebUtility.UrlEncode(name), NewsType.typed, EntityTypes.Topic, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        ///   Compares for (at least ignore case) equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherTopic = obj as Topic;
            // Under this comparison, "sports" equals "Sports", and any non-Topic object compares
            // as unequal.
            return otherTopic != null && this.Name.Equals(otherTopic.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public bool IsTopicPinned()
        {
            // The multinews URL is used whatever mode built this topic's Url, so only tiles
            // pointing at the multinews page count as pinned.
            Uri relativeUri = new Uri(GetDestinationUrl(Name, TopicPageMode.multinews), UriKind.RelativeOrAbsolute);

            List<ShellTile> tiles = ShellTile.ActiveTiles.ToList();

            // The tile URI and the topic URI are compared as strings, ordinally and ignoring case.
            var tile = tiles.FirstOrDefault(x => string.Compare(x.NavigationUri.ToString(), relativeUri.ToString(), StringComparison.OrdinalIgnoreCase) == 0);

            return (tile != null);
        }


    }
}
