namespace PellaLor.Common.Web.Dialogs
{
	/// <summary>
	/// Marks a dialog that the dialog managers find in the plug-in assemblies (DialogManagerBase) and answer by its name.
	/// </summary>
	public interface IDialog
	{
	}
}
