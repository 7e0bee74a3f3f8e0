/*
 * Writes a user group as a JSON object with two fields, UsergroupID and Name.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON
{
	internal sealed class SimpleUsergroup : IJSONWritableObject
	{
		private readonly IUsergroup _usergroup;

		internal SimpleUsergroup(IUsergroup usergroup)
		{
			_usergroup = usergroup;
		}

		/// <summary>
		/// The ID is read through a cast to IPluginUsergroup. A group that does not implement that
		/// interface throws InvalidCastException here, at serialization, not when the wrapper is
		/// constructed.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("UsergroupID", ((IPluginUsergroup)_usergroup).UsergroupID),
				writer.CreateAttributeSerializer("Name", _usergroup.Name)
			);
		}
	}
}
