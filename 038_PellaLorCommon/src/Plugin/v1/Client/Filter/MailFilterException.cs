using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// An error of a mail filter, naming the filter (its module GUID) it happened in.
    /// </summary>
    [Serializable]
    public class MailFilterException : Exception
    {
        private readonly Guid _moduleGuid;

        public MailFilterException(Guid moduleGuid, string message)
            : base(message)
        {
            _moduleGuid = moduleGuid;
        }

        public MailFilterException(Guid moduleGuid, string message, Exception innerException)
            : base(message, innerException)
        {
            _moduleGuid = moduleGuid;
        }

        protected MailFilterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _moduleGuid = (Guid)info.GetValue("ModuleGuid", typeof(Guid));
        }

        /// <summary>
        /// The module GUID of the filter the error happened in.
        /// </summary>
        public Guid ModuleGuid
        {
            get { return _moduleGuid; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ModuleGuid", _moduleGuid);
        }
    }
}
