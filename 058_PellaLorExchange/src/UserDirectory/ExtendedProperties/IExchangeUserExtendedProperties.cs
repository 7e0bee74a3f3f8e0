namespace PellaLor.Exchange.UserDirectory.ExtendedProperties
{
	/// <summary>
	/// The settings that a mailbox keeps for the way it is reached (Exchange Web Services or the Exchange OLE DB
	/// provider): where its mails are moved to and the junk e-mail rule's stamp.
	/// </summary>
	public interface IExchangeUserExtendedProperties
	{
		/// <summary>
		/// Duplicates these settings into new ones without keeping references to these.
		/// </summary>
		IExchangeUserExtendedProperties Clone();
	}
}
