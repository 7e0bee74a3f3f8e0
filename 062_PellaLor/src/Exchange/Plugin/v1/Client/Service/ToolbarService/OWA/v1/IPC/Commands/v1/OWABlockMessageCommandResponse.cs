/*
 * Version 1 response to a block-message request, carrying the ID of the folder the messages were
 * moved from.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.IO.Serialization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Serializable()]
    public class OWABlockMessageCommandResponse : OWABaseCommand, IOWABlockMessageCommandResponse
    {
        #region Constructors
        public OWABlockMessageCommandResponse()
            : base(1)
        {
        }
        #endregion

        #region Deserialization Ctr Support

        protected OWABlockMessageCommandResponse(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        #region FastSerializableObject Implementation

        /// <summary>
        /// Reads the single string from the position SerializeObjectData writes it, right after the
        /// base version.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _moveFromFolderID = reader.ReadString();
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_moveFromFolderID);
        }
        #endregion

        #region Variables
        private string _moveFromFolderID = null;
        #endregion

        #region Public Properties
        /// <summary>
        /// There is no setter, so in this class only DeserializeObjectData fills it; a newly
        /// constructed response returns null.
        /// </summary>
        public string MoveFromFolderID
        {
            get { return _moveFromFolderID; }
        }
        #endregion
    }
}
