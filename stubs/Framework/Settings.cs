// Stand-in for the maker's settings manager, over the phone's application settings (keys kept there
// directly, saved after each change), and its collection helpers.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using ValmeTec.Phone.Common.Utils;

namespace Platform.Settings
{
    public class SettingsChangedEventArgs : EventArgs
    {
        public string Key { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }
}

namespace ValmeTec.Phone.Common.Settings
{
    public interface ISettingsManager
    {
        void AddOrUpdateValue(string key, object value);
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool TryGetValue<T>(string key, out T value);
        void Remove(string key);
        void RegisterSettingsChangeHandler(string key, EventHandler handler);
        bool IsFRE(string name);
        void CommitFREDone(string name);
        void ResetFre(string name);
        string GetEntityValue(EntityTypes entityType, string market = null);
        bool SetEntityValue(EntityTypes entityType, string market, string collection, Dictionary<string, string> dataModels, Dictionary<string, string> metadata = null);
        string GetEntityDataModel(string id, EntityTypes entityType, string market = null);
        string GetEntityMetadata(string id, EntityTypes entityType, string market = null);
    }

    public static class Settings
    {
        public const char Separator = '|';

        public static string[] GetItemsFromCollection(string collection)
        {
            return string.IsNullOrEmpty(collection) ? new string[0] : collection.Split(Separator);
        }

        public static string GetCollectionFromItems(IEnumerable<string> items)
        {
            return string.Join(Separator.ToString(), items);
        }

        /// <summary>
        /// Topics and sources ignore the market; categories live under newsCluster.{market}, deleted
        /// ones under deletedNewsCluster.{market}.
        /// </summary>
        public static string GetEntitySettingKey(EntityTypes entityType, string market)
        {
            switch (entityType)
            {
                case EntityTypes.Topic:
                    return "newsTopics";
                case EntityTypes.Source:
                    return "newsSources";
                case EntityTypes.Category:
                    return "newsCluster." + market;
                case EntityTypes.DefaultCategory:
                    return "deletedNewsCluster." + market;
                default:
                    return entityType + "." + market;
            }
        }
    }

    public class SettingsManager : ISettingsManager
    {
        private readonly Dictionary<string, EventHandler> handlers = new Dictionary<string, EventHandler>();

        private static IsolatedStorageSettings Store { get { return IsolatedStorageSettings.ApplicationSettings; } }

        /// <summary>Stores the value and, when it changed, tells the key's change handlers.</summary>
        public void AddOrUpdateValue(string key, object value)
        {
            object old;
            lock (Store)
            {
                Store.TryGetValue(key, out old);
                if (Equals(old, value) && Store.Contains(key))
                {
                    return;
                }

                Store[key] = value;
                Store.Save();
            }

            EventHandler handler;
            lock (handlers)
            {
                handlers.TryGetValue(key, out handler);
            }

            handler?.Invoke(this, new Platform.Settings.SettingsChangedEventArgs { Key = key, OldValue = old, NewValue = value });
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            T value;
            return TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (Store)
            {
                return Store.TryGetValue(key, out value);
            }
        }

        public void Remove(string key)
        {
            lock (Store)
            {
                if (Store.Remove(key))
                {
                    Store.Save();
                }
            }
        }

        public void RegisterSettingsChangeHandler(string key, EventHandler handler)
        {
            lock (handlers)
            {
                EventHandler existing;
                handlers.TryGetValue(key, out existing);
                handlers[key] = existing + handler;
            }
        }

        public bool IsFRE(string name)
        {
            return !GetValueOrDefault("FRE." + name, false);
        }

        public void CommitFREDone(string name)
        {
            AddOrUpdateValue("FRE." + name, true);
        }

        public void ResetFre(string name)
        {
            Remove("FRE." + name);
        }

        public string GetEntityValue(EntityTypes entityType, string market = null)
        {
            return GetValueOrDefault<string>(Settings.GetEntitySettingKey(entityType, market), null);
        }

        /// <summary>Writes the collection, then each data model and metadata entry; true when anything stored changed.</summary>
        public bool SetEntityValue(EntityTypes entityType, string market, string collection, Dictionary<string, string> dataModels, Dictionary<string, string> metadata = null)
        {
            var key = Settings.GetEntitySettingKey(entityType, market);
            var entries = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(key, collection) };
            entries.AddRange((dataModels ?? new Dictionary<string, string>()).Select(entry => new KeyValuePair<string, string>(key + "." + entry.Key, entry.Value)));
            entries.AddRange((metadata ?? new Dictionary<string, string>()).Select(entry => new KeyValuePair<string, string>(key + ".metadata." + entry.Key, entry.Value)));
            var changed = false;
            foreach (var entry in entries)
            {
                changed |= GetValueOrDefault<string>(entry.Key, null) != entry.Value;
                AddOrUpdateValue(entry.Key, entry.Value);
            }

            return changed;
        }

        public string GetEntityDataModel(string id, EntityTypes entityType, string market = null)
        {
            return GetValueOrDefault<string>(Settings.GetEntitySettingKey(entityType, market) + "." + id, null);
        }

        public string GetEntityMetadata(string id, EntityTypes entityType, string market = null)
        {
            return GetValueOrDefault<string>(Settings.GetEntitySettingKey(entityType, market) + ".metadata." + id, null);
        }
    }
}
