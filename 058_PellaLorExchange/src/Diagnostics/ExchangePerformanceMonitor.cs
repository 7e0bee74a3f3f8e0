/*
 * Plugs the plain PerformanceCounterContainer, built from the given list of Guid and name pairs,
 * into the enterprise performance monitor; all other monitoring behaviour is inherited.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Exchange;

namespace PellaLor.Exchange.Diagnostics
{
    internal sealed class ExchangePerformanceMonitor : EnterprisePerformanceMonitor
    {
        public ExchangePerformanceMonitor()
            : base()
        {
        }

        protected override PerformanceCounterContainer CreatePerformanceCounterContainer(List<IPair<Guid, string>> filterInfo)
        {
            return new PerformanceCounterContainer(filterInfo);
        }
    }
}
