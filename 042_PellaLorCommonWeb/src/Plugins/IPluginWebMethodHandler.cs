/*
 * Exposes an array of module GUIDs for a plugin web method handler.
 */
using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Plugins
{
	public interface IPluginWebMethodHandler
	{
		Guid[] ModuleGuids { get; }
	}
}
