// Stand-in for the maker's framework (Quaratro.Framework), written from the calls that the Flash
// program makes: settings kept as XML files in one folder.
using System.IO;
using System.Xml.Serialization;

namespace Quaratro.Framework.Core
{
    /// <summary>
    /// The folder where every persistor keeps its file.
    /// </summary>
    public static class PersistorConfiguration
    {
        private static string folder = string.Empty;

        public static string Folder
        {
            get { return folder; }
            set { folder = value; }
        }
    }

    public interface IPersistor
    {
        PropertyBag Data { get; }

        void Write();
    }

    /// <summary>
    /// Keeps a T as an XML file in PersistorConfiguration.Folder. Data is read on first use; a
    /// missing file gives a new T.
    /// </summary>
    public class Persistor<T> : IPersistor
        where T : PropertyBag, new()
    {
        private readonly string fileName;
        private T data;

        public Persistor(string fileName)
        {
            this.fileName = fileName;
        }

        private string FilePath
        {
            get { return Path.Combine(PersistorConfiguration.Folder, fileName); }
        }

        public T Data
        {
            get
            {
                if (data == null)
                {
                    data = read();
                }
                return data;
            }
            set { data = value; }
        }

        PropertyBag IPersistor.Data
        {
            get { return Data; }
        }

        private T read()
        {
            if (!File.Exists(FilePath))
            {
                return new T();
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public void Write()
        {
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, Data);
            }
        }
    }
}
