/*
 * Reply holding per-group settings: an optional logo as bytes, its URL, a message and the
 * message's URL. Serialization writes the base version, then a bool saying whether a logo follows,
 * then the logo bytes if there are any, then the three strings; deserialization mirrors that
 * order. Only version 1 exists, so ConvertVersion returns the instance itself for 1 and null
 * otherwise.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public sealed class OWAGetUsergroupSettingsCommandResponse : OWABaseCommand, IOWAGetUsergroupSettingsCommandResponse
    {
        private const uint COMMAND_VERSION = 1;

        private byte[] _logo;
        private string _logoUrl;
        private string _message;
        private string _messageUrl;

        public OWAGetUsergroupSettingsCommandResponse() : base(COMMAND_VERSION) { }

        public OWAGetUsergroupSettingsCommandResponse(byte[] logo, string logoUrl, string message, string messageUrl)
            : base(COMMAND_VERSION)
        {
            _logo = logo;
            _logoUrl = logoUrl;
            _message = message;
            _messageUrl = messageUrl;
        }

        private OWAGetUsergroupSettingsCommandResponse(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            // The presence flag lets a null logo round-trip as null. A null logo writes false and
            // nothing more; a 10-byte logo writes true and then the array.
            if (_logo != null)
            {
                writer.Write(true);
                writer.Write(_logo);
            }
            else
            {
                writer.Write(false);
            }
            writer.Write(_logoUrl);
            writer.Write(_message);
            writer.Write(_messageUrl);
            
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            // When the flag is false, _logo is left unchanged, which is null on a freshly
            // constructed instance.
            if (reader.ReadBoolean())
            {
                _logo = reader.ReadByteArray();
            }
            _logoUrl = reader.ReadString();
            _message = reader.ReadString();
            _messageUrl = reader.ReadString();
        }

        /// <summary>
        /// Null when no logo was sent.
        /// </summary>
        public byte[] Logo
        {
            get { return _logo; }
        }

        public string LogoUrl
        {
            get { return _logoUrl; }
        }

        public string Message
        {
            get { return _message; }
        }

        public string MessageUrl
        {
            get { return _messageUrl; }
        }

        public IOWACommandResponse ConvertVersion(uint newCommandVersion)
        {
            if (newCommandVersion != COMMAND_VERSION) return null;
            return this;
        }

        public uint HighestSupportedCommandVersion
        {
            get { return 1; }
        }
    }
}
