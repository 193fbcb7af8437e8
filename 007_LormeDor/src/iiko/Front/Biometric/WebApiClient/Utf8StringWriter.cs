using System.IO;
using System.Text;

namespace LormeDor.iiko.Front.Biometric.WebApiClient
{
    /// <summary>
    /// StringWriter reports UTF-16 by default, which would put encoding="utf-16" in the XML
    /// declaration while the bytes are sent as UTF-8.
    /// </summary>
    internal sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
