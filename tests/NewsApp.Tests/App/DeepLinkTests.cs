/*
 * These tests check how NewsUriMapper rewrites navigation uris: links from notifications, protocol
 * activations, tile remappings, and the upgrade of settings from version one to two. Map runs one
 * relative uri through a new mapper and returns the mapped string. Protocol wraps a launch uri as
 * the phone delivers a protocol activation, escaped into the encodedLaunchUri query of /Protocol.
 * The upgrade tests store version one data, launch the app, wait until SettingsVersion reads 2.0,
 * and then check the converted topics, sources and tile links.
 */
using System;
using System.Linq;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Tile;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.NewsApp;
using Xunit;

namespace NewsApp.Tests.App
{
    public class DeepLinkTests
    {
        private static string Map(string uri)
        {
            return new NewsUriMapper().MapUri(new Uri(uri, UriKind.Relative)).OriginalString;
        }

        private static string Protocol(string launchUri)
        {
            return Map("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString(launchUri));
        }

        [Fact]
        public void NotificationLinksOtherThanTheReaderOpenTheDefaultPageAndOldLinksAreRemapped()
        {
            Assert.Equal("/MainPage.xaml", Map("/ValmeTec.Phone.Pages;component/Views/News.xaml?query=Mars&context=notifications"));
            // Here the context is escaped inside the query value as %26 and %3D, and the link
            // still opens the default page.
            Assert.Equal("/MainPage.xaml", Map("/ValmeTec.Phone.Pages;component/Views/News.xaml?query=Mars%26context%3Dnotifications"));
            Assert.Equal("/ValmeTec.Phone.Pages;component/Views/ArticleReader.xaml?id=w1&context=notifications", Map("/ValmeTec.Phone.Pages;component/Views/ArticleReader.xaml?id=w1&context=notifications"));
            Assert.Equal(UrlUtils.NYTBlogsPageUrl, Map("/ValmeTec.Phone.Pages;component/Views/PartnerMultiNews.xaml?id=newssource_more_nytimes_com&sectionId=NYTPremium_Blogs"));
            // A stored tile mapping replaces exactly that uri. A uri with no mapping comes back
            // unchanged.
            TileMappingUtils.AddTileUriMapping("/Pages/Old.xaml?id=1", "/Pages/New.xaml?id=2");
            Assert.Equal("/Pages/New.xaml?id=2", Map("/Pages/Old.xaml?id=1"));
            Assert.Equal("/Pages/Other.xaml", Map("/Pages/Other.xaml"));
        }

        [Fact]
        public void ProtocolActivationsOpenTheirPages()
        {
            // The search term fills two slots of the search results url. The empty strings fill
            // the slots this protocol link does not set.
            Assert.Equal(string.Format(UrlUtils.GetAppPageUrl(PageType.SearchResults), "Mars", "Mars", "BDITopic", "topic", "", ""), Protocol("newsapp://search?q=Mars"));
            Assert.Equal(string.Format(UrlUtils.MultiNewsPageUrl, "", "world", "", "BingNewsTopic", "", "", "", ""), Protocol("newsapp://application?panoid=BingDaily&categoryid=world"));
            Assert.Equal(string.Format(UrlUtils.PartnerPanoPageUrl, "ledger", "en-gb", "p1"), Protocol("newsapp://application?entitytype=PartnerPano&sourceid=ledger&market=en-gb&partnercode=p1"));
            // An entitytype of pano also opens the partner pano page, with the panoid as the
            // source and with no market or partner code.
            Assert.Equal(string.Format(UrlUtils.PartnerPanoPageUrl, "sports", "", ""), Protocol("newsapp://application?entitytype=pano&panoid=sports"));
            // An unknown panoid, or a host the mapper does not handle, falls back to the default
            // page.
            Assert.Equal("/MainPage.xaml", Protocol("newsapp://application?panoid=other"));
            Assert.Equal("/MainPage.xaml", Protocol("newsapp://weather?city=Oslo"));
        }

        private static void StoreVersionOneData()
        {
            TestSupport.Settings.CommitFREDone("NewsSources");
            TestSupport.Settings.AddOrUpdateValue("AGENT-DISABED", true);
            TestSupport.Settings.AddOrUpdateValue("AGENT-MARKET", Platform.Globalization.Marketization.GetCurrentMarket());
            // Mars is listed twice so that the upgrade's removal of duplicate topics can be
            // checked.
            TestSupport.Settings.SetEntityValue(EntityTypes.Topic, null, "Mars|Football|Mars", null);
            var sources = new[]
            {
                new SourceModel { Id = "site1", FeedName = "Daily Wire", Region = "en-us", Type = SourceType.News, Featured_hash = "fh1" },
                new SourceModel { Id = "site2", FeedName = "Science", Region = "en-us", Type = SourceType.Vertical, Featured_hash = "fh2" },
                new SourceModel { Id = "pub", FeedName = "The Ledger", Type = SourceType.Publisher, Featured_hash = "fh3", IsNotFeatured = true },
                new SourceModel { Id = "rss", FeedName = "A blog", Type = SourceType.Rss }
            };
            // Four of the five listed ids get valid metadata here. The second call gives broken
            // text that is not valid JSON. The rss source and broken are the ids the upgrade is
            // expected to leave out.
            TestSupport.Settings.SetEntityValue(EntityTypes.Source, null, "site1|site2|pub|rss|broken", null, sources.ToDictionary(s => s.Id, s => JsonConvert.SerializeObject(s)));
            TestSupport.Settings.SetEntityValue(EntityTypes.Source, null, "site1|site2|pub|rss|broken", null, new System.Collections.Generic.Dictionary<string, string> { { "broken", "{not json" } });
            // This pins a source tile under the old id site1; the upgrade is expected to remap its
            // uri to the new id.
            ShellTile.Create(new Uri("/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?name=Daily%20Wire&id=site1", UriKind.Relative), new IconicTileData());
        }

        private static void LaunchAndWaitForTheUpgrade()
        {
            TestSupport.Launch();
            Assert.True(Stubs.PhoneDevice.WaitFor(() => TestSupport.Settings.GetValueOrDefault<string>("SettingsVersion", null) == "2.0"));
            // Every tile but the first, which is the app's own tile, is deleted so that pinned
            // tiles do not carry into the next test. The mapping of the old tile uri is checked
            // after this and still holds.
            foreach (var tile in ShellTile.ActiveTiles.Skip(1))
            {
                tile.Delete();
            }
        }

        [Fact]
        public void UpgradeMovesVersionOneTopicsAndSourcesToDataModelsAndRemapsPinnedSourceTiles()
        {
            TestSupport.FreshPhone();
            StoreVersionOneData();

            LaunchAndWaitForTheUpgrade();

            Assert.Equal("Mars|Football", TestSupport.Settings.GetEntityValue(EntityTypes.Topic));
            var topic = JsonConvert.DeserializeObject<TopicDataModel>(TestSupport.Settings.GetEntityDataModel("Mars", EntityTypes.Topic));
            Assert.Equal(("Mars", "en-us"), (topic.Identifier, topic.Market));
            // News and vertical sources are now keyed by their featured hash, the publisher keeps
            // its own id, and the rss source and the broken entry are gone.
            Assert.Equal("fh1|fh2|pub", TestSupport.Settings.GetEntityValue(EntityTypes.Source));
            var news = JsonConvert.DeserializeObject<SourceModel>(TestSupport.Settings.GetEntityMetadata("fh1", EntityTypes.Source));
            // The old id moves into Query, and the featured hash field is cleared.
            Assert.Equal(("fh1", null, "site1"), (news.Id, news.Featured_hash, news.Query));
            var publisher = JsonConvert.DeserializeObject<SourceModel>(TestSupport.Settings.GetEntityMetadata("pub", EntityTypes.Source));
            Assert.Equal(("pub", null, false), (publisher.Id, publisher.Featured_hash, publisher.IsNotFeatured));
            Assert.Equal("Daily Wire", JsonConvert.DeserializeObject<SourceDataModel>(TestSupport.Settings.GetEntityDataModel("fh1", EntityTypes.Source)).Title);
            // In the en-us market, the source name in the remapped link is wrapped in the
            // left-to-right mark, percent-encoded as UTF-8.
            Assert.Equal("/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?name=%E2%80%8EDaily%20Wire%E2%80%8E&id=fh1", Map("/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?name=Daily%20Wire&id=site1"));
            // The upgrade also sets the flag that makes the cluster migration run the next time
            // the clusters are read.
            Assert.True(TestSupport.Settings.GetValueOrDefault("IsNewsClusterUpgradeNeeded", false));
        }

        [Fact]
        public void UpgradeWrapsSourceNamesInRightToLeftMarksInARightToLeftMarket()
        {
            TestSupport.FreshPhone("ar-sa");
            StoreVersionOneData();

            LaunchAndWaitForTheUpgrade();

            Assert.Equal("/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?name=%E2%80%8FDaily%20Wire%E2%80%8F&id=fh1", Map("/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?name=Daily%20Wire&id=site1"));
            // This puts the phone back on the default market, so the tests that follow do not run
            // in ar-sa.
            TestSupport.FreshPhone();
        }
    }
}
