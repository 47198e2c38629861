// Stand-in for the host's plugin API: its tools and its XML settings readers. The host program is
// not rebuilt.
using System;
using System.IO;
using System.Xml;

namespace centrafuse.Plugins
{
    public static class CFTools
    {
        /// <summary>
        /// The host's data folder, by default AppData beside the running program.
        /// </summary>
        public static string AppDataPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData");

        public static void writeError(string msg)
        {
            Console.Error.WriteLine(msg);
        }

        public static void writeError(string msg, string stack)
        {
            Console.Error.WriteLine(msg + Environment.NewLine + stack);
        }

        public static void writeModuleLog(string msg, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
        }
    }

    /// <summary>
    /// An XML settings file. Writes stay in memory until Save, and Reload drops them.
    /// </summary>
    public class ConfigReader
    {
        private readonly string path;
        private readonly XmlDocument document = new XmlDocument();

        public ConfigReader(string path)
        {
            this.path = path;
            Reload();
        }

        /// <summary>
        /// The text of the node at xpath, or null when there is none.
        /// </summary>
        public string ReadField(string xpath)
        {
            var node = document.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }

        public void WriteField(string xpath, string value)
        {
            document.SelectSingleNode(xpath).InnerText = value;
        }

        public void Save()
        {
            document.Save(path);
        }

        public void Reload()
        {
            document.Load(path);
        }
    }

    /// <summary>
    /// A plugin's language file, read like its settings.
    /// </summary>
    public class LanguageReader : ConfigReader
    {
        public LanguageReader(string path) : base(path)
        {
        }
    }
}
