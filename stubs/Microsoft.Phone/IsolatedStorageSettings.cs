// Stand-in for the phone SDK: IsolatedStorageSettings, the app's settings kept in its isolated storage.
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// A dictionary that Save writes to the app's isolated storage with DataContractSerializer and
    /// that is read back on first use in a new process.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                {
                    _applicationSettings = new IsolatedStorageSettings();
                    _applicationSettings.Load();
                }
                return _applicationSettings;
            }
        }

        /// <summary>
        /// Only this indexer, Contains, Add, Remove and Save are offered, whereas the phone's
        /// IsolatedStorageSettings also implements IDictionary&lt;string, object&gt; and has a
        /// generic TryGetValue, Count, Keys, Values and Clear.
        /// </summary>
        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }

        /// <summary>
        /// Each value is written with its type's name, so that it is read back as that type.
        /// </summary>
        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Settings");
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("Key", pair.Key);
                    if (pair.Value != null)
                    {
                        writer.WriteAttributeString("Type", pair.Value.GetType().AssemblyQualifiedName);
                        new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return;
                using (Stream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.ReadToFollowing("Settings");
                    while (reader.ReadToFollowing("Setting"))
                    {
                        string key = reader.GetAttribute("Key");
                        string typeName = reader.GetAttribute("Type");
                        object value = null;
                        if (typeName != null)
                        {
                            reader.ReadStartElement("Setting");
                            value = new DataContractSerializer(Type.GetType(typeName, true)).ReadObject(reader);
                        }
                        _values[key] = value;
                    }
                }
            }
        }
    }
}
