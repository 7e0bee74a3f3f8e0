using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using System.Collections.Generic;




namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    /// This class has information about a given webservice and specific security parameters.
    /// </summary>
    [Serializable]
    public sealed class WebServiceSecuritySettings
    {
        // webservice state, securetype and securedaccessType
        string _name;
        WebServiceSecurityTypeEnum _securityType;
        WebServiceSecuredAccessType _securedAccessType;
        bool _serviceEnabled;
        /// <summary>
        /// Starts empty so saving can always enumerate it; a null assigned through the setter
        /// breaks saving.
        /// </summary>
        private List<string> _ipAddressList = new List<string>();


        #region Get/Set Methods

        /// <summary>
        /// Determines whether this instance (its web-service) is enabled.
        /// Since this webservice properties is serializable any change will
        /// be recorded and will require serialize to occur to take effect on web-service.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ServiceEnabled
        {
            get
            {
                return _serviceEnabled;
            }
            set
            {
                _serviceEnabled = value;
            }
        }
        /// <summary>
        /// Webservice name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// Webservice security type.
        /// </summary>
        public WebServiceSecurityTypeEnum SecurityType
        {
            get
            {
                return _securityType;
            }
            set
            {
                _securityType = value;
            }
        }
        /// <summary>
        /// Secure access type.
        /// </summary>
        public WebServiceSecuredAccessType SecureAccessType
        {
            get
            {
                return _securedAccessType;
            }
            set
            {
                _securedAccessType = value;
            }
        }

        /// <summary>
        /// Allowed ip addresses.
        /// </summary>
        public List<string> IpAddressList
        {
            get
            {
                return _ipAddressList;
            }
            set
            {
                _ipAddressList = value;
            }
        }

        #endregion

    }

    /// <summary>
    /// Class holding web service security settings with added secure word property.
    /// </summary>
    [Serializable]
    public sealed class WebServiceSecuritySettingsList : FastSerializableList<WebServiceSecuritySettings>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceSecuritySettingsList"/> class.
        /// </summary>
        public WebServiceSecuritySettingsList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceSecuritySettingsList"/> class from serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        internal WebServiceSecuritySettingsList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Get/Sets

        /// <summary>
        /// Secure word.
        /// </summary>
        public string SecureWord
        {
            set
            {
                // Trim throws on null, so callers must pass a string; LoadConfigurationSection
                // passes String.Empty when the word is missing.
                _secureWord = value.Trim();
            }
            get
            {
                return _secureWord;
            }
        }


        /// <summary>
        /// Indexer by name.
        /// </summary>
        /// <param name="name">The lower case name of the web service.</param>
        /// <returns>The matching settings, or null if none is found.</returns>
        public WebServiceSecuritySettings this[string name]
        {
            get
            {
                foreach (WebServiceSecuritySettings item in this)
                {
                    // The name must already be lower case; the match is exact after lowering only
                    // the stored name. A stored null name throws.
                    if (item.Name.ToLowerInvariant() == name)
                        return item;
                }

                return null;
            }
        }

        #endregion

        #region Protected/Private

        string _secureWord;

        #endregion

        #region ISerializable Members

        public override void SerializeObjectData(SerializationWriter writer)
        {
            try
            {
                base.SerializeObjectData(writer);
                // The secure word is written after the base list and must be read back in the same
                // order.
                writer.Write(_secureWord);
            }
            catch (Exception ex)
            {
                string ss = ex.Message;
                throw;
            }
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            try
            {
                base.DeserializeObjectData(reader);
                // Errors while reading are passed on to the caller.
                _secureWord = reader.ReadString();
            }
            catch (Exception ex)
            {
                String str = ex.Message;
                throw;
            }
        }

        #endregion
    }
}
