/*
 * Provides one lazily created, process-wide key/value cache. It is persisted in
 * "BackgroundCache.txt", and the named mutex "BackgroundCache" serializes access to that file.
 * Saved entries are loaded as soon as the instance is built.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Threading;

namespace BackgroundServices.Utils
{
    public class BackgroundCache : KeyValueCacheBase
    {
        private static Lazy<BackgroundCache> instance = new Lazy<BackgroundCache>(() =>
        {
            return new BackgroundCache();
        });

        private BackgroundCache()
        {
            cache = new Dictionary<string, object>();

            // Only these dictionary types, beyond the serializer's built-in ones, can be read back
            // as values.
            knownTypes = (new List<Type>()
            {
                typeof(Dictionary<string, string>), 
                typeof(Dictionary<string, DateTime>)
            });

            FileName = "BackgroundCache.txt";
            mutex = new Mutex(false, "BackgroundCache");
            Initialize();
        }

        public static BackgroundCache Instance
        {
            get { return instance.Value; }
        }

    }
}
