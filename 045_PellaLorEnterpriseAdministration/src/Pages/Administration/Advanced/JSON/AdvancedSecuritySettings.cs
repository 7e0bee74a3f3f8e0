/*
 * Carries the Active Directory group list and the two lists of default administrator group IDs,
 * and converts them to and from JSON under three fixed keys. The parameterless constructor starts
 * every list empty. JsonDeserialize stores each list the reader supplies, then swaps any null for
 * an empty list, so neither of these two paths leaves a property null.
 */
#region

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using System;
using System.Collections.Generic;

#endregion

namespace PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON
{
	public sealed class AdvancedSecuritySettings : IJSONSerializableObject
	{	
		public AdvancedSecuritySettings() : this(new List<EnterpriseActiveDirectoryGroup>(), new List<Guid>(), new List<Guid>())
		{
		}
		
		/// <summary>
		/// Stores the given list references as they are, so later changes to those lists show
		/// through the properties; null arguments are kept as null.
		/// </summary>
		public AdvancedSecuritySettings(List<EnterpriseActiveDirectoryGroup> activeDirectoryGroups, 
		                                List<Guid> defaultSolutionAdministratorGroups, 
		                                List<Guid> defaultUsergroupAdministratorGroups)
		{
			_activeDirectoryGroups = activeDirectoryGroups;
			_defaultSolutionAdministratorGroups = defaultSolutionAdministratorGroups;
			_defaultUsergroupAdministratorGroups = defaultUsergroupAdministratorGroups;
		}
		
		/// <summary>
		/// Returns the stored list itself, so callers can add or remove entries in place.
		/// </summary>
		public List<EnterpriseActiveDirectoryGroup> ActiveDirectoryGroups
		{
			get
			{
				return _activeDirectoryGroups;
			}
		}

		public List<Guid> DefaultSolutionAdministratorGroups
		{
			get
			{
				return _defaultSolutionAdministratorGroups;
			}
		}
		
		public List<Guid> DefaultUsergroupAdministratorGroups
		{
			get
			{
				return _defaultUsergroupAdministratorGroups;
			}
		}
		
		private List<EnterpriseActiveDirectoryGroup> _activeDirectoryGroups;
		private List<Guid> _defaultSolutionAdministratorGroups;
		private List<Guid> _defaultUsergroupAdministratorGroups;

		/// <summary>
		/// The three key strings here must match those in JsonDeserialize character for character,
		/// or a value written by one will not be read back by the other.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("ActiveDirectoryGroups", _activeDirectoryGroups),
				writer.CreateAttributeSerializer("DefaultSolutionAdministratorGroups", _defaultSolutionAdministratorGroups),
				writer.CreateAttributeSerializer("DefaultUsergroupAdministratoGroups", _defaultUsergroupAdministratorGroups));
		}

		/// <summary>
		/// Each callback replaces the whole list with the one the reader built, rather than merging
		/// into the list already held.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer<EnterpriseActiveDirectoryGroup>("ActiveDirectoryGroups",
				                                                                   v => { _activeDirectoryGroups = v; }),
				reader.CreateAttributeDeserializer<Guid>("DefaultSolutionAdministratorGroups",
				                                                                   v => { _defaultSolutionAdministratorGroups = v; }),
				reader.CreateAttributeDeserializer<Guid>("DefaultUsergroupAdministratoGroups",
				                                                                   v => { _defaultUsergroupAdministratorGroups = v; }));
			
			// An absent key may leave a list null. Each list is set to empty in that case.
			if (_activeDirectoryGroups == null)
			{
				_activeDirectoryGroups = new List<EnterpriseActiveDirectoryGroup>(0);
			}
			
			if (_defaultSolutionAdministratorGroups == null)
			{
				_defaultSolutionAdministratorGroups = new List<Guid>(0);
			}
			
			if (_defaultUsergroupAdministratorGroups == null)
			{
				_defaultUsergroupAdministratorGroups = new List<Guid>(0);
			}
		}
	}
}
