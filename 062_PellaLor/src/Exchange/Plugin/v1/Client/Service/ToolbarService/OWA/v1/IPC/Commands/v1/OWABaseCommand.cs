/*
 * Base for the OWA toolbar commands and responses, holding a version number that is serialized
 * ahead of every derived field. Derived classes call these base methods first, so the version is
 * already restored when they read their own fields and can branch on it.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    using System;
    using PellaLor.Common.IO.Serialization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Serializable()]
    public abstract class OWABaseCommand : FastSerializableObject
    {
        #region Private Methods
        /// <summary>
        /// Private, so every derived constructor must pass a version or use the deserialization
        /// constructor, which sets none until DeserializeObjectData runs.
        /// </summary>
        private OWABaseCommand()
        {
        }
        #endregion

        #region Constructor

        protected OWABaseCommand(uint commandVersion) {
            _commandVersion = commandVersion;
        }
        #endregion

        #region Deserialization Ctr Support
        protected OWABaseCommand(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        #region Local variables

        private uint _commandVersion;

        #endregion

        #region FastSerializableObject Implementation

        public override void SerializeObjectData(SerializationWriter writer) {

            writer.Write(_commandVersion);

        }

        public override void DeserializeObjectData(SerializationReader reader) {
            _commandVersion = reader.ReadUInt32();
        }

        #endregion

        #region Public properties

        public uint CommandVersion {
            get { return _commandVersion; }
        }

        #endregion
    }
}
