/*
 * Holds one provisioning setting's metadata for JSON; the static field-type lists, IsObsoleted and
 * IsNetworkSetting are kept out of the JSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace ModuleShared
{
	/// <summary>
	/// One setting in the provisioning spec.
	/// </summary>
	public class ProvisionSettingInfo
	{
		public String Node { get; set; }
        public String Type { get; set; }
        public String Description { get; set; }
        public Object DefaultValue { get; set; }
        /// <summary>
        /// GetProvisioningSpec sets this to 1 when the setting has no reserved port range.
        /// </summary>
        public int ValueRange { get; set; }
        public String CustomFieldType { get; set; }
        public String RelatedSetting { get; set; }
        public String EndpointName { get; set; }
        public String EndpointFormat { get; set; }

        [JsonIgnore]
        public static readonly String[] portFieldTypes = new String[]
        {
            "TCPPort",
            "UDPPort",
            "TCPUDPPort"
        };

        /* Used to identify a port or network setting and distiguish them from
		 * other settings. */
        [JsonIgnore]
        public static readonly String[] networkFieldTypes = new String[]
        {
            "IPAddress",
            "SpecificIPAddress",
            "TCPPort",
            "UDPPort",
            "TCPUDPPort"
        };

        [JsonIgnore]
        public bool IsObsoleted { get; set; }

        [JsonIgnore]
        public bool IsNetworkSetting
	    {
	        // Uses an exact match against networkFieldTypes, so "UDPPort" gives true, while null
	        // or "Text" gives false.
	        get { return networkFieldTypes.Contains(CustomFieldType); }
	    }

		public override string ToString()
		{
			// Node "Core.Net.Port" with Type "Int32" gives "Core.Net.Port (Int32)".
			return Node + " (" + Type + ")";
		}
	}
}
