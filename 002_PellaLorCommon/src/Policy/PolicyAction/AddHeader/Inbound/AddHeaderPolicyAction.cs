using System;
using PellaLor.Common.Data;
using PellaLor.Common.Policy.PolicyAction.AddHeader;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader.Inbound
{
	/// <summary>
	/// A policy action that allows an e-mail header to be added to the inbound processed e-mail.
	/// </summary>
	public sealed class AddHeaderPolicyAction : AddHeaderPolicyActionBase
	{
		#region Constants

		/// <summary>
		/// A constant specifying the GUID of this module (which must remain constant after compilation).
		/// </summary>
		internal const string SW_MODULE_GUID = "{2A6CA797-369D-4800-85C4-85B71A5F1785}";

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyAction"/> class.
		/// </summary>
		public AddHeaderPolicyAction()
			: base(new AddHeaderPolicyActionInformationProvider(Plugin.v1.MailDirectionEnum.Inbound, SW_MODULE_GUID))
		{
		}

		#endregion

		#region Overrides of PolicyAction

		/// <summary>
		/// Gets the GUID of the module (which must remain constant after compilation).
		/// </summary>
		/// <value></value>
		public override Guid ModuleGUID
		{
			get
			{
				// Parsed from the constant on every read; the dialog also builds its module list
				// from this constant, so both must stay equal.
				return new Guid(SW_MODULE_GUID);
			}
		}

		#endregion

		#region Overrides of AddHeaderPolicyActionBase

		/// <summary>
		/// Gets the value of the header added to each e-mail indicating the processing direction.
		/// </summary>
		protected override string MailDirectionHeaderValue
		{
			get
			{
				// Written as the value of the direction header on every e-mail this action
				// processes in the inbound direction.
				return "Inbound";
			}
		}

		#endregion
	}
}
