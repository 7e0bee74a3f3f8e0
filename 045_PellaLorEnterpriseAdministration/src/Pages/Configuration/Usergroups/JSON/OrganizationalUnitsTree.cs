using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory.LDAP;
using System.Text;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON
{
	/// <summary>
	/// Arranges directory units into a tree from their ADS paths, for example
	/// "ou=Sales,ou=EU,dc=corp,dc=com". The result depends on input order: a unit is attached under
	/// the deepest node that already exists, so parents should come before their children.
	/// </summary>
	public sealed class OrganizationalUnitsTree : IJSONWritableObject
	{
		private readonly List<OrganizationalUnitsNode> _root;

		internal OrganizationalUnitsTree(List<ActiveDirectoryUnitInformation> list)
		{
			_root = new List<OrganizationalUnitsNode>();
			
			foreach(ActiveDirectoryUnitInformation unitInfo in list) {
				AddNodeToTree(unitInfo, _root);
			}
		}

		private static void AddNodeToTree(ActiveDirectoryUnitInformation unitInfo, List<OrganizationalUnitsNode> root)
		{
			StringBuilder adsPath = new StringBuilder(64);
			Stack<string> ouList = new Stack<string>();

			string fullName = unitInfo.AdsPath;

			// Collects the dc= parts in order to form the domain path ("dc=corp,dc=com"). The ou=
			// parts are pushed onto a stack so that they pop from outermost to innermost (EU
			// first, then Sales). Matching is case-sensitive, so "DC=" or "OU=" parts are ignored.
			foreach (string item in fullName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (item.StartsWith("dc=", StringComparison.InvariantCulture)) // Top domain
				{
					if (adsPath.Length != 0)
					{
						adsPath.Append(',');
					}

					adsPath.Append(item);
					continue;
				}

				if (item.StartsWith("ou=", StringComparison.InvariantCulture)) // Organizational unit
				{
					ouList.Push(item);
				}
			}

			OrganizationalUnitsNode foundNode = null;
			int numRootNodes = root.Count;

			// Looks for an existing node whose path equals the bare domain path. If there is none,
			// the unit becomes a new root node, regardless of its OUs.
			for (int i = 0; i != numRootNodes; ++i)
			{
				foundNode = root[i].FindByValue(adsPath.ToString());

				if (foundNode != null)
				{
					break;
				}
			}

			if (foundNode == null)
			{
				foundNode = new OrganizationalUnitsNode(unitInfo);
				root.Add(foundNode);
				return;
			}

			// Prepends one OU at a time, going one level deeper each time: "ou=EU,dc=corp,dc=com",
			// then "ou=Sales,ou=EU,...". The unit is attached at the first level that has no node
			// yet, and each unit adds at most one node. A unit whose full path already exists adds
			// nothing.
			while (ouList.Count != 0)
			{
				string ou = ouList.Pop();

				adsPath.Insert(0, ou + ",");

				OrganizationalUnitsNode newNode = foundNode.FindByValue(adsPath.ToString());
				
				if (newNode == null)
				{
					newNode = new OrganizationalUnitsNode(unitInfo);
					foundNode.AddChild(newNode);
					return;
				}
				else
				{
					foundNode = newNode;
				}
			}
		}

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("OrganizationalUnits", _root)
			);
		}

		/// <summary>
		/// Nested class for the LDAP tree.
		/// </summary>
		private sealed class OrganizationalUnitsNode : IJSONWritableObject
		{
			// The LDAP information pertaining to this tree-node. May be null if this is part of a top-node.
			//
			private readonly ActiveDirectoryUnitInformation _value;

			// The children of this node.
			//
			private readonly List<OrganizationalUnitsNode> _children;

			/// <summary>
			/// Contruct a new OrganizationalUnitsNode.
			/// </summary>
			/// <param name="value">The value of the node.</param>
			internal OrganizationalUnitsNode(ActiveDirectoryUnitInformation value)
			{
				_value = value;
				_children = new List<OrganizationalUnitsNode>();
			}

			/// <summary>
			/// Add a child node to this node.
			/// </summary>
			/// <param name="node">The child to insert into the node-tree.</param>
			internal void AddChild(OrganizationalUnitsNode node)
			{
				_children.Add(node);
			}

			/// <summary>
			/// Find a node by adsPath by this node or any nodes below it.
			/// </summary>
			/// <param name="adsPath">AdsPath to find</param>
			/// <returns>Null if node could not be found. Otherwise, the node with the same adsPath.</returns>
			internal OrganizationalUnitsNode FindByValue(string adsPath)
			{
				if (_value != null && _value.AdsPath.Equals(adsPath))
				{
					return this;
				}

				foreach (OrganizationalUnitsNode childNode in _children)
				{
					OrganizationalUnitsNode childFoundNode = childNode.FindByValue(adsPath);

					if (childFoundNode != null)
					{
						return childFoundNode;
					}
				}

				return null;
			}

			public void JsonSerialize(JsonWriter writer) 
			{
				writer.Serialize(
					writer.CreateAttributeSerializer("OU", _value),
					writer.CreateAttributeSerializer("Children", _children)
				);
			}
		}
	}
}
