/*
 * Gives each thread its own Random, created on first use and seeded from one shared Random that is
 * read under a lock, since Random instances are not safe to share across threads.
 */
using System.Runtime.InteropServices;
using System;


namespace PellaLor.Common
{
    [ComVisible(false)]
    public static class GlobalRandomNumber
	{
		[ThreadStatic]
		private static Random _local;
		private static readonly Random _global = new Random();

		private static void EnsureLocalRandomGeneratorPerThread()
		{
			if (_local == null)
			{
				int seed;
				lock (_global)
				{
					seed = _global.Next();
				}
				_local = new Random(seed);
			}
		}

		public static int Next(int minValue, int maxValue)
		{
			EnsureLocalRandomGeneratorPerThread();
			return _local.Next(minValue, maxValue);
		}
	}
}
