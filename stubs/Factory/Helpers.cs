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

    /// <summary>The host's log services, as three of its older entry points reach them.</summary>
    public static class Container
    {
        public static T Resolve<T>() => typeof(T) == typeof(IEpLog) ? (T)(object)new EpLog(nameof(Container)) : Singleton.SingletonHelper.GetSingle<T>();
    }

    public static class FunCommon
    {
        public static FunFactory Factory { get; } = new FunFactory();

        public class FunFactory
        {
            public IEpLog EpLog { get; } = new EpLog(nameof(FunCommon));
        }
    }

    public static class EpGlobal
    {
        public static LogManageFactory GetLogManageFactory() => new LogManageFactory();

        public class LogManageFactory
        {
            public IEpLog GetLog(object owner) => new EpLog(owner.GetType());
        }
    }

    public static class StringExtension
    {
        /// <summary>An enum value from its name or number.</summary>

        /// <summary>The first / last characters of a text (all of it when shorter).</summary>
        public static string Left(this string text, int length) => text.Length <= length ? text : text.Substring(0, length);
        public static string Right(this string text, int length) => text.Length <= length ? text : text.Substring(text.Length - length);

        /// <summary>A formula uses a variable (a whole token between operators).</summary>
        public static bool ContainBl(this string gs, string bl)
            => !string.IsNullOrEmpty(gs) && !string.IsNullOrEmpty(bl) && System.Linq.Enumerable.Contains(System.Text.RegularExpressions.Regex.Split(gs, @"[+\-*/()\s]+"), bl);
    }
}
