/*
 * Keeps string-keyed values in memory and persists them as one DataContract-serialized dictionary
 * in an isolated storage file. A subclass must set cache, knownTypes, FileName and mutex before
 * calling Initialize, because LoadConfig and SaveConfig both wait on the mutex and use the file
 * name. Get, Set, TryGet, Contains and UpdateConfig touch only memory. Changes reach the file only
 * when SaveConfig is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Threading;

namespace BackgroundServices.Utils
{
    public abstract class KeyValueCacheBase : IConfigurationCache
    {
        protected Dictionary<string, object> cache;
        protected List<Type> knownTypes;
        protected string FileName;
        protected Mutex mutex;

        protected void Initialize()
        {
            LoadConfig();
        }

        protected void LoadConfig()
        {
            mutex.WaitOne();
            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (iso.FileExists(FileName))
                    {
                        using (IsolatedStorageFileStream input = new IsolatedStorageFileStream(FileName, FileMode.Open, iso))
                        {
                            // Any value type stored as object must be listed in knownTypes, or the
                            // read throws. The catch below ignores that error and keeps the
                            // dictionary the subclass set.
                            DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, object>), knownTypes);
                            var loaded = ser.ReadObject(input) as Dictionary<string, object>;
                            // An empty or non-dictionary result leaves the existing dictionary in
                            // place.
                            if (loaded != null && loaded.Count > 0)
                            {
                                cache = loaded;
                            }
                        }
                        // When loading leaves nothing in memory, the file is removed so it is not
                        // read again.
                        if (cache == null || cache.Count == 0)
                        {
                            iso.DeleteFile(FileName);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void SaveConfig()
        {
            mutex.WaitOne();
            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create replaces the file with a full snapshot of the in-memory
                    // dictionary. Any write error is ignored, but the mutex is still released.
                    using (IsolatedStorageFileStream output = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                    {
                        DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, object>), knownTypes);
                        ser.WriteObject(output, cache);
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                mutex.ReleaseMutex();
            }

        }

        public void UpdateConfig(IEnumerable<KeyValuePair<string, object>> config)
        {
            foreach (var pair in config)
            {
                // A later pair overwrites an earlier one with the same key, and nothing is saved
                // to the file.
                cache[pair.Key] = pair.Value;
            }
        }

        public T Get<T>(string key)
        {
            // A missing key throws KeyNotFoundException, and a value of another type throws
            // InvalidCastException.
            return (T)cache[key];
        }

        public bool TryGet<T>(string key, out T value)
        {
            try
            {
                // A missing key or a failed cast returns false, with value set to default(T).
                if (Contains(key))
                {
                    value = (T)cache[key];
                    return true;
                }
            }
            catch (Exception) { }
            value = default(T);
            return false;
        }

        public bool Contains(string key)
        {
            return cache.ContainsKey(key);
        }

        public void Set<T>(string key, T value)
        {
            cache[key] = value;
        }
    }
}
