/*
 * Contract that turns a text into the language with the given numeric ID.
 */
namespace PellaLor.Enterprise
{
	public interface ITranslatable
	{
		string Translate(string text, int toLangID);
	}
}
