/*
 * Holds the fields of one POP3 mailbox shown in the admin grid, and reads and writes them as JSON
 * while letting a derived type add its own attributes. JsonSerialize and JsonDeserialize each pass
 * the result of a virtual hook, together with the five base attributes, to the writer or reader. A
 * subclass therefore only overrides the hooks to extend either direction. Validate is virtual too,
 * so derived checks can chain to this one.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods.JSON
{
    public class Pop3MailboxGridData : IJSONSerializableObject
    {
        ///<summary>
        ///Private Fields
        ///</summary>
        private Guid _uniqueID;
        private string _username;
        private string _server;
        private ushort _port;
        private DateTime _lastRetrieval;
        ///<summary>
        ///Constructors
        ///</summary>
        public Pop3MailboxGridData()
        {
            // An empty UniqueID, here or as the deserialization default, is what SetUserDetails
            // takes as a request to add a new mailbox.
            _uniqueID = Guid.Empty;
            _lastRetrieval = DateTime.MinValue;
        }
        /// <summary>
        /// Copies only the columns the grid needs from a stored row; the derived details type
        /// copies the rest.
        /// </summary>
        public Pop3MailboxGridData(UserList.UserRow user)
        {
            _uniqueID = user.uniqueID;
            _username = user.username;
            _server = user.server;
            _port = user.port;
            _lastRetrieval = user.lastRetrieval;
        }
        ///<summary>
        ///Properties Used By Derived Types
        ///</summary>
        internal Guid UniqueID { get { return _uniqueID; } }
        internal string Username { get { return _username; } }
        internal string Server { get { return _server; } }
        internal ushort Port { get { return _port; } }
        internal string RemoteServer
        {
            get
            {
                // Joins server and port as text, so port 110 gives the server text followed by
                // :110. The payload sorts on this string, so ports compare character by character
                // and :25 sorts after :110.
                return string.Concat(_server, ":", _port);
            }
        }
        internal DateTime LastRetrieval { get { return _lastRetrieval; } }
        ///<summary>
        ///IJSONSerializableObject Interface Members
        ///</summary>
        public void JsonSerialize(JsonWriter writer)
        {
            // The hook's attributes go first; the base hook returns null when there are no extras.
            writer.Serialize(GetAttributeSerializers(writer),
                             writer.CreateAttributeSerializer("UniqueID", _uniqueID, true),
                             writer.CreateAttributeSerializer("Username", _username, true),
                             writer.CreateAttributeSerializer("RemotePOP3Server", _server, true),
                             writer.CreateAttributeSerializer("RemotePOP3Port", _port, true),
                             writer.CreateAttributeSerializer("LastRetrieval", _lastRetrieval, true)
                             );
        }
        public void JsonDeserialize(JsonReader reader)
        {
            // Each missing attribute takes the default given: Guid.Empty, null, 0 or
            // DateTime.MinValue.
            reader.Deserialize(GetAttributeDeserializers(reader),
                               reader.CreateAttributeDeserializer("UniqueID",
                                                                  delegate(Guid v) { _uniqueID = v; },
                                                                  Guid.Empty,
                                                                  true),
                               reader.CreateAttributeDeserializer("Username",
                                                                  delegate(string v) { _username = v; },
                                                                  null,
                                                                  true),
                               reader.CreateAttributeDeserializer("RemotePOP3Server",
                                                                  delegate(string v) { _server = v; },
                                                                  null,
                                                                  true),
                               reader.CreateAttributeDeserializer("RemotePOP3Port",
                                                                  delegate(ushort v) { _port = v; },
                                                                  (ushort)0,
                                                                  true),
                               reader.CreateAttributeDeserializer("LastRetrieval",
                                                                  delegate(DateTime v) { _lastRetrieval = v; },
                                                                  DateTime.MinValue,
                                                                  true)
                               );
        }
        ///<summary>
        ///Protected Methods For Derived Classes
        ///</summary>
        protected virtual JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            // Null means the plain grid row adds no extra attributes.
            return null;
        }
        protected virtual JsonAttributeDeserializer[] GetAttributeDeserializers(JsonReader reader)
        {
            return null;
        }
        ///<summary>
        ///Internal Methods For Derived Classes
        ///</summary>
        internal virtual bool Validate()
        {
            // Only the two strings are checked here; a derived override adds its own rules and
            // then calls this.
            return (!string.IsNullOrEmpty(_username) &&
                    !string.IsNullOrEmpty(_server));
        }
    }
}
