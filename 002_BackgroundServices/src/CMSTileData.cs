using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BackgroundServices
{
    /// <summary>
    /// Hero tile content from the CMS hero feed: { "headline": ..., "wideImage": ..., "mediumImage": ... }
    /// </summary>
    [DataContract]
    public class CMSTileData
    {
        /// <summary>
        /// Gets or sets the headline, HTML-encoded.
        /// </summary>
        [DataMember(Name = "headline")]
        public string Headline { get; set; }

        /// <summary>
        /// Gets or sets the absolute uri of the wide tile image.
        /// </summary>
        [DataMember(Name = "wideImage")]
        public string WideImageUri { get; set; }

        /// <summary>
        /// Gets or sets the absolute uri of the medium tile image.
        /// </summary>
        [DataMember(Name = "mediumImage")]
        public string MediumImageUri { get; set; }

        /// <summary>
        /// Reads the hero feed's JSON; throws when it is not JSON of that shape.
        /// </summary>
        /// <param name="data">hero feed JSON</param>
        /// <returns>cms tile data</returns>
        public static CMSTileData Populate(string data)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                return (CMSTileData)new DataContractJsonSerializer(typeof(CMSTileData)).ReadObject(stream);
            }
        }
    }
}
