// Stand-in for the phone's isolated storage: a folder on disk. Its root is the environment
// variable PHONE_ISOSTORE, else "isostore" under the program's output folder.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFile : IDisposable
    {
        /// <summary>The store's folder; the phone's /Shared/ShellContent always exists in it.</summary>
        public static string RootPath
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("PHONE_ISOSTORE");
                root = Path.GetFullPath(string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "isostore") : root).TrimEnd('/');
                Directory.CreateDirectory(Path.Combine(root, "Shared", "ShellContent"));
                return root;
            }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        /// <summary>Paths are relative to the root whether or not they start with '/'; '\' is '/'.</summary>
        public static string FullPath(string path)
        {
            return Path.Combine(RootPath, path.Replace('\\', '/').TrimStart('/'));
        }

        public bool FileExists(string path) { return File.Exists(FullPath(path)); }

        public bool DirectoryExists(string path) { return Directory.Exists(FullPath(path)); }

        public void CreateDirectory(string path) { Directory.CreateDirectory(FullPath(path)); }

        public void DeleteFile(string path) { File.Delete(FullPath(path)); }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(path, FileMode.Create, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(path, mode, this);
        }

        public DateTimeOffset GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(FullPath(path));
        }

        /// <summary>A folder plus a wildcard; names are matched without case, as on the phone.</summary>
        public string[] GetFileNames(string searchPattern)
        {
            var full = FullPath(searchPattern);
            var folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }

            var pattern = new Regex("^" + Regex.Escape(Path.GetFileName(full)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return Directory.GetFiles(folder).Select(Path.GetFileName).Where(name => pattern.IsMatch(name)).ToArray();
        }

        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        /// <summary>
        /// The file is opened sharing read, write and delete, where the framework's isolated
        /// storage opens it with no sharing.
        /// </summary>
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : base(IsolatedStorageFile.FullPath(path), mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)
        {
        }
    }

    /// <summary>
    /// The application's settings: a dictionary that Save writes to a file in the store and the first
    /// use loads, so the background agent reads what the app saved.
    /// </summary>
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        private const string FileName = "__ApplicationSettings.json";
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (JsonSettings)
                {
                    return applicationSettings ?? (applicationSettings = Load());
                }
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public ICollection<string> Keys { get { return values.Keys; } }

        public int Count { get { return values.Count; } }

        public void Add(string key, object value) { values.Add(key, value); }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public bool Remove(string key) { return values.Remove(key); }

        public void Clear() { values.Clear(); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored))
            {
                value = (T)stored;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>Each value is kept with its type, so it comes back as what was stored.</summary>
        public void Save()
        {
            // Values are written as Json.NET text with each value's type name, not through the
            // data contract serializer the phone uses, so what can be stored depends on Json.NET.
            var entries = values.ToDictionary(pair => pair.Key, pair => pair.Value == null ? null : new[] { pair.Value.GetType().AssemblyQualifiedName, JsonConvert.SerializeObject(pair.Value, JsonSettings) });
            File.WriteAllText(IsolatedStorageFile.FullPath(FileName), JsonConvert.SerializeObject(entries));
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            var path = IsolatedStorageFile.FullPath(FileName);
            if (File.Exists(path))
            {
                foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(path)))
                {
                    settings.values[entry.Key] = entry.Value == null ? null : JsonConvert.DeserializeObject(entry.Value[1], Type.GetType(entry.Value[0]), JsonSettings);
                }
            }

            return settings;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return values.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
