/*
 * Base for the IPC command and response objects, holding the version number each one carries. It
 * serializes only that uint, so derived classes call the base first and then append their own
 * fields; readers can then check CommandVersion before reading fields that depend on the version.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public abstract class OWABaseCommand : FastSerializableObject
    {
        private uint _commandVersion = 0;

        /// <summary>
        /// Being private, it forces derived classes to pass a version explicitly.
        /// </summary>
        private OWABaseCommand() { }

        protected OWABaseCommand(uint commandVersion)
        {
            _commandVersion = commandVersion;
        }

        protected OWABaseCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_commandVersion);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _commandVersion = reader.ReadUInt32();
        }

        public uint CommandVersion
        {
            get { return _commandVersion; }
        }
    }
}
