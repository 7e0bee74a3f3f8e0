#region Imports

using System;
using System.Collections.Generic;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// The quarantine list of a user.
    /// </summary>
    [Serializable]
    public sealed class QuarantinedEmailInfoList : List<QuarantinedEmailInfo>
    {
        public QuarantinedEmailInfoList()
        {
        }

        public QuarantinedEmailInfoList(int capacity)
            : base(capacity)
        {
        }
    }
}
