using System.Collections.Generic;
using PellaLor.Common.Threading;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
	/// <summary>
	/// Represents the respective folders of a search folder group
	/// </summary>
	internal sealed class ExOleDbMailboxSearchFolders
	{
        /// <summary>
        /// Callers take this lock around access to the folder list; the class itself does not lock.
        /// </summary>
        internal readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();
		private readonly List<string> _searchFolders = new List<string>();
		internal ExOleDbMailboxSearchFolders()
		{ }
		/// <summary>
		/// It moves specified folder to the beginning of the folder list.
		/// It is used by search query algorithm
		/// </summary>
		/// <param name="idx">Id of the folder to the first</param>
		internal void MoveToFirst(int idx)
		{
			// Index 0 is already first, so nothing is moved; an index outside the list throws from
			// the list indexer.
			if (idx == 0)
			{//already first
				return;
			}

			//have to move source folder to first, it is quicker
			//try first the folder where is the respective mail came from

			string srcfolder = _searchFolders[idx];
			_searchFolders.RemoveAt(idx);
			_searchFolders.Insert(0, srcfolder);
		}
		internal void Add(string fullpath)
		{
			_searchFolders.Add(fullpath);
		}
		internal string this[int idx]
		{
			get { return _searchFolders[idx]; }
		}
		internal int Count
		{
			get { return _searchFolders.Count; }
		}
	}
}
