/*
 * Declares a disposable queue whose Enqueue takes a user's header list and property dictionary by
 * ref, so an implementation may replace either reference.
 */
using System;
using System.Collections;
using System.Collections.Specialized;


namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Description of the ILazyMailHeaderUpdater interface.
    /// </summary>
    public interface ILazyMailHeaderUpdater : IDisposable
    {
        void Enqueue(string uniqueUserID, ref ArrayList headers, ref StringDictionary properties);
    }
}
