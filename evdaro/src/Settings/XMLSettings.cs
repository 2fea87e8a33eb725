using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace evdaro.Settings
{
    /// <summary>
    /// Settings that are saved to and loaded from an XML file.
    /// </summary>
    [Serializable]
    public class XMLSettings : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [XmlIgnore]
        public string SettingsFilename { get; set; }

        /// <summary>The exception of the last LoadFromFile that could not read its file, else null.</summary>
        public static Exception ExceptionOnLoadFromFile { get; private set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Save()
        {
            using (var stream = new FileStream(SettingsFilename, FileMode.Create))
                new XmlSerializer(GetType()).Serialize(stream, this);
        }

        /// <summary>
        /// The settings in the file; a new object when the file is missing or cannot be read.
        /// Either way the object keeps the path for Save.
        /// </summary>
        public static T LoadFromFile<T>(string path) where T : XMLSettings, new()
        {
            ExceptionOnLoadFromFile = null;
            T settings = null;
            if (File.Exists(path))
            {
                try
                {
                    using (var stream = File.OpenRead(path))
                        settings = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                catch (Exception ex)
                {
                    ExceptionOnLoadFromFile = ex;
                }
            }
            settings = settings ?? new T();
            settings.SettingsFilename = path;
            return settings;
        }
    }
}
