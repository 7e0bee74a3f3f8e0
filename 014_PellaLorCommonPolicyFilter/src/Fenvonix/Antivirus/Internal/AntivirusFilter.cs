/*
 * Internal-mail antivirus filter: one static information provider for internal mail, bound to this
 * module's GUID and handed to the base class.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Internal
{
	public sealed class AntivirusFilter : AntivirusFilterBase
	{
		internal static readonly Guid MODULE_GUID		= new Guid(@"{87DFE133-827C-4B4F-8AE8-73F4858CC7C9}");
		internal const String SW_MODULE_GUID			= @"{87DFE133-827C-4B4F-8AE8-73F4858CC7C9}";

		/// <summary>
		/// Static field initializers run in textual order, so this must stay below MODULE_GUID;
		/// otherwise it would capture Guid.Empty.
		/// </summary>
		private static readonly AntivirusFilterInformationProvider _informationProvider	= new AntivirusFilterInformationProvider(MailDirectionEnum.Internal, MODULE_GUID);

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
