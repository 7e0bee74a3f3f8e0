/*
 * Plain mutable record for one web service's settings. The facade creates one per discovered
 * service, overwrites its fields from the configuration file and writes them back on save.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Common.Web.Controls.WebServices {
    /// <summary>
    /// Holds web service security settings.
    /// </summary>
    [Serializable]
    public sealed class WebServiceSecuritySettings {
        private string _name;
        private WebServiceSecurityTypeEnum _securityType;
        private WebServiceSecuredAccessType _securedAccessType;
        private bool _serviceEnabled;
        /// <summary>
        /// Starts as an empty list, so a service that never had the IP flag set saves an empty
        /// address string.
        /// </summary>
        private List<string> _ipAddressList = new List<string>();

        public WebServiceSecuritySettings() { }

        public bool ServiceEnabled {
            get { return _serviceEnabled; }
            set { _serviceEnabled = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public WebServiceSecurityTypeEnum SecurityType {
            get { return _securityType; }
            set { _securityType = value; }
        }

        public WebServiceSecuredAccessType SecureAccessType {
            get { return _securedAccessType; }
            set { _securedAccessType = value; }
        }

        public List<string> IpAddressList {
            get { return _ipAddressList; }
            set { _ipAddressList = value; }
        }
    }
}
