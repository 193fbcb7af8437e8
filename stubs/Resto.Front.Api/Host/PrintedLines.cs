// Stand-in hosts' helper (FrontHost and BackHost): the lines a host printed, safe to read while plugin threads print.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HostStandIn
{
    public class PrintedLines : IEnumerable<string>
    {
        private readonly List<string> _lines = new List<string>();

        public int Count { get { lock (_lines) return _lines.Count; } }

        public void Add(string line) { lock (_lines) _lines.Add(line); }

        public void Clear() { lock (_lines) _lines.Clear(); }

        /// <summary>Enumerates a snapshot of the lines printed so far.</summary>
        public IEnumerator<string> GetEnumerator() { lock (_lines) return _lines.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
