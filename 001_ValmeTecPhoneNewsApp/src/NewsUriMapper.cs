/*
 * Customizes app navigation in two places: MapUri rewrites incoming page URIs before the base
 * mapper handles them, and HandleCustomProtocolActivation turns protocol activation parameters
 * into internal page URLs. MapUri applies its checks in a fixed order: the notification guard,
 * then tile remapping, then the NYT blogs redirect, so a later match replaces an earlier result.
 * Tile remapping reads the mappings that the upgrade code registers when source ids change.
 */
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Utils;
using Microsoft.Phone.Shell;
using System;
using System.Globalization;
using System.Net;

namespace ValmeTec.Phone.NewsApp
{
    public class NewsUriMapper : ValmeTecUriMapper
    {
        private const string SearchParameterName = "q";

        /// <summary>
        /// A null uri skips all rewriting and goes straight to the base mapper.
        /// </summary>
        public override Uri MapUri(Uri uri)
        {
            if (uri != null)
            {
                // Uris will sometimes be double encoded. Decode it so we can replace URIs.
                string decodeUri = HttpUtility.UrlDecode(uri.ToString());

                // When launched by a notification, only deep linking to the article reader is allowed
                string fromNotificationNavigationString = "context=notifications";
                // Tested against the decoded text, so a double-encoded notification context still
                // matches. Any target other than the article reader is replaced with the default
                // page.
                if (decodeUri.Contains(fromNotificationNavigationString) && !decodeUri.StartsWith("/ValmeTec.Phone.Pages;component/Views/ArticleReader.xaml", StringComparison.OrdinalIgnoreCase))
                {
                    uri = new Uri(DefaultPage, UriKind.Relative);
                }

                // Looks up the current uri, after any default-page replacement, in its raw form
                // rather than the decoded text; a hit replaces it.
                string oldToNewTileMapping = Phone.Common.Tile.TileMappingUtils.GetOldToNewTileMapping(uri.ToString());
                if (oldToNewTileMapping != null)
                {
                    uri = new Uri(oldToNewTileMapping, UriKind.Relative);
                }

                // Redirect NYT blogs source page for Windows Phone upgrade users
                if (decodeUri.Contains("id=newssource_more_nytimes_com") && decodeUri.Contains("sectionId=NYTPremium_Blogs") &&
                    decodeUri.StartsWith("/ValmeTec.Phone.Pages;component/Views/PartnerMultiNews.xaml"))
                {
                    // These tests use the decoded text of the original uri, so this redirect wins
                    // over both earlier replacements.
                    uri = new Uri(UrlUtils.NYTBlogsPageUrl, UriKind.Relative);
                }
            }

            return base.MapUri(uri);
        }
        
        /// <summary>
        /// Converts ValmeTec App's Protocol activation parameters to native app's internal uri navigation urls
        /// </summary>
        /// <param name="parts">Custom Protocol Parameters</param>
        /// <returns>Native app's internal navigation url</returns>
        public override string HandleCustomProtocolActivation(CustomProtocolParts parts)
        {
            // Starts from the base result. Each branch below replaces it only when its required
            // parameters are present; otherwise the base URL is returned unchanged.
            var uri = base.HandleCustomProtocolActivation(parts);
            if (parts != null)
            {
                switch (parts.ControllerId)
                {
                    case "search":
                        {
                            string query;
                            // The query fills the first two format slots. For example, q=weather
                            // gives the search results URL with 'weather' twice, followed by the
                            // fixed topic and taxonomy and an empty asset type and hash.
                            if (parts.Parameters.TryGetValue(SearchParameterName, out query))
                            {
                                string topic = "BDITopic";
                                string taxonomy = "topic";
                                string assetType = string.Empty;
                                string hash = string.Empty;

                                string url = UrlUtils.GetAppPageUrl(PageType.SearchResults);
                                uri = string.Format(url, query, query, topic, taxonomy, assetType, hash);
                            }
                        }

                        break;
                    case "application":
                        //If news is being activated with specified category, then
                        //we launch BING news with that category directly.
                        {
                            string panoId;
                            string categoryId;
                            // Only a panoid of bingdaily, in any case, together with a categoryid
                            // opens that category in the multi-news page.
                            if (parts.Parameters.TryGetValue("panoid", out panoId)
                                && string.Equals(panoId, "bingdaily", StringComparison.OrdinalIgnoreCase)
                                && parts.Parameters.TryGetValue("categoryid", out categoryId))
                            {
                                uri = string.Format(
                                    CultureInfo.InvariantCulture,
                                    UrlUtils.MultiNewsPageUrl,
                                    string.Empty,
                                    categoryId,
                                    string.Empty,
                                    EntityTypes.BingNewsTopic,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty);
                            }

                            // Checked after the category branch, so a matching entitytype
                            // overrides it: panoid=bingdaily&categoryid=world&entitytype=pano ends
                            // on the partner pano page for panoid bingdaily, not on the world
                            // category.
                            string entityType = null;
                            if (parts.Parameters.TryGetValue("entitytype", out entityType))
                            {
                                // Lowercased so that PartnerPano and partnerpano select the same
                                // case; any other value leaves uri as it was.
                                entityType = entityType.ToLower();
                                string market = string.Empty;
                                string partnerCode = string.Empty;

                                switch (entityType)
                                {
                                    case "partnerpano":
                                        {
                                            string sourceId;
                                            if (parts.Parameters.TryGetValue("sourceid", out sourceId))
                                            {
                                                // Market and partner code are optional extras; only
                                                // sourceid is required to build this page URL.
                                                parts.Parameters.TryGetValue("market", out market);

                                                parts.Parameters.TryGetValue("partnercode", out partnerCode);
                                                uri = string.Format(CultureInfo.InvariantCulture, UrlUtils.PartnerPanoPageUrl, sourceId, market, partnerCode);
                                            }
                                        }

                                        break;
                                    case "pano":
                                        {
                                            string panoId1;
                                            // Reuses the panoid parameter as the page id in the
                                            // same partner pano URL format that sources use.
                                            if (parts.Parameters.TryGetValue("panoid", out panoId1))
                                            {
                                                parts.Parameters.TryGetValue("market", out market);

                                                parts.Parameters.TryGetValue("partnercode", out partnerCode);
                                                uri = string.Format(CultureInfo.InvariantCulture, UrlUtils.PartnerPanoPageUrl, panoId1, market, partnerCode);
                                            }
                                        }

                                        break;
                                }
                            }
                        }

                        break;
                }
            }

            return uri;
        }
    }
}
