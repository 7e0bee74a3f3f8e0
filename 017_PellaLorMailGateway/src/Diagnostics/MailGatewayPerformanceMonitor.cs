/*
 * Plugs the gateway's counter container into the enterprise performance monitor; the only change
 * is which container the monitor creates.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewayPerformanceMonitor

	internal sealed class MailGatewayPerformanceMonitor: EnterprisePerformanceMonitor
	{	
		#region Constructors

		public MailGatewayPerformanceMonitor() : base()
		{
		}

		#endregion


		#region PerformanceMonitor overrides

		/// <summary>
		/// Passes the filter list unchanged to the container's base constructor.
		/// </summary>
		protected override PerformanceCounterContainer CreatePerformanceCounterContainer(List<IPair<Guid, string>> filterInfo)
		{
			return new MailGatewayPerformanceCounterContainer(filterInfo);
		}
		
		#endregion
	}
	
	#endregion
}
