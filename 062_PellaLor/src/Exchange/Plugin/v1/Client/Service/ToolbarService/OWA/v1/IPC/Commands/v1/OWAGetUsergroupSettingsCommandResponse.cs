/*
 * Version 1 response carrying a user group's logo bytes, logo URL, message and message URL, with
 * the logo written behind a presence flag.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.IO.Serialization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Serializable()]
    public sealed class OWAGetUsergroupSettingsCommandResponse : OWABaseCommand, IOWAGetUsergroupSettingsCommandResponse
    {
        #region Constructors
        public OWAGetUsergroupSettingsCommandResponse()
            : base(1)
        {
        }
        #endregion

        #region Deserialization Ctr Support

        private OWAGetUsergroupSettingsCommandResponse(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        #region Variables
        private byte[] _logo = null;
        private string _logoUrl = null;
        private string _message = null;
        private string _messageUrl = null;
        #endregion

        #region FastSerializableObject Implementation

        /// <summary>
        /// A null logo writes false and nothing else, while a present logo writes true and then the
        /// array. With no logo the layout is: version, false, logo URL, message, message URL.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);

            if (_logo != null)
            {
                writer.Write(true);
                writer.Write<byte>(_logo);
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

            // A false flag skips the array and leaves _logo at its initial null. The three strings
            // follow in the order they were written.
            if (reader.ReadBoolean())
            {
                _logo = reader.ReadByteArray();
            }

            _logoUrl = reader.ReadString();
            _message = reader.ReadString();
            _messageUrl = reader.ReadString();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the stored array itself, not a copy.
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
        #endregion

    }
}
