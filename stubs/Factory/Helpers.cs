// Stand-ins for the host platform's Alvorio.NetCore.Factory.Helpers: data folder and XML file access.
using System;
using System.IO;
using System.Xml.Linq;

namespace Alvorio.NetCore.Factory.Helpers
{
    public static class DirHelper
    {
        /// <summary>The host's data folder; the module's Config files lie in its Config folder.</summary>
        public static string DataDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
    }

    /// <summary>Reads one XML file. The mode argument names the file's storage form in the host; this stand-in reads plain XML in every mode.</summary>
    public class XmlHelper
    {
        private readonly XDocument _doc;

        public XmlHelper(string path) => _doc = XDocument.Load(path);

        public XmlHelper(string path, int mode) : this(path) { }

        public XmlHelper(string path, bool mode) : this(path) { }

        public XDocument ToXDocument() => _doc;

        public XElement XElement(string name) => _doc.Root.Name == name ? _doc.Root : _doc.Root.Element(name);
    }
}
