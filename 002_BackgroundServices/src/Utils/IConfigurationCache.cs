/*
 * Typed get and set by string key, bulk update from key-value pairs, and save.
 */
using System.Collections.Generic;

namespace BackgroundServices.Utils
{
    public interface IConfigurationCache
    {
        void SaveConfig();
        void UpdateConfig(IEnumerable<KeyValuePair<string, object>> config);
        T Get<T>(string key);
        void Set<T>(string key, T value);
    }
}
