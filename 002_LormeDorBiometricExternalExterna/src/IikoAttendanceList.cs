/*
 * Maps an XML root named attendances, holding repeated attendance child elements, to a list for
 * XmlSerializer.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LormeDor.Biometric.External.ExternalModels
{
    [XmlRoot("attendances")]
    public class Attendances
    {
        /// <summary>
        /// Each attendance element becomes one list item directly, with no wrapping collection
        /// element.
        /// </summary>
        [XmlElement("attendance")]
        public List<Attendance> Attendance;

        public Attendances()
        {
            Attendance = new List<Attendance>();
        }
    }
}
