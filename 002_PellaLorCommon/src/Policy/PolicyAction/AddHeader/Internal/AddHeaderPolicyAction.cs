using System;
using PellaLor.Common.Data;
using PellaLor.Common.Policy.PolicyAction.AddHeader;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader.Internal
{
	/// <summary>
	/// A policy action that allows an e-mail header to be added to the internal processed e-mail.
	/// </summary>
	public sealed class AddHeaderPolicyAction : AddHeaderPolicyActionBase
	{
		#region Constants

		/// <summary>
		/// A constant specifying the GUID of this module (which must remain constant after compilation).
		/// </summary>
		internal const string SW_MODULE_GUID = "{F09431BB-69C8-4836-89AE-2023C23B4A17}";

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyAction"/> class.
		/// </summary>
		public AddHeaderPolicyAction()
			: base(new AddHeaderPolicyActionInformationProvider(Plugin.v1.MailDirectionEnum.Internal, SW_MODULE_GUID))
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
				// processes in the internal direction.
				return "Internal";
			}
		}

		#endregion
	}
}
