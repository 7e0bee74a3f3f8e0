using System;
using System.Collections.Generic;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
    /// <summary>
    /// The distribution groups of the Exchange user directory.
    /// </summary>
    [Serializable]
    public sealed class ExchangeActiveDirectoryGroupList : List<IExchangeActiveDirectoryGroup>
    {
        public ExchangeActiveDirectoryGroupList()
        {
        }

        public ExchangeActiveDirectoryGroupList(IEnumerable<IExchangeActiveDirectoryGroup> collection)
            : base(collection)
        {
        }
    }
}
