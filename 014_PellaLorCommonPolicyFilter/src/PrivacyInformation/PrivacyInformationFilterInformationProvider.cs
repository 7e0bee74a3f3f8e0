/*
 * Describes the privacy information filter to the plugin host: its default settings, its ordering,
 * its localized title and description, and the kinds of result it can produce. The direction-aware
 * internal constructor is the one the direction-specific filters use. The other constructors
 * rebuild an instance from a SerializationReader or through the runtime serialization pattern. The
 * clean-type defaults come from the constants in PrivacyInformationFilterSettings, and the
 * direction passed in selects which one applies.
 */
using global::System;
using global::System.Runtime.Serialization;
using global::System.Windows.Forms;
using global::PellaLor.Common;
using global::PellaLor.Common.IO.Serialization;
using global::PellaLor.Common.Plugin.v1;
using global::PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation {
[Serializable]
public sealed class PrivacyInformationFilterInformationProvider : MailFilterInformationProviderBase {
	public PrivacyInformationFilterInformationProvider() {
	}

	internal PrivacyInformationFilterInformationProvider(MailDirectionEnum mailDirection, global::System.String filterGuid)
		: base(mailDirection, filterGuid) {
	}

	public PrivacyInformationFilterInformationProvider(SerializationReader reader)
		: base(reader) {
	}

	/// <summary>
	/// This has the (SerializationInfo, StreamingContext) signature that runtime serialization of a
	/// [Serializable] type calls through reflection, so it works even though it is private.
	/// </summary>
	private PrivacyInformationFilterInformationProvider(global::System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context) {
	}

	public override IMailFilterSettings CreateDefaultGlobalSettings() {
		PrivacyInformationFilterSettings settings = new PrivacyInformationFilterSettings();
		// The default action depends on the direction this provider serves. An outbound provider,
		// for example, gets DeleteEmail.
		settings.CleanType = GetDefaultCleanType(this.SupportedMailDirection);
		return settings;
	}

	public sealed override int DefaultFilterOrder {
		get {
			// This is the same number as PrivacyInformationFilterSettings.DEFAULT_FILTER_ORDER,
			// but it is a separate literal, so changing one does not change the other.
			return 600;
		}
	}

	public override string GetMailFilterTitle(int languageID) {
		return PrivacyInformationFilterTextResource.GetText(languageID, PrivacyInformationFilterTextResource.TextIDModuleFullName);
	}

	public override string GetMailFilterDescription(int languageID) {
		return PrivacyInformationFilterTextResource.GetText(languageID, PrivacyInformationFilterTextResource.TextIDModuleDescription);
	}

	/// <summary>
	/// Maps Inbound to LeaveEmailIntact, Internal to ReplaceContentWithSafeContent and Outbound to
	/// DeleteEmail. Any other direction value throws InvalidOperationException, so a new direction
	/// needs its own case here.
	/// </summary>
	internal static PrivacyInformationFilterSettings.CleanTypeEnum GetDefaultCleanType(MailDirectionEnum mailDirection) {
		switch (mailDirection) {
		case MailDirectionEnum.Inbound: return PrivacyInformationFilterSettings.DEFAULT_INBOUND_CLEANTYPE;
		case MailDirectionEnum.Internal: return PrivacyInformationFilterSettings.DEFAULT_INTERNAL_CLEANTYPE;
		case MailDirectionEnum.Outbound: return PrivacyInformationFilterSettings.DEFAULT_OUTBOUND_CLEANTYPE;
		default: throw new InvalidOperationException("Not a valid mail direction");
		}
	}

	public sealed override MailFilterProcessingResultTypeEnum ProcessingResultTypes {
		get {
			// The three flags are combined with a bitwise OR into one mask of the outcomes this
			// filter may report.
			return (MailFilterProcessingResultTypeEnum.Allowed |
				MailFilterProcessingResultTypeEnum.Email |
				MailFilterProcessingResultTypeEnum.Disinfected);
		}
	}
}
}
