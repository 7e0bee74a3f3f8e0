/*
 * Holds the JSON body for creating a new policy action range. It carries the target policy, the
 * bounds, the action type, the mail direction and how the new range's settings are seeded, plus a
 * source range when copying. Unlike the configure request it has no range identifier, since the
 * range does not exist yet.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Policy.PolicyAction;
using BackendPlugin = PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of request data.
	/// </summary>
	public sealed class PolicyActionRangeCreateRequestData : IJSONReadableObject
	{
		private Guid _policyGuid;
		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		private int _rangeMin;
		internal int RangeMin
		{
			get { return _rangeMin; }
		}

		private int _rangeMax;
		internal int RangeMax
		{
			get { return _rangeMax; }
		}

		private PolicyRangeCopyOptionsTypeEnum _copyOptionsType;
		internal PolicyRangeCopyOptionsTypeEnum CopyOptionsType
		{
			get { return _copyOptionsType; }
		}

		private PolicyActionTypeEnum _policyActionType;
		internal PolicyActionTypeEnum PolicyActionType
		{
			get { return _policyActionType; }
		}

		private BackendPlugin.MailDirectionEnum _mailDirection;
		internal BackendPlugin.MailDirectionEnum MailDirection
		{
			get { return _mailDirection; }
		}

		private Guid _copyRangeGuid;
		internal Guid CopyRangeGuid
		{
			get { return _copyRangeGuid; }
		}

		#region IJSONReadableObject Members

		public void JsonDeserialize(JsonReader reader)
		{
			// An omitted CopyOptionsType defaults to 2, which is CopyFromExisting. A body that
			// leaves it out must therefore send CopyRangeGuid in order to validate.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { this._policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("CopyRangeGuid", delegate(Guid v) { this._copyRangeGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("PolicyActionType", delegate(int v) { this._policyActionType = (PolicyActionTypeEnum)v; }, 1, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { this._mailDirection = (BackendPlugin.MailDirectionEnum)v; }, 1, true),
				reader.CreateAttributeDeserializer("CopyOptionsType", delegate(int v) { this._copyOptionsType = (PolicyRangeCopyOptionsTypeEnum)v; }, 2, true),
				reader.CreateAttributeDeserializer("RangeMin", delegate(int v) { this._rangeMin = v; }, 0, true),
				reader.CreateAttributeDeserializer("RangeMax", delegate(int v) { this._rangeMax = v; }, 100, true)
				);
		}

		#endregion


		/// <summary>
		/// Checks for a policy identifier and for bounds with 0 &lt;= min &lt;= max &lt;= 100. A
		/// source range is required only for CopyFromExisting. For example, CopyFromDefault with an
		/// empty CopyRangeGuid passes and CopyFromExisting with it empty fails, while
		/// CopyFromFilter needs no source range either.
		/// </summary>
		internal bool Validate()
		{
			return _policyGuid != Guid.Empty &&
				_rangeMin >= 0 && _rangeMin <= _rangeMax && _rangeMax <= 100 &&
				(_copyOptionsType != PolicyRangeCopyOptionsTypeEnum.CopyFromExisting || _copyRangeGuid != Guid.Empty);
		}
	}
}
