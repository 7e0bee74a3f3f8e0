/*
 * Text resource web method handler that adds no entries of its own: its map override only calls
 * the base implementation, and its constructor is internal.
 */
using System.Collections.Generic;

using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.MailGateway.Administration.Resources.Text;

namespace PellaLor.MailGateway.Administration.WebMethods
{
	public class MailGatewayTextResourceWebMethodHandler : BaseTextResourceWebMethodHandler
	{
		internal MailGatewayTextResourceWebMethodHandler() { }

		protected override void InitializeTextResourceMap(Dictionary<string, string[]> textResourceMap)
		{
			base.InitializeTextResourceMap(textResourceMap);
		}
	}
}
