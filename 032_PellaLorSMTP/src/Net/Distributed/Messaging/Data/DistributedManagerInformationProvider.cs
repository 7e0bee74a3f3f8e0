/*
 * Supplies fixed settings for the distributed messaging data layer: the solution is always
 * reported as supported, and the database logical name is a constant.
 */
using System;
using PellaLor.Common;

namespace PellaLor.SMTP.Net.Distributed.Messaging.Data
{
    internal static class DistributedManagerInformationProvider
    {
        internal static Boolean IsSupportedBySolution
        {
            get
            {
                return true;
            }
        }

        internal static String DatabaseLogicalName
        {
            get
            {
                return "SmgDistributed";
            }
        }
    }
}
