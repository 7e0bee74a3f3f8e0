using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using PellaLor.Common.Data;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// What the settings of the activity and exception logs have in common (the tools' own logs set them through this
    /// type): whether the log writes, and whether its old files are deleted. Each log's settings serialize them.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public abstract class BaseSettings : Settings
    {
        public bool Enabled = false;
        public bool AutoDelete = true;

        protected BaseSettings()
        {
        }

        // FastSerializableObject binary serialization constructor
        protected BaseSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
