namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for ITranslatable.
	/// </summary>
	public interface ITranslatable
	{
		/// <summary>
		/// toLangID is an integer language ID, the same kind of value as the languageLCID
		/// parameters in IUpdater.
		/// </summary>
		string Translate(string text, int toLangID);
	}
}
