using Microsoft.Amp.PersonalDataPlatform.DataClient.News;
using Newtonsoft.Json;
using Platform.Storage;

namespace ValmeTec.Phone.NewsApp
{
    /// <summary>
    /// Makes the news domain's roaming data model from its stored JSON, or a new one when nothing is
    /// stored.
    /// </summary>
    public class NewsPersonalizedDataFactory : IPersonalizedDataFactory
    {
        public IPersonalizedData Create(string storedData)
        {
            return string.IsNullOrEmpty(storedData)
                ? new NewsPersonalizedDataModel { IsNew = true }
                : JsonConvert.DeserializeObject<NewsPersonalizedDataModel>(storedData);
        }
    }
}
