using System;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// A MIME media type, "type/subtype", kept in lower case.
    /// </summary>
    [Serializable]
    public sealed class MediaType
    {
        private readonly string _type;
        private readonly string _subType;

        /// <summary>
        /// From "type/subtype"; a value without '/' is the type with an empty subtype.
        /// </summary>
        public MediaType(string mediaType)
        {
            mediaType = (mediaType ?? String.Empty).Trim();
            int slash = mediaType.IndexOf('/');
            _type = (slash == -1 ? mediaType : mediaType.Substring(0, slash)).Trim().ToLowerInvariant();
            _subType = (slash == -1 ? String.Empty : mediaType.Substring(slash + 1)).Trim().ToLowerInvariant();
        }

        public MediaType(string type, string subType)
        {
            _type = type.ToLowerInvariant();
            _subType = subType.ToLowerInvariant();
        }

        public string Type
        {
            get { return _type; }
        }

        public string SubType
        {
            get { return _subType; }
        }

        public override string ToString()
        {
            return _type + "/" + _subType;
        }
    }
}
