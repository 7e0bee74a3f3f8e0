/*
 * Disposes the given object when it implements IDisposable; null and any other object are left
 * untouched.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	[ComVisible(false)]
	public static class MonoLinker_EnsureIncludeManager
	{
		public static void EnsureClassInclusion(object x)
		{
			if ((x != null) && (x is System.IDisposable)) {
				(x as System.IDisposable).Dispose();
			}
		}
	}
}
