/*
 * Declares a disposable queue that takes a user's ID with an ArrayList of headers and a property
 * dictionary, both by ref.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for ILazyMailHeaderUpdater.
	/// </summary>
	public interface ILazyMailHeaderUpdater : IDisposable
	{
		void Enqueue(string uniqueUserID, ref ArrayList headers, ref StringDictionary properties);
	}
}
