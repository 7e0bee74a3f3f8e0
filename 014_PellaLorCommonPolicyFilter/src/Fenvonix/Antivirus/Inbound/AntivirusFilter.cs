/*
 * Inbound antivirus filter: one static information provider for externally received mail, bound to
 * this module's GUID and handed to the base class.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Inbound
{
	public sealed class AntivirusFilter : AntivirusFilterBase
	{
		internal static readonly Guid MODULE_GUID		= new Guid(@"{A2239AA9-A649-482f-BA0D-E982C02B606F}");
		internal const String SW_MODULE_GUID			= @"{A2239AA9-A649-482f-BA0D-E982C02B606F}";

		/// <summary>
		/// Static field initializers run in textual order, so this must stay below MODULE_GUID;
		/// otherwise it would capture Guid.Empty.
		/// </summary>
		private static readonly AntivirusFilterInformationProvider _informationProvider	= new AntivirusFilterInformationProvider(MailDirectionEnum.RecievedExternally, MODULE_GUID);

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
