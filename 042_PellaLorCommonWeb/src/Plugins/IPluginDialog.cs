/*
 * Extends a dialog with the array of module GUIDs it carries.
 */
using System;

using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Common.Web.Plugins
{
	public interface IPluginDialog : IDialog
	{
		Guid[] ModuleGuids { get; }
	}
}
