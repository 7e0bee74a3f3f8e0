/*
 * Request asking, for one sid, whether filtering applies; on the wire it is the base version
 * followed by the sid string. Only version 1 exists: ConvertVersion returns this instance for 1
 * and null for any other number, and HighestSupportedCommandVersion reports 1.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public sealed class OWAIsFilteredCommand : OWABaseCommand, IOWAIsFilteredCommand
    {
        private const uint COMMAND_VERSION = 1;

        private string _sid;

        /// <summary>
        /// The parameterless form leaves the sid null until DeserializeObjectData fills it.
        /// </summary>
        public OWAIsFilteredCommand() : base(COMMAND_VERSION) { }

        public OWAIsFilteredCommand(string sid) : base(COMMAND_VERSION)
        {
            _sid = sid;
        }

        private OWAIsFilteredCommand(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_sid);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _sid = reader.ReadString();
        }

        public string Sid
        {
            get { return _sid; }
        }

        public IOWACommand ConvertVersion(uint newCommandVersion)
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
