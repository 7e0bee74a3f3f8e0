using System;

namespace PellaLor.Common.Algorithms.DamerauLevenshtein
{
	/// <summary>
	/// The Damerau-Levenshtein distance of two texts (optimal string alignment): the number of single-character
	/// insertions, deletions, substitutions and transpositions of two neighbours that turn one into the other,
	/// e.g. "jhon" and "john" are 1 apart. The extended SMTP filtering's intelligent routing finds the mailbox a mistyped
	/// address meant with it.
	/// </summary>
	public static class DamerauLevenshteinAlgoritm
	{
		public static int Compute(string source, string target)
		{
			source = source ?? String.Empty;
			target = target ?? String.Empty;

			int[,] distance = new int[source.Length + 1, target.Length + 1];
			for (int i = 0; i <= source.Length; i++)
				distance[i, 0] = i;
			for (int j = 0; j <= target.Length; j++)
				distance[0, j] = j;

			for (int i = 1; i <= source.Length; i++)
			{
				for (int j = 1; j <= target.Length; j++)
				{
					int cost = source[i - 1] == target[j - 1] ? 0 : 1;
					int value = Math.Min(Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1), distance[i - 1, j - 1] + cost);
					if (i > 1 && j > 1 && source[i - 1] == target[j - 2] && source[i - 2] == target[j - 1])
						value = Math.Min(value, distance[i - 2, j - 2] + cost);
					distance[i, j] = value;
				}
			}
			return distance[source.Length, target.Length];
		}
	}
}
