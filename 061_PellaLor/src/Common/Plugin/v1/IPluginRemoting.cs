using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// Defines the interface for the IPluginRemoting interface
	/// </summary>
	[ComVisible(false)]
	public interface IPluginRemoting
	{
		/// <summary>
		/// Initialices invokation of a remote method on the Plugin.
		/// </summary>
		/// <param name="moduleGUID">The Plugin GUID</param>
		/// <param name="methodName">The name of the method to be invoked</param>
		/// <param name="parameters">An array of parameters</param>
		/// <param name="returnValueExpected">True if a return value is required</param>
		/// <returns>The object returned from the beforementioned method</returns>
		object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected);
	}
}
