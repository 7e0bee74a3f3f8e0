namespace PellaLor.Common.PluginService.Pop3Connector.Resources.Text
{
	/// <summary>
	/// The names the POP3 connector's administration controls give the texts of <see cref="Pop3TextResource"/>.
	/// </summary>
	internal enum Pop3TextResources
	{
		CreateNewMailbox = Pop3TextResource.ButtonCreateNewMailbox,
		Username = Pop3TextResource.DataGridHeaderUsername,
		Fullname = Pop3TextResource.DataGridHeaderFullname,
		RetrievalEnqueued = Pop3TextResource.LabelRetrievalCommenced
	}
}
