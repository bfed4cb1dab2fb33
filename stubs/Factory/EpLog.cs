// Stand-in for the host platform's logger (Alvorio.NetCore.Factory): writes to standard error and keeps the entries.
using System;
using System.Collections.Generic;

namespace Alvorio.NetCore.Factory
{
    /// <summary>
    /// Every logger writes each error as "name: message: exception message" to standard error and
    /// adds it to one shared static list.
    /// </summary>
    public interface IEpLog
    {
        void Error(string method, string message, Exception ex);
        void Error(string message, Exception ex);
    }

    public class EpLog : IEpLog
    {
        public static readonly List<string> Entries = new List<string>();
        private readonly string _name;

        public EpLog(Type type) : this(type.Name) { }

        public EpLog(string name) => _name = name;

        public void Error(string method, string message, Exception ex) => Error(method + " " + message, ex);

        public void Error(string message, Exception ex)
        {
            string line = $"{_name}: {message}: {ex?.Message}";
            Entries.Add(line);
            Console.Error.WriteLine(line);
        }
    }
}
