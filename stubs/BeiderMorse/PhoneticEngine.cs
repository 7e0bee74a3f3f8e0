// Stand-in for the Beider-Morse phonetic matching engine that the product's PellaLor.Common.Algorithms.BeiderMorse
// namespace holds (its rule tables are not in the first commit and no registry serves the engine for .NET): a plain
// approximate phonetic key, compiled into PellaLor.Common.dll, with the members 058's extended SMTP filtering calls.
// It writes alike-sounding spellings (ph/f, c/k/s, z/s, w/v, y/i, doubled letters, the vowels after the first sound)
// the same way, so that "meyer" and "maier" meet; it makes one alternative, never the "(a|b)-(c)" groups of the engine.
using System.Text;

namespace PellaLor.Common.Algorithms.BeiderMorse
{
	/// <summary>The kind of names the rules are meant for.</summary>
	public enum NameType
	{
		Ashkenazi,
		Generic,
		Sephardic
	}

	/// <summary>How exact the encoding is.</summary>
	public enum RuleType
	{
		Approx,
		Exact,
		Rules
	}

	/// <summary>
	/// Encodes a word into its phonetic key (see the file's head).
	/// </summary>
	public sealed class PhoneticEngine : System.IDisposable
	{
		private readonly NameType _nameType;
		private readonly RuleType _ruleType;
		private readonly bool _concat;

		public PhoneticEngine(NameType nameType, RuleType ruleType, bool concat)
		{
			_nameType = nameType;
			_ruleType = ruleType;
			_concat = concat;
		}

		/// <summary>
		/// The phonetic key of the input, whatever its language: its letters only, alike sounds written alike; with
		/// RuleType.Approx the vowels after the first sound are left out. Empty when the input holds no letter.
		/// </summary>
		public string EncodeAnyLanguage(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return string.Empty;
			}

			string word = input.ToLowerInvariant();
			StringBuilder sounds = new StringBuilder(word.Length);
			for (int i = 0; i < word.Length; i++)
			{
				char c = word[i];
				char next = i + 1 < word.Length ? word[i + 1] : '\0';
				if (!char.IsLetter(c))
				{
					continue;
				}
				switch (c)
				{
					case 'p': sounds.Append(next == 'h' ? 'f' : 'p'); if (next == 'h') i++; break;
					case 'c': sounds.Append(next == 'e' || next == 'i' || next == 'y' ? 's' : 'k'); if (next == 'k' || next == 'h') i++; break;
					case 'q': sounds.Append('k'); if (next == 'u') i++; break;
					case 'x': sounds.Append("ks"); break;
					case 'z': sounds.Append('s'); break;
					case 'w': sounds.Append('v'); break;
					case 'y': case 'j': sounds.Append('i'); break;
					case 'd': sounds.Append(next == 't' ? 't' : 'd'); if (next == 't') i++; break;
					case 'e': case 'i': sounds.Append('i'); break;
					case 'o': case 'u': sounds.Append('u'); break;
					case 'h': if (sounds.Length == 0) sounds.Append('h'); break;
					default: sounds.Append(c); break;
				}
			}

			StringBuilder key = new StringBuilder(sounds.Length);
			for (int i = 0; i < sounds.Length; i++)
			{
				char c = sounds[i];
				if (key.Length != 0 && key[key.Length - 1] == c)
				{
					continue;
				}
				if (_ruleType == RuleType.Approx && key.Length != 0 && (c == 'a' || c == 'i' || c == 'u'))
				{
					continue;
				}
				key.Append(c);
			}
			return key.ToString();
		}

		/// <summary>The engine holds no rule tables here: nothing to release.</summary>
		public void Dispose()
		{
		}
	}
}
