/*
 * Holds one redirect rule: a pattern tested against requested assembly names, and a pattern naming
 * the loaded assembly to use instead.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
	[ComVisible(false)]
	public sealed class AssemblyBindingRedirectInformation
	{
		public readonly string AssemblySearchString;
		public readonly string AssemblyRedirectName;

		public AssemblyBindingRedirectInformation(string assemblySearchString, string assemblyRedirectName)
		{
			AssemblySearchString = assemblySearchString;
			AssemblyRedirectName = assemblyRedirectName;
		}
		/// <summary>
		/// The assembly's full name becomes the redirect pattern, which the loader compiles as a
		/// regular expression.
		/// </summary>
		public AssemblyBindingRedirectInformation(string assemblySearchString, Assembly assemblyRedirect) : this(assemblySearchString, assemblyRedirect.FullName)
		{
        }
    }
}
