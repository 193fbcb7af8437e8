// Stand-in for the fingerprint reader's COM control ZKFPEngXControl.ZKFPEngX (not the vendor's SDK): a plain device.
// A finger is "placed" with ZKFPEngX.Place(template): every started engine raises OnCapture with that template and
// keeps it, with a small grey image made from it, for GetTemplateAsString/GetFingerImage. The 1:N identification
// compares a template with the cache's templates character by character (score 0..100).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZKFPEngXControl
{
    public delegate void IZKFPEngXEvents_OnCaptureEventHandler(bool ActionResult, object ATemplate);

    public class ZKFPEngX
    {
        private static readonly List<ZKFPEngX> Started = new List<ZKFPEngX>();
        private readonly Dictionary<int, Dictionary<int, string>> _caches = new Dictionary<int, Dictionary<int, string>>();
        private int _lastHandle;
        private string _template;
        private byte[] _image;

        public event IZKFPEngXEvents_OnCaptureEventHandler OnCapture;

        public int ImageWidth => 16;
        public int ImageHeight => 16;

        /// <summary>Connects the reader: 0 when done.</summary>
        public int InitEngine()
        {
            lock (Started) if (!Started.Contains(this)) Started.Add(this);
            return 0;
        }

        public void EndEngine()
        {
            lock (Started) Started.Remove(this);
        }

        /// <summary>The reader reads a finger: each started engine raises OnCapture with its template.</summary>
        public static void Place(string template)
        {
            List<ZKFPEngX> engines;
            lock (Started) engines = Started.ToList();
            foreach (var engine in engines)
            {
                engine._template = template;
                engine._image = Enumerable.Range(0, engine.ImageWidth * engine.ImageHeight).Select(i => (byte)template[i % template.Length]).ToArray();
                engine.OnCapture?.Invoke(true, template);
            }
        }

        public string GetTemplateAsString() => _template;

        public bool GetFingerImage(ref object AImage)
        {
            AImage = _image;
            return _image != null;
        }

        public int CreateFPCacheDB()
        {
            lock (_caches)
            {
                var handle = ++_lastHandle;
                _caches[handle] = new Dictionary<int, string>();
                return handle;
            }
        }

        public void FreeFPCacheDB(int fpcHandle)
        {
            lock (_caches) _caches.Remove(fpcHandle);
        }

        public int AddRegTemplateStrToFPCacheDB(int fpcHandle, int FPID, string ASregTemplate)
        {
            lock (_caches) _caches[fpcHandle][FPID] = ASregTemplate;
            return 1;
        }

        /// <summary>The id of the cached template most like ATemplate (score = share of equal characters, 0..100), or -1.</summary>
        public int IdentificationInFPCacheDB(int fpcHandle, object ATemplate, ref int Score, ref int ProcessedFPNumber)
        {
            var template = ATemplate as string ?? "";
            Dictionary<int, string> cache;
            lock (_caches) cache = _caches.TryGetValue(fpcHandle, out var c) ? new Dictionary<int, string>(c) : new Dictionary<int, string>();
            ProcessedFPNumber = cache.Count;
            Score = 0;
            var found = -1;
            foreach (var pair in cache)
            {
                var length = Math.Max(pair.Value.Length, template.Length);
                var score = length == 0 ? 0 : pair.Value.Zip(template, (a, b) => a == b).Count(equal => equal) * 100 / length;
                if (score > Score)
                    (Score, found) = (score, pair.Key);
            }
            return found;
        }
    }
}
