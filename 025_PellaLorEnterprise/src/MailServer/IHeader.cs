namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IHeader.
	/// </summary>
	public interface IHeader
	{
		string Key{get;}
		string Value{get;}
		/// <summary>
		/// When true, the header is written into the stored .eml as well.
		/// </summary>
		bool WriteEml{get;}
	}
}
