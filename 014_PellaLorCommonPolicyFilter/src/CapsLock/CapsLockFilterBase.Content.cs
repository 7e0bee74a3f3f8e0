using System;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CapsLock
{
	/// <summary>
	/// The counting of words in capital letters.
	/// </summary>
	public abstract partial class CapsLockFilterBase
	{
		/// <summary>
		/// Counts the words of the text and those written in capital letters. A word is a run of
		/// letters, digits and apostrophes that holds a letter; it is in caps when it has at least
		/// two letters and none of them is lower case (so "I" and "A" are not shouting). The text
		/// is unwanted when it has at least the minimum number of words of the settings and the
		/// percentage of words in caps reaches the percentage of the settings.
		/// </summary>
		/// <param name="content">The text to analyse.</param>
		/// <param name="result">Unwanted or Accepted.</param>
		/// <param name="numberOfWordsInCaps">The number of words in caps.</param>
		/// <param name="numberOfWords">The number of words.</param>
		/// <param name="percentageInCaps">The percentage of the words that are in caps.</param>
		private void FilterContent(string content, out sw_common_plugin_client_filter.MailFilterResponseEnum result, out int numberOfWordsInCaps, out int numberOfWords, out float percentageInCaps)
		{
			CapsLockFilterSettings settings = _settings;
			numberOfWordsInCaps = 0;
			numberOfWords = 0;

			if(!string.IsNullOrEmpty(content))
			{
				int letters = 0;
				bool lowerCase = false;
				for(int i = 0; i <= content.Length; i++)
				{
					char c = i < content.Length ? content[i] : ' ';
					if(char.IsLetterOrDigit(c) || c == '\'')
					{
						if(char.IsLetter(c))
						{
							letters++;
							lowerCase |= char.IsLower(c);
						}
						continue;
					}

					// The end of a word
					if(letters != 0)
					{
						numberOfWords++;
						if(letters > 1 && !lowerCase)
							numberOfWordsInCaps++;
					}
					letters = 0;
					lowerCase = false;
				}
			}

			percentageInCaps = numberOfWords == 0 ? 0f : 100f * numberOfWordsInCaps / numberOfWords;

			if(numberOfWords != 0 && numberOfWords >= settings.MinimumNumberOfWords && percentageInCaps >= settings.MinimumPercentage)
				result = sw_common_plugin_client_filter.MailFilterResponseEnum.Unwanted;
			else
				result = sw_common_plugin_client_filter.MailFilterResponseEnum.Accepted;
		}
	}
}
