using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common
{
	/// <summary>
	/// A module of the product that is no plug-in of its own (a user directory …): it is named and
	/// told apart as a plug-in module is, by its module GUID.
	/// </summary>
	public interface IModule : IPluginModule
	{
	}
}
