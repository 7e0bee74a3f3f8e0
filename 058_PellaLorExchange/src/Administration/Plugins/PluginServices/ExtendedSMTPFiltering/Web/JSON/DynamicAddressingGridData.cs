/*
 * Wraps one user and that user's wildcard address info as a single datagrid row. JsonSerialize
 * writes the row's fields, and CompareTo orders two rows by a column index so
 * DynamicAddressingGridDataResponse can sort them before paging. Both objects are stored as given
 * and read only when serializing or comparing.
 */
using System;
using System.Linq;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON
{
	public sealed class DynamicAddressingGridData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		private readonly IPluginUser _user;
		private readonly ExtendedSMTPFilteringWildcardAddressInfo _wildcardAddressInfo;

		public DynamicAddressingGridData(IPluginUser user, ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo)
		{
			_user = user;
			_wildcardAddressInfo = wildcardAddressInfo;
		}

		#region IJSONWritableObject Members
		/// <summary>
		/// User type and state are written as their integer values, and the wildcard address
		/// collection itself is passed, not its count.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
			// Cannot use WritableObject.JsonSerialize here since we want additional fields to be added to the data surrogate when serializing
				writer.CreateAttributeSerializer("UniqueUserID", _user.UniqueID, true),
				writer.CreateAttributeSerializer("UserType", (int)_user.UserType, true),
				writer.CreateAttributeSerializer("UserState", (int)_user.UserState, true),
				writer.CreateAttributeSerializer("Username", _user.Username, true),
				writer.CreateAttributeSerializer("WildcardEmailAddresses", _wildcardAddressInfo.WildcardEmailAddresses, true)
				);
		}
		#endregion

		/// <summary>
		/// Returns a negative, zero or positive value for ascending order; the caller negates it
		/// for descending.
		/// </summary>
		internal int CompareTo(DynamicAddressingGridData other, int sortColumnIndex)
		{
			switch (sortColumnIndex)
			{
				case 0: // activated, e-mail
					// Masking leaves either the Active flag or zero, so in ascending order users
					// without the flag come before users with it, and other state bits never
					// affect the order.
					var activated1 = _user.UserState & UserStateEnum.Active;
					var activated2 = other._user.UserState & UserStateEnum.Active;
					return activated1.CompareTo(activated2);
				case 1: // activated, PellaLor
					var activatedPellaLor1 = _user.UserState & UserStateEnum.PellaLorActive;
					var activatedPellaLor2 = other._user.UserState & UserStateEnum.PellaLorActive;
					return activatedPellaLor1.CompareTo(activatedPellaLor2);
				case 2:
					return string.Compare(_user.Username, other._user.Username, StringComparison.InvariantCulture);
				case 3:
					// Only the number of wildcard addresses is compared, so two rows with two
					// addresses each tie, whatever the addresses are.
					return _wildcardAddressInfo.WildcardEmailAddresses.Count.CompareTo(other._wildcardAddressInfo.WildcardEmailAddresses.Count);
				default:
					throw new ArgumentOutOfRangeException("Invalid sort column index");
			}
		}
	}
}
