/*
 * Maps a serialized type name and assembly name to a loadable type by rewriting the assembly name
 * with regex rules from one static list. BindToType applies the first rule whose type name matches
 * (or is ANYTYPE) and whose search pattern matches the assembly name, then tries to load the
 * rewritten name. If that yields no type, it falls back to GetType on the unchanged name. GetType
 * splits a "type, assembly" string, applies the first matching rule, and may also swap in the
 * rule's replacement type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// FastSerializationVersionDeserializationBinder
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class FastSerializationVersionDeserializationBinder : SerializationBinder	
	{
		/// <summary>
		/// Static, so rules added once apply to every binder instance and to GetType.
		/// </summary>
		private static readonly VersionDeserializationBinderInformationList _versionConvertionInfo = new VersionDeserializationBinderInformationList();

		/// <summary>
		/// Controls the binding of a serialized object to a type.
		/// </summary>
		/// <param name="assemblyName">Specifies the assembly name of the serialized object.</param>
		/// <param name="typeName">Specifies the type name of the serialized object.</param>
		/// <returns></returns>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = null;
			// Kept so that the fallback starts from the name as it was serialized, not the
			// rewritten one.
			string originalAssemblyName = assemblyName;

			foreach (VersionDeserializationBinderInformation informationItem in VersionConvertionInfo)
			{
				if ((typeName == informationItem.Typename) || (informationItem.Typename == VersionDeserializationBinderInformation.ANYTYPE))
				{
					Regex r = new Regex(informationItem.AssemblyVersionSearchString);
					if (r.Match(assemblyName).Success)
					{
						assemblyName = r.Replace(assemblyName, informationItem.AssemblyVersionReplaceString);
						// Only the first rule whose pattern matches the assembly name is applied;
						// rules added later are not tried.
						break;
					}
				}
			}

			// A load failure becomes null here so that the fallback below still gets a chance.
			try
			{
				type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			}
			catch
			{
				type = null;
			}

			if (type == null)
			{
				// The fallback passes throwOnError as true and, for type-specific rules, loads
				// ReplacementTypename. It throws ArgumentException when no rule matches.
				type = GetType(string.Format("{0}, {1}", typeName, originalAssemblyName), true);
			}

			return type;
		}

		internal static Type GetType(string typeString, bool throwOnError)
		{
			Regex r = new Regex(@"(.*?), (.*?,.*)");
			Match m = r.Match(typeString);

			if (m.Success)
			{
				string typename = m.Groups[1].Value;
				string assname = m.Groups[2].Value;

				foreach (VersionDeserializationBinderInformation informationItem in VersionConvertionInfo)
				{
					if ((typename == informationItem.Typename) || (informationItem.Typename == VersionDeserializationBinderInformation.ANYTYPE))
					{
						r = new Regex(informationItem.AssemblyVersionSearchString);
						if (r.Match(assname).Success)
						{
							// An ANYTYPE rule keeps the serialized type name; a type-specific rule
							// substitutes its ReplacementTypename.
							if (informationItem.Typename == VersionDeserializationBinderInformation.ANYTYPE)
							{
								typeString = typename + ", " + r.Replace(assname, informationItem.AssemblyVersionReplaceString);
							}
							else
							{
								typeString = informationItem.ReplacementTypename + ", " + r.Replace(assname, informationItem.AssemblyVersionReplaceString);
							}

							return Type.GetType(typeString, throwOnError);
						}
					}
				}
			}

			// Reached when the string cannot be split or when no rule both names the type and
			// matches the assembly.
			throw new ArgumentException("Could not load " + typeString);
		}

		/// <summary>
		/// VersionConvertionInfo
		/// </summary>
		public static VersionDeserializationBinderInformationList VersionConvertionInfo
		{
			get
			{
				return _versionConvertionInfo;
			}
		}

		/// <summary>
		/// VersionDeserializationBinderInformationList
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public sealed class VersionDeserializationBinderInformationList : IEnumerable<VersionDeserializationBinderInformation>
		{
			private readonly List<VersionDeserializationBinderInformation> _list = new List<VersionDeserializationBinderInformation>();

			/// <summary>
			/// Adds a rule after the rules already there.
			/// </summary>
			public void Add(VersionDeserializationBinderInformation information)
			{
				// Locking the list serializes concurrent calls to Add, and rules keep the order in
				// which they were added.
				lock (_list)
				{
					_list.Add(information);
				}
			}

			#region IEnumerable<VersionDeserializationBinderInformation> Members

			/// <summary>
			/// Returns an enumerator that iterates through the list.
			/// </summary>
			/// <returns></returns>
			public IEnumerator<VersionDeserializationBinderInformation> GetEnumerator()
			{
				return _list.GetEnumerator();
			}

			#endregion

			#region IEnumerable Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				return _list.GetEnumerator();
			}

			#endregion
		}
	}
}
