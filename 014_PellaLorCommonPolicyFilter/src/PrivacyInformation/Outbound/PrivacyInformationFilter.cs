/*
 * Registers the outbound variant of the privacy information filter by giving the base class a
 * provider for outbound mail built from the same GUID string that ModuleGUID parses.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Outbound {
public sealed class PrivacyInformationFilter : PrivacyInformationFilterBase {
	internal const string SW_MODULE_GUID = "{D24F8CE9-C902-4D95-9F82-EE02707416E2}";

	public PrivacyInformationFilter(): base(new PrivacyInformationFilterInformationProvider(
		global::PellaLor.Common.Plugin.v1.MailDirectionEnum.Outbound,
		SW_MODULE_GUID)) {
	}

	public override global::System.Guid ModuleGUID {
		get {
			return new global::System.Guid(SW_MODULE_GUID);
		}
	}
}
}
