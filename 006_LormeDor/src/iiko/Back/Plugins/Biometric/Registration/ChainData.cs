/*
 * Holds the chain registration settings (remote server address and port, organization name, two
 * login and password pairs, company name) as a data contract; ChainLoader stores it as JSON and
 * reads it back.
 */
using System.Runtime.Serialization;

namespace LormeDor.iiko.Back.Plugins.Biometric.Registration
{
    /// <summary>
    /// seriazable data class for passing current config to plugin window
    /// </summary>
    [DataContract]
    public class ChainData
    {
        [DataMember]
        public string ServerAddressReg { get; set; }
        [DataMember]
        public int PortReg { get; set; }
        [DataMember]
        public string OrgNameReg { get; set; }
        [DataMember]
        public string LoginIikoReg { get; set; }
        [DataMember]
        public string PasIikoReg { get; set; }
        [DataMember]
        public string LoginReg { get; set; }
        [DataMember]
        public string PasReg { get; set; }
        [DataMember]
        public string Company { get; set; }
    }
}
