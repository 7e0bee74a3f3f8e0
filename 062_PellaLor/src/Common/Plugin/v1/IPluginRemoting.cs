/*
 * Invokes a named method with arguments on a plugin module identified by GUID.
 */
using System;
using System.Runtime.InteropServices;


namespace PellaLor.Common.Plugin.v1
{
	[ComVisible(false)]
	public interface IPluginRemoting
	{
		object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected);
	}
}
