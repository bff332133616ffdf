/*
 * Checks the utility layer behind the background agent: the shared cache and its file, and the
 * exit-on-failure timer. It also covers isolated-storage object files, the device-ID logger, the
 * two HTTP helpers against the local test feed, XML deserialization, flow direction by culture and
 * query-string lookup. BackgroundCache is one shared instance, so a test that depends on an entry
 * sets that entry first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;
using BackgroundServices.TileManagement;
using BackgroundServices.Utils;
using Xunit;

namespace NewsApp.Tests.BackgroundServices
{
    public class UtilityTests
    {
        [Fact]
        public void BackgroundCacheSavesItsEntriesToTheStore()
        {
            BackgroundCache.Instance.Set("Feeds", new Dictionary<string, string> { { "hero", "http://example/hero" } });
            // SaveConfig writes the whole entry dictionary to BackgroundCache.txt in the app
            // store.
            BackgroundCache.Instance.SaveConfig();

            using (var stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("BackgroundCache.txt", FileMode.Open))
            {
                // The known types let the serializer restore the dictionary values that were
                // stored as object.
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(Dictionary<string, string>), typeof(Dictionary<string, DateTime>) });
                var reloaded = (Dictionary<string, object>)serializer.ReadObject(stream);
                Assert.Equal("http://example/hero", ((Dictionary<string, string>)reloaded["Feeds"])["hero"]);
            }
        }

        [Fact]
        public void CheckExitOnExceptionIsTrueOnlyAfterFortyFiveMinutesWithoutSuccess()
        {
            // 46 and 44 minutes straddle the 45-minute limit, so the cut-off lies between them.
            BackgroundCache.Instance.Set("LastSuccess", DateTime.Now.AddMinutes(-46));
            Assert.True(CommonUtilities.CheckExitOnException());

            BackgroundCache.Instance.Set("LastSuccess", DateTime.Now.AddMinutes(-44));
            Assert.False(CommonUtilities.CheckExitOnException());

            // A value that is not a time counts as no timeout rather than causing a failure.
            BackgroundCache.Instance.Set("LastSuccess", "not a time");
            Assert.False(CommonUtilities.CheckExitOnException());
        }

        [Fact]
        public void IsolatedStorageHelperReadsBackWhatItWrote()
        {
            // Writing and reading pass the same mutex name; a missing file, below, reads as null
            // without one.
            IsolatedStorageHelper.WriteObjectToFile("/Shared/helper.xml", new List<string> { "a", "b" }, "HelperMutex");

            Assert.True(IsolatedStorageHelper.IsFileExist("/Shared/helper.xml"));
            Assert.Equal(new[] { "a", "b" }, IsolatedStorageHelper.ReadObjectFromFile<List<string>>("/Shared/helper.xml", "HelperMutex"));
            Assert.Null(IsolatedStorageHelper.ReadObjectFromFile<List<string>>("/Shared/missing.xml"));
        }

        [Fact]
        public void AnExceptionIsLoggedWhenTheDeviceIdFileCannotBeWrittenOrRead()
        {
            // FullPath maps the store path to a real path, so plain File and Directory calls can
            // plant bad content there.
            var idFile = IsolatedStorageFile.FullPath("/Shared/BG_UUID.txt");
            File.Delete(idFile);

            // A folder where the ID file goes: writing the ID fails.
            Directory.CreateDirectory(idFile);
            // OnException must return without throwing even when the ID cannot be stored or
            // parsed; a thrown exception would fail the test.
            BackgroundLogger.OnException(new InvalidOperationException());
            Directory.Delete(idFile);

            // An ID file that is not an ID: reading it fails.
            File.WriteAllText(idFile, "not an id");
            BackgroundLogger.OnException(new InvalidOperationException());
            File.Delete(idFile);

            BackgroundLogger.OnException(new InvalidOperationException());
            // With the path clear again, the logger writes a new ID that reads back as a non-empty
            // string.
            Assert.NotEmpty(IsolatedStorageHelper.ReadObjectFromFile<string>("/Shared/BG_UUID.txt"));
        }

        [Fact]
        public void TileHttpHelperGivesContentAndMaxAge()
        {
            var response = TileHTTPHelper.GetAsync(TestSupport.FeedUrl("hero.json")).Result;

            Assert.Contains("\"headline\"", TileHTTPHelper.GetContentAsStringAsync(response));
            // The TTL comes from the response's max-age, which is 300 seconds for this feed.
            Assert.Equal(TimeSpan.FromSeconds(300), TileHTTPHelper.GetTTL(response));
            // Equal lengths hold only while each character of the feed decodes from one byte.
            Assert.Equal(TileHTTPHelper.GetContentAsStringAsync(TileHTTPHelper.GetAsync(TestSupport.FeedUrl("hero.json")).Result).Length,
                TileHTTPHelper.GetContentAsByteAsync(TileHTTPHelper.GetAsync(TestSupport.FeedUrl("hero.json")).Result).Length);
        }

        [Fact]
        public void WebRequestWrapperGetsStringAndBytesAndNullOnAMissingFeed()
        {
            var text = WebRequestWrapper.Instance.GetStringFromURL(TestSupport.FeedUrl("hero.json"));
            var bytes = WebRequestWrapper.Instance.GetBytesFromURL(TestSupport.FeedUrl("hero.json"));

            Assert.Contains("\"headline\"", text);
            // The bytes equal the file under the output's feeds folder, so the download is not
            // altered.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "feeds", "hero.json")), bytes);
            // A missing feed gives null instead of an exception.
            Assert.Null(WebRequestWrapper.Instance.GetStringFromURL(TestSupport.FeedUrl("missing.json")));
        }

        public class Headline
        {
            public string Title { get; set; }
        }

        [Fact]
        public void XmlDeserializerReadsAnObjectAndRethrowsOnBadXml()
        {
            Assert.Equal("Hi", new XMLDeserializer<Headline>().Deserialize("<Headline><Title>Hi</Title></Headline>").Title);
            // An unclosed element surfaces as InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new XMLDeserializer<Headline>().Deserialize("<Headline>"));
        }

        [Fact]
        public void FlowDirectionIsRightToLeftOnlyForListedCultures()
        {
            Assert.Equal(FlowDirection.RightToLeft, CommonUtilities.GetFlowDirection("ar-sa"));
            // Both a full culture name and an upper-case bare language code count, so the match
            // does not depend on case or region.
            Assert.Equal(FlowDirection.RightToLeft, CommonUtilities.GetFlowDirection("HE"));
            Assert.Equal(FlowDirection.LeftToRight, CommonUtilities.GetFlowDirection("en-US"));
        }

        [Fact]
        public void QueryValuesAreFoundByKey()
        {
            Assert.Equal("7", CommonUtilities.ExtractValueForKey(new Uri("/Main.xaml?x=1&tileId=7", UriKind.Relative), "tileId"));
            // ExtractValueForKey gives an empty string when the key or the whole query is missing,
            // while ExtractTileId gives null.
            Assert.Equal(string.Empty, CommonUtilities.ExtractValueForKey(new Uri("/Main.xaml?x=1", UriKind.Relative), "tileId"));
            Assert.Equal(string.Empty, CommonUtilities.ExtractValueForKey(new Uri("/Main.xaml", UriKind.Relative), "tileId"));
            Assert.Equal("7", TileManager.ExtractTileId(new Uri("/Main.xaml?tileId=7&x=1", UriKind.Relative)));
            Assert.Null(TileManager.ExtractTileId(new Uri("/Main.xaml?x=1", UriKind.Relative)));
        }
    }
}
