/*
 * Outbound antivirus filter: one static information provider for mail sent to external recipients,
 * bound to this module's GUID and handed to the base class.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Outbound
{
	public sealed class AntivirusFilter : AntivirusFilterBase
	{
		internal static readonly Guid MODULE_GUID		= new Guid(@"{1FAEE5FC-F040-4ABF-9C1C-80FB7D140D33}");
		internal const String SW_MODULE_GUID			= @"{1FAEE5FC-F040-4ABF-9C1C-80FB7D140D33}";

		/// <summary>
		/// Static field initializers run in textual order, so this must stay below MODULE_GUID;
		/// otherwise it would capture Guid.Empty.
		/// </summary>
		private static readonly AntivirusFilterInformationProvider _informationProvider	= new AntivirusFilterInformationProvider(MailDirectionEnum.SentToExternal, MODULE_GUID);

		public AntivirusFilter() : base(_informationProvider)
		{
			// Do nothing
		}

		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}
	}
}
