/*
 * Collects IBootstrapper objects and, when disposed, runs each one's RunBootstrapper in the order
 * they were added. The list is then cleared and set to null, so a second Dispose runs nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	[ComVisible(false)]
	public sealed class Bootstrapper : IDisposable
	{
		public Bootstrapper()
		{ }

		public void AddBoostrapper(IBootstrapper bootstrapper)
		{
			_bootstrapperList.Add(bootstrapper);
		}

		List<IBootstrapper> _bootstrapperList = new List<IBootstrapper>();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_bootstrapperList != null)
			{
				foreach (IBootstrapper bootstrapper in _bootstrapperList)
				{
					bootstrapper.RunBootstrapper();
				}

				_bootstrapperList.Clear();
				_bootstrapperList = null;
			}
		}
	}
}
